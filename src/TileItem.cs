/*
 * Describes one tile entry with its id, name and texture, plus an Android TextView label whose
 * text size and layout size follow the icon size. The label reads "???" until the entry is
 * enabled.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Support.V4.Content;

namespace VelroRa
{
    public struct TileItem
    {
        public int id;
        public bool enable;
        public string name;
        public Microsoft.Xna.Framework.Graphics.Texture2D tex;

        public Android.Widget.FrameLayout.LayoutParams lp;
        public Android.Widget.TextView tv;
        public TileItem(int id,string name,Microsoft.Xna.Framework.Graphics.Texture2D tex,bool enable=true)
        {
            var util = Game1.instance.util;

            this.id = id;
            this.enable = enable;            
            this.name = name;
            this.tex = tex;

            tv = new TextView(Microsoft.Xna.Framework.Game.Activity);
            tv.SetTextSize(ComplexUnitType.Px, util.iconPX * 3 / 8);
            tv.Gravity = GravityFlags.CenterHorizontal;
            tv.SetText(enable?name:"???", TextView.BufferType.Normal);

            // The label area is two icons wide and half an icon high.
            lp = new FrameLayout.LayoutParams((int)util.iconPX * 2, (int)util.iconPX / 2);            
        }

        /// <summary>
        /// Shows the real name. TileItem is a struct, so calling this on a copy changes only that
        /// copy's enable flag, while the text of the shared TextView changes for all copies.
        /// </summary>
        public void Enable()
        {
            enable = true;
            tv.SetText(name, TextView.BufferType.Normal);
        }
    }
    
}
