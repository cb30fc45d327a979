// Plain stand-in for the AndroidX and Material widgets the app uses: RecyclerView asks its adapter to create
// and bind a holder per item; navigation views hold the menus of their layouts; refresh and drawer state are
// kept for the host to change and read.
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context)
        {
        }

        public string Query { get; private set; } = string.Empty;

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public void SetQuery(string query, bool submit)
        {
            Query = query ?? string.Empty;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(Query));
            if (submit)
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(Query));
        }

        public void OnActionViewCollapsed() => Query = string.Empty;

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText) => NewText = newText;

            public string NewText { get; }
            public bool Handled { get; set; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(string query) => Query = query;

            public string Query { get; }
            public bool Handled { get; set; }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context)
        {
        }

        public bool IsOpen { get; private set; }

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        /// <summary>
        /// Gravity is ignored, and one IsOpen flag serves every drawer. Android tracks each drawer
        /// by its gravity. Listeners added above are kept but never called; Android calls them as a
        /// drawer slides, opens and closes.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => IsOpen;

        public void OpenDrawer(int gravity) => IsOpen = true;

        public void CloseDrawer(View drawerView) => IsOpen = false;

        public void CloseDrawers() => IsOpen = false;

        public interface IDrawerListener
        {
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class ActionBarDrawerToggle : AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        readonly AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout;

        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) =>
            this.drawerLayout = drawerLayout;

        /// <summary>
        /// Empty in this stub. Android's SyncState sets the drawer indicator to match whether the
        /// drawer is open.
        /// </summary>
        public void SyncState()
        {
        }

        /// <summary>
        /// The home button opens or closes the drawer.
        /// </summary>
        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item?.ItemId != Android.Resource.Id.Home)
                return false;
            if (drawerLayout.IsOpen)
                drawerLayout.CloseDrawers();
            else
                drawerLayout.OpenDrawer(0);
            return true;
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        /// <summary>
        /// The colours are ignored; Android sets the colours of the spinning progress indicator
        /// from them.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds)
        {
        }

        /// <summary>
        /// The user's pull to refresh.
        /// </summary>
        public void PullToRefresh()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// Shows its adapter's items: when the host looks, it asks the adapter to create and bind a holder per item.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        LayoutManager layoutManager;

        public RecyclerView(Context context) : base(context)
        {
        }

        public int ScrollPosition { get; private set; }

        public void SetAdapter(Adapter adapter) => this.adapter = adapter;

        public Adapter GetAdapter() => adapter;

        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        public LayoutManager GetLayoutManager() => layoutManager;

        /// <summary>
        /// Only records the position. The layout manager's ScrollToPosition is never called; on
        /// Android the RecyclerView passes the scroll on to its layout manager.
        /// </summary>
        public void ScrollToPosition(int position) => ScrollPosition = position;

        /// <summary>
        /// The rows as they are now: one holder created and bound per item.
        /// </summary>
        public IReadOnlyList<ViewHolder> Rows()
        {
            if (adapter == null)
                return Array.Empty<ViewHolder>();
            var rows = new List<ViewHolder>();
            for (var position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position);
                rows.Add(holder);
            }
            return rows;
        }

        public abstract class Adapter
        {
            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>
            /// Does nothing here, and Rows still rebuilds every holder on each call. On Android
            /// this marks all items as changed and rebinds the visible ones.
            /// </summary>
            public void NotifyDataSetChanged()
            {
            }
        }

        public class ViewHolder
        {
            public ViewHolder(View itemView) => ItemView = itemView;

            public View ItemView { get; }
            public int Position { get; internal set; }
            public int AdapterPosition => Position;
        }

        public class LayoutManager : IDisposable
        {
            public int ScrollPosition { get; private set; }

            public virtual void ScrollToPosition(int position) => ScrollPosition = position;

            public void Dispose()
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        /// <summary>
        /// Orientation and reverseLayout are ignored in this stub.
        /// </summary>
        public LinearLayoutManager(Context context)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
        }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// spanCount is ignored, so the grid behaves like a plain linear manager.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// A colour of the app's colours.xml as ARGB.
        /// </summary>
        public static int GetColor(Context context, int id) => AppResources.Color(id);
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout, IHasMenu
    {
        public NavigationBarView(Context context) : base(context)
        {
        }

        public IMenu Menu { get; } = new Menu();

        public int SelectedItemId { get; set; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// The user's choice of an item.
        /// </summary>
        public void Select(int itemId)
        {
            // SelectedItemId is set before the listener runs, and Handled is never read. On
            // Android an item is shown as selected only when the listener returns true.
            SelectedItemId = itemId;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(Menu.FindItem(itemId)));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(IMenuItem item) => Item = item;

            public IMenuItem Item { get; }
            public bool Handled { get; set; }
        }
    }

    public class NavigationView : FrameLayout, IHasMenu
    {
        public NavigationView(Context context) : base(context)
        {
        }

        public IMenu Menu { get; } = new Menu();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>
        /// The header: the first view inside the navigation view in its layout.
        /// </summary>
        public View GetHeaderView(int index) => GetChildAt(index);

        public void Select(int itemId) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, Menu.FindItem(itemId)));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }
    }
}

namespace Android
{
    /// <summary>
    /// Android's own resources that the app names.
    /// </summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}
