/*
 * Drives one function block of a voxel model: it keeps per-kind parameters (core oscillation,
 * rotate, swing, spring, slide, aim, emitter, weapon, switch) and each frame turns them into an
 * attribute matrix that joins the block's world transform. worldPosRot is rebuilt from four parts
 * (attribute, rotation, parts and world translation) whenever one of them is set, so callers set
 * those transforms and then call Update, which writes a new attribute matrix chosen by attrib.
 * Emitter and weapon blocks create new voxel objects through the game's controller, and switch
 * blocks toggle SwitchOn on a timer or from creature status. Parameters round-trip through a
 * '/'-separated key=value string (CollectSaveParams, SetParams), and CopyParams, InitAttrParams
 * and ChangeAxisXtoY copy, reset or re-orient them.
 */
using Microsoft.Xna.Framework;
using System;

namespace VelroRa
{
	/// <summary>
	/// One function block; the attribute kind in attrib_ selects which Update branch runs and which
	/// parameter group is saved.
	/// </summary>
	public class ObjFuncBlock : VoxelObjectBase
	{
		private const int SLIDE_BLOCKWIDTH_MAX = 5;

		/// <summary>
		/// Function-block model whose texture follows attrib and which Draw passes to the renderer.
		/// </summary>
		private ModelFuncBlock model = new ModelFuncBlock();

		/// <summary>
		/// Initialised with palette 23 here, then re-initialised with paletteNo the first time a
		/// particle or weapon is produced.
		/// </summary>
		private ModelSingleBlock singleBlock = new ModelSingleBlock();

		private Matrix modelTranslation = Matrix.Identity;

		private Matrix modelRotation = Matrix.Identity;

		private Matrix worldTrans = Matrix.Identity;

		private Matrix partsTrans = Matrix.Identity;

		/// <summary>
		/// Composite matrix returned by world. With XNA row vectors the leftmost factor applies
		/// first, so in mode 0 the attribute matrix acts in the block's local frame before
		/// rotation, parts offset and world translation.
		/// </summary>
		private Matrix worldPosRot = Matrix.Identity;

		/// <summary>
		/// 0 means attribTrans is the leftmost (local) factor, 1 means it is the rightmost
		/// (world-space) factor; GetAllTransition and the idle branch of Update follow this flag.
		/// </summary>
		private int attribTransUse;

		public override Matrix world
		{
			get
			{
				return this.worldPosRot;
			}
		}

		/// <summary>
		/// Parent root matrix; when localSpring is set, spring positions are measured from its
		/// translation row instead of from world origin.
		/// </summary>
		public Matrix rootWorld = Matrix.Identity;

		public Matrix worldTranslation
		{
			get
			{
				return this.worldTrans;
			}
			set
			{
				this.worldTrans = value;
				// This product has no attribTrans term; the attribute matrix rejoins worldPosRot
				// when Update next assigns attribTranslation or attribTranslation2.
				this.worldPosRot = this.modelRotation * this.partsTrans * this.worldTrans;
			}
		}

		public Matrix partsTranslation
		{
			get
			{
				return this.partsTrans;
			}
			set
			{
				this.partsTrans = value;
				// Uses the mode-0 order (attribute matrix first) whatever attribTransUse holds.
				this.worldPosRot = this.attribTrans * this.modelRotation * this.partsTrans * this.worldTrans;
			}
		}

		public Matrix rotation
		{
			get
			{
				return this.modelRotation;
			}
			set
			{
				this.modelRotation = value;
				this.worldPosRot = this.attribTrans * this.modelRotation * this.partsTrans * this.worldTrans;
			}
		}

		private Matrix attribTrans = Matrix.Identity;

		public Matrix attribTranslation
		{
			get
			{
				return this.attribTrans;
			}
			set
			{
				// Assigning through this setter switches the block to mode 0, so later rebuilds
				// put the attribute matrix first.
				this.attribTransUse = 0;
				this.attribTrans = value;
				this.worldPosRot = this.attribTrans * this.modelRotation * this.partsTrans * this.worldTrans;
			}
		}

		/// <summary>
		/// Mode-1 setter: the matrix is post-multiplied, acting as a world-space offset after the
		/// whole transform; Spring uses it for its lag translation.
		/// </summary>
		private Matrix attribTranslation2
		{
			get
			{
				return this.attribTrans;
			}
			set
			{
				this.attribTransUse = 1;
				this.attribTrans = value;
				this.worldPosRot = this.modelRotation * this.partsTrans * this.worldTrans * this.attribTrans;
			}
		}

		/// <summary>
		/// Builds the same composite as worldPosRot but with a caller-supplied matrix in place of
		/// worldTrans, keeping the attribute order chosen by attribTransUse.
		/// </summary>
		public void GetAllTransition(ref Matrix world, out Matrix rt)
		{
			if (this.attribTransUse == 0)
			{
				rt = this.attribTrans * this.modelRotation * this.partsTrans * world;
			}
			else
			{
				rt = this.modelRotation * this.partsTrans * world * this.attribTrans;
			}
		}

		private int blockNo;

		public int blockId
		{
			get
			{
				return this.blockNo;
			}
			set
			{
				this.blockNo = value;
			}
		}

		private VectorInt3 partsPos;

		public VectorInt3 partsPosition
		{
			get
			{
				return this.partsPos;
			}
			set
			{
				this.partsPos = value;
			}
		}

		private int parentNo;

		public int parentFunctionBlockId
		{
			get
			{
				return this.parentNo;
			}
			set
			{
				this.parentNo = value;
			}
		}

		/// <summary>
		/// Palette index used for the model colour, for emitted particles and for fired weapon
		/// objects.
		/// </summary>
		public int paletteNo;

		private bool enable = true;

		public bool Enable
		{
			get
			{
				return this.enable;
			}
			set
			{
				this.enable = value;
			}
		}

		/// <summary>
		/// Set only in the constructor (true for block number 1); selects the core oscillation
		/// branch of Update even if attrib changes later.
		/// </summary>
		private bool coreBlock;

		private bool switchOn = true;

		public bool SwitchOn
		{
			get
			{
				return this.switchOn;
			}
			set
			{
				this.switchOn = value;
			}
		}

		/// <summary>
		/// Set by DoAnimation; makes the next wrap of moveCounter past 1 stop the animation instead
		/// of looping it.
		/// </summary>
		private bool animOneTime = false;

		private bool animOn = true;

		public bool AnimOn
		{
			get
			{
				return this.animOn;
			}
			set
			{
				this.animOn = value;
			}
		}

		/// <summary>
		/// When true the spring works on the position relative to rootWorld, so moving the whole
		/// model does not shake the block.
		/// </summary>
		private bool localSpring;

		public bool LocalSpring
		{
			get
			{
				return this.localSpring;
			}
			set
			{
				this.localSpring = value;
			}
		}

		/// <summary>
		/// True eases the aim angle toward its target at pi radians per second; false snaps it.
		/// </summary>
		private bool aimAnim = true;

		private bool aimOn = false;

		public bool AimOn
		{
			get
			{
				return this.aimOn;
			}
			set
			{
				this.aimOn = value;
			}
		}

		private Vector3 aimPos = Vector3.Zero;

		/// <summary>
		/// Tolerance in radians between shown and target aim angle for AimFinished to become true.
		/// </summary>
		private float aimFinishAngle = 0f;

		private bool aimFinished = false;

		public bool AimFinished
		{
			get
			{
				return this.aimFinished;
			}
		}

		/// <summary>
		/// Aim angle shown last frame, carried between frames so the easing can continue.
		/// </summary>
		private float saveAimAngle = 0f;

		/// <summary>
		/// Cleared by UpdateTranslation; Update(dt, tf) then reseeds the spring state on its next
		/// call.
		/// </summary>
		private bool saveWorldFlag = false;

