/*
 * Wraps a ModelArrowY as a scene object with a settable rotation and a show flag. Draw queues the
 * model with Game1 using this object's world matrix, while DrawDirect renders it at once, only
 * while shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
    public class ObjArrowY : VoxelObjectBase
    {

        //Xna.Matrix
        Matrix modelRotation;
        Matrix worldPosRot;

        Matrix worldTranslation;

        ModelArrowY modelArrow;


        override public Matrix world { get { return worldPosRot; } }


        /// <summary>
        /// å­ã«ãè¨­å®å¯è½ãªæ¹ã¯å(3ä»¶) 
        /// </summary>
		public Matrix rotation
        {
            // Rebuilds worldPosRot as rotation times the fixed zero translation, so world follows
            // the last rotation set.
            set
            {
                modelRotation = value;
                worldPosRot = modelRotation * worldTranslation;
            }
            get
            {
                return modelRotation;
            }
        }

		public bool show = true;

        public ObjArrowY()
        {
            if (modelArrow == null)
            {
                modelArrow = new ModelArrowY();
                modelArrow.Initialize();
            }

            worldTranslation = Matrix.CreateTranslation(new Vector3(0, 0, 0));
            rotation = Matrix.Identity;
        }

        public override void Update(float dt)
        {
        }

        public override void Draw()
        {

            Game1.instance.AddDrawModel(world, modelArrow, this);
        }

        public override bool Alive()
        {
            return false;
        }

		public void Show()
		{
			show = true;
		}

		public void Hide()
		{
			show = false;
		}

		/// <summary>
		/// Draws with the world matrix passed in, not this object's own, and draws nothing while
		/// hidden.
		/// </summary>
		public void DrawDirect(Matrix world, EffectTechnique effect = null)
		{
			if (show)
			{
				modelArrow.PreDraw();
				modelArrow.Draw(world, this, effect);
			}
		}
    }
}
