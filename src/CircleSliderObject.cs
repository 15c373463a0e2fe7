/*
 * Provides a circular control for three angles in degrees set through SetParams. Start and end are
 * drawn as a gray arc with red and green arrows, and offs as a black rotated pointer, with its
 * value and the start-to-end span printed as numbers. CheckDrag turns a drag into new values. On
 * the first call of a drag it decides whether the gesture adjusts the spread around the axis
 * (target 1 or 2) or rotates the axis itself (target 0), keeps that choice in dragTarget until a
 * release, and returns results through r1 and r2.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa{
	//--------------------------------
	//スライダークラス
	//--------------------------------
	public class CircleSliderObject {
		private Texture2D texStitch;
		private Texture2D texRAr;
		private Texture2D texLAr;
		private Rectangle rct;

		private int start;
		private int end;
		private int offs;

		private Vector2 debXY;	//デバッグ用
		private Vector2 savePos;
		/// <summary>
		/// -1 means no target is chosen yet; 0 rotates the axis, and 1 and 2 set the spread.
		/// </summary>
		private int dragTarget;
		
		private bool show;

		//コンストラクタ
		public CircleSliderObject(Texture2D stitch,Texture2D rar,Texture2D lar,Rectangle r,bool showFlag){
			texStitch = stitch;
			texRAr = rar;
			texLAr = lar;
			rct = r;
			start = 0;
			end = 0;
			offs=0;

			this.show = showFlag;

			ResetDragTarget();
		}

		//show変数操作
		public void Show(){show=true;}
		public void Hide(){show=false;}

		//ボタン情報操作
		public int X{
			get{return rct.X;} set{rct.X = value;}		
		}
		public int Y{
			get{return rct.Y;} set{rct.Y = value;}		
		}
		public int Width{
			get{return rct.Width;} set{rct.Width = value;}		
		}
		public int Height{
			get{return rct.Height;} set{rct.Height = value;}		
		}

		//パラメータセット
		public void ResetDragTarget(){dragTarget=-1;}
		public void SetParams(int s,int e,int o){start=s;end=e;offs=o;}

		//ドラッグ操作
		public bool CheckDrag(bool release,Vector2 pos1,Vector2 pos2,int dparam1,int dparam2,out int r1,out int r2){
			//引き数
			// release 前操作からリリースしていたかどうか
			// pos1 ドラッグした地点
			// pos2 現行のドラッグ位置
			// dparam1 1個めのパラメータ
			// dparam2 2個めのパラメータ
			// out r1 1個めのパラメータ
			// out r2 2個めのパラメータ

			bool ret=false;
			Utils u=Game1.instance.util;
		
			r1=dparam1;
			r2=dparam2;
		
			// ret becomes true only when the drag began inside the rectangle; otherwise r1 and r2
			// come back unchanged.
			if (u.CheckTouchRect(rct,pos1,1,1)>-1){
				ret=true;
		
				Vector3 v1,v2,v3,tmpV;
				double d;
				// big is the handle radius: half the width minus a third of iconPX.
				float big=(float)((rct.Width/2)-(Game1.instance.util.iconPX*1.0/3.0));
		
				v1.X=rct.X+(rct.Width/2);
				v1.Y=rct.Y+(rct.Height/2);

				if(dragTarget==-1){
					//左右基準線上にあがあったらそちらを優先
					v2.X=pos2.X-v1.X;
					v2.Y=pos2.Y-v1.Y;
					v2.Z=0;

					d=dparam2/180.0*Math.PI;
					// Angles map to points as (-sin, cos), so 0 degrees is straight below the
					// center and 90 is to its left.
					v3.X=(float)(-Math.Sin(d))*big;
					v3.Y=(float)(Math.Cos(d))*big;
					v3.Z=0;

					// The two handle points sit 15 degrees beyond each side of the spread; e.g.
					// axis 0 and spread 30 put them at 45 and -45 degrees.
					d=(dparam2+dparam1)/180.0*Math.PI+15/180.0*Math.PI;
					Vector3 v3d1;//起動1
					v3d1.X=(float)(-Math.Sin(d))*big;
					v3d1.Y=(float)(Math.Cos(d))*big;
					v3d1.Z=0;

					d=(dparam2-dparam1)/180.0*Math.PI-15/180.0*Math.PI;
					Vector3 v3d2;//起動2
					v3d2.X=(float)(-Math.Sin(d))*big;
					v3d2.Y=(float)(Math.Cos(d))*big;
					v3d2.Z=0;

					debXY.X=v3d1.X+v1.X;
					debXY.Y=v3d1.Y+v1.Y;

					//近いほうを判定する
					float len1=(v3d1-v2).Length();
					float len2=(v3d2-v2).Length();
		
					dragTarget=1;
					if(len1>len2){
						len1=len2;
						dragTarget=2;
					}
					// Switches to axis rotation when the nearer handle is more than iconPX away or
					// the touch lies inside 0.8 of the arc radius, but only if the touch is also
					// within big; otherwise the nearer handle stays the target.
					if(len1>(Game1.instance.util.iconPX) 
							||(v2.Length()<((152*rct.Width/192)/2f)*0.8f)){	//軸距離とドラッグ距離が離れていたら中央をチェック
						if(v2.Length()<big){
							dragTarget=0;
							savePos=pos1;
						}
					}
				}
	
				v2.X=pos2.X-v1.X;
				v2.Y=pos2.Y-v1.Y;
				v2.Z=0;
				if(dragTarget!=-1){
					if(dragTarget==1 || dragTarget==2){		//ターゲットが一つ目か二つ目なら
						d=dparam2/180.0*Math.PI;
						v3.X=(float)(-Math.Sin(d))*big;
						v3.Y=(float)(Math.Cos(d))*big;
						v3.Z=0;
		
						tmpV=Vector3.Cross(v2,v3);		//外積で左右判定
						// d is the 0 to 180 degree angle between the drag and the axis. When the
						// cross product's sign puts the drag on the far side for this handle, d
						// snaps to 0 or 180, and exactly 90 is left as is.
						d=Math.Acos(Vector3.Dot(v2,v3)/(v2.Length()*big));		//内積で角度算出
						if(dragTarget==1){		//左にドラッグしていて
							if(tmpV.Z>0){		//ドラッグの軸が左なら
								if(d>Math.PI/2){
									d=Math.PI;
								}else if(d<Math.PI/2){
									d=0;
								}//d=0~180ここまでで0,180に振り分けおわり
							}
						}
						if(dragTarget==2){		//右にドラッグしていて
							if(tmpV.Z<0){		//ドラッグの軸が右なら
								if(d>Math.PI/2){
									d=Math.PI;
								}else if(d<Math.PI/2){
									d=0;
								}
							}
						}
						dparam1=(int)(d*180/Math.PI);
						r1=dparam1;
					}
					if(dragTarget==0){		//中央をドラッグしてたら
						v3.X=savePos.X-v1.X;
						v3.Y=savePos.Y-v1.Y;
						v3.Z=0;
						v2.X=pos2.X-v1.X;
						v2.Y=pos2.Y-v1.Y;
						v2.Z=0;
						// savePos moves on every call, so each call adds only the angle swept
						// since the previous one, truncated to whole degrees.
						savePos=pos2;
		
						if(v3.X!=v2.X||v3.Y!=v2.Y){
							tmpV=Vector3.Cross(v3,v2);		//外積で左右判定
							d=Math.Acos(Vector3.Dot(v3,v2)/(v3.Length()*v2.Length()));		//内積で角度算出
							if(tmpV.Z<0){
								d=0-d;
							}
							dparam2+=(int)(d*180/Math.PI);
							// Wraps into -180..180; e.g. 170 plus 20 gives 190, which is stored as
							// -170.
							if(dparam2>180){
								dparam2-=360;
							}
							if(dparam2<-180){
								dparam2+=360;
							}
							r2=dparam2;
						}
					}
				}
			}
			// The reset comes after this call's update, so the release position still applies to
			// the current target.
			if(release){
				dragTarget=-1;
			}
			return ret;
		}

		public void Draw(SpriteBatch s){
			if (!show){return;}

			Utils u=Game1.instance.util;

			// The batch is ended so DrawArc can draw with the effect, and it is restarted
			// afterwards with Begin's default settings.
			s.End();//draw置過ぎるとおかしくなるから、worldいったんリセット

			float a0=start/180f*(float)Math.PI;
			float a1=end/180f*(float)Math.PI;
			// Raises end by full turns until it is not below start, so the arc always runs
			// forward; e.g. start 170 and end -170 give an arc from 170 to 190 degrees.
			while(a0>a1){
				a1+=(float)Math.PI*2;
			}

			Vector2 cpos;
			cpos.X=rct.X+(rct.Width/2);
			cpos.Y=rct.Y+(rct.Height/2);

			Game1.instance.util.DrawArc(s,Game1.instance.effect,
					cpos,((152*rct.Width/192)/2f),
					0.8f,
					a0,a1,
					Color.Black,Color.Gray);
			s.Begin();

			Vector2 orv;	//タイルの中心点
			// All three sprites use the stitch texture's center as their rotation origin and are
			// placed at the rectangle's center.
			orv.X=texStitch.Width/2;
			orv.Y=texStitch.Height/2;

			Rectangle r = rct;
			r.X+=rct.Width/2;
			r.Y+=rct.Height/2;

			s.Draw(texRAr,r,null,Color.Red,
					start/180f*(float)Math.PI,
					orv,SpriteEffects.None,0);
			s.Draw(texLAr,r,null,Color.Green,
					end/180f*(float)Math.PI,
					orv,SpriteEffects.None,0);
			s.Draw(texStitch,r,null,Color.Black,
					offs/180f*(float)Math.PI,
					orv,SpriteEffects.None,0);
			Vector2 tmpPos;
			string num=""+offs;
			tmpPos.X=u.PixtoDP(rct.X+(rct.Width/2)-(num.Length*u.marginPX));
			tmpPos.Y=u.PixtoDP(rct.Y+(rct.Height/2));
			// The offs number goes one margin below center when offs is at or beyond ±90 and three
			// margins above it otherwise; each digit shifts it one margin to the left.
			if(offs>=90||offs<=-90){
				tmpPos.Y+=u.marginDP;
			}else{
				tmpPos.Y-=u.marginDP*3;
			}
			Game1.instance.DrawSpriteNum(s,tmpPos,num
					,(int)u.marginDP*2,Color.Black);

			num=""+(Math.Abs(end-start));
			tmpPos.X=u.PixtoDP(rct.X+(rct.Width/2)-(num.Length*u.marginPX));
			tmpPos.Y=u.PixtoDP(rct.Y+(rct.Height));
			Game1.instance.DrawSpriteNum(s,tmpPos,num
					,(int)u.marginDP*2,Color.Black);
		}
	}
}
