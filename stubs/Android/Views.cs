// Stand-in for Android.Views and Android.Widget: a tree of plain views inflated from the app's
// layout files, windows with their flags and colours, menus, animations, tabs and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum OverScrollMode { Always = 0, IfContentScrolls = 1, Never = 2 }
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2 }

    [Flags]
    public enum FocusSearchDirection { Up = 33, Down = 130 }

    [Flags]
    public enum WindowManagerFlags { LayoutNoLimits = 0x200, Fullscreen = 0x400, TranslucentStatus = 0x4000000, DrawsSystemBarBackgrounds = int.MinValue }

    [Flags]
    public enum SystemUiFlags { Visible = 0, LayoutStable = 0x100, LayoutFullscreen = 0x400, LightStatusBar = 0x2000 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        /// <summary>
        /// Starts as match_parent both ways here, where on Android a view has no layout parameters
        /// until it is given some or added to a parent.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-1, -1);
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public OverScrollMode OverScrollMode { get; set; }
        public Color? BackgroundColor { get; private set; }
        public event EventHandler Click;

        public View RootView => Parent == null ? this : Parent.RootView;
        /// <summary>
        /// Height is read from the layout parameters here, with match_parent or wrap_content taking
        /// the parent's height, where Android reports the height measured at layout, which is zero
        /// before it.
        /// </summary>
        public int Height => LayoutParameters.Height >= 0 ? LayoutParameters.Height : Parent?.Height ?? 0;
        public ViewTreeObserver ViewTreeObserver => ((Android.App.Activity)Context).Window.Observer;

        public void SetBackgroundColor(Color color) { BackgroundColor = color; }
        /// <summary>
        /// Does nothing here, where Android schedules a new layout pass.
        /// </summary>
        public void RequestLayout() { }
        /// <summary>
        /// Always answers true here, where Android answers whether the view actually took focus.
        /// </summary>
        public bool RequestFocus(FocusSearchDirection direction) => true;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Left = 0;
            outRect.Right = Phone.ScreenWidth;
            outRect.Top = Phone.StatusBarHeight;
            outRect.Bottom = Phone.ScreenHeight - Phone.NavigationBarHeight - Phone.KeyboardHeight;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public IEnumerable<View> All() => new[] { this }.Concat((this as ViewGroup)?.Children.SelectMany(c => c.All()) ?? Enumerable.Empty<View>());
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public readonly List<View> Children = new List<View>();

        /// <summary>
        /// A child that already has a parent is moved here without leaving its old parent's list,
        /// where Android throws IllegalStateException.
        /// </summary>
        public void AddView(View child) { child.Parent = this; Children.Add(child); }
        public void RemoveView(View child) { child.Parent = null; Children.Remove(child); }

        public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Add(listener);

        internal void DispatchOnGlobalLayout() { foreach (var l in _listeners.ToList()) l.OnGlobalLayout(); }

        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        readonly Context _context;

        LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(XDocument.Load(Phone.ResourceFile(resource)).Root);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement e)
        {
            var name = e.Name.LocalName.Split('.').Last();
            // Tags outside this list throw InvalidOperationException here, where Android throws
            // InflateException. The three layout kinds become one plain group that arranges
            // nothing.
            View view = name switch
            {
                "WebView" => new Android.Webkit.WebView(_context),
                "Toolbar" => new Android.Support.V7.Widget.Toolbar(_context),
                "FragmentTabHost" => new Android.Support.V4.App.FragmentTabHost(_context),
                "TabWidget" => new Android.Widget.TabWidget(_context),
                "TextView" => new Android.Widget.TextView(_context) { Text = (string)e.Attribute(A + "text") },
                "ImageView" => new Android.Widget.ImageView(_context),
                "ProgressBar" => new Android.Widget.ProgressBar(_context),
                "FrameLayout" or "LinearLayout" or "RelativeLayout" => new ViewGroup(_context),
                _ => throw new InvalidOperationException("Binary XML file: Error inflating class " + e.Name.LocalName)
            };
            var id = (string)e.Attribute(A + "id");
            if (id != null) view.Id = Phone.ResourceId(id);
            view.Visibility = (string)e.Attribute(A + "visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            view.LayoutParameters = new ViewGroup.LayoutParams(Size((string)e.Attribute(A + "layout_width")), Size((string)e.Attribute(A + "layout_height")));
            var color = (string)e.Attribute(A + "textColor") ?? (string)e.Attribute(A + "tint");
            if (color != null && view is Android.Widget.TextView text) text.SetTextColor(Color.ParseColor(color));
            if (color != null && view is Android.Widget.ImageView image) image.SetColorFilter(Color.ParseColor(color));
            foreach (var child in e.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }

        static int Size(string value)
        {
            if (value == null || value == "match_parent" || value == "fill_parent") return -1;
            if (value == "wrap_content") return -2;
            // Dimensions in dp are truncated here, where Android rounds them to the nearest pixel.
            return value.EndsWith("dp") ? (int)(float.Parse(value[..^2]) * Phone.Density) : int.Parse(value.TrimEnd('p', 'x'));
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.Density = Phone.Density;
            outMetrics.WidthPixels = Phone.ScreenWidth;
            outMetrics.HeightPixels = Phone.ScreenHeight;
        }

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            GetRealMetrics(outMetrics);
            outMetrics.HeightPixels -= Phone.NavigationBarHeight;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -1) { }
    }

    public class Window : Java.Lang.Object, IWindowManager
    {
        readonly ViewGroup _content;

        internal Window(Context context)
        {
            var decor = new ViewGroup(context) { LayoutParameters = new ViewGroup.LayoutParams(Phone.ScreenWidth, Phone.ScreenHeight) };
            decor.AddView(_content = new ViewGroup(context) { Id = Android.Resource.Id.Content });
            decor.AddView(new View(context) { Id = Android.Resource.Id.NavigationBarBackground, LayoutParameters = new ViewGroup.LayoutParams(-1, Phone.NavigationBarHeight) });
            DecorView = decor;
        }

        public View DecorView { get; }
        public WindowManagerFlags Flags { get; private set; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public Color? StatusBarColor { get; private set; }
        public Color? NavigationBarColor { get; private set; }
        public Display DefaultDisplay { get; } = new Display();
        internal readonly ViewTreeObserver Observer = new ViewTreeObserver();

        public void AddFlags(WindowManagerFlags flags) { Flags |= flags; }
        public void ClearFlags(WindowManagerFlags flags) { Flags &= ~flags; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { Flags = (Flags & ~mask) | (flags & mask); }
        public void SetStatusBarColor(Color color) { StatusBarColor = color; }
        public void SetNavigationBarColor(Color color) { NavigationBarColor = color; }

        internal void SetContent(View view)
        {
            foreach (var child in _content.Children.ToList()) _content.RemoveView(child);
            _content.AddView(view);
        }
    }

    public interface IMenu
    {
        void Clear();
        IMenuItem Add(string title);
    }

    public interface IMenuItem
    {
        IMenuItem SetIcon(Drawable icon);
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    public interface IMenuItemOnMenuItemClickListener : IJavaObject
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    internal class Menu : IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
        public void Clear() => Items.Clear();
        public IMenuItem Add(string title) { var item = new MenuItem { Title = title }; Items.Add(item); return item; }
    }

    internal class MenuItem : IMenuItem
    {
        public string Title;
        public Drawable Icon;
        public IMenuItemOnMenuItemClickListener Listener;
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        /// <summary>
        /// Ignored here, where Android uses it to place the item in the app bar or in the overflow
        /// menu.
        /// </summary>
        public void SetShowAsAction(ShowAsAction actionEnum) { }
        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener) { Listener = listener; return this; }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        internal string Name;
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            var file = Phone.ResourceFile(id);
            // The file is only parsed here, and the animation keeps nothing but its file name,
            // where Android builds the animation that the file describes.
            XDocument.Load(file);
            return new Animation { Name = System.IO.Path.GetFileNameWithoutExtension(file) };
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public Color? TextColor { get; private set; }

        public void SetText(string text, BufferType type) { Text = text; }
        public void SetTextColor(Color color) { TextColor = color; }

        public enum BufferType { Normal = 0 }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }
        public Color? ColorFilter { get; private set; }

        public void SetImageDrawable(Drawable drawable) { Drawable = drawable; }
        public void SetColorFilter(Color color) { ColorFilter = color; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class TabWidget : ViewGroup
    {
        public TabWidget(Context context) : base(context) { }

        public int TabCount => Children.Count;
        public View GetChildAt(int index) => Children[index];
    }

    public class TabHost : ViewGroup
    {
        readonly List<TabSpec> _specs = new List<TabSpec>();
        int _current = -1;

        public TabHost(Context context) : base(context) { }

        public event EventHandler<TabChangeEventArgs> TabChanged;

        public TabWidget TabWidget => All().OfType<TabWidget>().First();

        public int CurrentTab
        {
            get => _current;
            set
            {
                if (value == _current || value < 0 || value >= _specs.Count) return;
                var old = _current;
                _current = value;
                OnTabChanging(old, value);
                TabChanged?.Invoke(this, new TabChangeEventArgs { TabId = _specs[value].Tag });
            }
        }

        public TabSpec NewTabSpec(string tag) => new TabSpec { Tag = tag };

        protected void AddSpec(TabSpec spec)
        {
            _specs.Add(spec);
            TabWidget.AddView(spec.Indicator);
            if (_current == -1) CurrentTab = 0;
        }

        protected virtual void OnTabChanging(int oldTab, int newTab) { }

        public class TabSpec
        {
            public string Tag { get; internal set; }
            internal View Indicator;
            public TabSpec SetIndicator(View view) { Indicator = view; return this; }
        }

        public class TabChangeEventArgs : EventArgs
        {
            public string TabId { get; internal set; }
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;
        Toast(string text) { _text = text; }

        /// <summary>
        /// The context and duration are ignored here, and Show prints the text instead of
        /// displaying it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Print("toast", _text);
    }
}