		/// <summary>
		/// Lagging position the spring pulls toward the block's real position.
		/// </summary>
		private Vector3 saveWorldVec;

		/// <summary>
		/// Per-frame spring step; keeps a share of the previous step to produce rebound.
		/// </summary>
		private Vector3 saveWorldDeltaVec;

		/// <summary>
		/// Core oscillation phase in cycles, advanced by speed * dt, so with speed 1 one cycle
		/// takes one second.
		/// </summary>
		private float moveCounter;

		/// <summary>
		/// Phase counters in cycles, kept within about -1..1 so long runs do not lose float
		/// precision.
		/// </summary>
		private float rotateValue;

		private float swingValue;

		private float slideValue;

		private float speed = 1f;

		/// <summary>
		/// Four percentage amplitudes for the core's Z, Y and X oscillation and its vertical
		/// bounce; the getter hands out this array itself, so callers edit it in place.
		/// </summary>
		private int[] movementParam_ = new int[4];

		private bool weaponInit;

		/// <summary>
		/// Shared by the emitter interval timer and the switch cycle timer; ResetCounter zeroes it.
		/// </summary>
		private float timeCounter;

		public float TimeCounter
		{
			get
			{
				return this.timeCounter;
			}
		}

		private EnumObjectAttibute attrib_ = EnumObjectAttibute.Empty;

		private int coreMovement_ = 0;

		private int atrRotateAxis_ = 0;

		private int atrRotateSpeed_ = 0;

		private int atrSwingAmp_ = 0;

		private int atrSwingPhase_ = 0;

		private int atrSpringHard_ = 100;

		private int atrSpringRebound_ = 0;

		private int atrGimbal_ = 0;

		private int atrSlideAxis_ = 0;

		private int atrSlideDistance_ = 0;

		private int atrSlideOneside_ = 0;

		private int atrSlideSpeed_ = 0;

		private int atrSlidePhase_ = 0;

		private int atrWeaponVariation_ = 0;

		private int atrWeaponAxis_ = 4;

		private int atrWeaponSpeed_ = 40;

		private int atrWeaponInterval_ = 10;

		private int atrWeaponScatter_ = 0;

		private int atrWeaponLife_ = 10;

		private int atrWeaponLifeRand_ = 0;

		private int atrWeaponScale_ = 10;

		private int atrWeaponSustainStartTime_ = 0;

		private int atrWeaponSustainEndTime_ = 100;

		private int atrWeaponGravity_ = 0;

		private int atrWeaponFriction_ = 0;

		private int atrWeaponWind_ = 0;

		private int atrSwitchType_ = 0;

		private int atrSwitchCycle_ = 0;

		private int atrSwitchCycleOnTime_ = 0;

		private int atrSwitchCycleOffTime_ = 0;

		private int atrSwitchStatus_ = 0;

		/// <summary>
		/// The setter also picks the model texture for the kind; writing attrib_ directly, as the
		/// constructor does, skips that texture change.
		/// </summary>
		public EnumObjectAttibute attrib
		{
			get
			{
				return this.attrib_;
			}
			set
			{
				this.attrib_ = value;
				if (this.model != null)
				{
					switch (this.attrib_)
					{
					case EnumObjectAttibute.Core:
						this.model.SetFunctionBlockTexture(0);
						break;
					case EnumObjectAttibute.Emitter:
					case EnumObjectAttibute.Weapon:
						this.model.SetFunctionBlockTexture(2);
						break;
					case EnumObjectAttibute.Switch:
						this.model.SetFunctionBlockTexture(3);
						break;
					case EnumObjectAttibute.None:
					case EnumObjectAttibute.Empty:
						this.model.SetFunctionBlockTexture(4);
						break;
					default:
						this.model.SetFunctionBlockTexture(1);
						break;
					}
				}
			}
		}

		public int coreMovement
		{
			get
			{
				return this.coreMovement_;
			}
			set
			{
				this.coreMovement_ = value;
			}
		}

		public int[] movementParam
		{
			get
			{
				return this.movementParam_;
			}
		}

		public int atrRotateAxis
		{
			get
			{
				return this.atrRotateAxis_;
			}
			set
			{
				this.atrRotateAxis_ = value;
			}
		}

		public int atrRotateSpeed
		{
			get
			{
				return this.atrRotateSpeed_;
			}
			set
			{
				this.atrRotateSpeed_ = value;
			}
		}

		public int atrSwingAmp
		{
			get
			{
				return this.atrSwingAmp_;
			}
			set
			{
				this.atrSwingAmp_ = value;
			}
		}

		public int atrSwingPhase
		{
			get
			{
				return this.atrSwingPhase_;
			}
			set
			{
				this.atrSwingPhase_ = value;
			}
		}

		public int atrSpringHard
		{
			get
			{
				return this.atrSpringHard_;
			}
			set
			{
				this.atrSpringHard_ = value;
			}
		}

		public int atrSpringRebound
		{
			get
			{
				return this.atrSpringRebound_;
			}
			set
			{
				this.atrSpringRebound_ = value;
			}
		}

		public int atrGimbal
		{
			get
			{
				return this.atrGimbal_;
			}
			set
			{
				this.atrGimbal_ = value;
			}
		}

		public int atrSlideAxis
		{
			get
			{
				return this.atrSlideAxis_;
			}
			set
			{
				this.atrSlideAxis_ = value;
			}
		}

		public int atrSlideDistance
		{
			get
			{
				return this.atrSlideDistance_;
			}
			set
			{
				this.atrSlideDistance_ = value;
			}
		}

		public int atrSlideOneside
		{
			get
			{
				return this.atrSlideOneside_;
			}
			set
			{
				this.atrSlideOneside_ = value;
			}
		}

		public int atrSlideSpeed
		{
			get
			{
				return this.atrSlideSpeed_;
			}
			set
			{
				this.atrSlideSpeed_ = value;
			}
		}

		public int atrSlidePhase
		{
			get
			{
				return this.atrSlidePhase_;
			}
			set
			{
				this.atrSlidePhase_ = value;
			}
		}

		public int atrWeaponVariation
		{
			get
			{
				return this.atrWeaponVariation_;
			}
			set
			{
				this.atrWeaponVariation_ = value;
			}
		}

		public int atrWeaponAxis
		{
			get
			{
				return this.atrWeaponAxis_;
			}
			set
			{
				this.atrWeaponAxis_ = value;
			}
		}

		public int atrWeaponSpeed
		{
			get
			{
				return this.atrWeaponSpeed_;
			}
			set
			{
				this.atrWeaponSpeed_ = value;
			}
		}

		public int atrWeaponInterval
		{
			get
			{
				return this.atrWeaponInterval_;
			}
			set
			{
				this.atrWeaponInterval_ = value;
			}
		}

		public int atrWeaponScatter
		{
			get
			{
				return this.atrWeaponScatter_;
			}
			set
			{
				this.atrWeaponScatter_ = value;
			}
		}

		public int atrWeaponLife
		{
			get
			{
				return this.atrWeaponLife_;
			}
			set
			{
				this.atrWeaponLife_ = value;
			}
		}

		public int atrWeaponLifeRand
		{
			get
			{
				return this.atrWeaponLifeRand_;
			}
			set
			{
				this.atrWeaponLifeRand_ = value;
			}
		}

		public int atrWeaponScale
		{
			get
			{
				return this.atrWeaponScale_;
			}
			set
			{
				this.atrWeaponScale_ = value;
			}
		}

		public int atrWeaponSustainStartTime
		{
			get
			{
				return this.atrWeaponSustainStartTime_;
			}
			set
			{
				this.atrWeaponSustainStartTime_ = value;
			}
		}

