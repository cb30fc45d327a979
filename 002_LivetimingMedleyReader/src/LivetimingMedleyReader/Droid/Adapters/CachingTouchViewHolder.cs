using System;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;

namespace LivetimingMedleyReader.Droid.Adapters
{
    /// <summary>
    /// A caching holder whose row also reports swipes left and right and a very long press.
    /// </summary>
    public class CachingTouchViewHolder : CachingViewHolder
    {
        public CachingTouchViewHolder(View itemView) : base(itemView)
        {
        }

        public event Action OnLeftSwipeCallback;
        public event Action OnRightSwipeCallback;
        public event Action<int, View, MotionEvent> OnVeryLongPressCallback;
    }
}
