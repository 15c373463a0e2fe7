/*
 * Shows a scrolling, fading log of text lines in one TextView overlaid on the activity's
 * container. lineText holds textLines HTML fragments. SetText shifts them up, appends the new
 * line, and renders the joined HTML scrolled to the bottom line. Update keeps the view at the
 * bottom and, while a lifetime is set, pushes an empty line whenever it runs out, sliding the
 * oldest text away during its last half second. SetTextLines must run before ClearText or SetText,
 * because it allocates lineText. SetWindowRect must precede the first SetText, which attaches the
 * view.
 */
using System.Text;

using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace VelroRa
{
    public class ScrollTextView
    {
        protected float time, lifeTimeSec = 5.0f;
        /// <summary>
        /// Never read or written in the code shown.
        /// </summary>
        protected string[] lineData = null;
        protected Rectangle viewRect;
        protected string[] lineText = null;
        protected int line = 0;
        protected TextView textView;
        protected int textSize = 10;
        /// <summary>
        /// At least 1, because ClearText writes index textLines - 1.
        /// </summary>
        protected int textLines = 20;   // lines >= 1
        protected bool scrolling;
        protected float scrollCount;
        protected Color textColor = Color.White;
        protected Color textBGColor = Color.Transparent;
        protected Color backGroundColor = Color.Black;
        /// <summary>
        /// Pixels added to every bottom-scroll position.
        /// </summary>
        private const int offsetY = 4;


        public ScrollTextView(Context context)
        {
            textView = new TextView(context);
        }

        /// <summary>
        /// Finds the view by the id SetText assigns, so it only removes a view that SetText has
        /// attached.
        /// </summary>
        public void Close()
        {
            if (Microsoft.Xna.Framework.Game.Activity != null)
            {
                var fl = ((Activity)Microsoft.Xna.Framework.Game.Activity).FindViewById<FrameLayout>(Resource.Id.container);
                var tv = ((Activity)Microsoft.Xna.Framework.Game.Activity).FindViewById<TextView>(Resource.Id.scrollView);
                if(tv != null) fl.RemoveView(tv);
            }
        }

        public void SetTextSizeInPX(int px)
        {
            textSize = px;
        }

        public void SetTextLines(int lines)
        {
            textLines = lines;

            lineText = new string[lines];
            ClearText();
        }

        public void SetWindowRect(Rectangle rct)
        {
            viewRect = rct;
        }

        /// <summary>
        /// Positions the view by translation and resizes it, then scrolls so the last line sits at
        /// the bottom. With LineHeight 30, textLines 20 and height 300, ScrollY is 570 - 300 + 4 =
        /// 274.
        /// </summary>
        public void Align()
        {
            var util = Game1.instance.util;
            textView.TranslationX = viewRect.X;
            textView.TranslationY = viewRect.Y;

            int wx, wy;

            wx = viewRect.Width;
            wy = viewRect.Height;

            textView.LayoutParameters = new FrameLayout.LayoutParams(wx, wy);

            var fl = ((Activity)Microsoft.Xna.Framework.Game.Activity).FindViewById<FrameLayout>(Resource.Id.container);
            if (fl != null)
            {
                fl.RootView.Measure(0, 0);
            }

            textView.ScrollY = textView.LineHeight * (textLines - 1) - wy + offsetY;


        }



        public void SetLifeTime(float lifeSec)
        {
            lifeTimeSec = lifeSec;
        }

        /// <summary>
        /// Fills every slot but the last with a bare line break and puts line on the last slot. The
        /// next SetText therefore takes the shift path at once.
        /// </summary>
        public void ClearText()
        {
            for (int i = 0; i < textLines - 1; i++)
            {
                lineText[i] = "<br>";
            }
            lineText[textLines - 1] = "";
            line = textLines - 1;
        }

        public void SetBackGroundColor(Color color)
        {
            backGroundColor = color;
        }

        public void SetTextColor(Color color)
        {
            textColor = color;
        }

        public void SetText(int msg_id)
        {
            string text = ((Context)Microsoft.Xna.Framework.Game.Activity).GetString(msg_id);
            SetText(text);
        }

        /// <summary>
        /// On the first call no view has the scrollView id yet, so the TextView is configured and
        /// attached. Setting that id makes later calls skip this block.
        /// </summary>
        public void SetText(string text)
        {
            var fl = ((Activity)Microsoft.Xna.Framework.Game.Activity).FindViewById<FrameLayout>(Resource.Id.container);

            if (((Activity)Microsoft.Xna.Framework.Game.Activity).FindViewById<TextView>(Resource.Id.scrollView) == null)
            {
                var util = Game1.instance.util;
                textView.SetTextSize(ComplexUnitType.Px, textSize);
                int preset = 1;
                // Lowers the requested size one pixel at a time until LineHeight fits in textSize.
                // For example, textSize 30 with LineHeight 35 tries 29, 28, and so on.
                while (textView.LineHeight > textSize)
                {
                    textView.SetTextSize(ComplexUnitType.Px, textSize - preset);
                    preset++;
                }
                textView.Id = Resource.Id.scrollView;
                textView.SetBackgroundColor(new Android.Graphics.Color(backGroundColor.R, backGroundColor.G, backGroundColor.B, backGroundColor.A));
                textView.SetMaxLines(textLines);
                int wx, wy;


                wx = viewRect.Width;
                wy = viewRect.Height;
                textView.SetMaxWidth(wx);
                textView.SetMinWidth(wy);

                textView.SetTextColor(new Android.Graphics.Color(textColor.R, textColor.G, textColor.B, textColor.A));
                textView.SetScrollContainer(false);

                FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(wx, wy);
                lp.SetMargins(0, 0, 0, 0);
                fl.AddView(textView, lp);
                textView.SetShadowLayer(3.0f, 0.0f, 0.0f, Android.Graphics.Color.Black);

            }


            // While line is below the last slot, a call only writes a line break there and
            // advances; the text itself is stored once line reaches the last slot.
            if (line != textLines - 1)
            {
                lineText[line] = "<br>";
                line++;
            }
            else
            {
                for (int i = 0; i < textLines - 1; i++)
                {
                    lineText[i] = lineText[i + 1];
                }
                // Shifts every fragment up one slot and wraps the new text in a font tag colored
                // from RGB. Example: R 255, G 128, B 0 gives 16744448, formatted as "ff8000".
                lineText[line] = "<font color='#" + string.Format("{0:x6}", textColor.R * 65536 + textColor.G * 256 + textColor.B) + "' style='background - color:#ff000088;'>" + text + "</font><br>";
            }

            SetTextSub(textView);
        }

        protected void SetTextSub(TextView tv)
        {
            string text = "";
            for (int i = 0; i < textLines; i++)
            {
                text = text + lineText[i];
            }
            // IsNugat selects the FromHtml overload that takes flags; otherwise the one-argument
            // form is used.
            if(Game1.instance.IsNugat){
                tv.SetText(Html.FromHtml(text, FromHtmlOptions.SeparatorLineBreakBlockquote), TextView.BufferType.Normal);
            }else{
                tv.TextFormatted = Html.FromHtml(text);
            }
            textView.ScrollY = textView.LineHeight * (textLines - 1) - textView.Height + offsetY;
            // Every SetText restarts the lifetime countdown.
            time = lifeTimeSec;

        }

        public void Update(float deltaTime)
        {

            // While no fade animation is running, ScrollY is snapped to the bottom line,
            // recomputed from the live LineCount and Height.
            if (scrolling == false)
            {
                if (textView.ScrollY != textView.LineHeight * (textView.LineCount - 1) - textView.Height + offsetY)
                {
                    textView.ScrollY = textView.LineHeight * (textView.LineCount - 1) - textView.Height + offsetY;
                }
            }

            if (lifeTimeSec > 0.0f)
            {
                time -= deltaTime;
                if (time < 0.0f)
                {
                    // SetText("") pushes an empty line and already sets time to lifeTimeSec, so
                    // adding lifeTimeSec here doubles it. With a 5-second lifetime, the next push
                    // comes after 10 seconds.
                    SetText("");
                    time += lifeTimeSec;
                    scrolling = false;
                    textView.ScrollY = textView.LineHeight * (textView.LineCount - 1) - textView.Height + offsetY;
                }
                else if (time < 0.5f)
                {
                    scrolling = true;
                    textView.ScrollY = (int)(textView.LineHeight * (textView.LineCount - 1 + 1 - time * 2) - textView.Height) + offsetY;

                }
                // scrolling is cleared before Update returns, so while a lifetime is set the snap
                // check runs on every call.
                scrolling = false;
            }

        }


    }

}
