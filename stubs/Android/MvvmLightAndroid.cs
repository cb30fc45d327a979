// Stand-in for MvvmLight's Android helpers (GalaSoft.MvvmLight.Platform), which have no net10.0 build:
// bindings that keep a view's property in step with a bindable property, and recycler adapters over lists.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace GalaSoft.MvvmLight.Helpers
{
    public enum BindingMode
    {
        Default = 0,
        OneTime = 1,
        OneWay = 2,
        TwoWay = 3
    }

    public abstract class Binding
    {
        public abstract void Detach();
    }

    /// <summary>
    /// Watches the property at the end of the source expression (its owner's PropertyChanged) and, on each
    /// change and once at the start, sets the target property and runs the WhenSourceChanges action.
    /// </summary>
    public class Binding<TSource, TTarget> : Binding
    {
        readonly Func<TSource> readSource;
        readonly INotifyPropertyChanged owner;
        readonly string propertyName;
        readonly object targetOwner;
        readonly PropertyInfo targetProperty;
        readonly bool fireEvent;
        Func<TSource, TTarget> convert = Convert;
        Action whenSourceChanges;
        TSource lastValue;
        bool updated;

        public Binding(object source, Expression<Func<TSource>> sourceExpression, BindingMode mode)
            : this(source, sourceExpression, null, null, mode, false)
        {
        }

        public Binding(object source, Expression<Func<TSource>> sourceExpression, object target, Expression<Func<TTarget>> targetExpression, BindingMode mode)
            : this(source, sourceExpression, target, targetExpression, mode, false)
        {
        }

        /// <summary>
        /// The mode argument is never used, so every binding runs from source to target on each
        /// change; in MvvmLight, OneTime sets the target only once, and TwoWay also writes target
        /// changes back to the source.
        /// </summary>
        internal Binding(object source, Expression<Func<TSource>> sourceExpression, object target, Expression<Func<TTarget>> targetExpression, BindingMode mode, bool fireEvent)
        {
            readSource = sourceExpression.Compile();
            this.fireEvent = fireEvent;
            if (sourceExpression.Body is MemberExpression member)
            {
                propertyName = member.Member.Name;
                owner = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke() as INotifyPropertyChanged;
            }
            if (targetExpression?.Body is MemberExpression targetMember && targetMember.Member is PropertyInfo property)
            {
                targetProperty = property;
                targetOwner = Expression.Lambda(targetMember.Expression).Compile().DynamicInvoke();
            }
            if (owner != null)
                owner.PropertyChanged += OnPropertyChanged;
            Update();
        }

        public TSource Value => readSource();

        public Binding<TSource, TTarget> ConvertSourceToTarget(Func<TSource, TTarget> converter)
        {
            convert = converter;
            Update();
            return this;
        }

        public Binding<TSource, TTarget> WhenSourceChanges(Action callback)
        {
            whenSourceChanges = callback;
            callback();
            return this;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
            {
                var value = readSource();
                if (!fireEvent && updated && EqualityComparer<TSource>.Default.Equals(value, lastValue))
                    return;
                Update();
                whenSourceChanges?.Invoke();
            }
        }

        void Update()
        {
            lastValue = readSource();
            updated = true;
            if (targetProperty != null && TryConvert(lastValue, out var value))
                targetProperty.SetValue(targetOwner, value);
        }

        /// <summary>
        /// The app's converter, else the value itself, its text or its conversion; a value that does not
        /// convert leaves the target as it is until a converter comes.
        /// </summary>
        bool TryConvert(TSource source, out TTarget target)
        {
            try
            {
                target = convert(source);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException)
            {
                target = default;
                return false;
            }
        }

        static TTarget Convert(TSource value)
        {
            if (value is TTarget same)
                return same;
            if (typeof(TTarget) == typeof(string))
                return (TTarget)(object)value?.ToString();
            return value == null ? default : (TTarget)System.Convert.ChangeType(value, typeof(TTarget));
        }

        public override void Detach()
        {
            if (owner != null)
                owner.PropertyChanged -= OnPropertyChanged;
        }
    }

    public static class Extensions
    {
        public static Binding<TSource, TSource> SetBinding<TSource>(this object source, Expression<Func<TSource>> sourcePropertyExpression, BindingMode mode = BindingMode.OneWay, bool fireEvent = false) =>
            new Binding<TSource, TSource>(source, sourcePropertyExpression, null, null, mode, fireEvent);

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression, Expression<Func<TTarget>> targetPropertyExpression, BindingMode mode = BindingMode.OneWay) =>
            new Binding<TSource, TTarget>(source, sourcePropertyExpression, source, targetPropertyExpression, mode);

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression, object target, Expression<Func<TTarget>> targetPropertyExpression, BindingMode mode = BindingMode.OneWay) =>
            new Binding<TSource, TTarget>(source, sourcePropertyExpression, target, targetPropertyExpression, mode);
    }

    /// <summary>
    /// A holder that finds its views once and keeps the bindings set on its row.
    /// </summary>
    public class CachingViewHolder : RecyclerView.ViewHolder
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        readonly Dictionary<object, Binding> bindings = new Dictionary<object, Binding>();

        public CachingViewHolder(View itemView) : base(itemView)
        {
        }

        public T FindCachedViewById<T>(int viewId) where T : View
        {
            if (!views.TryGetValue(viewId, out var view))
                views[viewId] = view = ItemView.FindViewById(viewId);
            return view as T;
        }

        public void SaveBinding(object key, Binding binding)
        {
            DeleteBinding(key);
            bindings[key] = binding;
        }

        public void DeleteBinding(object key)
        {
            if (bindings.Remove(key, out var binding))
                binding.Detach();
        }
    }

    /// <summary>
    /// Rows of one layout over a list: each is bound by the app's callback; a tap calls the click callback
    /// with the positions and views of the last tapped row and this one.
    /// </summary>
    public class ObservableRecyclerAdapter<TItem, THolder> : RecyclerView.Adapter where THolder : CachingViewHolder
    {
        /// <summary>
        /// The list is only read when rows are counted and bound; MvvmLight's adapter also listens
        /// to a list that raises collection changes and tells the RecyclerView about them, which
        /// this one never does.
        /// </summary>
        readonly IList<TItem> items;
        readonly Action<THolder, TItem, int> bindViewHolder;
        readonly int cellLayoutId;
        readonly Action<int, View, int, View> clickCallback;
        int lastPosition = -1;
        View lastView;

        public ObservableRecyclerAdapter(IList<TItem> items, Action<THolder, TItem, int> bindViewHolder, int cellLayoutId, Action<int, View, int, View> clickCallback)
        {
            this.items = items;
            this.bindViewHolder = bindViewHolder;
            this.cellLayoutId = cellLayoutId;
            this.clickCallback = clickCallback;
        }

        public override int ItemCount => items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = (THolder)Activator.CreateInstance(typeof(THolder), LayoutInflater.From(parent.Context).Inflate(cellLayoutId, parent, false));
            holder.ItemView.Click += (s, e) =>
            {
                clickCallback?.Invoke(lastPosition, lastView, holder.Position, holder.ItemView);
                lastPosition = holder.Position;
                lastView = holder.ItemView;
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => bindViewHolder((THolder)holder, items[position], position);
    }

    public static class ExtensionsAndroid
    {
        public static ObservableRecyclerAdapter<T, CachingViewHolder> GetRecyclerAdapter<T>(this IList<T> list, Action<CachingViewHolder, T, int> bindViewHolderDelegate, int cellLayoutId, Action<int, View, int, View> clickCallback = null) =>
            new ObservableRecyclerAdapter<T, CachingViewHolder>(list, bindViewHolderDelegate, cellLayoutId, clickCallback);
    }
}
