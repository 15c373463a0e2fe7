// Stand-in for Xamarin.Android's Android.Views (Mono.Android): the view tree (not drawn on the game's GL
// screen), LayoutInflater building views from Resources/layout/*.xml beside the program, and the display,
// the phone's portrait screen. A view with a click listener that a resumed activity shows
// is pressed by its number, as a dialog's buttons are (Android.App.Activity).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public interface IViewParent : Android.Runtime.IJavaObject
	{
	}

	public class View : Java.Lang.Object
	{
		public interface IOnClickListener : Android.Runtime.IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnSystemUiVisibilityChangeListener : Android.Runtime.IJavaObject
		{
			void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
		}

		protected Context context;

		public View(Context context)
		{
			this.context = context;
		}

		public int Id { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewStates Visibility { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public Android.Graphics.Drawables.Drawable Background { get; set; }
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public int ScrollY { get; set; }

		public View RootView
		{
			get { return Parent == null ? this : ((View)Parent).RootView; }
		}

		public int Width
		{
			// Width is the layout parameters' width when that is zero or more, else the parent's
			// width, else 480; Android's Width is instead the size the last layout pass gave, and
			// 0 before any layout.
			get { return LayoutParameters != null && LayoutParameters.Width >= 0 ? LayoutParameters.Width : Parent != null ? ((View)Parent).Width : WindowManager.ScreenWidth; }
		}

		public int Height
		{
			get { return LayoutParameters != null && LayoutParameters.Height >= 0 ? LayoutParameters.Height : Parent != null ? ((View)Parent).Height : WindowManager.ScreenHeight; }
		}

		public float GetX()
		{
			var margin = LayoutParameters as ViewGroup.MarginLayoutParams;
			return (margin == null ? 0 : margin.LeftMargin) + TranslationX;
		}

		public float GetY()
		{
			var margin = LayoutParameters as ViewGroup.MarginLayoutParams;
			return (margin == null ? 0 : margin.TopMargin) + TranslationY;
		}

		internal virtual View FindViewById(int id)
		{
			return Id == id ? this : null;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		/// <summary>
		/// The body is empty, where Android's Measure works out the view's size and calls
		/// OnMeasure.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
		}

		// Views are not drawn: nothing calls OnDraw.
		protected virtual void OnDraw(Android.Graphics.Canvas canvas)
		{
		}

		public void PostInvalidate()
		{
		}

		public void SetBackgroundColor(Android.Graphics.Color color)
		{
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public void SetScrollContainer(bool isScrollContainer)
		{
		}

		IOnClickListener onClick;

		public void SetOnClickListener(IOnClickListener l)
		{
			onClick = l;
		}

		// The shown views with click listeners, in the tree from this one.
		internal virtual void FindClickable(List<View> found)
		{
			if (onClick != null && Visibility == ViewStates.Visible)
				found.Add(this);
		}

		// What the numbered line calls the view.
		internal virtual string Label
		{
			get { return GetType().Name; }
		}

		internal void PerformClick()
		{
			onClick.OnClick(this);
		}

		public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l)
		{
		}
	}

	public class ViewGroup : View, IViewParent
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;

			public int Width;
			public int Height;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}
		}

		public class MarginLayoutParams : LayoutParams
		{
			public int LeftMargin, TopMargin, RightMargin, BottomMargin;

			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}

		List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		// The game's own view (MonoGame's GL view on Android) is no Android view here: the game shows in
		// MonoGame's own SDL window, so adding it (null, as no such service exists) adds nothing to the tree.
		public void AddView(View child)
		{
			if (child == null)
			{
				Android.App.ActivityHost.OnGameViewAdded();
				return;
			}
			// Nothing checks whether the child already has a parent, where Android's AddView
			// throws IllegalStateException for such a child.
			child.Parent = this;
			children.Add(child);
		}

		public void AddView(View child, LayoutParams @params)
		{
			child.LayoutParameters = @params;
			AddView(child);
		}

		public void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public void RemoveAllViews()
		{
			foreach (var child in children)
				child.Parent = null;
			children.Clear();
		}

		public void SetClipChildren(bool clipChildren)
		{
		}

		internal override void FindClickable(List<View> found)
		{
			if (Visibility != ViewStates.Visible)
				return;
			base.FindClickable(found);
			foreach (var child in children)
				child.FindClickable(found);
		}

		internal override View FindViewById(int id)
		{
			if (Id == id)
				return this;
			foreach (var child in children)
			{
				var found = child.FindViewById(id);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		Context context;

		internal LayoutInflater(Context context)
		{
			this.context = context;
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			string name = ResourceName(typeof(VelroRa.Resource.Layout), resource);
			var xml = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml"));
			View view = Build(xml.Root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		View Build(XElement element)
		{
			string className = element.Name.LocalName;
			Type type = Type.GetType(className.Contains(".") ? className : "Android.Widget." + className) ?? Type.GetType("Android.Views." + className);
			// Only the id attribute is read; sizes, text and the element's other attributes are
			// left unset, where Android's inflater applies them.
			var view = (View)Activator.CreateInstance(type, context);
			var id = (string)element.Attribute(XName.Get("id", "http://schemas.android.com/apk/res/android"));
			if (id != null)
				view.Id = (int)typeof(VelroRa.Resource.Id).GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Build(child));
			return view;
		}

		internal static string ResourceName(Type resourceClass, int id)
		{
			foreach (var f in resourceClass.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if ((int)f.GetValue(null) == id)
					return f.Name;
			}
			throw new KeyNotFoundException(resourceClass.Name + " resource ID #0x" + id.ToString("x"));
		}
	}

	public interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	// The window service: its display is the phone's screen, portrait 480x800, from the first call on (the game reads
	// it in Game1's constructor, before MonoGame's window has the phone's size); the game's window is made that size.
	class WindowManager : Java.Lang.Object, IWindowManager
	{
		internal const int ScreenWidth = 480, ScreenHeight = 800;

		public Display DefaultDisplay
		{
			get { return new Display(); }
		}
	}

	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation
		{
			// The rotation is fixed upright here, where Android's Rotation follows how the device
			// is turned.
			get { return SurfaceOrientation.Rotation0; }
		}

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = WindowManager.ScreenWidth;
			outMetrics.HeightPixels = WindowManager.ScreenHeight;
		}

		public void GetRealMetrics(DisplayMetrics outMetrics)
		{
			GetMetrics(outMetrics);
		}

		public void GetSize(Android.Graphics.Point outSize)
		{
			outSize.X = WindowManager.ScreenWidth;
			outSize.Y = WindowManager.ScreenHeight;
		}
	}

	[Flags]
	public enum GravityFlags
	{
		CenterVertical = 0x10,
		CenterHorizontal = 0x01,
		Center = 0x11,
		Right = 0x05,
	}

	[Flags]
	public enum StatusBarVisibility
	{
	}

	[Flags]
	public enum SystemUiFlags
	{
		LowProfile = 0x1,
		HideNavigation = 0x2,
		Immersive = 0x800,
		ImmersiveSticky = 0x1000,
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
	}
}
