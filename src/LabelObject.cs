/*
 * Wraps an Android TextView that is added to the activity's container FrameLayout by show and
 * removed by hide; showFlag keeps repeated calls from adding or removing the view twice. A label
 * shown with a positive life hides itself once update has accumulated that many seconds. The
 * finalizer posts hide to the UI thread.
 */
using Android.Widget;
using Android.Views;
using Android.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace VelroRa
{
    class LabelObject
    {
        public TextView tv;
        public FrameLayout.LayoutParams lp;

        /// <summary>
        /// Seconds accumulated since the last show that set a life.
        /// </summary>
        private float time;
        /// <summary>
        /// Auto-hide delay in seconds; 0 means the label stays until hide is called.
        /// </summary>
        private float life;
        private bool showFlag;

        /// <summary>
        /// The text size is in raw pixels, and width and height become the layout params used when
        /// the view is attached. The label is created hidden.
        /// </summary>
        public LabelObject(string text, float textSizePX, int width, int height)
        {
            var util = Game1.instance.util;
            tv = new TextView(Microsoft.Xna.Framework.Game.Activity);
            setTextSize(textSizePX);
            setTextColor(Android.Graphics.Color.White);
            tv.Gravity = GravityFlags.Center;
            setText(text);
            lp = new FrameLayout.LayoutParams(width, height);
            time = 0.0f;
            showFlag = false;

        }

        /// <summary>
        /// Finalizers do not run on the UI thread, so view removal is posted through RunOnUiThread.
        /// </summary>
        ~LabelObject()
        {
            Microsoft.Xna.Framework.Game.Activity.RunOnUiThread(hide);
        }
        public void setText(string text)
        {
            tv.SetText(text, TextView.BufferType.Normal);

        }

        public void setTextColor(Android.Graphics.Color col)
        {
            tv.SetTextColor(col);

        }

        public void setTextSize(float textSizePX)
        {
            tv.SetTextSize(Android.Util.ComplexUnitType.Px, textSizePX);
        }

        public void setBackgroundColor(Android.Graphics.Color col)
        {
            tv.SetBackgroundColor(col);
        }

        public void setGravity(GravityFlags f)
        {
            tv.Gravity = f;
        }

        public void setCenterVertical()
        {
            setGravity(GravityFlags.CenterVertical);
        }
        public void setCenterHorizontal()
        {
            setGravity(GravityFlags.CenterHorizontal);
        }
        public void setCenterVerticalHorizontal()
        {
            setGravity(GravityFlags.Center);
        }
        public void setMargins(int left, int top, int right, int bottom)
        {
            lp.SetMargins(left, top, right, bottom);
        }
        public void setLineSpace(float add, float mult)
        {
            tv.SetLineSpacing(add, mult);
        }

        /// <summary>
        /// The default life of 0 shows the label with no timeout. A negative life leaves the
        /// current timer running.
        /// </summary>
        public void show(float life=0.0f)
        {
            if (showFlag == false)
            {
                var act = Microsoft.Xna.Framework.Game.Activity;
                var fl = act.FindViewById<FrameLayout>(Resource.Id.container);
                fl.AddView(tv, lp);
                showFlag = true;
            }
            if(life >= 0.0f){
                this.life = life;
                time = 0.0f;
            }
        }
        public void hide()
        {
            if (showFlag == true)
            {
                var act = Microsoft.Xna.Framework.Game.Activity;
                var fl = act.FindViewById<FrameLayout>(Resource.Id.container);
                fl.RemoveView(tv);
                showFlag = false;
            }
        }

        /// <summary>
        /// Returns whether the label is still visible. Example: after show(2), four update(0.5)
        /// calls reach 2.0, so the fourth hides the label and returns false.
        /// </summary>
        public bool update(float dt)
        {
            if (life > 0.0f)
            {
                if ((time += dt) >= life)
                {
                    hide();
                    life = 0.0f;
                }
            }
            return (showFlag);
        }


    }

}
