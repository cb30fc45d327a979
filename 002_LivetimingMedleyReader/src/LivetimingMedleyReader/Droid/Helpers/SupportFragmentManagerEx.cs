using System.Linq;
using AndroidX.Fragment.App;

namespace LivetimingMedleyReader.Droid.Helpers
{
    public static class SupportFragmentManagerEx
    {
        /// <summary>
        /// Shows the fragment with the tag and hides every other one but exceptTag. False when no fragment
        /// has the tag.
        /// </summary>
        public static bool ResurfaceFragment(this FragmentManager fragmentManager, string tag, string exceptTag = "")
        {
            var fragment = fragmentManager.FindFragmentByTag(tag);
            if (fragment == null)
                return false;
            var transaction = fragmentManager.BeginTransaction();
            foreach (var other in fragmentManager.Fragments.Where(x => x != fragment && x.Tag != exceptTag))
                transaction.Hide(other);
            transaction.Show(fragment);
            transaction.Commit();
            return true;
        }

        public static bool IsFragmentVisible(this FragmentManager fragmentManager, string tag) => fragmentManager.FindFragmentByTag(tag)?.IsVisible == true;
    }
}
