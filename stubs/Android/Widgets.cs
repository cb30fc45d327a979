// Plain stand-in for Android.Widget and Android.Graphics: widgets keep what the app sets on them, and the
// host reads it back; adapters build their rows when the host looks at the screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) => ToArgb = argb;

        public int ToArgb { get; }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);

        public static implicit operator int(Color color) => color.ToArgb;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface
    {
        public static Typeface SansSerif { get; } = new Typeface();
        public static Typeface Default { get; } = new Typeface();
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class AnimationDrawable : Drawable
    {
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Both fade setters ignore their value, and Start below only sets a flag without showing
        /// any frames, unlike Android.
        /// </summary>
        public void SetEnterFadeDuration(int duration)
        {
        }

        public void SetExitFadeDuration(int duration)
        {
        }

        public void Start() => IsRunning = true;
    }
}

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = string.Empty;
        public int TextColor { get; private set; }
        public Typeface Typeface { get; private set; } = Typeface.Default;
        public TypefaceStyle TypefaceStyle { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;

        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
            Typeface = typeface;
            TypefaceStyle = style;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }

        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;

        /// <summary>
        /// Ignores the colour, where Android tints the image with it.
        /// </summary>
        public void SetColorFilter(Color color)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        object GetItem(int position);
    }

    public class ArrayAdapter<T> : ISpinnerAdapter, IDisposable
    {
        readonly IList<T> items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) => items = objects;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) => items = objects;

        public int Count => items.Count;

        public object GetItem(int position) => items[position];

        /// <summary>
        /// Ignores the layout, where Android uses it for the dropdown rows.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }

        public void Dispose()
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) => Position = position;

            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter { get; set; }
        public string Prompt { get; set; }
        public int SelectedItemPosition { get; private set; } = -1;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Choosing an item raises ItemSelected when the choice changes, as on the phone.
        /// </summary>
        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }
}
