/*
 * An icon that starts or stops screen recording when pressed. While recording, it shows as
 * selected and prints the elapsed minutes and seconds above itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 画面録画の開始・停止ボタン、録画中は経過時間を出す
	//================================================================
	internal class RecIcon: ActionIcon
	{
		//================================================================
		public RecIcon(): base("ui/btn_rec")
		{
			Action = Switch;
		}

		//================================================================
		void Switch()
		{
			if (Game1.instance.IsRecording()) { Game1.instance.StopRecording(); }
			else { Game1.instance.StartRecording(); }
		}

		//================================================================
		public override void Draw(SpriteBatch s)
		{
			// The selected state is synced from the recorder each frame, not stored.
			Selected = Game1.instance.IsRecording();
			base.Draw(s);
			if (Selected && isShow())
			{
				// The time is truncated to whole seconds; 125 seconds shows as "2:05", placed a
				// third of the icon's height above it.
				int sec = (int)Game1.instance.RecordingTime();
				Vector2 pos = new Vector2(X, Y - Height / 3f);
				Game1.instance.DrawSpriteStringPXWithShadow(s, pos, (sec / 60) + ":" + (sec % 60).ToString("00"), Height / 3f, Color.White, Color.Black, 2, true);
			}
		}
	}
}
