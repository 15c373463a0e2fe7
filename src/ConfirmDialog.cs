/*
 * Shows a modal Android alert whose title, message and button labels are passed as resource ids,
 * and runs the caller's callbacks when a button is pressed. The constructor adds a second step to
 * each supplied callback that calls RemoveMDialog on Game1.instance when it exists. Initialize
 * builds and shows the dialog, and Dismiss closes it.
 */
using Android.App;
using Android.Content;
using Android.Widget;

namespace VelroRa
{
	public class ConfirmDialog : IMDialog
	{
		public delegate void DelegateFunc();
		private DelegateFunc onOK;
		private DelegateFunc onCancel;
		private int msgID_Title;
		private int msgID_Message;
		private int msgID_OK;
		private int msgID_Cancel;
		private bool noButton;

		private AlertDialog altdlg;


		public ConfirmDialog(int msgID_Title, int msgID_Message, int msgID_OK, int msgID_Cancel, DelegateFunc onok, DelegateFunc oncancel = null, bool nobutton = false)
		{
			noButton = nobutton;
			// With nobutton true, onOK stays null and Initialize adds no buttons. Because
			// SetCancelable(false) is set, only Dismiss closes such a dialog.
			if (noButton == false)
			{
				onOK += onok;
				onOK += ()=> { if (Game1.instance != null) { Game1.instance.RemoveMDialog(); } };
			}
			if (oncancel != null)
			{
				onCancel += oncancel;
				onCancel += () => { if (Game1.instance != null) { Game1.instance.RemoveMDialog(); } };
			}
			this.msgID_Title = msgID_Title;
			this.msgID_Message = msgID_Message;
			this.msgID_OK = msgID_OK;
			this.msgID_Cancel = msgID_Cancel;
		}

		public void Initialize(Activity act=null)
		{
			if (act == null)
			{
				act = Microsoft.Xna.Framework.Game.Activity;
			}
			AlertDialog.Builder altdlgBuilder = new AlertDialog.Builder(act);
			altdlgBuilder.SetTitle(msgID_Title);
			altdlgBuilder.SetMessage(msgID_Message);
			if (noButton == false)
			{
				altdlgBuilder.SetPositiveButton(msgID_OK, (s, a) => { onOK(); });
				// A Cancel button appears only when an oncancel handler was given to the
				// constructor.
				if (onCancel != null)
				{
					altdlgBuilder.SetNegativeButton(msgID_Cancel, (s, a) => { onCancel(); });
				}
			}
			altdlgBuilder.SetCancelable(false);
			altdlg = altdlgBuilder.Create();
			altdlg.Show();
		}

		public void Dismiss()
		{
			// altdlg is assigned only in Initialize, so Dismiss relies on Initialize having run
			// first.
			if (altdlg.IsShowing == true)
			{
				altdlg.Dismiss();
			}
		}
	}
}
