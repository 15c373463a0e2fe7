// Stand-in for Xamarin.Android's Android.Text (Mono.Android): Html.FromHtml (markup taken out, <br> as a
// line break) and the input filters the game gives its text fields.
namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence
	{
	}

	public interface IInputFilter : Android.Runtime.IJavaObject
	{
		Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		int max;

		public InputFilterLengthFilter(int max)
		{
			this.max = max;
		}

		public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			int keep = max - (dest.ToString().Length - (dend - dstart));
			if (keep >= end - start)
				return null;
			// The cut can split a surrogate pair, which Android's LengthFilter avoids by keeping
			// one char fewer.
			return new Java.Lang.String(source.ToString().Substring(start, System.Math.Max(keep, 0)));
		}
	}

	public enum FromHtmlOptions
	{
		SeparatorLineBreakBlockquote = 0x20,
	}

	public static class Html
	{
		class Spanned : Java.Lang.Object, ISpanned
		{
			internal string text;

			public override string ToString()
			{
				return text;
			}
		}

		public static ISpanned FromHtml(string source)
		{
			string text = System.Text.RegularExpressions.Regex.Replace(source, "<br\\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");
			return new Spanned { text = System.Net.WebUtility.HtmlDecode(text) };
		}

		public static ISpanned FromHtml(string source, FromHtmlOptions flags)
		{
			return FromHtml(source);
		}
	}
}

namespace Android.Text.Format
{
	public static class DateFormat
	{
	}
}
