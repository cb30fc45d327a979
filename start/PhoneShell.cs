/*
 * Runs the app from text commands. Start first checks that the licence server answers, then makes
 * this shell's Phone the current phone and its UI context the one that runs main-thread work,
 * loads the resources, creates the application by hand and launches its single main-launcher
 * activity with the given extras. Run turns each command into work posted on the phone, then lets
 * the phone settle so the next command sees the outcome. Find, Menu and PrintScreen all look at
 * the views through Roots and Visible, so only what is on screen can be found, tapped or printed.
 * Stop belongs after a Start that returned a shell.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text.Json;
using Android;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Firebase.Messaging;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using LivetimingHub;
using LivetimingMedleyReader.Droid;
using LivetimingMedleyReader.Droid.Helpers;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Start
{
    /// <summary>
    /// The phone's side of the app: it starts the application and its launcher activity, then carries out the
    /// commands a person would give, and prints what the screen shows.
    /// Commands: screen; tap ID; item LIST_ID N (a row, a spinner entry, "G.C" in an expandable list, or an
    /// entry of the open dialog as "item dialog N"); menu ID (options, drawer or bottom navigation); text ID
    /// TEXT; refresh ID; back; drawer; push KEY=VALUE... (body= makes it a notification); network on|off;
    /// open FRAGMENT; wait MS; quit. Ids are resource names.
    /// </summary>
    public class PhoneShell
    {
        readonly TextWriter output;
        readonly Phone phone = new Phone();
        /// <summary>
        /// Set by Start and ended by Stop.
        /// </summary>
        MainApplication application;

        PhoneShell(TextWriter output)
        {
            this.output = output;
            // The phone's own messages go to the same writer as the shell's output, so they appear
            // in order with it.
            phone.Output = output.WriteLine;
        }

        public Phone Phone => phone;

        /// <summary>
        /// Gives null, after writing the reason, when the licence server does not answer; nothing
        /// global has been changed at that point.
        /// </summary>
        public static PhoneShell Start(string[] extras, TextWriter output)
        {
            if (LicenceServerUnreachable() is { } why)
            {
                output.WriteLine(why);
                return null;
            }
            var shell = new PhoneShell(output);
            // These two come before the application is created, so work that OnCreate and the
            // activity post on the main thread goes to this phone.
            Phone.Current = shell.phone;
            MainThread.UiContext = shell.phone.UiContext;
            AppResources.Load(Path.Combine(AppContext.BaseDirectory, "Resources"), typeof(LivetimingMedleyReader.Droid.Resource));
            // The application object has no native handle, so OnCreate is called here directly.
            shell.application = new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            shell.application.OnCreate();
            // Single throws when no activity, or more than one, is marked as the main launcher;
            // Start does not catch this.
            var launcher = typeof(MainApplication).Assembly.GetTypes().Single(x => x.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(shell.application, launcher);
            // Arguments without '=' are ignored, and only the first '=' splits, so
            // "meet-item={...}" keeps any '=' inside the JSON.
            foreach (var pair in extras.Where(x => x.Contains('=')).Select(x => x.Split('=', 2)))
                intent.PutExtra(pair[0], WithoutLicence(pair[0], pair[1]));
            shell.phone.StartActivity(intent);
            // The first screen and its network answers are done before the first command is read.
            shell.Settle();
            return shell;
        }

        /// <summary>
        /// Why the app may not start: it licenses itself when its licence server cannot be reached, so the phone
        /// starts it only when that server gives an answer, whatever its status. Null when it answers.
        /// </summary>
        static string LicenceServerUnreachable()
        {
            try
            {
                using var client = new HttpClient();
                using var receipt = new StringContent("{}", Encoding.UTF8, "application/json");
                // Any status counts as an answer because the response is not checked; only a
                // failure to connect or to complete the request throws. Wait wraps that failure,
                // so the message below comes from GetBaseException.
                client.PostAsync(new Uri($"{GlobalConstants.WebServiceUri}api/GoogleIAPValidation"), receipt).Wait();
                return null;
            }
            catch (Exception ex)
            {
                return $"The licence server at {GlobalConstants.WebServiceUri} does not answer ({ex.GetBaseException().Message}); start the results service and point LTM_SERVICE_URI at it.";
            }
        }

        /// <summary>
        /// A notification's tap and the push server carry no licence: a meet item loses its isLicensed.
        /// </summary>
        static string WithoutLicence(string key, string value)
        {
            // Values of other keys, and JSON that is not an object (such as an array or null),
            // pass through unchanged; text that is not JSON throws JsonException.
            if (key != "meet-item" || JsonNode.Parse(value) is not JsonObject meet)
                return value;
            // Removing a key that is absent changes nothing, so {"id":"7","isLicensed":true} and
            // {"id":"7"} both become {"id":"7"}.
            meet.Remove("isLicensed");
            return meet.ToJsonString();
        }

        /// <summary>
        /// Ends the app; the UI thread's work goes back to running where it is posted.
        /// </summary>
        public void Stop()
        {
            application.OnTerminate();
            // With no UI context set, main-thread work runs where it is posted again.
            MainThread.UiContext = null;
        }

        /// <summary>
        /// Lets the phone catch up: queued work and the app's network answers.
        /// </summary>
        void Settle() => phone.Pump(TimeSpan.FromMilliseconds(400));

        /// <summary>
        /// Null until an activity is on screen; Roots and PrintScreen allow for that, while Menu
        /// and Open assume an activity.
        /// </summary>
        Activity Top => phone.TopActivity;

        /// <summary>
        /// Carries out one command; false for quit.
        /// </summary>
        public bool Run(string line)
        {
            // At most three parts, so the third keeps its spaces: "text search_box two words"
            // gives the query "two words".
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            try
            {
                switch (words[0])
                {
                    // quit, screen and wait return here, so they skip the Settle below; wait pumps
                    // for the given number of milliseconds instead.
                    case "quit":
                        return false;
                    case "screen":
                        phone.Pump();
                        PrintScreen();
                        return true;
                    case "wait":
                        phone.Pump(TimeSpan.FromMilliseconds(int.Parse(words[1])));
                        return true;
                    case "tap":
                        // The actions are posted rather than run here, so they run as UI-thread
                        // work on the phone, like a real touch.
                        phone.Post(() => Find<View>(words[1]).PerformClick());
                        break;
                    case "item":
                        phone.Post(() => Item(words[1], words[2]));
                        break;
                    case "menu":
                        phone.Post(() => Menu(words[1]));
                        break;
                    case "text":
                        // Without a text the query is cleared; false means the query is not
                        // submitted.
                        phone.Post(() => Find<SearchView>(words[1]).SetQuery(words.Length > 2 ? words[2] : string.Empty, false));
                        break;
                    case "refresh":
                        phone.Post(() => Find<SwipeRefreshLayout>(words[1]).PullToRefresh());
                        break;
                    case "back":
                        phone.Back();
                        break;
                    case "drawer":
                        // The edge swipe opens the drawer, and another closes it.
                        phone.Post(() => Roots().SelectMany(x => x.Descendants()).OfType<DrawerLayout>().ToList().ForEach(x =>
                        {
                            if (x.IsOpen)
                                x.CloseDrawers();
                            else
                                x.OpenDrawer(0);
                        }));
                        break;
                    case "network":
                        // Only "off" cuts the network; any other word turns it back on. This takes
                        // effect at once, not on the UI queue.
                        Connectivity.SetNetworkAccess(words[1] == "off" ? NetworkAccess.None : NetworkAccess.Internet);
                        break;
                    case "push":
                        // The raw line minus "push" keeps the original spacing, so a body with
                        // spaces is not cut by the three-part split.
                        phone.Post(() => Push(line.Trim().Substring(4)));
                        break;
                    case "open":
                        phone.Post(() => Open(words[1]));
                        break;
                    default:
                        // An unknown command is reported and nothing is posted, so there is
                        // nothing to settle.
                        output.WriteLine($"? {words[0]}");
                        return true;
                }
                // Every posted command is followed by a settle so its effects and any network
                // answers land before the next line.
                Settle();
            }
            catch (Exception ex)
            {
                // A failing command is printed and the shell goes on; Run returns false only for
                // quit.
                output.WriteLine($"! {ex.GetType().Name}: {ex.Message}");
            }
            return true;
        }

        /// <summary>
        /// Every view on screen: the activity's views, then its dialog fragments'.
        /// </summary>
        System.Collections.Generic.IEnumerable<View> Roots()
        {
            if (Top?.ContentView != null)
                yield return Top.ContentView;
            // Only a FragmentActivity has dialog fragments here, and a dialog whose view is not
            // created yet is skipped.
            if (Top is FragmentActivity activity)
                foreach (var dialog in activity.SupportFragmentManager.Fragments.OfType<DialogFragment>().Where(x => x.View != null))
                    yield return dialog.View;
        }

        T Find<T>(string name) where T : View
        {
            var id = AppResources.IdOf("Id", name);
            // After Reverse the activity's content comes last, so LastOrDefault prefers a match
            // there, and within a root the one reached last depth-first; a dialog's view wins only
            // when the content has no match. A view that is not in the tree, such as a SearchView
            // in the toolbar, is looked up as the action view of an options item.
            return Roots().Reverse().SelectMany(Visible).OfType<T>().LastOrDefault(x => x.Id == id)
                ?? Top?.OptionsMenu?.FindItem(id)?.ActionView as T
                ?? throw new ArgumentException($"no {typeof(T).Name} {name} on screen");
        }

        /// <summary>
        /// The visible views, with the rows of lists as the phone shows them.
        /// </summary>
        static System.Collections.Generic.IEnumerable<View> Visible(View view)
        {
            // A view that is not Visible hides its whole subtree, as on the phone.
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            // A RecyclerView's children are taken from its rows, not from its child list.
            var children = view switch
            {
                RecyclerView recycler => recycler.Rows().Select(x => x.ItemView),
                ViewGroup group => group.Children.ToList(),
                _ => Enumerable.Empty<View>(),
            };
            foreach (var child in children.SelectMany(Visible))
                yield return child;
        }

        void Item(string list, string position)
        {
            // "dialog" is not looked up as an id; it picks entry N of the phone's open dialog.
            if (list == "dialog")
            {
                phone.Dialog.Choose(int.Parse(position));
                return;
            }
            var view = Find<View>(list);
            // A view of any other type takes no action.
            switch (view)
            {
                case RecyclerView recycler:
                    // Positions count the rows the list has; a position beyond them throws.
                    recycler.Rows()[int.Parse(position)].ItemView.PerformClick();
                    break;
                case Spinner spinner:
                    spinner.SetSelection(int.Parse(position));
                    break;
                case ExpandableListView expandable:
                    // "2.1" clicks child 1 of group 2, and "2" clicks group 2 itself.
                    var parts = position.Split('.');
                    if (parts.Length == 1)
                        expandable.ClickGroup(int.Parse(parts[0]));
                    else
                        expandable.ClickChild(int.Parse(parts[0]), int.Parse(parts[1]));
                    break;
            }
        }

        void Menu(string name)
        {
            var id = AppResources.IdOf("Id", name);
            // A visible bottom navigation goes first, then a drawer's navigation, which is
            // searched through all descendants and so found even when the drawer is closed; only
            // then the options menu.
            var bottom = Roots().SelectMany(Visible).OfType<BottomNavigationView>().FirstOrDefault(x => x.Menu.FindItem(id) != null);
            var drawer = Roots().SelectMany(x => x.Descendants()).OfType<NavigationView>().FirstOrDefault(x => x.Menu.FindItem(id) != null);
            if (bottom != null)
                bottom.Select(id);
            else if (drawer != null)
                drawer.Select(id);
            else
            {
                var item = Top.OptionsMenu.FindItem(id) ?? throw new ArgumentException($"no menu item {name}");
                // Visible fragments with an options menu get the item only when the activity does
                // not handle it, as Android passes an unhandled item on to fragments.
                if (!Top.OnOptionsItemSelected(item) && Top is FragmentActivity activity)
                    foreach (var fragment in activity.SupportFragmentManager.Fragments.Where(x => x.IsVisible && x.HasOptionsMenu))
                        fragment.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Delivers a push message to the app's messaging service: body= (and tag=) make it a notification,
        /// every other pair is data.
        /// </summary>
        void Push(string pairs)
        {
            // A value runs on to the next " KEY=".
            var values = Regex.Split(pairs.Trim(), @" +(?=[\w-]+=)").Select(x => x.Split('=', 2)).ToDictionary(x => x[0], x => x.Length > 1 ? WithoutLicence(x[0], x[1]) : string.Empty);
            // Example: "body=Hello world tag=t1 meet-id=5" gives a notification with body "Hello
            // world" and tag "t1" and the data meet-id=5. Without body there is no notification,
            // and tag then stays in the data. A pair without '=' gives an empty value, and a
            // repeated key makes ToDictionary throw, which Run prints.
            var notification = values.ContainsKey("body") ? new RemoteMessage.Notification { Body = values["body"], Tag = values.GetValueOrDefault("tag") } : null;
            var data = values.Where(x => x.Key != "body" && x.Key != "tag").ToDictionary(x => x.Key, x => x.Value);
            // A new messaging service takes each message and is called directly, as the platform
            // would call it.
            new LTMFirebaseMessaging().OnMessageReceived(new RemoteMessage("push", data, notification));
        }

        /// <summary>
        /// Shows a fragment the way the main activity does: the others hidden, the new one on the back stack.
        /// </summary>
        void Open(string fragmentName)
        {
            // The cast throws when the top activity is not a FragmentActivity.
            var activity = (FragmentActivity)Top;
            var type = typeof(MainApplication).Assembly.GetTypes().Single(x => x.Name == fragmentName && typeof(Fragment).IsAssignableFrom(x));
            // The type's simple name is the tag, so a fragment opened before is shown again, not
            // created a second time.
            if (activity.SupportFragmentManager.ResurfaceFragment(fragmentName))
                return;
            var fragment = (Fragment)Activator.CreateInstance(type);
            // An empty bundle, so a fragment that reads Arguments does not meet null.
            fragment.Arguments = new Android.OS.Bundle();
            if (fragment is DialogFragment dialog)
            {
                // A dialog goes over the screen: the other fragments are not hidden and it is not
                // put on the back stack.
                dialog.Show(activity.SupportFragmentManager, fragmentName);
                return;
            }
            var transaction = activity.SupportFragmentManager.BeginTransaction();
            // The list is copied before the transaction changes the fragments.
            foreach (var other in activity.SupportFragmentManager.Fragments.ToList())
                transaction.Hide(other);
            // On the back stack, so a later back removes the fragment and shows the hidden ones
            // again.
            transaction.Add(LivetimingMedleyReader.Droid.Resource.Id.fragment_container, fragment, fragmentName).AddToBackStack(fragmentName).Commit();
        }

        void PrintScreen()
        {
            // Example first line: == MainActivity "Results", with the title only when the action
            // bar has one.
            output.WriteLine($"== {Top?.GetType().Name}" + (Top is AndroidX.AppCompat.App.AppCompatActivity compat && compat.SupportActionBar?.Title is { } title ? $" \"{title}\"" : ""));
            if (Top?.OptionsMenu?.Items.Any(x => x.IsVisible) == true)
                output.WriteLine("menu: " + string.Join(" ", Top.OptionsMenu.Items.Where(x => x.IsVisible).Select(MenuText)));
            foreach (var root in Roots())
                Print(root, 0);
            if (phone.Dialog is { } dialog)
                output.WriteLine($"[dialog] {dialog}");
        }

        /// <summary>
        /// Example: action_filter[x]&lt;ic_filter&gt; for a checked, checkable item with an icon.
        /// </summary>
        static string MenuText(IMenuItem item) => AppResources.NameOf("Id", item.ItemId) + (item.IsCheckable ? (item.IsChecked ? "[x]" : "[ ]") : "")
            + (item is MenuItem { Icon: not 0 } withIcon ? $"<{AppResources.NameOf("Drawable", withIcon.Icon)}>" : "");

        /// <summary>
        /// A view is printed only when it has a resource name or a text; otherwise its children
        /// stay at its depth, so a layout with no id adds no indentation.
        /// </summary>
        void Print(View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var name = AppResources.NameOf("Id", view.Id);
            // CheckBox is tested before TextView, which it derives from, so a checkbox shows its
            // state.
            var text = view switch
            {
                CheckBox box => $"[{(box.Checked ? "x" : " ")}] {box.Text}",
                TextView textView => $"\"{textView.Text}\"" + (textView.TypefaceStyle == Android.Graphics.TypefaceStyle.Normal ? "" : $" ({textView.TypefaceStyle.ToString().ToLowerInvariant()})"),
                ImageView image when image.ImageResource != 0 => $"<{AppResources.NameOf("Drawable", image.ImageResource) ?? AppResources.NameOf("Mipmap", image.ImageResource)}>",
                Spinner spinner when spinner.Adapter != null => $"[{(spinner.SelectedItemPosition >= 0 && spinner.SelectedItemPosition < spinner.Adapter.Count ? spinner.Adapter.GetItem(spinner.SelectedItemPosition) : "")}] of {spinner.Adapter.Count}",
                SwipeRefreshLayout refresher when refresher.Refreshing => "(refreshing)",
                NavigationBarView bar => string.Join(" ", bar.Menu.Items.Select(x => AppResources.NameOf("Id", x.ItemId) + (x.ItemId == bar.SelectedItemId ? "*" : ""))),
                _ => null,
            };
            var indent = new string(' ', depth * 2);
            var shown = name != null || text != null;
            if (shown)
                output.WriteLine($"{indent}{name ?? view.GetType().Name}{(text == null ? "" : " " + text)}");
            var inner = shown ? depth + 1 : depth;
            switch (view)
            {
                case NavigationView navigation:
                    // The drawer's menu and views are printed only while its DrawerLayout is open.
                    if (navigation.Parent is not DrawerLayout { IsOpen: true })
                        return;
                    output.WriteLine($"{indent}  drawer: " + string.Join(" ", navigation.Menu.Items.Select(MenuText)));
                    foreach (var child in navigation.Children.ToList())
                        Print(child, inner);
                    return;
                case RecyclerView recycler:
                    foreach (var row in recycler.Rows())
                    {
                        // Rows are labelled with their position, the number the item command
                        // takes.
                        output.WriteLine($"{indent}  [{row.Position}]");
                        Print(row.ItemView, inner + 1);
                    }
                    return;
                case ExpandableListView expandable when expandable.Adapter != null:
                    for (var group = 0; group < expandable.Adapter.GroupCount; group++)
                    {
                        output.WriteLine($"{indent}  [{group}]");
                        // Group and child views are built anew from the adapter; only expanded
                        // groups list their children, labelled "G.C" as the item command takes
                        // them.
                        Print(expandable.Adapter.GetGroupView(group, expandable.IsGroupExpanded(group), null, expandable), inner + 1);
                        if (expandable.IsGroupExpanded(group))
                            for (var child = 0; child < expandable.Adapter.GetChildrenCount(group); child++)
                            {
                                output.WriteLine($"{indent}    [{group}.{child}]");
                                Print(expandable.Adapter.GetChildView(group, child, false, null, expandable), inner + 2);
                            }
                    }
                    return;
                case ViewGroup group:
                    foreach (var child in group.Children.ToList())
                        Print(child, inner);
                    return;
            }
        }
    }
}
