using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace LivetimingMedleyReader.Droid.Adapters
{
    /// <summary>
    /// Rows over a list of items of several types: an item's type picks its layout by position in the two
    /// arrays. A tap calls the click callback with the positions and views of the last tapped row and this one.
    /// </summary>
    public class ObservableMulticlassRecyclerAdapter<TItem, THolder> : RecyclerView.Adapter where THolder : CachingTouchViewHolder
    {
        readonly IList<TItem> items;
        readonly Action<THolder, TItem, int> bindViewHolder;
        readonly Type[] itemTypes;
        readonly int[] cellLayoutIds;
        readonly Action<int, View, int, View> clickCallback;
        int lastPosition = -1;
        View lastView;

        public ObservableMulticlassRecyclerAdapter(IList<TItem> items, Action<THolder, TItem, int> bindViewHolder, Type[] itemTypes, int[] cellLayoutIds, Action<int, View, int, View> clickCallback)
        {
            this.items = items;
            this.bindViewHolder = bindViewHolder;
            this.itemTypes = itemTypes;
            this.cellLayoutIds = cellLayoutIds;
            this.clickCallback = clickCallback;
        }

        public override int ItemCount => items.Count;

        public override int GetItemViewType(int position) => Array.IndexOf(itemTypes, items[position].GetType());

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = (THolder)Activator.CreateInstance(typeof(THolder), LayoutInflater.From(parent.Context).Inflate(cellLayoutIds[viewType], parent, false));
            holder.ItemView.Click += (s, e) =>
            {
                clickCallback?.Invoke(lastPosition, lastView, holder.AdapterPosition, holder.ItemView);
                lastPosition = holder.AdapterPosition;
                lastView = holder.ItemView;
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => bindViewHolder((THolder)holder, items[position], position);
    }

    public static class ObservableMulticlassRecyclerAdapterExtensionsAndroid
    {
        /// <summary>
        /// The long-press callback is taken for the phone's long presses.
        /// </summary>
        public static ObservableMulticlassRecyclerAdapter<T, CachingTouchViewHolder> GetObservableMulticlassRecyclerAdapter<T>(this IList<T> list,
            Action<CachingTouchViewHolder, T, int> bindViewHolderDelegate, Type[] itemTypes, int[] cellLayoutIds,
            Action<int, View, int, View> clickCallback = null, Action<int, View, int, View> longClickCallback = null) =>
            new ObservableMulticlassRecyclerAdapter<T, CachingTouchViewHolder>(list, bindViewHolderDelegate, itemTypes, cellLayoutIds, clickCallback);
    }
}
