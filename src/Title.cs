/*
 * Shows a full-screen splash image and, after a short delay, turns a tap into a request to change
 * game state. Update counts its own calls and checks for a tap only after 30 of them. It does not
 * switch state itself; it only writes the request to Game1.instance.gameStateSignal.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace VelroRa
{
	public class Title : Microsoft.Xna.Framework.DrawableGameComponent
	{
		ContentManager content;
		SpriteBatch spriteBatch;
		Texture2D texTitle;
		int count;

		public Title( Game gm ) : base( gm )
		{
			// A separate ContentManager rooted at Content/Title means "splash" is loaded from that
			// folder.
			content = new ContentManager( gm.Services );
			content.RootDirectory = "Content/Title";
			count = 0;
		}

		protected override void LoadContent()
		{
			texTitle = content.Load<Texture2D>( "splash" );
			spriteBatch = new SpriteBatch( GraphicsDevice );
		}

		protected override void UnloadContent()
		{
		}

		public override void Update( GameTime gameTime )
		{
			count++;
			Vector2 tapPos;
			// Because of the short-circuit, TapStat is not called during the first 30 updates, so
			// early taps are never consumed.
			if( count > 30 && Game1.instance.touchStatus.TapStat( out tapPos ) )
			{
				Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageEditModel;
			}
			base.Update( gameTime );
		}

		public override void Draw( GameTime gameTime )
		{
			GraphicsDevice.Clear( Color.CornflowerBlue );
			spriteBatch.Begin();
			// Stretches the image to the viewport without keeping its aspect ratio.
			spriteBatch.Draw( texTitle, new Rectangle( 0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height ), Color.White );
			spriteBatch.End();
			base.Draw( gameTime );
		}
	}
}
