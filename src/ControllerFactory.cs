/*
 * Loads every control texture once in the constructor and hands those same instances to each
 * button, checkbox and slider it creates, so all controls built by one factory share textures.
 * Each method only builds and initializes one object and returns it, so the caller owns placement,
 * updating and drawing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace VelroRa
{
	public class ControllerFactory
	{
		public enum ButtonType
		{
			CLOSE = 0,
		}

		/// <summary>
		/// Kept for the factory's lifetime; every CheckBox overload passes both checkbox textures,
		/// and HSlider and MSlider share the left/right arrow pair.
		/// </summary>
		private Texture2D texClose, texCheckBoxOn, texCheckBoxOff, texSliderUp, texSliderDown,texSliderLeft, texSliderRight;
		private Texture2D texStitch, texRAr, texLAr;

        public ControllerFactory()
		{			
			texClose		= Utils.ContentLoad<Texture2D>("ui/btn_close");
            texCheckBoxOn   = Utils.ContentLoad<Texture2D>("ui/checkbox_on");
            texCheckBoxOff  = Utils.ContentLoad<Texture2D>("ui/checkbox_off");
			texSliderUp		= Utils.ContentLoad<Texture2D>("EditMenu/sliderup");
			texSliderDown	= Utils.ContentLoad<Texture2D>("EditMenu/sliderdown");
            texSliderLeft	= Utils.ContentLoad<Texture2D>("EditMenu/sliderleft");
			texSliderRight	= Utils.ContentLoad<Texture2D>("EditMenu/sliderright");

			texStitch		= Utils.ContentLoad<Texture2D>("EditMenu/largepin");
			texRAr			= Utils.ContentLoad<Texture2D>("EditMenu/rar");
			texLAr			= Utils.ContentLoad<Texture2D>("EditMenu/lar");
        }

		/// <summary>
		/// The button is always initialized with the close texture; `type` is not read.
		/// </summary>
		public ButtonObject Button(ButtonType type, Rectangle r, bool showFlag = true)
		{
			ButtonObject btn = new ButtonObject();
			btn.Initialize(texClose, r, showFlag);
			return btn;
        }

        /// <summary>
        /// A call with only a point binds here rather than to the overloads below, because C#
        /// prefers the candidate that needs no default arguments. It passes true for both trailing
        /// flags.
        /// </summary>
        public CheckBoxObject CheckBox(Point pos)
        {
            CheckBoxObject btn = new CheckBoxObject();
            btn.Initialize(texCheckBoxOn, texCheckBoxOff, pos, null, null, true, true);
            return btn;
        }

        /// <summary>
        /// The sixth Initialize argument is false here, the position where the string overload
        /// forwards `hankaku`.
        /// </summary>
        public CheckBoxObject CheckBox(Point pos, Texture2D texLabel = null, bool showFlag = true)
        {
            CheckBoxObject btn = new CheckBoxObject();
            btn.Initialize(texCheckBoxOn, texCheckBoxOff, pos, texLabel, null, false, showFlag);
            return btn;
        }

        public CheckBoxObject CheckBox(Point pos, string strLabel = null, bool hankaku = true, bool showFlag = true)
        {
            CheckBoxObject btn = new CheckBoxObject();
            btn.Initialize(texCheckBoxOn, texCheckBoxOff, pos, null, strLabel, hankaku, showFlag);
            return btn;
        }

        /// <summary>
        /// With the defaults, the slider starts at 0 on a 0..100 range and is visible.
        /// </summary>
        public VSliderObject VSlider(Rectangle r,Texture2D texTitle = null, int v=0, int v_min = 0, int v_max = 100, bool showFlag = true)
		{
			return new VSliderObject(texSliderUp, texSliderDown, texTitle, r, v, v_min, v_max, showFlag);
		}

        /// <summary>
        /// The HSliderObject display scale is left at its default of 1, so its value is drawn as a
        /// plain integer.
        /// </summary>
        public HSliderObject HSlider(Rectangle r, Texture2D texTitle = null, int v = 0, int v_min = 0, int v_max = 100, bool showFlag = true)
        {
            return new HSliderObject(texSliderLeft, texSliderRight, texTitle, r, v, v_min, v_max, showFlag);
        }

        public CircleSliderObject CircleSlider(Rectangle r, bool showFlag = true)
        {
            return new CircleSliderObject(texStitch, texRAr, texLAr, r, showFlag);
        }

        /// <summary>
        /// Reuses the horizontal slider's left/right arrow textures.
        /// </summary>
        public MultiSliderObject MSlider(Rectangle r, int charSize, bool showFlag = true)
        {
            return new MultiSliderObject(texSliderLeft, texSliderRight, r, charSize, showFlag);

        }

    }


}
