// Part of the Android stand-in: the app's resources as the phone would load them. The host hands in the
// app's Resources folder and its Resource class; layouts and menus are read from their XML files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace Android
{
    public static class AppResources
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        static readonly Dictionary<(string Kind, int Id), string> names = new Dictionary<(string, int), string>();
        static readonly Dictionary<(string Kind, string Name), int> ids = new Dictionary<(string, string), int>();
        static readonly Dictionary<string, Type> viewTypes = typeof(View).Assembly.GetTypes()
            .Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract)
            .GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.First());

        public static string Folder { get; private set; }

        /// <summary>
        /// The manifest's attribute (an android: one unless the name is "package").
        /// </summary>
        public static string Manifest(string name) =>
            (string)XElement.Load(Path.Combine(Folder, "AndroidManifest.xml")).Attribute(name == "package" ? name : AndroidNs + name);

        /// <summary>
        /// Reads the ids of the app's Resource class (its nested classes of const int) and where its files are.
        /// </summary>
        public static void Load(string folder, Type resourceClass)
        {
            Folder = folder;
            foreach (var kind in resourceClass.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(x => x.IsLiteral))
                {
                    var id = (int)field.GetRawConstantValue();
                    names[(kind.Name, id)] = field.Name;
                    ids[(kind.Name, field.Name)] = id;
                }
        }

        public static string NameOf(string kind, int id) => names.TryGetValue((kind, id), out var name) ? name : null;

        public static int IdOf(string kind, string name) => ids.TryGetValue((kind, name), out var id) ? id : 0;

        static XElement Read(string folder, string kind, int id)
        {
            var name = NameOf(kind, id) ?? throw new ArgumentException($"No {kind} resource {id}");
            return XElement.Load(Path.Combine(Folder, folder, name + ".xml"));
        }

        static int Reference(string value, string kind) => value == null ? 0 : IdOf(kind, value.Substring(value.IndexOf('/') + 1));

        public static View InflateLayout(Context context, int layout) => Build(context, Read("layout", "Layout", layout));

        static View Build(Context context, XElement element)
        {
            // Unlike Android's inflater, which throws for an unknown view class, this gives a
            // ViewGroup or View depending on whether the element has children.
            var typeName = element.Name.LocalName.Split('.').Last();
            if (!viewTypes.TryGetValue(typeName, out var type))
                type = element.HasElements ? typeof(ViewGroup) : typeof(View);
            var view = (View)Activator.CreateInstance(type, context);
            view.Id = Reference((string)element.Attribute(AndroidNs + "id"), "Id");
            if (Enum.TryParse<ViewStates>((string)element.Attribute(AndroidNs + "visibility"), true, out var visibility))
                view.Visibility = visibility;
            if (element.Attribute(AndroidNs + "background") is { } background)
                view.Background = Drawable(Reference(background.Value, "Drawable"));
            if (view is Widget.TextView textView && element.Attribute(AndroidNs + "text") is { } text)
                textView.Text = text.Value;
            if (view is IHasMenu hasMenu && element.Attribute(AppNs + "menu") is { } menu)
                InflateMenu(context, Reference(menu.Value, "Menu"), hasMenu.Menu);
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Build(context, child));
            return view;
        }

        /// <summary>
        /// A drawable: an animation-list file gives an AnimationDrawable.
        /// </summary>
        static Graphics.Drawables.Drawable Drawable(int id)
        {
            var file = Path.Combine(Folder, "drawable", NameOf("Drawable", id) + ".xml");
            return File.Exists(file) && XElement.Load(file).Name.LocalName == "animation-list"
                ? new Graphics.Drawables.AnimationDrawable()
                : new Graphics.Drawables.Drawable();
        }

        public static void InflateMenu(Context context, int menuRes, IMenu menu)
        {
            foreach (var item in Read("menu", "Menu", menuRes).Elements("item"))
            {
                var actionViewClass = (string)item.Attribute(AppNs + "actionViewClass");
                menu.Items.Add(new MenuItem
                {
                    ItemId = Reference((string)item.Attribute(AndroidNs + "id"), "Id"),
                    TitleFormatted = (string)item.Attribute(AndroidNs + "title"),
                    IsCheckable = (bool?)item.Attribute(AndroidNs + "checkable") ?? false,
                    ActionView = actionViewClass == null ? null : (View)Activator.CreateInstance(viewTypes[actionViewClass], context),
                });
            }
        }

        public static string[] StringArray(int id) =>
            XElement.Load(Path.Combine(Folder, "values", "arrays.xml")).Elements("string-array")
                .Single(x => (string)x.Attribute("name") == NameOf("Array", id)).Elements("item").Select(x => x.Value).ToArray();

        public static int Color(int id)
        {
            var value = XElement.Load(Path.Combine(Folder, "values", "colors.xml")).Elements("color")
                .Single(x => (string)x.Attribute("name") == NameOf("Color", id)).Value.TrimStart('#');
            // For #RRGGBB an opaque FF alpha is added, as Android does. The short #RGB and #ARGB
            // forms that Android also accepts are not expanded here.
            return unchecked((int)Convert.ToUInt32(value.Length == 6 ? "FF" + value : value, 16));
        }

        public static string String(int id) =>
            XElement.Load(Path.Combine(Folder, "values", "strings.xml")).Elements("string")
                .Single(x => (string)x.Attribute("name") == NameOf("String", id)).Value;
    }

    /// <summary>
    /// A view that holds a menu read from its layout's app:menu.
    /// </summary>
    public interface IHasMenu
    {
        IMenu Menu { get; }
    }
}
