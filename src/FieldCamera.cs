/*
 * Drives a ground-level camera that watches a target creature and, when Auto is on, picks a random
 * orbit or zoom mode after every 5 seconds of unlocked time. Update counts down the lock and drag
 * timers, applies the current mode's motion, eases lookat toward panTarget, and then hands off to
 * the base camera. SetPosition aims panTarget at the target's center unless the camera was dragged
 * within the last 3 seconds. Drag and Lock stop the automatic behaviour for a while, and Reset
 * returns to a still, targetless camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace VelroRa
{
	//フィールド(地上での)構図
	class FieldCamera : FreeCamera
	{
		//構図identify
		public enum MODE
		{
			FIX,		//固定
			ROTATION,	//回転
			APPROACH,	//寄り
		}
		/// <summary>
		/// Zero is FIX, so the camera stays still until RandomChange or the Mode setter picks a
		/// mode.
		/// </summary>
		MODE mode = 0;	
		public MODE Mode
		{
			get { return mode; }
			// Changing mode restarts the switch counter, so the next automatic change waits
			// another 5 unlocked seconds.
			set { mode = value; cnt = 0; }
		}
		CreatureBase target;		//注視対象
		public CreatureBase Target
		{
			get { return target; }
			// A new target clears any drag wait, so the camera follows it at once.
			set { target = value; dragWait = 0; }
		}
		//移動方向
		float moveDirection;
		//構図切り替えカウンタ
		float cnt = 0;
		//ロック時間（構図固定）
		public float Block;
		//寄り速度
		const float SPEED = 50;
		//旋回速度
		const float ROTSPEED = 11.25f * (float)Math.PI / 180;		//11.25度/秒			
		//注視点変更速度
		const float PANSPEED = 600;
		//構図切り替え時間
		const float SWITCH_TIMING = 5;
		//ドラッグ後、注視点を戻すまでの時間
		const float DRAG_WAIT = 3;
		//注視点
		Vector3 panTarget;
		//自動切り替え
		public bool Auto = true;
		//ドラッグ後カウンタ（ドラッグされてなければ0）
		float dragWait;

		//コンストラクタ
		public FieldCamera( StageBase.FloorRange rect) : base( rect)
		{
		}
		//更新
		public override void Update( GameTime gameTime)
		{
			//経過時刻[秒]取得
			float d = (float)gameTime.ElapsedGameTime.TotalSeconds;

			//ロック中なら
			if ( Block > 0) Block -= d;
			else cnt += d;
			//ドラッグ後の残り時間減算
			if ( dragWait > 0) dragWait -= d;
			//自動切り替えなおかつ構図ロックしていないなら
			if ( Auto && Block <= 0 && cnt >= SWITCH_TIMING)
			{
				//ランダムに構図切り替え
				RandomChange();
			}

			switch ( mode)
			{
				//水平方向に回転
				case MODE.ROTATION:
					// moveDirection is always -1 or 1, giving 11.25 degrees per second either way;
					// the wrap keeps angleZ within -π to π.
					angleZ += moveDirection * ROTSPEED * d;
					if ( angleZ < -Math.PI) angleZ += 2 * (float)Math.PI;
					else if ( angleZ > Math.PI) angleZ -= 2 * (float)Math.PI;
					break;
				//主体に寄る・離れる
				case MODE.APPROACH:
					// Zoom bounces between 100 and DISTANCE_MAX. For example, at distance 101 with
					// direction -1 and d = 0.05, the distance drops to 98.5, is clamped to 100,
					// and the direction flips to +1.
					distance += moveDirection * SPEED * d;
					if ( distance < 100)
					{
						distance = 100;
						moveDirection = -moveDirection;
					}
					else if ( distance > DISTANCE_MAX)
					{
						distance = DISTANCE_MAX;
						moveDirection = -moveDirection;
					}
					break;
			}
			//注視点変更
			Vector3 v = panTarget - lookat;
			// At 60 fps the pan step is 600/60 = 10 units. A gap of 25 moves 10 closer, and any
			// gap of 10 or less snaps. A zero-length vector is never normalized.
			if ( v.Length() > PANSPEED * d)
			{
				v.Normalize();
				v *= PANSPEED * d;
				lookat += v;
			}
			else lookat = panTarget;

			base.Update( gameTime);
		}
		//主体の位置に合わせて、視点、注視点をセットする
		public override void SetPosition()
		{
			//主体が存在してるなおかつドラッグ後でないなら
			if ( target != null && dragWait <= 0)
			{
				//主体のいる位置
				Vector3 v = target.GetCenterPosition();
				//レンズの中心から離れてたら注視点変更
				if ( v != lookat) panTarget = v;
			}
			base.SetPosition();
		}
		//フィールドを離れるときにリセット
		public override void Reset()
		{
			mode = MODE.FIX;
			target = null;
			cnt = 0;
			// Pinning panTarget to lookat prevents a pan toward a stale point after the reset.
			panTarget = lookat;
			base.Reset();
		}
		//ロック中かどうか
		public bool Locked()
		{
			return Block > 0;
		}
		//指定された時間ロックする
		public void Lock( float t)
		{
			Block = t;
			// cnt already pauses during a lock, so clearing it here makes the next random switch
			// come 5 seconds after the lock ends.
			cnt = 0;
		}
		//ドラッグされた場合
		public override void Drag( Vector2 vec)
		{
			base.Drag( vec);
			// Keeping panTarget at the dragged lookat stops Update from pulling the view back.
			// dragWait also makes SetPosition ignore the target for 3 seconds.
			panTarget = lookat;
			dragWait = DRAG_WAIT;
		}
		//ランダムに構図を決定
		public void RandomChange()
		{
			//回転、寄り
			Mode = ( Game1.instance.rnd.NextDouble() < 0.3 ) ? MODE.APPROACH : MODE.ROTATION;
			//時計回り、半時計回り
			moveDirection = ( Game1.instance.rnd.NextDouble() < 0.5) ? -1 : 1;
		}
	}
}
