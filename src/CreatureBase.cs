/*
 * An abstract creature built on CharacterBase. It keeps two swappable voxel models and derives hit
 * points, attack, colour attributes and weapon counts from the active model's shape. It also runs
 * energy regeneration, weapon cooldown, floor-checked movement, gravity, aiming, firing and signal
 * handling. Loading a model into the active slot swaps parts and calls Analyze, which sets Maxhp
 * and EnergyMax. Initialize then copies those maxima into Hp and Energy, so Analyze has to run
 * before it. Derived classes tune behaviour by overriding the virtual performance properties,
 * which default to the private constants.
 */
using System;

using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa
{
	public abstract class CreatureBase : CharacterBase
	{
		public enum SIGNAL
		{
			DEAL_DAMAGE,
			FRAGMENT,
			APPLY_FORCE,
			PAD_CONTROL
		}

		// 並びはスイッチブロックの状態フラグ（EditPaletteのチェックボックス順）
		public enum STATUS
		{
			IDLE,
			RUN,
			BACK,
			TURN_LEFT,
			TURN_RIGHT,
			ATTACK
		}

		public enum SE_TYPE
		{
			DAMAGE
		}

		private const bool ROUNDEDGE = false;
		private const int MODEL_MAX = 2;
		private const int HP_RATE = 10;				// ブロック１個あたりのHP
		private const float GRAVITY = 200.0f;

		// 基本性能（派生クラスで倍率をかける）
		private const float SPEED = 30.0f;
		private const float TURN_SPEED = (float)Math.PI;
		private const float ENERGY_MAX = 100.0f;
		private const float ENERGY_RESOURCE = 10.0f;
		private const float BULLET_ENERGY = 10.0f;
		private const float WEAPON_COOLDOWN = 1.0f;
		private const float AIMING_RANGE = 300.0f;
		private const float AIMING_TOLERANCE = (float)Math.PI / 8;
		private const float BULLET_SPEED = 60.0f;
		private const float BULLET_LIFE = 1.5f;
		private const float BREAKING = 2.0f;

		public Vector3 velocity = Vector3.Zero;
		public float torque = 0.0f;

		/// <summary>
		/// Two slots, so every modelNo argument must be 0 or 1. modelTranslations keeps each slot's
		/// parts translation so that switching slots can restore it into partsTranslationSave.
		/// </summary>
		private ObjCreature[] models = new ObjCreature[MODEL_MAX];
		private Matrix[] modelTranslations = new Matrix[MODEL_MAX];
		private int currentModel = 0;

		private STATUS status = STATUS.IDLE;
		private bool pause = false;
		private Vector3 targetPosition;
		private float weaponWait = 0.0f;
		private int numWeapon = 0;
		private int parabolicWeapon = 0;

		public CreatureBase()
		{
			Active = true;
		}

		#region 状態
		public string Name { get; set; }
		public bool Active { get; set; }
		public bool Stay { get; set; }
		public bool Stealth { get; set; }
		public int CreatureControllerUID { get; set; }
		public int HitGroup { get; set; }
		public int HitMask { get; set; }
		public int BulletHitGroup { get; set; }

		public virtual bool Pause
		{
			get { return pause; }
			set { pause = value; }
		}

		public STATUS Status
		{
			get { return status; }
			// The status is copied onto the current model's CreatureStat as well, so the model
			// always shows the same state as the creature.
			set
			{
				status = value;
				if (parts != null)
				{
					parts.CreatureStat = value;
				}
			}
		}

		public virtual Vector3 TargetPosition
		{
			get { return targetPosition; }
			set { targetPosition = value; }
		}
		#endregion

		#region 性能
		public int Hp { get; set; }
		public int Maxhp { get; set; }
		public int Atp { get; set; }
		public float Energy { get; set; }
		public float EnergyMax { get; set; }
		public Vector3 AtkAttr { get; set; }
		public Vector3 DefAttr { get; set; }

		public int NumWeapon { get { return numWeapon; } }
		public int ParabolicWeapon { get { return parabolicWeapon; } }

		public virtual float Speed { get { return SPEED; } }
		public virtual float TurnSpeed { get { return TURN_SPEED; } }
		public virtual float EnergyResource { get { return ENERGY_RESOURCE; } }
		public virtual float WeaponCooldown { get { return WEAPON_COOLDOWN; } }
		public virtual float AimingRange { get { return AIMING_RANGE; } }
		public virtual float AimingYaw { get { return 0.0f; } }
		public virtual float AimingTolerance { get { return AIMING_TOLERANCE; } }
		public virtual float BulletEnergy { get { return BULLET_ENERGY; } }
		public virtual float BulletSpeed { get { return BULLET_SPEED; } }
		public virtual float BulletLife { get { return BULLET_LIFE; } }
		public float Breaking { get { return BREAKING; } }

		/// <summary>
		/// The sizes come from the current model's shape totals and read 0 while no model is
		/// loaded.
		/// </summary>
		public float SizeX { get { return parts != null ? parts.shapeStatusTotal.sizeX : 0; } }
		public float SizeY { get { return parts != null ? parts.shapeStatusTotal.sizeY : 0; } }
		public float SizeZ { get { return parts != null ? parts.shapeStatusTotal.sizeZ : 0; } }
		#endregion

		#region モデル
		// アセットからモデルを作る（modelNoは切替用のモデル番号）
		public void SetupVoxelObjectFromAsset(VoxelId id, string asset, int modelNo = 0)
		{
			SetModel(modelNo, CreatureFactory.CreateVoxelObjectFromAsset(id, asset, ROUNDEDGE));
		}

		// セーブデータの文字列からモデルを作る
		public void SetupVoxelObjectFromString(VoxelId id, string data, string name, bool useCache = false, int modelNo = 0)
		{
			SetModel(modelNo, CreatureFactory.CreateVoxelObjectFromString(id, data, name, useCache, ROUNDEDGE));
		}

		/// <summary>
		/// A null obj still empties the slot but leaves that slot's previous translation in place.
		/// Only loading into the active slot refreshes parts and reruns Analyze; other slots just
		/// wait until CurrentModel selects them.
		/// </summary>
		private void SetModel(int modelNo, ObjCreature obj)
		{
			models[modelNo] = obj;
			if (obj != null)
			{
				modelTranslations[modelNo] = obj.partsTranslation;
			}
			if (modelNo == currentModel)
			{
				CurrentModel = modelNo;
				Analyze();
			}
		}

		public bool isModel(int modelNo)
		{
			return models[modelNo] != null;
		}

		public int CurrentModel
		{
			get { return currentModel; }
			// Switching here swaps parts and re-applies the current status, but it does not call
			// Analyze. Hp, Atp and the weapon counts stay as they were when Analyze last ran.
			set
			{
				currentModel = value;
				parts = models[value];
				partsTranslationSave = modelTranslations[value];
				if (parts != null)
				{
					parts.CreatureStat = status;
				}
			}
		}

		// モデルの形から性能を求める
		public void Analyze()
		{
			// The weapon counters are reset before the null check, so a creature without a model
			// reports zero weapons. Its HP and attack values are left untouched.
			numWeapon = 0;
			parabolicWeapon = 0;
			if (parts == null)
			{
				return;
			}
			ShapeStatus s = parts.shapeStatusTotal;
			// For example, a shape of 25 boxes gives Maxhp = 25 * 10 = 250. Atp is simply the
			// number of surface faces.
			Maxhp = s.numberBox * HP_RATE;
			Atp = s.numberSurface;
			EnergyMax = ENERGY_MAX;

			// 攻撃属性は表面の色、防御属性は全体の補色
			Vector3 a = s.rgbSurface;
			Vector3 d = s.cmySolid;
			// A zero colour stays zero, because normalizing a zero vector would give NaN
			// components.
			AtkAttr = (a.LengthSquared() > 0) ? Vector3.Normalize(a) : Vector3.Zero;
			DefAttr = (d.LengthSquared() > 0) ? Vector3.Normalize(d) : Vector3.Zero;

			foreach (ObjFuncBlock b in parts.objFuncBlock)
			{
				if (b != null && b.blockId > 0 && b.attrib == EnumObjectAttibute.Weapon)
				{
					numWeapon++;
					// Blocks with variation 3 count as weapons and are also tallied in
					// parabolicWeapon.
					if (b.atrWeaponVariation == 3)
					{
						parabolicWeapon++;
					}
				}
			}
		}

		public Vector3 GetCenterPosition()
		{
			Vector3 p = position;
			p.Z += SizeZ / 2;
			return p;
		}
		#endregion

		#region 制御
		public virtual void Initialize()
		{
			// This relies on Maxhp and EnergyMax having already been set by Analyze.
			Hp = Maxhp;
			Energy = EnergyMax;
			velocity = Vector3.Zero;
			torque = 0.0f;
			weaponWait = 0.0f;
			Status = STATUS.IDLE;
		}

		public virtual void Activate()
		{
			Active = true;
		}

		public void Deactivate()
		{
			Active = false;
		}

		public override void Update(float dt)
		{
			// While paused, the cooldown and regeneration stop, but base.Update still runs.
			if (!Pause)
			{
				if (weaponWait > 0)
				{
					weaponWait -= dt;
				}
				// For example, with the default 10 per second and dt = 0.5, Energy rises by 5 and
				// is capped at EnergyMax (100 after Analyze).
				Energy += EnergyResource * dt;
				if (Energy > EnergyMax)
				{
					Energy = EnergyMax;
				}
			}
			base.Update(dt);
		}

		// 移動（vx,vyは速度、turnは回転角）床と段差の補正をする
		public void Move(float vx, float vy, float turn, float dt)
		{
			// Only the horizontal velocity is overwritten, so vertical speed from Fall survives a
			// move.
			velocity.X = vx;
			velocity.Y = vy;

			Vector3 newPos = position;
			newPos.X += vx * dt;
			newPos.Y += vy * dt;
			// Keeps the heading in about -π..π; for example, angleZ 3.0 plus turn 0.5 gives 3.5,
			// which wraps to 3.5 - 2π ≈ -2.78.
			float newAngle = angleZ + turn;
			if (newAngle > Math.PI)
			{
				newAngle -= (float)Math.PI * 2;
			}
			else if (newAngle < -Math.PI)
			{
				newAngle += (float)Math.PI * 2;
			}

			Vector3 corrected = Vector3.Zero;
			// The stage compares the new pose against the old one. The step, shifted by the
			// returned correction, is applied only when there is no model or the hit test returns
			// false; otherwise position and angle stay unchanged.
			if (parts == null || !Game1.instance.stage.HitTestFloor(this, newPos, newAngle, position, angleZ, out corrected))
			{
				position = newPos + corrected;
				SetAngle(newAngle);
			}

			// The status follows the requested input even when the hit test blocked the move.
			// Horizontal motion takes priority over turning.
			if (vx != 0 || vy != 0)
			{
				Status = STATUS.RUN;
			}
			else if (turn > 0)
			{
				Status = STATUS.TURN_LEFT;
			}
			else if (turn < 0)
			{
				Status = STATUS.TURN_RIGHT;
			}
			else
			{
				Status = STATUS.IDLE;
			}
		}

		public void SetVelocity(Vector3 v)
		{
			velocity = v;
		}

		// 重力落下　空中にいればtrue
		protected virtual bool Fall(float dt)
		{
			StageBase stage = Game1.instance.stage;
			// Starting from rest with dt = 0.1, velocity.Z becomes -20 and the creature drops 2
			// units in this step.
			velocity.Z -= GRAVITY * dt;
			Vector3 p = position;
			p.Z += velocity.Z * dt;
			// Landing is only checked while moving down or holding still, so a rising jump passes
			// up through floors. On landing, the creature snaps to the floor height and vertical
			// speed is cleared.
			if (velocity.Z <= 0 && stage.HitTestFloor(p))
			{
				p.Z = stage.GetFloorHeight(p);
				velocity.Z = 0;
				position = p;
				return false;
			}
			position = p;
			return true;
		}
		#endregion

		#region 武器
		// 照準ブロックを目標に向ける
		public void SetAim(Vector3 target, bool immediate = false, float ratio = 1)
		{
			if (parts == null)
			{
				return;
			}
			foreach (ObjFuncBlock b in parts.objFuncBlock)
			{
				if (b != null && b.blockId > 0 && b.attrib == EnumObjectAttibute.Aim)
				{
					// The third argument is the inverse of immediate, and the aim tolerance is
					// scaled by ratio.
					b.SetAim(true, target, !immediate, AimingTolerance * ratio);
				}
			}
		}

		// 射程内で正面にhitGroupのキャラクターがいるか
		protected virtual bool TargetInSight(int hitGroup = 0)
		{
			if (hitGroup == 0)
			{
				// A hitGroup of 0 means the creature's own bullet group is used.
				hitGroup = BulletHitGroup;
			}
			// The search cone widens by AimingYaw. When a creature is found, every aim block is
			// pointed at that target's centre.
			CreatureBase target = Game1.instance.stage.GetCreature(position, AimingRange, ref rotation, AimingTolerance + AimingYaw, hitGroup);
			if (target == null)
			{
				return false;
			}
			SetAim(target.GetCenterPosition());
			return true;
		}

		// 全ての武器ブロックから弾を撃つ
		public void TriggerWeapon()
		{
			// Firing needs a model, an expired cooldown and at least BulletEnergy in reserve.
			if (parts == null || weaponWait > 0 || Energy < BulletEnergy)
			{
				return;
			}
			bool fire = false;
			foreach (ObjFuncBlock b in parts.objFuncBlock)
			{
				if (b != null && b.blockId > 0 && b.Trigger(BulletHitGroup, velocity, BulletSpeed, BulletLife))
				{
					fire = true;
				}
			}
			// The cost is paid once per trigger, however many blocks fired, and only if at least
			// one did. For example, with Energy 25 one volley leaves 15 and starts a 1-second
			// wait.
			if (fire)
			{
				Energy -= BulletEnergy;
				weaponWait = WeaponCooldown;
			}
		}
		#endregion

		#region 通知
		public virtual bool HitCallBack(CreatureBase cb, HitTestChain tgt1, HitTestChain tgt2)
		{
			return true;
		}

		public virtual void Notify(SIGNAL signal, int value)
		{
			// Damage is ignored once Hp is 0, and Hp is clamped at 0; for example, Hp 5 hit for 8
			// becomes 0. Each accepted hit plays the damage sound.
			if (signal == SIGNAL.DEAL_DAMAGE && Hp > 0)
			{
				Hp -= value;
				if (Hp < 0)
				{
					Hp = 0;
				}
				Sound(SE_TYPE.DAMAGE);
			}
		}

		public virtual void Notify(SIGNAL signal, Vector3 v)
		{
			if (signal == SIGNAL.APPLY_FORCE)
			{
				velocity += v;
			}
		}

		public virtual void Notify(SIGNAL signal, Vector3 v, float ratio)
		{
			if (signal == SIGNAL.FRAGMENT && Hp > 0)
			{
				// The fragment count is 10 * ratio, truncated, so a ratio of 0.35 gives 3.
				ObjExplosion.CreateObjExplosion(v, Vector3.Zero, 10f, 20f, (int)(10 * ratio), 3);
			}
		}

		// 鳴き声（コアハートの音）を位置に応じて鳴らす
		public void Sound(SE_TYPE type)
		{
			if (parts != null && type == SE_TYPE.DAMAGE)
			{
				Game1.instance.stage.PlaySound(parts.coreHeartId, GetCenterPosition());
			}
		}
		#endregion
	}
}
