// Plain stand-in for Android.Views and Android.Views.Animations: views are plain objects in a tree, built by
// LayoutInflater from the app's layout files; a tap is a Click, drawing is left out.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        Center = 17
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128
    }

    public class View
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public int Id { get; set; }
        public object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public int Width { get; private set; }
        public Drawable Background { get; set; }
        public int BackgroundResource { get; private set; }
        public Animations.Animation Animation { get; private set; }
        public ViewGroup Parent { get; internal set; }

        public event EventHandler Click;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// A tap on the view.
        /// </summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public View FindViewById(int id) => id == 0 ? null : Descendants().FirstOrDefault(x => x.Id == id);

        /// <summary>
        /// This view and every view inside it, depth first.
        /// </summary>
        public virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }

        public void SetBackgroundResource(int resid) => BackgroundResource = resid;

        /// <summary>
        /// Raises LayoutChange on every call, even with unchanged bounds, unlike Android, which
        /// notifies only on a change; OldRight here is the previous width, not the previous right
        /// edge.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var oldRight = Width;
            Width = r - l;
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, r, oldRight));
        }

        /// <summary>
        /// Only stores the animation; nothing runs and no end is signalled, unlike Android.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) => Animation = animation;

        public void ClearAnimation() => Animation = null;

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int right, int oldRight)
            {
                Left = left;
                Right = right;
                OldRight = oldRight;
            }

            public int Left { get; }
            public int Right { get; }
            public int OldRight { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => children;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        /// <summary>
        /// A child that already has a parent is moved here, unlike Android, which throws for such a
        /// child until it is removed from its parent.
        /// </summary>
        public virtual void AddView(View child)
        {
            child.Parent?.children.Remove(child);
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        public override IEnumerable<View> Descendants() => base.Descendants().Concat(children.SelectMany(x => x.Descendants()));
    }

    public class MotionEvent
    {
    }

    /// <summary>
    /// Builds views from the app's layout files.
    /// </summary>
    public class LayoutInflater
    {
        public LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = AppResources.InflateLayout(Context, resource);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsChecked { get; }
        bool IsCheckable { get; }
        bool IsVisible { get; }
        View ActionView { get; }
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IList<IMenuItem> Items { get; }
        IMenuItem FindItem(int id);
    }

    /// <summary>
    /// A menu built from one of the app's menu files.
    /// </summary>
    public class Menu : IMenu
    {
        public IList<IMenuItem> Items { get; } = new List<IMenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(x => x.ItemId == id);
    }

    public class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string TitleFormatted { get; set; }
        public bool IsChecked { get; set; }
        public bool IsCheckable { get; set; }
        public bool IsVisible { get; set; } = true;
        public int Icon { get; private set; }
        public View ActionView { get; set; }

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            Icon = iconRes;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }
    }

    public class MenuInflater
    {
        readonly Context context;

        public MenuInflater(Context context) => this.context = context;

        public void Inflate(int menuRes, IMenu menu) => AppResources.InflateMenu(context, menuRes, menu);
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        /// <summary>
        /// Ignores the size, where Android resizes the window.
        /// </summary>
        public void SetLayout(int width, int height)
        {
        }
    }
}

namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2
    }

    public class Animation
    {
        public long Duration { get; set; }
        public int RepeatCount { get; set; }

        public void Reset()
        {
        }
    }

    public class TranslateAnimation : Animation
    {
        public TranslateAnimation(Dimension fromXType, float fromXValue, Dimension toXType, float toXValue, Dimension fromYType, float fromYValue, Dimension toYType, float toYValue)
        {
        }
    }

    public class LinearInterpolator
    {
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// Ignores the resource id and returns a fresh animation with a fixed duration, unlike
        /// Android, which loads the animation the resource describes.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation { Duration = 300 };
    }
}
