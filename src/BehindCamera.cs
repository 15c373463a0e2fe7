/*
 * Follows a creature from behind: each Update reads the target's position and facing, puts the eye
 * behind and above it and the look-at point ahead, and sends both to the shared camera. When the
 * target is null or its Hp is 0 or less, the last point and angle are kept, so the camera freezes.
 */
using System;
using Android.Util;
using Microsoft.Xna.Framework;

namespace VelroRa
{
    /// <summary>
    /// カメラクラス
    /// 3次元特有の視点、焦点、画角、アス比、射影行列、ワールド行列、ビュー行列を定義
    /// 指定した対象の背後を追尾するカメラクラス
    /// </summary>
    class BehindCamera
    {
        CreatureBase target = null;
        float angleZ;
        Vector3 lookat = Vector3.Zero;
        public CreatureBase Target
        {
            get { return this.target; }
            set { this.target = value; }
        }
        public float LookAtDistance { get; set; } = 100.0f;
        public float Distance { get; set; } = 200.0f;
        public float Height { get; set; } = 100.0f;


        public void Update(GameTime gameTime)
        {
            //condition生存中は、キャラクターに追従する
            if (target != null && target.Hp>0)
            {
                this.lookat = target.GetPosition();
				if(lookat.Z < 0)
					lookat.Z = 0;
                // Adds π to the creature's angle. Example: angleZ 0 gives direction (0,1,0), at =
                // lookat+(0,100,0), and eye = lookat−(0,200,0) raised by 100.
                angleZ = target.GetAngleZ() + (float)Math.PI;
            }
            //ビュー行列Generation
            Vector3 at=this.lookat;
            Vector3 position=this.lookat;
            Vector3 direction=Vector3.Transform(Vector3.UnitY,Matrix.CreateRotationZ(this.angleZ));
            at += direction * LookAtDistance;
            position -= direction * Distance;
            position.Z += Height;
            if (target != null)
            {
                // Larger targets push the eye further back and higher by their SizeY and SizeZ.
                position -= direction * (target.SizeY);
                position.Z += target.SizeZ;
            }

            Game1.instance.camera.SetCameraPosition(position, at);
        }
    }
}
