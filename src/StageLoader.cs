/*
 * Draws a loading overlay on top of the running stage, controlled by a bit mask of DispFlag
 * values. Start records the mask and resets the counters. Cancel ends the overlay either at once
 * or, with BlackScreen set, by starting a fade-out. Update advances the spinner, the elapsed time
 * and the tip cycling, and the final Draw phase paints the veil, the splash image and an
 * eight-square spinner. Update and Draw do nothing unless started or finishing is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    public class StageLoader : StageBase
    {
        /// <summary>
        /// These are bit values: callers OR them together and pass the int to Start, so DrawLoader
        /// | DrawTips is 5.
        /// </summary>
        public enum DispFlag{
            DoNothing = 0,
            DrawLoader = 1,
            BlackScreen = 2,
            DrawTips = 4,
            HalfTransParent = 8,
            Title = 16,
        }
        /// <summary>
        /// Together with cPosY this lists the eight cells around the centre of a 3x3 grid,
        /// clockwise from top-left: (-1,-1), (0,-1), (1,-1), (1,0), (1,1), (0,1), (-1,1), (-1,0).
        /// </summary>
        private int[] cPosX = new int[]{
            -1,0,1,
            1,1,0,
            -1,-1
        };
        private int[] cPosY = new int[]{
            -1,-1,-1,
            0,1,1,
            1,0
        };
        /// <summary>
        /// Seconds a BlackScreen load must run before it can be cancelled, and also the length of
        /// the fade-out measured by finishCount.
        /// </summary>
        const float cancelTime = 0.2f;
        private int dispFlag = 0;
        private int[] tipsList = new int[]{ Resource.String.Tips1,Resource.String.Tips2,Resource.String.Tips3,Resource.String.Tips4 };
        private int tipsNo = 0;
        private bool started;
        private bool finishing;
        private Texture2D blackTex;
        private int rotCount;
        private float count;
        public float time{
            get{ return count;}
        }
        private float finishCount;
        private int loaderUsage = 0;
        private Texture2D titleTex;
        private bool canCancel;
        public StageLoader()
        {
            started = false;
            // A 1x1 white pixel that Draw stretches and tints through its color argument, for both
            // the veil and the spinner squares.
            blackTex = new Texture2D(Game1.instance.GraphicsDevice,1,1);
            blackTex.SetData<Color>(new Color[]{Color.White});
            titleTex = Utils.ContentLoad<Texture2D>("Title/splash");
            canCancel = true;
        }
        public override void Initialize()
        {
        }
        public override void MenuSelected(MenuObject menu)
        {
        }
        /// <summary>
        /// Ignored while a load is already running. BlackScreen blocks Cancel until Update has
        /// counted past cancelTime, and every other mask can be cancelled at once.
        /// </summary>
        public void Start(int df,StageBase drawStage = null,int usage = 0)
        {
            if(started) return;
            started = true;
            finishing = false;
            dispFlag = df;
            rotCount = 0;
            count = 0;
            loaderUsage = usage;
            if((dispFlag & (int)DispFlag.DrawTips) != 0){
                Game1.instance.util.TipsWindow(tipsList[tipsNo]);
            }
            if((dispFlag & (int)DispFlag.BlackScreen) != 0){
                canCancel = false;
            }else{
                canCancel = true;
            }
        }
        /// <summary>
        /// Only a caller passing the same usage value that Start received can end the load. Without
        /// BlackScreen the overlay disappears on the next frame. With it, finishing keeps Update
        /// and Draw running the fade after started is cleared.
        /// </summary>
        public void Cancel(int usage = 0)
        {
            if(!started) return;
            if(!canCancel) return;
            if(finishing) return;
            if(loaderUsage != usage) return;
            if((dispFlag & (int)DispFlag.DrawTips) != 0){
                Game1.instance.util.TipsWindow(0);
            }
            if((dispFlag & (int)DispFlag.BlackScreen) != 0){
                finishing = true;
                finishCount = 0f;
            }
            started = false;
        }
        public override void Update(GameTime gameTime)
        {
            if(!started && !finishing) return;
            Vector2 pos;
            float timer = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if(finishing){
                // finishCount is advanced in Draw, not here, so the fade ends on the first Update
                // after it passes cancelTime.
                if(finishCount > cancelTime){
                    finishing = false;
                    started = false;
                    return;
                }
                if(finishCount < 0f) finishCount = 0f;
            }
            // Spinner angle in degrees, moving 10 per Update and wrapping at 360, so its speed
            // follows the update rate.
            rotCount = (rotCount + 10)%360;
            if(started){
                count += timer;
                if((dispFlag & (int)DispFlag.BlackScreen) != 0 && count > cancelTime){
                    canCancel = true;
                }
            }
            if(started && (dispFlag & (int)DispFlag.DrawTips) != 0 && Game1.instance.touchStatus.TapStat(out pos ) ){
                tipsNo = (tipsNo + 1) % tipsList.Length;
                Game1.instance.util.TipsWindow(tipsList[tipsNo]);
            }
        }
        public override void Draw(int phase)
        {
            if(!started && !finishing) return;
            SpriteBatch spriteBatch;
            int alpha;
            Rectangle dst,cdst;
            Color color;
            Vector2 cpos;
            if(phase == 0){
                //PreDraw
            }else if(phase == 1){
                //BGDraw
            }else{
                // Grows by 0.03 per final-phase Draw call rather than by elapsed time, so it
                // passes 0.2 after seven such calls.
                if(finishing) finishCount += 0.03f;
                spriteBatch = Game1.instance.spriteBatch;
                alpha = 255;
                if((dispFlag & ((int)DispFlag.BlackScreen | (int)DispFlag.HalfTransParent)) != 0){
                    alpha = ((dispFlag & (int)DispFlag.BlackScreen) != 0) ? 255 : 200;
                    spriteBatch.Begin(SpriteSortMode.Deferred,BlendState.AlphaBlend);
                    dst.X = Game1.instance.GraphicsDevice.Viewport.X;
                    dst.Y = Game1.instance.GraphicsDevice.Viewport.Y;
                    dst.Width = Game1.instance.GraphicsDevice.Viewport.Width;
                    dst.Height = Game1.instance.GraphicsDevice.Viewport.Height;
                    if(finishing){
                        // Linear fade from the base alpha: at finishCount 0.09 a black screen gets
                        // 255 * 0.11 / 0.2 = 140.
                        alpha = (int)((float)alpha * (cancelTime - finishCount)/cancelTime);
                        if(alpha > 255) alpha = 255;
                        if(alpha < 0) alpha = 0;
                    }
                    color = new Color((byte)0,0,0,alpha);
                    spriteBatch.Draw(blackTex,dst,color);
                    spriteBatch.End();
                }
                spriteBatch.Begin();
                if((dispFlag & (int)DispFlag.Title) != 0){
                    Game1.instance.GraphicsDevice.Clear(Color.White);
                    cdst.X = 0;
                    cdst.Width = Game1.instance.GraphicsDevice.Viewport.Width;
                    cdst.Height = (int)((float)titleTex.Height * (float)Game1.instance.GraphicsDevice.Viewport.Width / (float)titleTex.Width);
                    cdst.Y = (Game1.instance.GraphicsDevice.Viewport.Height/2) - (cdst.Height/2);
                    spriteBatch.Draw(titleTex,cdst,Color.White);
                }
                if((dispFlag & (int)DispFlag.DrawLoader) != 0){
                    bool reverse = true;
                    color = Color.White;
                    cpos = new Vector2(Game1.instance.GraphicsDevice.Viewport.Width / 2,Game1.instance.GraphicsDevice.Viewport.Height / 2);
                    if((dispFlag & (int)DispFlag.Title) != 0) reverse = false;
                    // The spinner sits at three quarters of the viewport height. Each cell is one
                    // grid step (a thirtieth of the width) with a 1 pixel gap on every side.
                    cpos.Y *= 1.5f;
                    Rectangle cpxDest;
                    int gridWidth = Game1.instance.GraphicsDevice.Viewport.Width / 30;
                    for(int n=0;n<8;n++){
                        cpxDest.X = cPosX[n] * gridWidth - gridWidth/2 + 1 + (int)cpos.X;
                        cpxDest.Y = cPosY[n] * gridWidth - gridWidth/2 + 1 + (int)cpos.Y;
                        cpxDest.Width = gridWidth - 2;
                        cpxDest.Height = gridWidth - 2;
                        // r is how many degrees cell n lies behind the spinner angle, wrapped into
                        // 0..359 and capped at 270. Brightness falls from 255 at r = 0 to 0 at
                        // 270. With rotCount 90, cell 2 gets c = 255 and cell 3 (r = 45) gets 212.
                        // Without Title the shades are inverted.
                        int r = n*45 - rotCount;
                        if(r < 0){
                            r += 360;
                        }
                        if(r > 270) r = 270;
                        byte c = (byte)(255 * (270-r)/270);
                        if(reverse) c = (byte)(255 - c);
                        color.R = color.G = color.B = c;
                        color.A = (byte)alpha;
                        spriteBatch.Draw(blackTex,cpxDest,null,color);
                    }
                }
                spriteBatch.End();
            }
        }
    }
}