		public int atrWeaponSustainEndTime
		{
			get
			{
				return this.atrWeaponSustainEndTime_;
			}
			set
			{
				this.atrWeaponSustainEndTime_ = value;
			}
		}

		public int atrWeaponGravity
		{
			get
			{
				return this.atrWeaponGravity_;
			}
			set
			{
				this.atrWeaponGravity_ = value;
			}
		}

		public int atrWeaponFriction
		{
			get
			{
				return this.atrWeaponFriction_;
			}
			set
			{
				this.atrWeaponFriction_ = value;
			}
		}

		public int atrWeaponWind
		{
			get
			{
				return this.atrWeaponWind_;
			}
			set
			{
				this.atrWeaponWind_ = value;
			}
		}

		public int atrSwitchType
		{
			get
			{
				return this.atrSwitchType_;
			}
			set
			{
				this.atrSwitchType_ = value;
			}
		}

		public int atrSwitchCycle
		{
			get
			{
				return this.atrSwitchCycle_;
			}
			set
			{
				this.atrSwitchCycle_ = value;
			}
		}

		public int atrSwitchCycleOnTime
		{
			get
			{
				return this.atrSwitchCycleOnTime_;
			}
			set
			{
				this.atrSwitchCycleOnTime_ = value;
			}
		}

		public int atrSwitchCycleOffTime
		{
			get
			{
				return this.atrSwitchCycleOffTime_;
			}
			set
			{
				this.atrSwitchCycleOffTime_ = value;
			}
		}

		public int atrSwitchStatus
		{
			get
			{
				return this.atrSwitchStatus_;
			}
			set
			{
				this.atrSwitchStatus_ = value;
			}
		}

		/// <summary>
		/// InitAttrParams sets attrib to Empty through the setter (texture 4). Block number 0 stays
		/// Empty, 1 becomes the core and any other number becomes None; those two are written to
		/// attrib_ directly, so the texture stays the one set for Empty.
		/// </summary>
		public ObjFuncBlock(int no = 0, int palno = 23)
		{
			this.model.Initialize(palno);
			this.singleBlock.Initialize(23, false);
			this.blockNo = no;
			this.paletteNo = palno;
			this.InitAttrParams();
			if (this.blockNo == 0)
			{
				this.attrib_ = EnumObjectAttibute.Empty;
			}
			else
			{
				if (this.blockNo == 1)
				{
					this.coreBlock = true;
					this.attrib_ = EnumObjectAttibute.Core;
				}
				else
				{
					this.coreBlock = false;
					this.attrib_ = EnumObjectAttibute.None;
				}
			}
		}

		/// <summary>
		/// Stores the palette and rebuilds the model in that colour.
		/// </summary>
		public void ChangeColor(int palno)
		{
			this.paletteNo = palno;
			this.model.Refreash(palno);
		}

		public bool SetViewMode(bool tf)
		{
			return this.model.SetViewMode(tf);
		}

		/// <summary>
		/// Lets the next Update(dt, tf) re-capture the spring rest position after the block has
		/// been moved, and restarts all animation phases.
		/// </summary>
		public void UpdateTranslation()
		{
			this.saveWorldFlag = false;
			this.ResetCounter();
		}

		/// <summary>
		/// Besides zeroing every phase and timer, re-enables the block and turns its switch back
		/// on.
		/// </summary>
		public void ResetCounter()
		{
			this.moveCounter = 0f;
			this.rotateValue = 0f;
			this.swingValue = 0f;
			this.slideValue = 0f;
			this.timeCounter = 0f;
			this.enable = true;
			this.switchOn = true;
		}

		/// <summary>
		/// Plays one cycle: Update clears animOn and animOneTime when moveCounter next passes 1.
		/// </summary>
		public void DoAnimation()
		{
			this.animOn = true;
			this.animOneTime = true;
		}

		/// <summary>
		/// Clears aimFinished; Update sets it again once the shown angle is within finishAngle of
		/// the target.
		/// </summary>
		public void SetAim(bool onoff, Vector3 pos, bool anim = true, float finishAngle = 0f)
		{
			this.aimOn = onoff;
			this.aimAnim = anim;
			this.aimPos = pos;
			this.aimFinishAngle = finishAngle;
			this.aimFinished = false;
		}

		/// <summary>
		/// On the first call after a reset, seeds the spring's lagging position with the current
		/// position so the spring starts at rest, then runs the normal update.
		/// </summary>
		public void Update(float dt, bool tf)
		{
			if (!this.saveWorldFlag)
			{
				this.saveWorldFlag = true;
				this.saveWorldDeltaVec = Vector3.Zero;
				if (this.localSpring)
				{
					// Translation row divided by M44 gives the position; for affine matrices M44
					// is 1 and the division changes nothing.
					this.saveWorldVec.X = this.rootWorld.M41 / this.rootWorld.M44;
					this.saveWorldVec.Y = this.rootWorld.M42 / this.rootWorld.M44;
					this.saveWorldVec.Z = this.rootWorld.M43 / this.rootWorld.M44;
				}
				else
				{
					this.saveWorldVec.X = this.worldPosRot.M41 / this.worldPosRot.M44;
					this.saveWorldVec.Y = this.worldPosRot.M42 / this.worldPosRot.M44;
					this.saveWorldVec.Z = this.worldPosRot.M43 / this.worldPosRot.M44;
				}
			}
			this.Update(dt);
		}

