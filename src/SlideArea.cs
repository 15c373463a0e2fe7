/*
 * Lays out a list of buttons inside a clipped screen rectangle and lets the user scroll through
 * them by swiping, with inertia, and pick one by tapping. Buttons are added either stacked along
 * the scroll axis (AddButtonX, AddButtonY) or at fixed content positions (AddButton). Every add
 * grows the content extent in width and height and calls CalcPos, which turns the scroll offset
 * into on-screen button positions. Update runs each frame: TapProc handles selection, and DragProc
 * turns swipes into a decaying velocity and clamps the offset. Draw clips to dispRect and adds
 * scroll indicators. Initialize must run before any other member, since it creates the button
 * lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Android.App;
using Java.IO;

namespace VelroRa
{
    public class SlideArea
    {
        public Rectangle dispRect;

        /// <summary>
        /// Scroll position in pixels: how far the content is shifted left or up from dispRect's
        /// origin. DragProc keeps it between 0 and the content size minus the view size.
        /// </summary>
        protected float dispOffsetX;
        protected float dispOffsetY;

        /// <summary>
        /// Per-frame scroll velocity. DragProc adds it to the offset and DecayFloat shrinks it
        /// until it reaches zero.
        /// </summary>
        protected float dispOffsetVectX;
        protected float dispOffsetVectY;

        protected bool scrollXFlag;
        protected bool scrollYFlag;

        /// <summary>
        /// Parallel lists: index i in btns, returnValues and coins describes one button. originPos
        /// is filled only by AddButton, and CalcPos reads it only when holdPos is true.
        /// </summary>
        protected List<ButtonObject> btns;
        protected List<int> returnValues;
        protected List<int> coins;
        protected List<Vector2> originPos;        

        /// <summary>
        /// Index into btns of the selected button, or -1 when nothing is selected.
        /// </summary>
        protected int selectedBtn;

        /// <summary>
        /// Content extent in pixels. Each Add method grows it, and it is used for the scroll
        /// limits, for centering and for the indicator size.
        /// </summary>
        public int width;
        public int height;
        public int btnMargin;
        /// <summary>
        /// Scissor testing must be enabled in the rasterizer state, or the ScissorRectangle set in
        /// Draw would not clip the buttons.
        /// </summary>
        protected RasterizerState clipRasterizerState;

        protected bool selEnable;
        protected bool display;
        /// <summary>
        /// When true, buttons are placed at their recorded originPos. When false, they are stacked
        /// one after another along the enabled scroll axes.
        /// </summary>
        protected bool holdPos;

        public SlideArea()
        {
            clipRasterizerState = new RasterizerState();
            clipRasterizerState.ScissorTestEnable = true;
        }

        /// <summary>
        /// Resets all lists, the selection, the content size and the scroll state. btnMargin is
        /// twice the shared pixel margin.
        /// </summary>
        public void Initialize(Rectangle dRect,bool scroll_x,bool scroll_y)
        {
            scrollXFlag = scroll_x;
            scrollYFlag = scroll_y;

            dispRect = dRect;           

            btns = new List<ButtonObject>();
            returnValues = new List<int>();
            coins = new List<int>();
            originPos = new List<Vector2>();

            selectedBtn = -1;

            width = 0;
            height = 0;
            dispOffsetVectX = 0;
            dispOffsetVectY = 0;
            dispOffsetX = 0;
            dispOffsetY = 0;

            selEnable = true;
            display = true;
            
            var util = Game1.instance.util;

            btnMargin = (int)util.marginPX*2;            
        }

        public void Show(bool tf)
        {
            display = tf;
        }

        public void Clear()
        {
            selectedBtn = -1;
            for(int i=0;i<btns.Count;i++)
            {
                btns[i].Selected = false;
            }
            // Returns to absolute layout only if AddButton has recorded origins, then places the
            // buttons again.
            holdPos = originPos.Count > 0;
            CalcPos();
        }

        /// <summary>
        /// Appends a button to the right of the content. The width grows by the button width plus a
        /// margin between buttons; for example, two 100px buttons with a 20px margin give a width
        /// of 220. The height keeps the tallest button plus one margin. With movePos the view
        /// scrolls so that the new button starts at the left edge.
        /// </summary>
        public void AddButtonX(ButtonObject btn,int rtValue,bool movePos=false,int coin=0)
        {
            if (movePos)
            {
                dispOffsetX = width;               
            }
            btn.X += width + btnMargin;
            btns.Add(btn);
            returnValues.Add(rtValue);
            coins.Add(coin);
            if(width>0)
            {
                width += btnMargin;
            }
            width += btn.Width;
            if(height<btn.Height+btnMargin)
            {
                height = btn.Height+btnMargin;
            }
            CalcPos();
        }

        /// <summary>
        /// Appends a button below the content. Unlike AddButtonX, every button, the first included,
        /// adds its height plus a margin, so two 50px buttons with a 20px margin give a height of
        /// 140. The width keeps the widest button plus one margin.
        /// </summary>
        public void AddButtonY(ButtonObject btn, int rtValue, bool movePos = false, int coin = 0)
        {
            if (movePos)
            {
                dispOffsetY = height;
            }
            btn.Y += height + btnMargin;
            btns.Add(btn);
            returnValues.Add(rtValue);
            coins.Add(coin);
            height += btn.Height + btnMargin;
            if (width < btn.Width+btnMargin)
            {
                width = btn.Width+btnMargin;
            }
            CalcPos();
        }

        /// <summary>
        /// Treats the button's current X/Y as a position within the content and switches the area
        /// to absolute layout. The content extent grows to cover the button's right and bottom
        /// edges plus a margin. With movePos the view scrolls to the button's position.
        /// </summary>
        public void AddButton(ButtonObject btn,int rtValue,bool movePos=false,int coin=0)
        {
            holdPos = true;
            if(movePos)
            {
                dispOffsetX = btn.X;
                dispOffsetY = btn.Y;
            }

            var pos = new Vector2(btn.X,btn.Y);
            btns.Add(btn);
            returnValues.Add(rtValue);
            coins.Add(coin);
            originPos.Add(pos);
            if(width<btn.X+btn.Width+btnMargin)
            {
                width = btn.X + btn.Width+btnMargin;
            }
            if(height<btn.Y+btn.Height+btnMargin)
            {
                height = btn.Y + btn.Height+btnMargin;
            }
            CalcPos();
        }

        /// <summary>
        /// Returns null with rtValue -1 when nothing is selected. Otherwise it returns the button
        /// and the value the button was added with.
        /// </summary>
        public ButtonObject GetSelectedButton(out int rtValue)
        {
            rtValue = -1;
            if (selectedBtn==-1)
            {
                return null;
            }
            rtValue = returnValues[selectedBtn];
            return btns[selectedBtn];
        }

        /// <summary>
        /// n must be a valid index into the button list. Every other button is deselected first.
        /// </summary>
        public void SetSelectedButton(int n)
        {
            for (int i = 0; i < btns.Count; i++)
            {
                btns[i].Selected = false;
            }
            btns[n].Selected = true;
            selectedBtn = n;
        }

        /// <summary>
        /// Screen position is the dispRect origin minus the scroll offset, plus either the recorded
        /// origin or the running total of the earlier buttons' sizes and margins. In stacked mode
        /// the running total grows only along the enabled scroll axes, so a list that scrolls only
        /// in X keeps every button at the same Y.
        /// </summary>
        public void CalcPos()
        {
            int offsetX = -(int)dispOffsetX;
            int offsetY = -(int)dispOffsetY;
            for (int i = 0; i < btns.Count; i++)
            {
                if(holdPos)
                {
                    btns[i].X = dispRect.X + offsetX + (int)originPos[i].X;
                    btns[i].Y = dispRect.Y + offsetY + (int)originPos[i].Y;
                }
                else
                {
                    btns[i].X = dispRect.X + offsetX;
                    btns[i].Y = dispRect.Y + offsetY;
                    if (scrollXFlag)
                    {
                        offsetX += btns[i].Width + btnMargin;
                    }
                    if (scrollYFlag)
                    {
                        offsetY += btns[i].Height + btnMargin;
                    }
                }
            } 
        }

        /// <summary>
        /// Shrinks dispRect to the content across the scroll axis and centers it there. Along the
        /// scroll axis it shrinks and centers only when the content is smaller. For example, with X
        /// scrolling, a 200px-high rect and a content height of 140, Y moves down by 30 and Height
        /// becomes 140. Absolute layouts keep their rectangle.
        /// </summary>
        public void Centering()
        {
            if(!holdPos)
            {
                if (scrollXFlag)
                {
                    dispRect.Y += (dispRect.Height - height) / 2;
                    dispRect.Height = height;
                    if (width < dispRect.Width)
                    {
                        dispRect.X += (dispRect.Width - width) / 2;
                        dispRect.Width = width;
                    }
                }

                if (scrollYFlag)
                {
                    dispRect.X += (dispRect.Width - width) / 2;
                    dispRect.Width = width;
                    if (height < dispRect.Height)
                    {
                        dispRect.Y += (dispRect.Height - height) / 2;
                        dispRect.Height = height;
                    }
                }
            }
            CalcPos();
        }

        public void SelectEnable(bool tf)
        {
            selEnable = tf;
        }

        /// <summary>
        /// Per-frame input. A subclass can take over tap or drag handling by returning true from
        /// AlterTap or AlterDrag. Buttons are placed again only when the scroll offset has changed.
        /// </summary>
        public virtual void Update()
        {
            if (!AlterTap())
            {
                TapProc();
            }
            if (!AlterDrag())
            {
                if (DragProc())
                {
                    CalcPos();
                }
            }
        }

        public virtual bool AlterTap()
        {
            return false;
        }

        public virtual bool AlterDrag()
        {
            return false;
        }

        /// <summary>
        /// Returns true for any tap inside dispRect, even one that hits no button, and consumes the
        /// touch so that other handlers ignore it. With selection enabled, the first
        /// not-yet-selected button under the point becomes selected and is pushed. Tapping the
        /// button that is already selected changes nothing.
        /// </summary>
        public virtual bool TapProc()
        {
            var util = Game1.instance.util;
            var touchStatus = Game1.instance.touchStatus;
            Vector2 pv;
            var hit = touchStatus.TapStat(out pv);
            if (hit)
            {
                hit = (util.CheckTouchRect(dispRect, pv,1,1) > -1);
            }
            if (hit)
            {                
                // This tap region stops any touch start status.
                touchStatus.IgnoreTouchStatus();

                if (selEnable)
                {
                    for (int i = 0; i < btns.Count; i++)
                    {
                        if (selectedBtn != i)
                        {
                            if (btns[i].Contains(pv))
                            {
                                selectedBtn = i;

                                btns[i].pushed();
                                btns[i].Selected = true;
                                // Keeps at most one button selected.
                                for (int k = 0; k < btns.Count; k++)
                                {
                                    if (k != i)
                                    {
                                        if (btns[k].Selected == true)
                                        {
                                            btns[k].Selected = false;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// A drag that started inside dispRect sets the velocity to the negated drag delta, so the
        /// content follows the finger. The velocity is applied every frame, even after release,
        /// which gives the scroll inertia. Returns true when the offset moved.
        /// </summary>
        public virtual bool DragProc()
        {
            var util = Game1.instance.util;
            var touchStatus = Game1.instance.touchStatus;
            Vector2 start;
            Vector2 now;
            Vector2 vect;
            bool release;
            var hit = touchStatus.DragStat(out start,out now,out vect, out release);
            if (hit)
            {
                hit = (util.CheckTouchRect(dispRect, start,1,1) > -1);
            }
            if (hit)
            {
                // swipe. move display
                if (scrollXFlag && vect.X != 0)
                {
                    dispOffsetVectX = -vect.X;
                }
                if (scrollYFlag && vect.Y != 0)
                {
                    dispOffsetVectY = -vect.Y;
                }
                touchStatus.IgnoreTouchStatus();
            }

            bool posChange = false;

            if (dispOffsetVectX!=0)
            {
                dispOffsetX += dispOffsetVectX;
                dispOffsetVectX = DecayFloat(dispOffsetVectX);
                // Clamps to the range 0 to content width minus view width. When the content is
                // narrower than the view, the upper bound is negative and the next check pins the
                // offset at 0.
                if (dispOffsetX>width-dispRect.Width)
                {
                    dispOffsetX = width - dispRect.Width;
                }
                if(dispOffsetX<0)
                {
                    dispOffsetX = 0;
                }
                posChange = true;
            }

            if (dispOffsetVectY != 0)
            {
                dispOffsetY += dispOffsetVectY;
                dispOffsetVectY = DecayFloat(dispOffsetVectY);
                if (dispOffsetY > height - dispRect.Height)
                {
                    dispOffsetY = height - dispRect.Height;
                }
                if (dispOffsetY < 0)
                {
                    dispOffsetY = 0;
                }
                posChange = true;
            }

            return posChange;
        }

        /// <summary>
        /// Shrinks a velocity by 10% per call and snaps it to 0 once it falls below 0.1. A velocity
        /// of 10px lasts 44 frames and moves the content about 100px in total.
        /// </summary>
        float DecayFloat(float a)
        {
            a *= 0.9f;
            if (Math.Abs(a) < 0.1f)
            {
                a = 0;
            }
            return a;
        }

        /// <summary>
        /// Draws nothing while hidden. Everything is clipped to dispRect through the scissor
        /// rectangle, so scrolled-out buttons are cut off at its edges. Buttons with a coin value
        /// get a "$" label at their top-left corner.
        /// </summary>
        public void Draw()
        {
            if(display==false)
            {
                return;
            };
            var spriteBatch = Game1.instance.spriteBatch;
            var util = Game1.instance.util;

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, clipRasterizerState);
            spriteBatch.GraphicsDevice.ScissorRectangle = dispRect;

            float coinIconPX = util.iconPX/2;     

            for (int i=0;i<btns.Count;i++)
            {                
                btns[i].Draw(spriteBatch);
                
                if(coins[i]>0)
                {
                    var coinPos = new Vector2(btns[i].X,btns[i].Y);                    
                    var str = "$"+coins[i];
                    Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch,coinPos,str, coinIconPX, Color.White, Color.Black, 2, true);
                }
            }
            
            // Subclass hook, drawn after the buttons and before the scroll indicators, inside the
            // same clip.
            DrawSub(spriteBatch);

            // The indicator is a 4px strip along the bottom edge: a gray track, and a white thumb
            // whose length is the visible fraction and whose start is the offset fraction. For
            // example, 1000px of content, a 250px view and a 500px offset give a thumb a quarter
            // long that starts halfway. The indicator is drawn only when the content is wider than
            // the view. With zero width, p is infinite or NaN and fails the test.
            if (scrollXFlag)
            {
                var indic = dispRect;
                indic.Y += indic.Height - 4;
                indic.Height = 4;

                var w = (float)width;
                var p = (float)dispRect.Width / w;
                var s = (float)dispOffsetX / w;
                if (p < 1.0f)
                {
                    spriteBatch.Draw(Game1.instance.whiteTex, indic, Color.Gray);
                    indic.X = (int)(s * indic.Width) + indic.X;
                    indic.Width = (int)(p * indic.Width);
                    spriteBatch.Draw(Game1.instance.whiteTex, indic, Color.White);
                }
                
            }
            // The same indicator as a 4px strip on the right edge, for vertical scrolling.
            if (scrollYFlag)
            {
                var indic = dispRect;
                indic.X += indic.Width - 4;
                indic.Width = 4;

                float h = height;
                float p = (float)dispRect.Height / h;
                float s = (float)dispOffsetY / h;
                if (p < 1.0f)
                {
                    spriteBatch.Draw(Game1.instance.whiteTex, indic, Color.Gray);
                    indic.Y = (int)(s * indic.Height) + indic.Y;
                    indic.Height = (int)(p * indic.Height);
                    spriteBatch.Draw(Game1.instance.whiteTex, indic, Color.White);
                }
            }
            

            spriteBatch.End();
        }
        public virtual void DrawSub(SpriteBatch s)
        {
            
        }        
    }
}
