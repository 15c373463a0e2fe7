// Stand-in for Xamarin.Android's Android.Widget (Mono.Android): FrameLayout, TextView, EditText, ImageView
// and Toast. They are not drawn on the game's GL screen: text that a TextView or a Toast shows is printed on
// standard output, a line each.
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

		public ImageView(Context context) : base(context)
		{
		}

		public void SetImageBitmap(Android.Graphics.Bitmap bm)
		{
		}

		public void SetImageResource(int resId)
		{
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
