/*
 * An empty stage: Initialize sets a CornflowerBlue background, and Draw ends the loading overlay
 * in the pre-draw phase and clears the screen in the background phase.
 */
using Microsoft.Xna.Framework;

namespace VelroRa
{
    class StageTest: StageBase
    {
        public StageTest()
        {
        }
        public override void Initialize()
        {
            backgroundColor = Color.CornflowerBlue;
        }
        public override void MenuSelected(MenuObject menu)
        {
        }
        public override void Update(GameTime gameTime)
        {
        }
        public override void Draw(int phase)
        {
            // Cancel is called with usage 0, so it ends only a load that was started with the
            // default usage.
            if(phase == 0){
                //PreDraw
                Game1.instance.stageLoader.Cancel();
            }else if(phase == 1){
                //BGDraw
                Game1.instance.GraphicsDevice.Clear(backgroundColor);
            }else{
                //Draw
            }
        }
    }
}
