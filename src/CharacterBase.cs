/*
 * Base for a character that owns an ObjCreature ("parts") and places it in the world. Each frame
 * the world matrix is built from the saved parts matrix, then the rotation, then a translation to
 * the position, and it is pushed to parts by Update or UpdateTranslation. Drawing, effect and
 * colour calls pass straight through to parts. Animation and spring flags are set on every
 * function block. Most members do nothing while parts is null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
	public abstract class CharacterBase
	{
	    protected ObjCreature parts = null;
	    protected Vector3 position = Vector3.Zero;
    	protected Matrix rotation = Matrix.Identity;
    	/// <summary>
    	/// Base transform applied before rotation and position; subclasses set it, and it is
    	/// readable through PartsTranslationSave.
    	/// </summary>
    	protected Matrix partsTranslationSave;

    	protected EffectTechnique effect = null;

    	protected float angleZ = 0.0f;
    	protected float angleX = 0.0f;

    	public ObjCreature GetParts()
    	{
    		return parts;
    	}

		/// <summary>
		/// Returns null when slot num is empty or holds blockId 0. objectNum is set to
		/// ObjCreature.MAXFUNCTIONBLOCK on both paths.
		/// </summary>
		public VoxelObjectBase GetVoxelObject(int num , out int objectNum)
		{
			objectNum = ObjCreature.MAXFUNCTIONBLOCK;
			if( parts.objFuncBlock[num] == null || parts.objFuncBlock[num].blockId == 0)
			{
				return null;
			}
			return parts.objFuncBlock[num];
		}

        public Matrix PartsTranslationSave
        {
        	get
        	{
        		return partsTranslationSave;
        	}
        }

	    public void UpdateTranslation()
    	{
    		if( parts != null)
	    	{
    			// XNA multiplies row vectors left to right, so the saved local transform applies
    			// first, then the rotation, then the move to position.
    			parts.partsTranslation = partsTranslationSave * rotation * Matrix.CreateTranslation(position);
				parts.UpdateTranslation();
	    	}
    	}

	    public Vector3 GetPosition()
    	{
    		return position;
    	}

		public void SetPosition( Vector3 v)
		{
			position = v;
		}

		/// <summary>
		/// Only X and Y change; Z keeps its earlier value.
		/// </summary>
		public void SetPosition( float x , float y)
		{
			position.X = x;
			position.Y = y;
		}

		public float GetAngleZ()
		{
			return angleZ;
		}

		/// <summary>
		/// Replaces the whole rotation with a Z turn, so any X tilt from SetAngleX is lost. Call
		/// SetAngleX afterwards to keep a tilt.
		/// </summary>
		public void SetAngle( float a)
		{
			angleZ = a;
			rotation = Matrix.CreateRotationZ(a);
		}

		public void SetAngleX( float a)
		{
			angleX = a;
			// The X tilt is applied before the stored Z turn, so the tilt happens in the
			// character's own frame.
			rotation = Matrix.CreateRotationX(a) * Matrix.CreateRotationZ(angleZ);
		}

    	/// <summary>
    	/// Builds the same matrix as UpdateTranslation, then passes dt to parts.Update instead of
    	/// parts.UpdateTranslation.
    	/// </summary>
    	public virtual void Update( float dt)
		{
			if( parts != null)
			{
				parts.partsTranslation = partsTranslationSave * rotation * Matrix.CreateTranslation(position);
				parts.Update(dt);
			}
		}

		public virtual void Draw()
		{
			if( parts != null)
			{
				parts.Draw();
			}
		}

		public virtual void DrawDirect( Matrix w, EffectTechnique ef=null)
		{
			if( parts != null)
			{
				parts.DrawDirect(w, ef);
			}
		}

    	public void SetCustomEffect( EffectTechnique effect)
    	{
			if( parts != null)
			{
				parts.SetCustomEffect(effect);
			}
    	}

		public void SetPartsColorBlack( bool tf)
		{
			if( parts != null)
			{
				parts.SetPartsColorBlack(tf);
			}
		}

	    public void DoAnimation()
    	{
    		if( parts != null)
	    	{
				// Null slots in objFuncBlock are skipped; the same loop shape is used by
				// SetAnimation and SetLocalSpring below.
				for (int a = 0; a < parts.objFuncBlock.Length; a++)
		    	{
					if (parts.objFuncBlock[a] != null)
					{
						parts.objFuncBlock[a].DoAnimation();
					}
				}
	    	}
    	}

		protected void SetAnimation(bool tf)
		{
			if (parts != null)
			{
				for (int a = 0; a < parts.objFuncBlock.Length; a++)
				{
					if (parts.objFuncBlock[a] != null)
					{
						parts.objFuncBlock[a].AnimOn = tf;
					}
				}
			}
		}

		protected void SetLocalSpring(bool tf)
		{
			if (parts != null)
			{
				for (int a = 0; a < parts.objFuncBlock.Length; a++)
				{
					if (parts.objFuncBlock[a] != null)
					{
						parts.objFuncBlock[a].LocalSpring = tf;
					}
				}
			}
		}
    }
}
