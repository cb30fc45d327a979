namespace LivetimingMedleyReader.Droid.Helpers
{
    /// <summary>
    /// A screen of the main activity: the options menu's refresh reaches it, and so does a search.
    /// </summary>
    public interface ISupportFragment
    {
        void Refresh();

        void SetSearchText(string searchTextString);
    }
}
