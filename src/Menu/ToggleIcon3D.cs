/*
 * A ToggleIcon whose face is a rotating 3D model drawn into a viewport that follows the button's
 * rectangle. Resize and SetPosition keep the viewport's size and origin in step with the button,
 * and Update advances the rotation by a quarter circle per second. Draw3D is meant to run before
 * the sprite pass: it sets the shared effect's view and projection, switches the device viewport,
 * clears depth and stencil, draws the model, and restores the previous viewport.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.Menu
{
	//================================================================
	class ToggleIcon3D : ToggleIcon
	{
		Matrix view;
		Matrix projection;
		Viewport viewport;

		float angle;
		public CharacterBase Model;//draw外で値が変わらなければ毎回アニメーションが始まってしまう

		//================================================================
		public ToggleIcon3D(int index, CharacterBase model, Texture2D selectedBG, float scale = 1f, IndexAction action = null): base(index, "EditMenu/btn", selectedBG, scale, action)
		{
			Model = model;
			Vector3 pos = model != null ? model.GetPosition() : Vector3.Zero;
			pos.Z += 10;
			// The camera sits at (-10, -40, 20) looking 10 units above the model, with Z as up.
			view = Matrix.CreateLookAt(new Vector3(-10, -40, 20), pos, Vector3.UnitZ);
			projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi/3f, 1f, 1f, 100f);
			// The viewport starts from buttonRect; later size or position changes reach it only
			// through Resize and SetPosition.
			viewport = new Viewport(buttonRect);
		}

		//================================================================
		public override void Resize()
		{
			base.Resize();
			viewport.Width = Width;
			viewport.Height = Height;
		}

		//================================================================
		public override void SetPosition(int x, int y)
		{
			base.SetPosition(x, y);
			viewport.X = x;
			viewport.Y = y;
		}

		//================================================================
		public override void Update(float dt)
		{
			base.Update(dt);
			angle += MathHelper.Pi * 0.5f * dt;
			if (angle > MathHelper.Pi) { angle -= MathHelper.Pi * 2; }
		}

		//================================================================
		public override void Draw3D()
		{
			if (Model != null)
			{
				var effect = Game1.instance.effect;
				// The shared effect gets this icon's matrices on each call, since any other user
				// of the effect may have left its own there.
				effect.View = view;
				effect.Projection = projection;

				var graphicsDevice = Game1.instance.GraphicsDevice;
				var lastView = graphicsDevice.Viewport;
				graphicsDevice.Viewport = viewport;
				// Only depth and stencil are cleared, so the button graphics under the viewport
				// are kept.
				graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1f, 0);
				Matrix rotation = Matrix.CreateRotationZ(angle);

				Model.DrawDirect(rotation);

				// The previous viewport is restored so the 2D drawing that follows is not confined
				// to this icon.
				graphicsDevice.Viewport = lastView;
			}
		}
	}
}
