/*
 * Implements a tappable icon button. Initialize stores the texture and rectangle, and the string
 * overload converts dp values to pixels first. Update polls the game's touch status each frame and
 * reports a tap inside the rectangle, while Draw picks a normal, disabled or selected texture plus
 * an optional background. pushedCount is a shared countdown: Contains, Update or pushed set it,
 * and Update (and Draw, until Update has passed its tap check) subtract deltaTime from it. While
 * it is positive, Draw shifts the icon by half a margin to show a press.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Android.Util;

namespace VelroRa{
	//--------------------------------
	//ボタンクラス
	//--------------------------------sample. pushed(0, true); Update();
	public class ButtonObject {
		private bool enable = true;
		private Texture2D tex;
		private Texture2D tex_disable;
		private Texture2D tex_selected;
		private Texture2D tex_bg;
		protected Rectangle buttonRect;

		private bool show;
		private bool selected;
		private Color iconColor,bgColor;
		private Color selectedColor;
		private Color disabledColor;
		private Color selectedBgColor;

		//押下時間滞留プロパティ
		private float pushedCount;
		/// <summary>
		/// False after Initialize and set true the first time Update gets past its tap check;
		/// nothing in this class clears it again, so from then on only Update counts pushedCount
		/// down and Draw leaves it alone.
		/// </summary>
		private bool decCount;

		//押下時アニメーション
		private bool pushedAnimation;   //true:アニメーションスタート flase:ドーン
		private int pushedAnimCount;    //アニメーション用

		//アイコンの表示をずらす
		private int iconDispOffsetX;
		private int iconDispOffsetY;

		/// <summary>
		/// Resets the colors, the press counter and the icon offset, but leaves enable, selected
		/// and the disabled, selected and background textures as they were, so re-initializing a
		/// reused button keeps those.
		/// </summary>
		public void Initialize(Texture2D tex,bool showFlag=true){
			this.tex = tex;
			this.show = showFlag;
			selectedColor = Color.Orange;
			disabledColor = Color.Gray;
			iconColor = Color.White;
			bgColor = Color.Transparent;

			// Copied from bgColor at this point, so it starts Transparent; later changes made
			// through BgColor do not carry over to it.
			selectedBgColor = bgColor;

			pushedCount=0;
			decCount = false;
			iconDispOffsetX=0;iconDispOffsetY=0;
		}
		public void Initialize(Texture2D tex,Rectangle r,bool showFlag=true){
			this.buttonRect=r;
			Initialize(tex,showFlag);
		}
		/// <summary>
		/// Each of the four dp values passes through DPtoPix and is truncated to int before
		/// becoming the pixel rectangle.
		/// </summary>
		public void Initialize(string imgName,float dp_x,float dp_y,float dp_width,float dp_height,bool showFlag=true){
			Utils u=Game1.instance.util;

			tex = Utils.ContentLoad<Texture2D>(imgName);

			Rectangle r = new Rectangle((int)u.DPtoPix(dp_x), (int)u.DPtoPix(dp_y),
					(int)u.DPtoPix(dp_width), (int)u.DPtoPix(dp_height));

			Initialize(tex,r,showFlag);
		}

		//show変数操作
		public void Show(){show=true;}
		public void Hide(){show=false;}
		public bool isShow(){return show;}

		//enable変数操作
		public bool Enable{
			get {return enable;} set {enable = value;}
		}
		//selected変数操作
		public bool Selected{
			get{return selected;} set{selected = value;}
		}
		public Color SelectedColor{
			get{return selectedColor;} set{selectedColor = value;}
		}
		public Color IconColor{
			get{return iconColor;} set{iconColor = value;}
		}
		public Color BgColor{
			get{return bgColor;} set{bgColor = value;}
		}
		public Color SelectedBgColor{
			get{return selectedBgColor;} set{selectedBgColor = value;}
		}
		public Color DisabledColor{
			get{return disabledColor;} set{disabledColor = value;}
		}

		//ボタン情報操作
		public int X{
			get{return buttonRect.X;} set{buttonRect.X = value;}		
		}
		public int Y{
			get{return buttonRect.Y;} set{buttonRect.Y = value;}		
		}
		public int Width{
			get{return buttonRect.Width;} set{buttonRect.Width = value;}		
		}
		public int Height{
			get{return buttonRect.Height;} set{buttonRect.Height = value;}		
		}

		//別テクスチャの指定（ボタンが押されるとテクスチャを切り替える時に使う）
		public void SetTexture(Texture2D tex){
			this.tex = tex;
		}
		//非アクティブ時に表示するテクスチャを指定
		public void SetDisableTexture(Texture2D tex){
			tex_disable = tex;
		}
		public void SetDisableTexture(string imgName){
			tex_disable = Utils.ContentLoad<Texture2D>(imgName);
		}
		//選択時に表示するテクスチャを指定
		public void SetSelectedTexture(Texture2D tex){
			tex_selected = tex;
		}
		public void SetSelectedTexture(string imgName){
			tex_selected = Utils.ContentLoad<Texture2D>(imgName);
		}
		//背景に表示するテクスチャを指定
		public void SetBGTexture(Texture2D tex){
			tex_bg = tex;
		}
		public void SetIconDispOffset(int x,int y){iconDispOffsetX=x;iconDispOffsetY=y;}

		//指定座標がボタン内にあればtrue
		public virtual bool Contains(Vector2 pos){
			if (show&&enable&&buttonRect.Contains(pos)){
				// 0.001 is cleared by the first decrement with any deltaTime above 0.001, so a hit
				// alone gives about one frame of pressed offset.
				pushedCount=0.001f;
				return true;
			}
			return false;
		}
		//押下カウントを指定秒reset
		public void pushed(float time=0.1f,bool anim=false){
			// time is in the same units as Game1.instance.deltaTime; e.g. the default 0.1 with a
			// deltaTime of 0.02 keeps the pressed offset for five decrements.
			pushedCount=time;
			pushedAnimation=anim;
			pushedAnimCount=0;
		}

		public virtual bool Update(){
			if (show&&enable){
				if(pushedAnimation){
					pushedAnimCount=1-pushedAnimCount;
				}
				//タップボタン処理
				Vector2 pos;
				// A tap inside the rectangle returns true at once, skipping both the decCount
				// update and this call's countdown.
				if (Game1.instance.touchStatus.TapStat(out pos)) {
					if(Contains(pos)){
						pushedCount=0.001f;
						return true;
					}
				}
			}

			decCount=true;
			// Clamped at zero so Draw's pushedCount > 0 test ends exactly when the time runs out.
			if (pushedCount>0){
				pushedCount-=Game1.instance.deltaTime;
				if(pushedCount<0){
					pushedCount=0;
				}
			}
			return false;
		}
		public virtual void Draw(SpriteBatch s){
			if (show &&tex!=null ){
				// The selected texture is checked last, so a selected button shows tex_selected
				// even while disabled.
				Texture2D texSelected=tex;
				if (!enable && tex_disable!=null){
					texSelected=tex_disable;
				}
				if (selected && tex_selected!=null){
					texSelected=tex_selected;
				}
				if (pushedCount>0){
					Rectangle r=buttonRect;
					r.X+=(int)(Game1.instance.util.marginPX/2) +iconDispOffsetX;
					r.Y+=(int)(Game1.instance.util.marginPX/2) +iconDispOffsetY;
					if (bgColor!=Color.Transparent){
						// The background image gets only the half-margin shift, while the white
						// fallback is drawn at r and so also takes the icon offset.
						if (tex_bg!=null){
							Rectangle r2=buttonRect;
							r2.X+=(int)(Game1.instance.util.marginPX/2);
							r2.Y+=(int)(Game1.instance.util.marginPX/2);
							s.Draw(tex_bg,r2,bgColor);
						}else{
							s.Draw(Game1.instance.whiteTex,r,bgColor);
						}
					}
					s.Draw(texSelected,r,(selected?selectedColor:iconColor));
				}else{
					Rectangle dispRect=buttonRect;
					dispRect.X+=iconDispOffsetX;
					dispRect.Y+=iconDispOffsetY;
					// Without tex_disable, a disabled button draws no background and instead tints
					// the normal texture with DisabledColor.
					if (!enable){
						if(tex_disable!=null){
							if (bgColor!=Color.Transparent){
								if (tex_bg!=null){
									s.Draw(tex_bg,buttonRect,bgColor);
								}else{
									s.Draw(Game1.instance.whiteTex,buttonRect,bgColor);
								}
							}
							s.Draw(tex_disable,dispRect,Color.White);
						}else{
							s.Draw(tex,dispRect,DisabledColor);
						}
					}else{
						// The selected background is drawn first, so a non-transparent bgColor is
						// painted over it.
						if (selected && selectedBgColor!=Color.Transparent){
							s.Draw(Game1.instance.whiteTex,buttonRect,selectedBgColor);
						}
						if (bgColor!=Color.Transparent){
							if (tex_bg!=null){
								s.Draw(tex_bg,buttonRect,bgColor);
							}else{
								s.Draw(Game1.instance.whiteTex,buttonRect,bgColor);
							}
						}
						s.Draw(texSelected,dispRect,(selected?selectedColor:iconColor));
					}
				}
			}
			
			if(!decCount){
				if(pushedAnimation){
					pushedAnimCount=1-pushedAnimCount;
				}
				if (pushedCount>0){
					pushedCount-=Game1.instance.deltaTime;	//AnimationCounterはUpdate時にしか時間減少しないから、こうしないと時間が経過しない
					if(pushedCount<0){
						pushedCount=0;
					}
				}
			}
		}
	}
}
