/*
 * Draws a square check box with sides of iconPX. Its on or off image follows a flag that Tap flips
 * when a point inside the box is hit while it is shown, and an optional label is drawn to its
 * right, with a label texture taking precedence over label text.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa{
	public class CheckBoxObject {
		private Texture2D tex_on;
		private Texture2D tex_off;
		private Texture2D tex_label;		
		private Rectangle buttonRect;
		private string str_label;
		private Color color;
		private bool hankaku=true;
		
		private bool show;
		private bool check;

		//初期化
		public void Initialize(Texture2D tex_on,Texture2D tex_off,
				Point pos,
				Texture2D tex_label,string str_label=null,bool hankaku=true,bool showFlag=true){
			Utils u=Game1.instance.util;

			this.tex_on=tex_on;
			this.tex_off=tex_off;
			this.tex_label=tex_label;
			this.str_label=str_label;
			this.hankaku=hankaku;

			buttonRect.Width=buttonRect.Height=(int)u.iconPX;
			buttonRect.Location=pos;
			this.show = showFlag;
			color=Color.White;
		}
		
		//checked変数へのアクセス用メソッド
		public bool Checked{
			get{return check;} set{check = value;}
		}
		
		//ボタン情報操作
		public int X{
			get{return buttonRect.X;} set{buttonRect.X = value;}		
		}
		public int Y{
			get{return buttonRect.Y;} set{buttonRect.Y = value;}
		}
		public int Right{
			get{return buttonRect.Right;}
		}
		public int Bottom{
			get{return buttonRect.Bottom;}
		}

		//show変数操作
		public void Show(){show=true;}
		public void Hide(){show=false;}

		//ラベルを設定
		public void SetLabel(Texture2D tex_label){
			this.tex_label=tex_label;
		}
		//文字を設定
		public void SetLabel(string str_label){
			this.str_label=str_label;
		}
		//色指定
		public void SetColor(Color c){
			color=c;
		}

		//座標からタップ判定
		public bool Tap(int x,int y){
			// There is no enabled state here: any hit while shown toggles check and returns true.
			if (show&&buttonRect.Contains(x,y)){
				check=!check;
				return true;
			}
			return false;
		}
		public bool Tap(Point pos){return Tap(pos.X,pos.Y);}
		public bool Tap(Vector2 pos){return Tap((int)pos.X,(int)pos.Y);}

		public void Draw(SpriteBatch s){
			if(!show){return;}	//表示しないなら何もしない
			Utils u=Game1.instance.util;

			if (check){
				if (tex_on!=null){
					s.Draw(tex_on,buttonRect,color);
				}
			}else{
				if (tex_off!=null){
					s.Draw(tex_off,buttonRect,color);
				}
			}
			// The label texture gets a height of two margins, sits one margin right of the box and
			// is vertically centered on it; it is drawn in white rather than the set color.
			if(tex_label!=null){
				int w=(int)(u.marginPX*2);
				u.DrawTextureH(s,tex_label,Color.White,
						buttonRect.Right+(int)u.marginPX,buttonRect.Y+(buttonRect.Height-w)/2,
						w,0);
			}else if(str_label!=null){
				// Each line is iconPX/2 high and the whole block is centered on the box; e.g. with
				// iconPX 64 and two lines, size is 32 and drawing starts at the box's top.
				string[] str = str_label.Split(new char[]{'\n'});
				int size=(int)(u.iconPX/2);
				Vector2 pos;
				pos.X=buttonRect.Right+(int)u.marginPX;
				pos.Y=buttonRect.Y+(buttonRect.Height-size*str.Length)/2;
				for(int i=0;i<str.Length;i++){
					Game1.instance.DrawSpriteStringPXWithShadow(s,pos,
							str[i],size,color,Color.Black,2,hankaku);
					pos.Y+=size;
				}
			}
		}
	}
}
