/*
 * A button whose size comes from the shared icon size in DP, the given scale and the texture's
 * aspect ratio, and which runs an optional callback when a tap lands inside it. The constructor
 * loads the texture and sets the size. Resize must be called again whenever the DP-to-pixel
 * conversion changes, and Close drops the callback. Contains both tests the hit and fires the
 * action, so a caller that only wants a hit test also triggers it. Subclasses override View,
 * RealHeight, Update and Draw3D to add an Android view or 3D content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 汎用的なアクションアイコン
	//================================================================
	public class ActionIcon: ButtonObject
	{
		protected float scale;//DPtoPixのスケール
		protected float aspectRatio;
		public Action Action { get; set; }
		public virtual Android.Views.View View
		{
			get { return null; }
		}
		public virtual int RealHeight
		{
			get { return Height; }//Viewの実際のサイズ
		}

		//================================================================
		public ActionIcon(string image, float scale = 1f, Action action = null)
		{
			var util = Game1.instance.util;
			Texture2D tex = Utils.ContentLoad<Texture2D>(image);
			// Width over height of the texture, e.g. a 128x64 image gives 2, so the icon is twice
			// as wide as it is tall.
			aspectRatio = (float)tex.Width / (float)tex.Height;
			Initialize(tex, true);//正方形でCenterCrop
			// Example: DPtoPix(iconDP) = 96, scale 0.75, ratio 2 gives Width (int)144 = 144 and
			// Height (int)72 = 72; fractions are truncated.
			Width = (int)(util.DPtoPix(util.iconDP) * scale * aspectRatio);
			Height = (int)(util.DPtoPix(util.iconDP) * scale);
			this.scale = scale;
			Action = action;
		}

		//================================================================
		public virtual void Close()
		{
			Action = null;
		}

		//================================================================
		public virtual void Resize()//DPtoPixが変わったら
		{
			var util = Game1.instance.util;
			Width = (int)(util.DPtoPix(util.iconDP) * scale * aspectRatio);
			Height = (int)(util.DPtoPix(util.iconDP) * scale);
		}

		//================================================================
		public virtual void SetPosition(int x, int y)
		{
			X = x;
			Y = y;
		}

		//================================================================
		public override bool Contains(Vector2 pos)
		{
			if(base.Contains(pos))
			{
				// The callback runs only when the base hit test passes, before true is returned to
				// the caller.
				if (Action != null) { Action(); }
				return true;
			}
			return false;
		}

		//================================================================
		/// <summary>
		/// 継承先で通信中のアニメーションやLoading的なものの管理をする
		//================================================================
		public virtual void Update(float dt)//継承先で通信中のアニメーションやLoading的なものの管理をする
		{
		}

		//================================================================
		public virtual void Draw3D()//描画前にやっとく
		{
		}
	}
}
