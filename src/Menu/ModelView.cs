/*
 * A submenu panel that draws a slowly rotating 3D character model in a screen rectangle over a
 * rounded background, with a shape-count label and an optional configuration button. The window
 * size comes from the constructor, and Align places it at the top left or bottom right of the
 * screen, optionally stacked against another submenu's rectangle. Draw runs three passes: a sprite
 * batch with a custom blend state for the background, a direct 3D pass into a viewport matching
 * the window, and a second sprite batch for the label and the button. Activate sets Enable, which
 * gates input and drawing but not Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 3Dを表示したい時用
	//================================================================
	class ModelView : ISubMenu
	{
		Vector3 cameraPosition = new Vector3(-10, -30, 20);

		Rectangle window;
		Matrix view;
		Matrix projection;
		Viewport viewport;

		float angle;
		public bool Enable = true;

		ActionIcon confButton;

		BlendState subtract;
		RasterizerState clip;


		ALIGN align;//方向 絶対指定なのであとで外側で補正

		public Color BGColor = new Color(96, 96, 96, 0);//background alpha=0で表示なし
		public CharacterBase Model;//draw外で値が変わらなければ毎回アニメーションが始まってしまう

		//================================================================
		public ModelView(ALIGN align, int width, int height, CharacterBase model = null, Action conf = null)
		{
			this.align = align;
			window.Width = width;
			window.Height = height;
			Model = model;
			// The custom effect is set only here, so a model assigned to Model later does not
			// receive it.
			if (Model != null) { Model.SetCustomEffect(Game1.instance.effect.EffectRoundEdge); }//Ambientだけ変えたいけどめんどくさい

			if (conf != null) { confButton = new ActionIcon("ui/emm_load", 0.75f, conf); }

			//3D
			Vector3 targetPos = model != null ? model.GetPosition() : Vector3.Zero;
			// The camera aims 10 units above the model's position, with Z as up.
			targetPos.Z += 10f;
			view = Matrix.CreateLookAt(cameraPosition, targetPos, Vector3.UnitZ);
			// The projection uses an aspect ratio of 1 whatever the window's size.
			projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi / 3f, 1f, 1f, 100f);
			viewport = new Viewport(window);

			//clip
			subtract = new BlendState();
			// Result color = destination color x (1 - source color), result alpha = destination
			// alpha x source alpha; with BGColor (96, 96, 96, 0) the color under the window is
			// multiplied by about 0.62 and its alpha becomes 0.
			subtract.AlphaSourceBlend = Blend.Zero;
			subtract.AlphaDestinationBlend = Blend.SourceAlpha;
			subtract.ColorSourceBlend = Blend.Zero;
			subtract.ColorDestinationBlend = Blend.InverseSourceColor;

			clip = new RasterizerState();
			clip.ScissorTestEnable = true;
		}

		//================================================================
		public void Close()
		{
		}

		//================================================================
		public Rectangle GetWindowRect()
		{
			return window;
		}

		//================================================================
		public void Activate(bool tf)
		{
			Enable = tf;
		}

		//================================================================
		public void Align(ISubMenu attach = null)
		{
			var util = Game1.instance.util;

			//align
			switch (align)
			{
				case ALIGN.TOP_LEFT://手前横
					// Two margins from the left; vertically two margins below the attached
					// rectangle, or two margins from the top when there is none.
					window.X = (int)util.marginPX * 2;
					if (attach != null)
					{
						var attachRect = attach.GetWindowRect();
						window.Y = (int)(attachRect.Y + attachRect.Height + util.marginPX * 2);
					}
					else { window.Y = (int)util.marginPX * 2; }
					break;

				default://奥横
					// Right edge two margins from the screen's right, bottom two margins above the
					// attached rectangle's top or the screen bottom; e.g. screen width 1080,
					// margin 8, width 300 gives X 764.
					window.X = (int)(util.screenWidthPX - util.marginPX * 2 - window.Width);
					window.Y = (int)((attach!=null ? attach.GetWindowRect().Y : util.screenHeightPX) - util.marginPX *2 - window.Height);
					break;
			}

			// The viewport follows the window so the model is drawn in the same rectangle as the
			// background.
			viewport.X = window.X;
			viewport.Y = window.Y;
			viewport.Width = window.Width;
			viewport.Height = window.Height;

			if (confButton != null)
			{
				confButton.Resize();
				// The button sits in the window's top-right corner.
				confButton.SetPosition(window.X + window.Width - confButton.Width, window.Y);
			}
		}

		//================================================================
		public bool Contain(Vector2 screenPos)
		{
			if (Enable)
			{
				if (confButton!=null && confButton.Contains(screenPos)) { return true; }
				if (window.Contains(screenPos)) { return true; }
			}
			return false;
		}

		//================================================================
		public bool Drag(Vector2 pos, Vector2 vec)
		{
			// Drags inside the window are consumed but otherwise unused.
			if(Enable && window.Contains(pos))
			{
				return true;
			}

			return false;
		}

		//================================================================
		public void Update(float dt)
		{
			// Turns a quarter circle per second and wraps to stay near -π..π: 0.9π plus 0.2π
			// becomes 1.1π, then -0.9π.
			angle += MathHelper.Pi*0.5f*dt;
			if (angle > MathHelper.Pi) { angle -= MathHelper.Pi * 2; }
		}

		//================================================================
		public void Draw()
		{
			if (Enable)
			{
				var util = Game1.instance.util;
				var sb = Game1.instance.spriteBatch;

				sb.Begin(SpriteSortMode.Immediate, subtract, null, null, null, null);

				//Main Icon
				Game1.instance.util.DrawCornerRect(sb, window, BGColor, 511);

				sb.End();

				//model
				if (Model != null)
				{
					Game1.instance.effect.World = Matrix.Identity;

					var graphicsDevice = Game1.instance.GraphicsDevice;
					var lastView = graphicsDevice.Viewport;
					graphicsDevice.Viewport = viewport;
					// Only depth and stencil are cleared, so the background already drawn under
					// the viewport stays visible.
					graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1f, 0);
					Matrix rotation = Matrix.CreateRotationZ(angle);
					Model.DrawDirect(rotation);
					// Restoring the earlier viewport lets the second sprite pass cover the whole
					// screen.
					graphicsDevice.Viewport = lastView;

				}

				sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

				//status
				if (Model != null)
				{
					var shapeStatus = Model.GetParts().shapeStatusTotal;
					// The label is a third of the icon size tall and sits half a margin in from
					// the window's bottom-left corner.
					float stsStrH = util.iconPX / 3f;
					string strs = "N:" + shapeStatus.numberBox + " S:" + shapeStatus.numberSurface;
					Vector2 pos;
					pos.X = window.X + util.marginPX / 2;
					pos.Y = window.Y + window.Height - stsStrH - util.marginPX / 2;
					Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, strs, stsStrH, Color.White, Color.Black, 2, true);
				}

				//button
				if (confButton!=null) { confButton.Draw(sb); }

				sb.End();
			}
		}
	}
}
