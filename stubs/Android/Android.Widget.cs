// Stand-in for Xamarin.Android's Android.Widget (Mono.Android): FrameLayout, TextView, EditText, ImageView
// and Toast. They are not drawn on the game's GL screen: text that a TextView or a Toast shows is printed on
// standard output, a line each, and a bitmap an ImageView is given is written to a PNG file whose path is printed.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
			{
			}
		}

		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public class TextView : View
	{
		public enum BufferType
		{
			Normal,
			Editable,
		}

		string text = "";

		public TextView(Context context) : base(context)
		{
		}

		public GravityFlags Gravity { get; set; }
		public float TextSize { get; set; }

		public string Text
		{
			get { return text; }
			set
			{
				if (value != text)
					Console.WriteLine("[text] " + value.Replace('\n', ' '));
				text = value;
			}
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get { return new Java.Lang.String(Text); }
			set { Text = value.ToString(); }
		}

		public int LineHeight
		{
			get { return (int)TextSize; }
		}

		public int LineCount
		{
			get { return Text.Split('\n').Length; }
		}

		public void SetText(string text, BufferType type)
		{
			Text = text;
		}

		public void SetText(Java.Lang.ICharSequence text, BufferType type)
		{
			Text = text.ToString();
		}

		public void SetText(int resid)
		{
			Text = context.GetString(resid);
		}

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			TextSize = size;
		}

		public void SetTextColor(Android.Graphics.Color color)
		{
		}

		public void SetShadowLayer(float radius, float dx, float dy, Android.Graphics.Color color)
		{
		}

		public void SetLineSpacing(float add, float mult)
		{
		}

		public void SetMaxLines(int maxLines)
		{
		}

		public void SetMinLines(int minLines)
		{
		}

		public void SetMaxWidth(int maxPixels)
		{
		}

		public void SetMinWidth(int minPixels)
		{
		}

		public void SetMaxHeight(int maxPixels)
		{
		}

		public void SetMinHeight(int minPixels)
		{
		}

		public void SetFilters(Android.Text.IInputFilter[] filters)
		{
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class ImageView : View
	{
		public sealed class ScaleType : Java.Lang.Object
		{
			public static ScaleType FitCenter { get; } = new ScaleType();
		}

		int resId;

		public ImageView(Context context) : base(context)
		{
		}

		// The file goes in $HOME/views: the run's own scratch folder (runs and tests set HOME), and not the
		// game's files folder ($HOME/Documents), as what the screen shows is no file of the game's. Files of
		// earlier runs are kept, as a player may still be using them (VELRORA_CAMERA_PNG).
		public void SetImageBitmap(Android.Graphics.Bitmap bm)
		{
			string dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "views");
			System.IO.Directory.CreateDirectory(dir);
			int n = 1;
			while (System.IO.File.Exists(System.IO.Path.Combine(dir, "image" + n + ".png")))
				n++;
			string file = System.IO.Path.Combine(dir, "image" + n + ".png");
			bm.WritePng(file);
			Console.WriteLine("[image] " + file);
		}

		public void SetImageResource(int resId)
		{
			this.resId = resId;
		}

		// An image button is called by its picture's name (the camera screen's "close").
		internal override string Label
		{
			get { return resId != 0 ? LayoutInflater.ResourceName(typeof(VelroRa.Resource.Drawable), resId) : base.Label; }
		}

		public void SetScaleType(ScaleType scaleType)
		{
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast { text = text };
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return MakeText(context, context.GetString(resId), duration);
		}

		public void Show()
		{
			Console.WriteLine("[toast] " + text);
		}

		public void Cancel()
		{
		}
	}
}