		/// <summary>
		/// While animOn is true it advances only enabled blocks and writes a new attribute matrix;
		/// while it is false it re-applies the stored attribute matrix so worldPosRot picks up the
		/// latest rotation, parts and world translation.
		/// </summary>
		public override void Update(float dt)
		{
			if (this.animOn)
			{
				if (this.enable)
				{
					this.moveCounter += this.speed * dt;
					// Looping animations keep the fraction past 1; a one-shot animation stops and
					// resets to phase 0.
					if (this.moveCounter > 1f)
					{
						if (this.animOneTime)
						{
							this.animOn = false;
							this.animOneTime = false;
							this.moveCounter = 0f;
						}
						else
						{
							this.moveCounter -= 1f;
						}
					}
					double num = (double)this.moveCounter;
					if (num > 1.0)
					{
						num = 1.0;
					}
					if (this.coreBlock)
					{
						float angle = 0f;
						float angle2 = 0f;
						float angle3 = 0f;
						float num2 = 0f;
						if ((this.coreMovement & 1) != 0)
						{
							// Angle = pi/4 * sin(2*pi*phase) * percent/100. With movementParam_[0]
							// = 100 and phase 0.25 it is pi/4 (45 degrees) about Z.
							angle = (float)(0.7853981633974483 * Math.Sin(3.141592653589793 * num * 2.0)) * (float)this.movementParam_[0] / 100f;
						}
						if ((this.coreMovement & 2) != 0)
						{
							angle2 = (float)(0.7853981633974483 * Math.Sin(3.141592653589793 * num * 2.0)) * (float)this.movementParam_[1] / 100f;
						}
						if ((this.coreMovement & 4) != 0)
						{
							angle3 = (float)(0.7853981633974483 * Math.Sin(3.141592653589793 * num * 2.0)) * (float)this.movementParam_[2] / 100f;
						}
						if ((this.coreMovement & 8) != 0)
						{
							// A negative bounce value doubles the phase and keeps its fractional
							// part, giving two hops per cycle, and flips the sign so the hops
							// still rise.
							if (this.movementParam_[3] < 0)
							{
								num = num * 2.0 - (double)((int)(num * 2.0));
								// 16 - 64*(p - 0.5)^2 is a parabola that is 0 at p = 0 and p = 1
								// and peaks at 16 at p = 0.5; with a value of 50 the peak height
								// is 8.
								num2 = (float)(16.0 - 64.0 * (num - 0.5) * (num - 0.5)) * -(float)this.movementParam_[3] / 100f;
							}
							else
							{
								num2 = (float)(16.0 - 64.0 * (num - 0.5) * (num - 0.5)) * (float)this.movementParam_[3] / 100f;
							}
						}
						Quaternion quaternion = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, angle);
						Quaternion quaternion2 = Quaternion.CreateFromAxisAngle(Vector3.UnitY, angle2);
						Quaternion quaternion3 = Quaternion.CreateFromAxisAngle(Vector3.UnitX, angle3);
						Vector3 vector = default(Vector3);
						vector.X = 0f;
						vector.Y = 0f;
						vector.Z = num2;
						// The combined rotation applies in the block's local frame, followed by
						// the bounce along Z.
						this.attribTranslation = Matrix.CreateFromQuaternion(quaternion * quaternion2 * quaternion3) * Matrix.CreateTranslation(vector);
					}
					else
					{
						float num3 = 0f;
						switch (this.attrib)
						{
						case EnumObjectAttibute.Rotate:
						{
							// Speed is percent of two cycles per second: atrRotateSpeed_ = 50
							// gives one full turn per second. atrSwingPhase_ adds a phase in
							// degrees, so 90 starts a quarter turn ahead.
							num3 = (float)this.atrRotateSpeed_ / 100f * dt * 2f;
							this.rotateValue += num3;
							if (this.rotateValue < -1f)
							{
								this.rotateValue += 1f;
							}
							if (this.rotateValue > 1f)
							{
								this.rotateValue -= 1f;
							}
							this.attribTranslation = this.CreateRotMat(this.atrRotateAxis_, (float)((this.rotateValue + (float)this.atrSwingPhase_ / 360f) * 3.141592653589793 * 2.0));
							break;
						}
						case EnumObjectAttibute.Swing:
						{
							// Swing shares atrRotateSpeed_ with Rotate; the while loops wrap the
							// phase even when one frame's step exceeds a full cycle.
							num3 = (float)this.atrRotateSpeed_ / 100f * dt * 2f;
							this.swingValue += num3;
							while (this.swingValue < -1f)
							{
								this.swingValue += 1f;
							}
							while (this.swingValue > 1f)
							{
								this.swingValue -= 1f;
							}
							float num4 = this.swingValue;
							// Negative amplitude gives a one-sided swing: (sin(2*pi*x - pi/2) +
							// 1)/2 runs 0..1, so the block swings out to the amplitude and back
							// without crossing to the other side.
							if (this.atrSwingAmp < 0)
							{
								if (this.swingValue > 0f)
								{
									num3 = ((float)Math.Sin((double)num4 * 3.141592653589793 * 2.0 - 1.5707963267948966) + 1f) / 2f * (float)this.atrSwingAmp_ / 180f;
								}
								else
								{
									num3 = -((float)Math.Sin(-(double)num4 * 3.141592653589793 * 2.0 - 1.5707963267948966) + 1f) / 2f * (float)this.atrSwingAmp_ / 180f;
								}
							}
							else
							{
								// Symmetric swing; amplitude and phase are in degrees because
								// (value/180) * pi below converts to radians. With amp 30 the
								// block swings +-30 degrees about the chosen axis.
								num3 = -(float)Math.Sin((double)num4 * 3.141592653589793 * 2.0) * (float)this.atrSwingAmp_ / 180f;
							}
							this.attribTranslation = this.CreateRotMat(this.atrRotateAxis_, (float)((num3 + (float)this.atrSwingPhase / 180f) * 3.141592653589793));
							break;
						}
						case EnumObjectAttibute.Spring:
						{
							// Current world position of the block, or its offset from the root
							// when localSpring is set.
							Vector3 vector2 = default(Vector3);
							vector2.X = this.worldPosRot.M41 / this.worldPosRot.M44;
							vector2.Y = this.worldPosRot.M42 / this.worldPosRot.M44;
							vector2.Z = this.worldPosRot.M43 / this.worldPosRot.M44;
							if (this.localSpring)
							{
								vector2.X -= this.rootWorld.M41 / this.rootWorld.M44;
								vector2.Y -= this.rootWorld.M42 / this.rootWorld.M44;
								vector2.Z -= this.rootWorld.M43 / this.rootWorld.M44;
							}
							// Pull share is 1 - (100 - hard)/120: hard 100 gives 1 (catches up
							// every frame), hard 40 gives 0.5. The previous step is kept at
							// rebound/120, so rebound 60 keeps half and overshoots.
							Vector3 vector3 = (vector2 - this.saveWorldVec) * (1f - (float)(100 - this.atrSpringHard_) / 120f);
							this.saveWorldDeltaVec = vector3 + this.saveWorldDeltaVec * ((float)this.atrSpringRebound_ / 120f);
							this.saveWorldVec += this.saveWorldDeltaVec;
							// Offset from the real position to the lagging one, post-multiplied in
							// world space so the block is drawn where the spring lags.
							this.attribTranslation2 = Matrix.CreateTranslation(this.saveWorldVec - vector2);
							// Gimbal: measures the yaw of the block's local Y axis projected onto
							// the XY plane (acos of its dot with +Y, negated when X >= 0) and
							// replaces worldPosRot with that Z rotation at the same position,
							// dropping pitch and roll.
							if (this.atrGimbal_ != 0)
							{
								Vector3 vector4 = Vector3.Zero;
								vector4.Y = 1f;
								Vector3 vector5 = Vector3.TransformNormal(vector4, this.world);
								vector5.Z = 0f;
								vector5.Normalize();
								float num5 = (float)Math.Acos((double)Vector3.Dot(vector5, vector4));
								if (vector5.X >= 0f)
								{
									num5 *= -1f;
								}
								// This direct write lasts until the next setter call rebuilds
								// worldPosRot from its parts.
								this.worldPosRot = this.CreateRotMat(2, num5) * Matrix.CreateTranslation(this.worldPosRot.Translation);
							}
							break;
						}
						case EnumObjectAttibute.Slide:
						{
							// Same speed scale as Rotate; atrSlidePhase/200 is a phase in cycles,
							// so the default 50 shifts by a quarter cycle.
							num3 = (float)this.atrSlideSpeed_ / 100f * dt * 2f;
							this.slideValue += num3;
							while (this.slideValue < -1f)
							{
								this.slideValue += 1f;
							}
							while (this.slideValue > 1f)
							{
								this.slideValue -= 1f;
							}
							float num6 = this.slideValue + (float)this.atrSlidePhase / 200f;
							if (this.atrSlideOneside != 0)
							{
								// One-sided slide: (1 - cos)/2 runs 0..1, times distance/100 * 5,
								// so distance 100 moves 0..5 units; a negative speed puts the
								// travel on the negative side.
								num3 = (1f - (float)Math.Cos((double)num6 * 3.141592653589793 * 2.0)) / 2f * (float)this.atrSlideDistance_ / 100f * 5f;
								if (this.atrSlideSpeed_ < 0)
								{
									num3 = -num3;
								}
							}
							else
							{
								// Two-sided slide: with distance 100 the block moves between -5
								// and +5 units.
								num3 = (float)Math.Sin((double)num6 * 3.141592653589793 * 2.0) * (float)this.atrSlideDistance_ / 100f * 5f;
							}
							Vector3 vector6 = Vector3.Zero;
							// Axis 0 slides along X, 2 along Z, any other value along Y.
							int num7 = this.atrSlideAxis_;
							if (num7 != 0)
							{
								if (num7 != 2)
								{
									vector6.Y = num3;
								}
								else
								{
									vector6.Z = num3;
								}
							}
							else
							{
								vector6.X = num3;
							}
							this.attribTranslation = Matrix.CreateTranslation(vector6);
							break;
						}
						case EnumObjectAttibute.Aim:
						{
							// Resetting the attribute matrix first rebuilds worldPosRot without
							// last frame's aim rotation, so the inverse below maps the target into
							// the unrotated block frame.
							this.attribTranslation = Matrix.Identity;
							num3 = 0f;
							if (this.aimOn)
							{
								Matrix matrix = Matrix.Invert(this.worldPosRot);
								Vector3 vector7 = Vector3.Transform(this.aimPos, matrix);
								if (this.atrRotateAxis_ == 0)
								{
									// Only targets on the block's local -Y side give an angle;
									// others leave the target angle at 0. Axis 0 pitches from Z
									// against -Y, other axes yaw from X against -Y. A local target
									// (0, -1, 1) gives -atan2(1, 1) = -pi/4.
									if (vector7.Y < 0f)
									{
										num3 = -(float)Math.Atan2((double)vector7.Z, -(double)vector7.Y);
										// The target angle is clamped to +-pi/2.
										if ((double)num3 > 1.5707963267948966)
										{
											num3 = 1.57079637f;
										}
										else
										{
											if ((double)num3 < -1.5707963267948966)
											{
												num3 = -1.57079637f;
											}
										}
									}
								}
								else
								{
									if (vector7.Y < 0f)
									{
										num3 = (float)Math.Atan2((double)vector7.X, -(double)vector7.Y);
										if ((double)num3 > 1.5707963267948966)
										{
											num3 = 1.57079637f;
										}
										else
										{
											if ((double)num3 < -1.5707963267948966)
											{
												num3 = -1.57079637f;
											}
										}
									}
								}
							}
							if (this.aimAnim)
							{
								// Moves at pi rad/s without overshooting: from 0 toward pi/4 at dt
								// = 1/60 it steps pi/60 per frame and arrives after 15 frames.
								if (this.saveAimAngle < num3)
								{
									this.saveAimAngle += 3.14159274f * dt;
									if (this.saveAimAngle > num3)
									{
										this.saveAimAngle = num3;
									}
								}
								else
								{
									if (this.saveAimAngle > num3)
									{
										this.saveAimAngle -= 3.14159274f * dt;
										if (this.saveAimAngle < num3)
										{
											this.saveAimAngle = num3;
										}
									}
								}
							}
							else
							{
								this.saveAimAngle = num3;
							}
							// Once set, aimFinished stays true until SetAim clears it.
							if (Math.Abs(this.saveAimAngle - num3) <= this.aimFinishAngle)
							{
								this.aimFinished = true;
							}
							// Axis 0 rotates about X; any other axis value rotates about Z.
							int num7 = this.atrRotateAxis_;
							if (num7 != 0)
							{
								if (num7 != 2)
								{
									this.attribTranslation = Matrix.CreateRotationZ(this.saveAimAngle);
								}
								else
								{
									this.attribTranslation = Matrix.CreateRotationZ(this.saveAimAngle);
								}
							}
							else
							{
								this.attribTranslation = Matrix.CreateRotationX(this.saveAimAngle);
							}
							break;
						}
						case EnumObjectAttibute.Emitter:
							this.attribTranslation = Matrix.Identity;
							this.particleFunc(dt);
							break;
						// Weapon blocks carry no motion here; they fire only through Trigger.
						case EnumObjectAttibute.Weapon:
							this.attribTranslation = Matrix.Identity;
							break;
						case EnumObjectAttibute.Switch:
							this.attribTranslation = Matrix.Identity;
							this.switchFunc(dt);
							break;
						}
						return;
					}
				}
				return;
			}
			// Re-assigning through the same setter recomputes worldPosRot in the order recorded by
			// attribTransUse.
			if (this.attribTransUse == 0)
			{
				this.attribTranslation = this.attribTranslation;
			}
			else
			{
				this.attribTranslation2 = this.attribTranslation2;
			}
		}

