// Plain stand-in for AndroidX.Fragment.App: fragments added, hidden, shown and removed by transactions, with
// the lifecycle calls Android makes; dialog fragments shown over the activity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get; }

        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this);

        /// <summary>
        /// As on Android, the fragments of a recreated activity come back in its OnCreate, and their views
        /// once it has its own.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Restore(savedInstanceState);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SupportFragmentManager.Save(outState);
        }

        internal override void OnRestored() => SupportFragmentManager.ExecutePendingTransactions();

        /// <summary>
        /// The menu holds the activity's items and those of the fragments that are shown.
        /// </summary>
        internal override void CreateOptionsMenu()
        {
            base.CreateOptionsMenu();
            foreach (var fragment in SupportFragmentManager.Fragments.Where(x => x.IsVisible && x.HasOptionsMenu))
                fragment.OnCreateOptionsMenu(OptionsMenu, MenuInflater);
        }

        internal override void PerformResume()
        {
            base.PerformResume();
            foreach (var fragment in SupportFragmentManager.Fragments.ToList())
                fragment.OnResume();
        }

        internal override void PerformPause()
        {
            foreach (var fragment in SupportFragmentManager.Fragments.ToList())
                fragment.OnPause();
            base.PerformPause();
        }
    }

    public class Fragment
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public bool HasOptionsMenu { get; set; }
        public bool RetainInstance { get; set; }
        public string Tag { get; internal set; }
        public bool IsAdded => Activity != null;
        public bool IsHidden { get; internal set; }
        /// <summary>
        /// Android also requires the view to be attached to a window and to be visible itself.
        /// </summary>
        public bool IsVisible => IsAdded && !IsHidden && View != null;
        public FragmentManager FragmentManager => Activity?.SupportFragmentManager;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
        internal int ContainerId { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; internal set; }
        public bool Cancelable { get; set; } = true;

        public void Show(FragmentManager manager, string tag)
        {
            // The dialog exists as soon as Show is called; Android makes it in OnCreateDialog
            // while the fragment is being created, so there it is null before the transaction
            // runs.
            Dialog = new Android.App.Dialog();
            manager.BeginTransaction().Add(0, this, tag).Commit();
        }

        public void Dismiss() => FragmentManager?.BeginTransaction().Remove(this).Commit();
    }

    public class FragmentManager
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> fragments = new List<Fragment>();
        readonly Stack<List<(string Op, Fragment Fragment)>> backStack = new Stack<List<(string, Fragment)>>();

        public FragmentManager(FragmentActivity activity) => this.activity = activity;

        public IList<Fragment> Fragments => fragments.ToList();

        readonly Queue<Action> pending = new Queue<Action>();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Enqueue(Action transaction)
        {
            pending.Enqueue(transaction);
            Android.Phone.Current.Post(() => ExecutePendingTransactions());
        }

        public bool ExecutePendingTransactions()
        {
            var any = pending.Count > 0;
            while (pending.Count > 0)
                pending.Dequeue()();
            if (any && activity.OptionsMenu != null)
                activity.CreateOptionsMenu();
            return any;
        }

        public Fragment FindFragmentByTag(string tag) => fragments.FirstOrDefault(x => x.Tag == tag);

        /// <summary>
        /// Undoes the last transaction put on the back stack.
        /// </summary>
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
                return false;
            foreach (var (op, fragment) in Enumerable.Reverse(backStack.Pop()))
            {
                switch (op)
                {
                    case "add": Remove(fragment); break;
                    case "remove": Add(fragment.ContainerId, fragment, fragment.Tag); break;
                    case "hide": SetHidden(fragment, false); break;
                    case "show": SetHidden(fragment, true); break;
                }
            }
            activity.CreateOptionsMenu();
            return true;
        }

        internal void Run(List<(string Op, Fragment Fragment, int ContainerId, string Tag)> ops, bool addToBackStack)
        {
            foreach (var (op, fragment, containerId, tag) in ops)
            {
                switch (op)
                {
                    case "add": Add(containerId, fragment, tag); break;
                    case "remove": Remove(fragment); break;
                    case "hide": SetHidden(fragment, true); break;
                    case "show": SetHidden(fragment, false); break;
                }
            }
            if (addToBackStack)
                backStack.Push(ops.Select(x => (x.Op, x.Fragment)).ToList());
        }

        /// <summary>
        /// Keeps each fragment's kind, place, arguments and saved state for the activity's next instance.
        /// </summary>
        internal void Save(Bundle outState) => outState.Put("android:fragments", fragments.Select(x =>
        {
            var state = new Bundle();
            x.OnSaveInstanceState(state);
            return (x.GetType(), x.Tag, x.ContainerId, x.IsHidden, x.Arguments, state);
        }).ToList());

        internal void Restore(Bundle savedInstanceState)
        {
            if (savedInstanceState?.Get("android:fragments") is not List<(Type Type, string Tag, int ContainerId, bool Hidden, Bundle Arguments, Bundle State)> saved)
                return;
            foreach (var (type, tag, containerId, hidden, arguments, state) in saved)
            {
                // A new instance is made even when RetainInstance is set; Android keeps a retained
                // fragment's instance when the activity is recreated.
                var fragment = (Fragment)Activator.CreateInstance(type);
                fragment.Arguments = arguments;
                fragment.Activity = activity;
                fragment.Tag = tag;
                fragment.ContainerId = containerId;
                fragment.IsHidden = hidden;
                fragments.Add(fragment);
                if (fragment is DialogFragment dialog)
                    dialog.Dialog = new Android.App.Dialog();
                pending.Enqueue(() => Create(fragment, state, false));
            }
        }

        void Add(int containerId, Fragment fragment, string tag)
        {
            fragment.Activity = activity;
            fragment.Tag = tag;
            fragment.ContainerId = containerId;
            fragment.IsHidden = false;
            fragments.Add(fragment);
            Create(fragment, null, true);
        }

        /// <summary>
        /// A fragment's creation; an added one resumes at once, a restored one with its activity.
        /// </summary>
        void Create(Fragment fragment, Bundle savedInstanceState, bool resume)
        {
            fragment.OnCreate(savedInstanceState);
            // A container id that finds no view gives a null container, and the fragment's view
            // stays outside the layout; Android throws for a missing container instead.
            var container = fragment.ContainerId == 0 ? null : activity.FindViewById<ViewGroup>(fragment.ContainerId);
            var view = fragment.OnCreateView(LayoutInflater.From(activity), container, savedInstanceState);
            fragment.View = view;
            if (view != null && container != null && view.Parent == null)
                container.AddView(view);
            if (view != null)
            {
                fragment.OnViewCreated(view, savedInstanceState);
                if (fragment.IsHidden)
                    view.Visibility = ViewStates.Gone;
            }
            fragment.OnStart();
            if (resume)
                fragment.OnResume();
        }

        void Remove(Fragment fragment)
        {
            if (!fragments.Remove(fragment))
                return;
            // OnPause is called here even for a fragment that was never resumed; Android pauses
            // only a resumed one.
            fragment.OnPause();
            fragment.OnDestroyView();
            if (fragment.View?.Parent is ViewGroup parent)
                parent.RemoveView(fragment.View);
            fragment.View = null;
            fragment.Activity = null;
        }

        static void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
                return;
            fragment.IsHidden = hidden;
            if (fragment.View != null)
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            fragment.OnHiddenChanged(hidden);
        }
    }

    public class FragmentTransaction
    {
        readonly FragmentManager manager;
        readonly List<(string Op, Fragment Fragment, int ContainerId, string Tag)> ops = new List<(string, Fragment, int, string)>();
        bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(("add", fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            ops.Add(("remove", fragment, 0, null));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            ops.Add(("hide", fragment, 0, null));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            ops.Add(("show", fragment, 0, null));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            // The name is ignored here; Android keeps it so PopBackStack can find the entry by
            // name.
            addToBackStack = true;
            return this;
        }

        /// <summary>
        /// As on Android, the transaction runs after the current work on the UI thread.
        /// </summary>
        public int Commit()
        {
            manager.Enqueue(() => manager.Run(ops, addToBackStack));
            // Always 0 here; Android gives the back stack entry's id when AddToBackStack was
            // called, and a negative number otherwise.
            return 0;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
    }
}
