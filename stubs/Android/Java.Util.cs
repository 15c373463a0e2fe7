// Stand-in for Xamarin.Android's Java.Util.Locale (Mono.Android): the default locale follows the machine's
// locale (.NET's current culture; English for the plain C/POSIX locale, as Java has it).
namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		string language;

		public static Locale Default
		{
			get
			{
				var culture = System.Globalization.CultureInfo.CurrentCulture;
				return new Locale { language = culture.Equals(System.Globalization.CultureInfo.InvariantCulture) ? "en" : culture.TwoLetterISOLanguageName };
			}
		}

		public static Locale Japanese { get; } = new Locale { language = "ja" };

		public string Language
		{
			get { return language; }
		}
	}
}