		/// <summary>
		/// Switch type 2 follows the creature's action status: SwitchOn is bit (1 &lt;&lt; status)
		/// of atrSwitchStatus_, so a status with integer value 3 tests the bit with value 8.
		/// </summary>
		public void UpdateSwitch(CreatureBase.STATUS actionStat)
		{
			if (this.attrib == EnumObjectAttibute.Switch && this.atrSwitchType_ == 2)
			{
				this.switchOn = ((this.atrSwitchStatus_ & 1 << (int)actionStat) != 0);
			}
		}

		/// <summary>
		/// Emits one particle each interval: atrWeaponInterval is in tenths of a second (10 = one
		/// per second) and the timer restarts at 0 after each emission.
		/// </summary>
		private void particleFunc(float dt)
		{
			Vector3 vector = default(Vector3);
			vector.X = this.worldPosRot.M41 / this.worldPosRot.M44;
			vector.Y = this.worldPosRot.M42 / this.worldPosRot.M44;
			vector.Z = this.worldPosRot.M43 / this.worldPosRot.M44;
			this.timeCounter += dt;
			if (!this.weaponInit)
			{
				this.singleBlock.Initialize(this.paletteNo, false);
				this.weaponInit = true;
			}
			if (this.atrWeaponInterval > 0)
			{
				// Particle life in tenths of a second is atrWeaponLife plus a random extra from
				// rnd.Next when atrWeaponLifeRand is positive; a total of 0 or less emits nothing
				// while the timer keeps running.
				int num = this.atrWeaponLife;
				if (this.atrWeaponLifeRand > 0)
				{
					num += Game1.instance.rnd.Next(this.atrWeaponLifeRand);
				}
				if (num > 0)
				{
					float num2 = (float)this.atrWeaponInterval * 0.1f;
					if (this.timeCounter >= num2)
					{
						this.timeCounter = 0f;
						Vector3 vector2 = Vector3.Zero;
						Matrix matrix = Matrix.Identity;
						float num3 = 0f;
						float num4 = 0f;
						if (this.atrWeaponScatter_ != 0)
						{
							// Scatter tilts the emission direction by a random fraction of
							// atrWeaponScatter_ degrees, then spins it by a random angle of up to
							// a full turn about the emission axis.
							num3 = (float)((double)this.atrWeaponScatter_ * 3.1415926535897931 / 180.0 * Game1.instance.rnd.NextDouble());
							num4 = (float)(6.2831853071795862 * Game1.instance.rnd.NextDouble());
						}
						// Axis 0 emits along +X, 1 along +Y, and every other value along +Z.
						switch (this.atrWeaponAxis)
						{
						case 0:
							vector2.X = 1f;
							if (this.atrWeaponScatter_ != 0)
							{
								matrix = Matrix.CreateRotationY(num3);
								matrix *= Matrix.CreateRotationX(num4);
							}
							break;
						case 1:
							vector2.Y = 1f;
							if (this.atrWeaponScatter_ != 0)
							{
								matrix = Matrix.CreateRotationZ(num3);
								matrix *= Matrix.CreateRotationY(num4);
							}
							break;
						default:
							vector2.Z = 1f;
							if (this.atrWeaponScatter_ != 0)
							{
								matrix = Matrix.CreateRotationX(num3);
								matrix *= Matrix.CreateRotationZ(num4);
							}
							break;
						}
						// Speed scale is 0.3 per unit, so the default 40 gives 12; TransformNormal
						// then turns the direction into world orientation without adding
						// translation.
						vector2 *= (float)this.atrWeaponSpeed * 0.3f;
						if (this.atrWeaponScatter_ == 0)
						{
							vector2 = Vector3.TransformNormal(vector2, this.world);
						}
						else
						{
							vector2 = Vector3.TransformNormal(vector2, matrix * this.world);
						}
						// Orientation handed to the particle: world translation matrix with its
						// position zeroed, preceded by the attribute matrix; rotation and parts
						// offsets are not included.
						Matrix matrix2 = this.worldTranslation;
						matrix2.M41 = 0f;
						matrix2.M42 = 0f;
						matrix2.M43 = 0f;
						matrix2 = this.attribTrans * matrix2;
						// Unit scaling of the stored integers: scale and gravity in tenths,
						// sustain times and friction in hundredths, wind in halves.
						float size = (float)this.atrWeaponScale * 0.1f;
						float sustainStartTime = (float)this.atrWeaponSustainStartTime * 0.01f;
						float sustainEndTime = (float)this.atrWeaponSustainEndTime * 0.01f;
						float num5 = (float)this.atrWeaponGravity * 0.1f;
						float num6 = (float)this.atrWeaponFriction * 0.01f;
						float num7 = (float)this.atrWeaponWind * 0.5f;
						ObjEmitterParticle objEmitterParticle = Game1.instance.particleFactory.Create(this.paletteNo, vector, matrix2, vector2, (float)num * 0.1f, size, sustainStartTime, sustainEndTime, num5, num6, num7);
						// A particle the controller does not accept is killed right away.
						if (objEmitterParticle != null)
						{
							if (!Game1.instance.voxelObjectController.AddVoxelObject(objEmitterParticle))
							{
								objEmitterParticle.Kill();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fires one weapon object from the block's position. Variation 3 passes 300, doubles the
		/// life and passes 50 as the last constructor argument; every other variation passes 200
		/// and 0.
		/// </summary>
		private bool weaponFunc(int hitGroup, Vector3 velocity, float speed, float life)
		{
			Vector3 vector = default(Vector3);
			vector.X = this.worldPosRot.M41 / this.worldPosRot.M44;
			vector.Y = this.worldPosRot.M42 / this.worldPosRot.M44;
			vector.Z = this.worldPosRot.M43 / this.worldPosRot.M44;
			if (!this.weaponInit)
			{
				this.singleBlock.Initialize(this.paletteNo, false);
				this.weaponInit = true;
			}
			int num = this.atrWeaponVariation_;
			int num2;
			float num3;
			if (num != 3)
			{
				num2 = 200;
				num3 = 0f;
			}
			else
			{
				num2 = 300;
				life *= 2f;
				num3 = 50f;
			}
			Vector3 vector2 = Vector3.Zero;
			// Axis 0..2 fire along +X, +Y, +Z, 3 and 4 along -X and -Y, anything else along -Z;
			// the default 4 fires along -Y.
			switch (this.atrWeaponAxis)
			{
			case 0:
				vector2.X = 1f;
				break;
			case 1:
				vector2.Y = 1f;
				break;
			case 2:
				vector2.Z = 1f;
				break;
			case 3:
				vector2.X = -1f;
				break;
			case 4:
				vector2.Y = -1f;
				break;
			default:
				vector2.Z = -1f;
				break;
			}
			// Local direction times speed, turned into world orientation, plus the caller's
			// velocity so the shot carries the shooter's motion.
			vector2 *= speed;
			vector2 = Vector3.TransformNormal(vector2, this.world);
			vector2 += velocity;
			Matrix matrix = this.worldTranslation;
			matrix.M41 = 0f;
			matrix.M42 = 0f;
			matrix.M43 = 0f;
			matrix = this.attribTrans * matrix;
			ObjWeapon objWeapon = new ObjWeapon(hitGroup, num2, this.paletteNo, vector, matrix, vector2, life, num3);
			bool flag2 = objWeapon != null;
			bool result;
			if (flag2)
			{
				Game1.instance.voxelObjectController.AddVoxelObject(objWeapon);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Only Weapon blocks fire; every other kind returns false without creating anything.
		/// </summary>
		public bool Trigger(int hitGroup, Vector3 velocity, float speed = 60f, float life = 1.5f)
		{
			return this.attrib == EnumObjectAttibute.Weapon && this.weaponFunc(hitGroup, velocity, speed, life);
		}

		/// <summary>
		/// Switch type 1 runs a repeating cycle measured in tenths of a second: atrSwitchCycle_ is
		/// the cycle length and num2 the elapsed tenths within it.
		/// </summary>
		private void switchFunc(float dt)
		{
			if (this.atrSwitchType_ == 1)
			{
				if (this.atrSwitchCycle_ > 0)
				{
					this.timeCounter += dt;
					int num2 = (int)(this.timeCounter * 10f);
					if (num2 >= this.atrSwitchCycle_)
					{
						this.timeCounter -= (float)this.atrSwitchCycle_ / 10f;
						num2 = (int)(this.timeCounter * 10f);
					}
					// On-window: with on 5, off 15 and cycle 20 the switch is on from 0.5 s to 1.5
					// s of every 2 s. If on > off the window wraps, so on 15, off 5 is on for
					// tenths 0-4 and 15-19. Equal times keep it always on.
					if (this.atrSwitchCycleOnTime_ < this.atrSwitchCycleOffTime_)
					{
						this.switchOn = (num2 >= this.atrSwitchCycleOnTime_ && num2 < this.atrSwitchCycleOffTime_);
					}
					else
					{
						if (this.atrSwitchCycleOnTime_ > this.atrSwitchCycleOffTime_)
						{
							this.switchOn = (num2 < this.atrSwitchCycleOffTime_ || num2 >= this.atrSwitchCycleOnTime_);
						}
						else
						{
							this.switchOn = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Emitter and weapon blocks are drawn only while their animation is off; every other kind
		/// is always drawn.
		/// </summary>
		public override void Draw()
		{
			if (this.attrib != EnumObjectAttibute.Emitter && this.attrib != EnumObjectAttibute.Weapon)
			{
				Game1.instance.AddDrawModel(this.world, this.model, this);
			}
			else
			{
				if (!this.animOn)
				{
					Game1.instance.AddDrawModel(this.world, this.model, this);
				}
			}
		}

		public override bool Alive()
		{
			return false;
		}

		/// <summary>
		/// Axis 0 rotates about X, 2 about Z, and any other value about Y.
		/// </summary>
		private Matrix CreateRotMat(int dir, float rad)
		{
			Matrix result = default(Matrix);
			int num = dir;
			if (num != 0)
			{
				if (num != 2)
				{
					result = Matrix.CreateRotationY(rad);
				}
				else
				{
					result = Matrix.CreateRotationZ(rad);
				}
			}
			else
			{
				result = Matrix.CreateRotationX(rad);
			}
			return result;
		}

		/// <summary>
		/// Writes "a=&lt;kind number&gt;" and then only the keys for that kind, joined by '/', e.g.
		/// "a=N/ra=0/rs=50/sm=0/sp=0" for Rotate; None and Empty write only the a key. Aim reuses
		/// the ra key of Rotate.
		/// </summary>
		public string CollectSaveParams()
		{
			string text = "a=" + (int)this.attrib_;
			switch (this.attrib_)
			{
			case EnumObjectAttibute.Core:
				text = text + "/c=" + this.coreMovement_;
				text = text + "/c0=" + this.movementParam_[0];
				text = text + "/c1=" + this.movementParam_[1];
				text = text + "/c2=" + this.movementParam_[2];
				text = text + "/c3=" + this.movementParam_[3];
				break;
			case EnumObjectAttibute.Rotate:
			case EnumObjectAttibute.Swing:
				text = text + "/ra=" + this.atrRotateAxis_;
				text = text + "/rs=" + this.atrRotateSpeed_;
				text = text + "/sm=" + this.atrSwingAmp_;
				text = text + "/sp=" + this.atrSwingPhase_;
				break;
			case EnumObjectAttibute.Spring:
				text = text + "/sh=" + this.atrSpringHard_;
				text = text + "/sr=" + this.atrSpringRebound_;
				text = text + "/gm=" + this.atrGimbal_;
				break;
			case EnumObjectAttibute.Slide:
				text = text + "/sx=" + this.atrSlideAxis_;
				text = text + "/sd=" + this.atrSlideDistance_;
				text = text + "/so=" + this.atrSlideOneside_;
				text = text + "/se=" + this.atrSlideSpeed_;
				text = text + "/sb=" + this.atrSlidePhase_;
				break;
			case EnumObjectAttibute.Emitter:
			case EnumObjectAttibute.Weapon:
				text = text + "/wv=" + this.atrWeaponVariation_;
				text = text + "/wa=" + this.atrWeaponAxis_;
				text = text + "/ws=" + this.atrWeaponSpeed_;
				text = text + "/wi=" + this.atrWeaponInterval_;
				text = text + "/wt=" + this.atrWeaponScatter_;
				text = text + "/wl=" + this.atrWeaponLife_;
				text = text + "/wlr=" + this.atrWeaponLifeRand_;
				text = text + "/wsc=" + this.atrWeaponScale_;
				text = text + "/wsst=" + this.atrWeaponSustainStartTime_;
				text = text + "/wset=" + this.atrWeaponSustainEndTime_;
				text = text + "/wg=" + this.atrWeaponGravity_;
				text = text + "/wf=" + this.atrWeaponFriction_;
				text = text + "/ww=" + this.atrWeaponWind_;
				break;
			case EnumObjectAttibute.Switch:
				text = text + "/swt=" + this.atrSwitchType_;
				text = text + "/swc=" + this.atrSwitchCycle_;
				text = text + "/swco=" + this.atrSwitchCycleOnTime_;
				text = text + "/swcf=" + this.atrSwitchCycleOffTime_;
				text = text + "/sws=" + this.atrSwitchStatus_;
				break;
			case EnumObjectAttibute.Aim:
				text = text + "/ra=" + this.atrRotateAxis_;
				break;
			}
			return text;
		}

		/// <summary>
		/// Parses only when idx &lt;= 0. Each '/'-separated entry is split on '=' and entries
		/// without a value are skipped; unknown keys are ignored, keys missing from the string
		/// leave their fields unchanged, and int.Parse throws on a non-numeric value.
		/// </summary>
		public void SetParams(string st, int idx)
		{
			if (idx <= 0)
			{
				string[] array = st.Split(new char[]
				{
					'/'
				});
				if (array.Length != 0)
				{
					for (int i = 0; i < array.Length; i++)
					{
						string[] array2 = array[i].Split(new char[]
						{
							'='
						});
						if (array2.Length > 1)
						{
							switch (array2[0])
							{
							case "a":
								// Uses the property setter so the model texture follows the loaded
								// kind.
								this.attrib = (EnumObjectAttibute)int.Parse(array2[1]);
								break;
							case "c":
								this.coreMovement_ = int.Parse(array2[1]);
								break;
							case "c0":
								this.movementParam_[0] = int.Parse(array2[1]);
								break;
							case "c1":
								this.movementParam_[1] = int.Parse(array2[1]);
								break;
							case "c2":
								this.movementParam_[2] = int.Parse(array2[1]);
								break;
							case "c3":
								this.movementParam_[3] = int.Parse(array2[1]);
								break;
							case "ra":
								this.atrRotateAxis_ = int.Parse(array2[1]);
								break;
							case "rs":
								this.atrRotateSpeed_ = int.Parse(array2[1]);
								break;
							case "sm":
								this.atrSwingAmp_ = int.Parse(array2[1]);
								break;
							case "sp":
								this.atrSwingPhase_ = int.Parse(array2[1]);
								break;
							case "sh":
								this.atrSpringHard_ = int.Parse(array2[1]);
								break;
							case "sr":
								this.atrSpringRebound_ = int.Parse(array2[1]);
								break;
							case "gm":
								this.atrGimbal_ = int.Parse(array2[1]);
								break;
							case "sx":
								this.atrSlideAxis_ = int.Parse(array2[1]);
								break;
							case "sd":
								// A negative distance is stored as its magnitude and forces
								// one-sided slide, so sd=-40 gives distance 40 with oneside 1; a
								// later so key in the same string overrides that flag.
								this.atrSlideDistance_ = int.Parse(array2[1]);
								if (this.atrSlideDistance_ < 0)
								{
									this.atrSlideDistance_ *= -1;
									this.atrSlideOneside_ = 1;
								}
								break;
							case "so":
								this.atrSlideOneside_ = int.Parse(array2[1]);
								break;
							case "se":
								this.atrSlideSpeed_ = int.Parse(array2[1]);
								break;
							case "sb":
								this.atrSlidePhase_ = int.Parse(array2[1]);
								break;
							case "wv":
								this.atrWeaponVariation_ = int.Parse(array2[1]);
								break;
							case "wa":
								this.atrWeaponAxis_ = int.Parse(array2[1]);
								break;
							case "ws":
								this.atrWeaponSpeed_ = int.Parse(array2[1]);
								break;
							case "wi":
								this.atrWeaponInterval_ = int.Parse(array2[1]);
								break;
							case "wt":
								this.atrWeaponScatter_ = int.Parse(array2[1]);
								break;
							case "wl":
								this.atrWeaponLife_ = int.Parse(array2[1]);
								break;
							case "wlr":
								this.atrWeaponLifeRand_ = int.Parse(array2[1]);
								break;
							case "wsc":
								this.atrWeaponScale_ = int.Parse(array2[1]);
								break;
							case "wsst":
								this.atrWeaponSustainStartTime_ = int.Parse(array2[1]);
								break;
							case "wset":
								this.atrWeaponSustainEndTime_ = int.Parse(array2[1]);
								break;
							case "wg":
								this.atrWeaponGravity_ = int.Parse(array2[1]);
								break;
							case "wf":
								this.atrWeaponFriction_ = int.Parse(array2[1]);
								break;
							case "ww":
								this.atrWeaponWind_ = int.Parse(array2[1]);
								break;
							case "swt":
								this.atrSwitchType_ = int.Parse(array2[1]);
								break;
							case "swc":
								this.atrSwitchCycle_ = int.Parse(array2[1]);
								break;
							case "swco":
								this.atrSwitchCycleOnTime_ = int.Parse(array2[1]);
								break;
							case "swcf":
								this.atrSwitchCycleOffTime_ = int.Parse(array2[1]);
								break;
							case "sws":
								this.atrSwitchStatus_ = int.Parse(array2[1]);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies every attribute parameter but not block number, palette, transforms or counters.
		/// attrib goes through the setter so the texture updates, and movementParam is copied
		/// element by element so the two blocks keep separate arrays.
		/// </summary>
		public void CopyParams(ObjFuncBlock src)
		{
			this.attrib = src.attrib;
			this.coreMovement_ = src.coreMovement;
			this.movementParam_[0] = src.movementParam[0];
			this.movementParam_[1] = src.movementParam[1];
			this.movementParam_[2] = src.movementParam[2];
			this.movementParam_[3] = src.movementParam[3];
			this.atrRotateAxis_ = src.atrRotateAxis;
			this.atrRotateSpeed_ = src.atrRotateSpeed;
			this.atrSwingAmp_ = src.atrSwingAmp;
			this.atrSwingPhase_ = src.atrSwingPhase;
			this.atrSpringHard_ = src.atrSpringHard;
			this.atrSpringRebound_ = src.atrSpringRebound;
			this.atrGimbal_ = src.atrGimbal;
			this.atrSlideAxis_ = src.atrSlideAxis;
			this.atrSlideDistance_ = src.atrSlideDistance;
			this.atrSlideOneside_ = src.atrSlideOneside;
			this.atrSlideSpeed_ = src.atrSlideSpeed;
			this.atrSlidePhase_ = src.atrSlidePhase;
			this.atrWeaponVariation_ = src.atrWeaponVariation;
			this.atrWeaponAxis_ = src.atrWeaponAxis;
			this.atrWeaponSpeed_ = src.atrWeaponSpeed;
			this.atrWeaponInterval_ = src.atrWeaponInterval;
			this.atrWeaponScatter_ = src.atrWeaponScatter;
			this.atrWeaponLife_ = src.atrWeaponLife;
			this.atrWeaponLifeRand_ = src.atrWeaponLifeRand;
			this.atrWeaponScale_ = src.atrWeaponScale;
			this.atrWeaponSustainStartTime_ = src.atrWeaponSustainStartTime;
			this.atrWeaponSustainEndTime_ = src.atrWeaponSustainEndTime;
			this.atrWeaponGravity_ = src.atrWeaponGravity;
			this.atrWeaponFriction_ = src.atrWeaponFriction;
			this.atrWeaponWind_ = src.atrWeaponWind;
			this.atrSwitchType_ = src.atrSwitchType;
			this.atrSwitchCycle_ = src.atrSwitchCycle;
			this.atrSwitchCycleOnTime_ = src.atrSwitchCycleOnTime;
			this.atrSwitchCycleOffTime_ = src.atrSwitchCycleOffTime;
			this.atrSwitchStatus_ = src.atrSwitchStatus;
		}

		/// <summary>
		/// Restores defaults for every parameter; attrib is set to Empty through the setter
		/// (texture 4). The slide phase default here is 50, while the field initialiser uses 0.
		/// </summary>
		public void InitAttrParams()
		{
			this.attrib = EnumObjectAttibute.Empty;
			this.coreMovement_ = 0;
			this.movementParam_[0] = 0;
			this.movementParam_[1] = 0;
			this.movementParam_[2] = 0;
			this.movementParam_[3] = 0;
			this.atrRotateAxis_ = 0;
			this.atrRotateSpeed_ = 0;
			this.atrSwingAmp_ = 0;
			this.atrSwingPhase_ = 0;
			this.atrSpringHard_ = 100;
			this.atrSpringRebound_ = 0;
			this.atrGimbal_ = 0;
			this.atrSlideAxis_ = 0;
			this.atrSlideDistance_ = 0;
			this.atrSlideOneside_ = 0;
			this.atrSlideSpeed_ = 0;
			this.atrSlidePhase_ = 50;
			this.atrWeaponVariation_ = 0;
			this.atrWeaponAxis_ = 4;
			this.atrWeaponSpeed_ = 40;
			this.atrWeaponInterval_ = 10;
			this.atrWeaponScatter_ = 0;
			this.atrWeaponLife_ = 10;
			this.atrWeaponLifeRand_ = 0;
			this.atrWeaponScale_ = 10;
			this.atrWeaponSustainStartTime_ = 0;
			this.atrWeaponSustainEndTime_ = 100;
			this.atrWeaponGravity_ = 0;
			this.atrWeaponFriction_ = 0;
			this.atrWeaponWind_ = 0;
			this.atrSwitchType_ = 0;
			this.atrSwitchCycle_ = 0;
			this.atrSwitchCycleOnTime_ = 0;
			this.atrSwitchCycleOffTime_ = 0;
			this.atrSwitchStatus_ = 0;
		}

		/// <summary>
		/// True for any kind other than Empty and Core.
		/// </summary>
		public bool IsJoint()
		{
			bool result;
			if (this.attrib_ == EnumObjectAttibute.Empty)
			{
				result = false;
			}
			else
			{
				result = this.attrib_ != EnumObjectAttibute.Core;
			}
			return result;
		}

		/// <summary>
		/// True only when the kind is Core.
		/// </summary>
		public bool IsCore()
		{
			bool result;
			if (this.attrib_ == EnumObjectAttibute.Empty)
			{
				result = false;
			}
			else
			{
				result = this.attrib_ == EnumObjectAttibute.Core;
			}
			return result;
		}

		/// <summary>
		/// Re-orients the parameters for an axis change, reading from a snapshot copy so swapped
		/// values are not overwritten before they are read. Core X flag (4) and Y flag (2) trade
		/// places along with their amplitudes; Z (1), bounce (8) and their amplitudes stay. pm
		/// chooses which of the two swapped amplitudes changes sign.
		/// </summary>
		public void ChangeAxisXtoY(int pm)
		{
			ObjFuncBlock objFuncBlock = new ObjFuncBlock(0, 23);
			objFuncBlock.CopyParams(this);
			this.coreMovement_ = 0;
			this.movementParam_[2] = 0;
			this.movementParam_[1] = 0;
			if ((objFuncBlock.coreMovement & 4) != 0)
			{
				this.coreMovement_ |= 2;
			}
			this.movementParam_[1] = objFuncBlock.movementParam[2];
			if (pm < 0)
			{
				this.movementParam_[1] *= -1;
			}
			if ((objFuncBlock.coreMovement & 2) != 0)
			{
				this.coreMovement_ |= 4;
			}
			this.movementParam_[2] = objFuncBlock.movementParam[1];
			if (pm >= 0)
			{
				this.movementParam_[2] *= -1;
			}
			if ((objFuncBlock.coreMovement & 1) != 0)
			{
				this.coreMovement_ |= 1;
			}
			if ((objFuncBlock.coreMovement & 8) != 0)
			{
				this.coreMovement_ |= 8;
			}
			// Rotate axis X (0) becomes Y (1), negated when pm < 0; axis Z (2) is kept; any other
			// value becomes X, negated when pm >= 0. Speed and phase are negated together.
			int atrRotateAxis = objFuncBlock.atrRotateAxis;
			if (atrRotateAxis != 0)
			{
				if (atrRotateAxis != 2)
				{
					this.atrRotateAxis_ = 0;
					this.atrRotateSpeed_ = objFuncBlock.atrRotateSpeed;
					this.atrSwingPhase_ = objFuncBlock.atrSwingPhase;
					if (pm >= 0)
					{
						this.atrRotateSpeed_ *= -1;
						this.atrSwingPhase_ *= -1;
					}
				}
			}
			else
			{
				this.atrRotateAxis_ = 1;
				this.atrRotateSpeed_ = objFuncBlock.atrRotateSpeed;
				this.atrSwingPhase_ = objFuncBlock.atrSwingPhase;
				if (pm < 0)
				{
					this.atrRotateSpeed_ *= -1;
					this.atrSwingPhase_ *= -1;
				}
			}
			// Slide axis follows the same mapping and sign rules as the rotate axis, with slide
			// speed and phase negated together.
			atrRotateAxis = objFuncBlock.atrSlideAxis;
			if (atrRotateAxis != 0)
			{
				if (atrRotateAxis != 2)
				{
					this.atrSlideAxis_ = 0;
					this.atrSlideSpeed_ = objFuncBlock.atrSlideSpeed;
					this.atrSlidePhase_ = objFuncBlock.atrSlidePhase;
					if (pm >= 0)
					{
						this.atrSlideSpeed_ *= -1;
						this.atrSlidePhase_ *= -1;
					}
				}
			}
			else
			{
				this.atrSlideAxis_ = 1;
				this.atrSlideSpeed_ = objFuncBlock.atrSlideSpeed;
				this.atrSlidePhase_ = objFuncBlock.atrSlidePhase;
				if (pm < 0)
				{
					this.atrSlideSpeed_ *= -1;
					this.atrSlidePhase_ *= -1;
				}
			}
			// Weapon axis 0 becomes 1, 2 is kept, and every other value, including the
			// negative-direction axes 3 and 4, becomes 0.
			atrRotateAxis = objFuncBlock.atrWeaponAxis;
			if (atrRotateAxis != 0)
			{
				if (atrRotateAxis != 2)
				{
					this.atrWeaponAxis_ = 0;
				}
			}
			else
			{
				this.atrWeaponAxis_ = 1;
			}
		}
	}
}
