/*
 * Decides once whether standalone mode is limited by comparing today's UTC date, packed as year *
 * 10000 + month * 100 + day, with a fixed cutoff; the notice dialog is shown once, and only while
 * the mode is not limited.
 */
using System;

namespace VelroRa
{
	class StandaloneMode
	{
		protected static bool setLimit = false;
		protected static bool limit = true;
		protected static bool dialog = false;
		public static bool Limit()
		{
			if (!setLimit)
			{

				var dt = System.TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now);
				int value = dt.Year * 10000 + dt.Month * 100 + dt.Day;
				if (value < 20190101)
				{
					limit = false;
				}
				else
				{
					dialog = true;
				}
				setLimit = true;
			}
			return limit;
		}

		public static void Dialog()
		{
			if (!dialog && !Limit())
			{
				dialog = true;
				Game1.instance.SetMDialog(new ConfirmDialog(Resource.String.standalone_title, Resource.String.standalone_message, Resource.String.close, 0, () => { }, null, false));
			}
		}
	}
}
