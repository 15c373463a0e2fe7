/*
 * Holds eye, target and up vectors and keeps view and projection matrices built from them for the
 * renderer. SetCameraPosition rebuilds only the view matrix. The projection is rebuilt only by the
 * constructor and CalcProjectionViewMatrix, from the viewport with near 1 and far 800. The follow
 * and model cameras drive it through the two-vector SetCameraPosition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    /// <summary>
    /// カメラクラス
    /// 3次元特有の視点、焦点、画角、アス比、射影行列、ワールド行列、ビュー行列を定義
    /// </summary>

    public class Camera
    {
        private GraphicsDevice graphicsDevice;
        private Vector3 position;
        private Vector3 lookat;
        private Vector3 upVector;

        private Matrix viewMatrix;
        private Matrix projMatrix;

        /// <summary>
        /// Public so they can be changed, but they take effect only on the next projection rebuild.
        /// </summary>
        public float nearDistance = 1.0f;
        public float farDistance = 800.0f;
        public Vector3 CameraPosition
        {
            get { return this.position; }
        }
        public Vector3 CameraLookAt
        {
            get { return this.lookat; }
        }

        public Matrix ViewMatrix
        {
            get { return this.viewMatrix; }
        }

        private void setViewMatrix()
        {
            this.viewMatrix = Matrix.CreateLookAt(this.position, this.lookat, this.upVector);
        }
        public void SetCameraPosition(Vector3 pos, Vector3 lok, Vector3 upVect)
        {
            this.position.X = pos.X;
            this.position.Y = pos.Y;
            this.position.Z = pos.Z;
            this.lookat.X = lok.X;
            this.lookat.Y = lok.Y;
            this.lookat.Z = lok.Z;
            this.upVector.X = upVect.X;
            this.upVector.Y = upVect.Y;
            this.upVector.Z = upVect.Z;
            setViewMatrix();
        }
        /// <summary>
        /// Fixes up as UnitZ, so world Z is vertical for every caller of this overload.
        /// </summary>
        public void SetCameraPosition(Vector3 pos, Vector3 lok)
        {
            this.position.X = pos.X;
            this.position.Y = pos.Y;
            this.position.Z = pos.Z;
            this.lookat.X = lok.X;
            this.lookat.Y = lok.Y;
            this.lookat.Z = lok.Z;
            this.upVector = Vector3.UnitZ;
            setViewMatrix();
        }

        public Matrix ProjectionMatrix
        {
            get { return this.projMatrix; }
        }

        /// <summary>
        /// Portrait keeps a 45° vertical field of view. In landscape, fovy =
        /// 2·atan(tan(22.5°)/aspect) keeps 45° horizontally instead: at 1920×1080 the aspect is
        /// 1.778, tan 22.5° = 0.414, 0.414/1.778 = 0.233, and fovy comes to about 26.2°.
        /// </summary>
        private void setProjMatrix()
        {
            float width = graphicsDevice.Viewport.Width;
            float height = graphicsDevice.Viewport.Height;
            float fovy = MathHelper.PiOver4;
            float near = this.nearDistance;
            float far = this.farDistance;
            float aspect = width / height;
            if (width > height)
            {
                fovy = (float)(2 * System.Math.Atan(System.Math.Tan(fovy / 2) / (width / height)));//横画面のとき
            }

            this.projMatrix = Matrix.CreatePerspectiveFieldOfView(fovy, aspect, near, far);
        }
        /// <summary>
        /// Same as above but takes an explicit viewport instead of the device's.
        /// </summary>
        private void setProjMatrix(Viewport vp)
        {
            float width = vp.Width;
            float height = vp.Height;
            float fovy = MathHelper.PiOver4;
            float near = this.nearDistance;
            float far = this.farDistance;
            float aspect = width / height;
            if (width > height)
            {
                fovy = (float)(2 * System.Math.Atan(System.Math.Tan(fovy / 2) / (width / height)));//横画面のとき
            }

            this.projMatrix = Matrix.CreatePerspectiveFieldOfView(fovy, aspect, near, far);
        }
        public Camera(GraphicsDevice graphicsDevice, Vector3 pos, Vector3 look, Vector3 upVect)
        {
            this.graphicsDevice = graphicsDevice;
            position = pos;
            lookat = look;
            upVector = upVect;
            setProjMatrix();
            setViewMatrix();
        }

        public void CalcProjectionViewMatrix()
        {
            setProjMatrix();
            setViewMatrix();
        }
        /// <summary>
        /// The two matrices do not depend on each other, so their order here does not matter.
        /// </summary>
        public void CalcProjectionViewMatrix(Viewport vp)
        {
            setViewMatrix();
            setProjMatrix(vp);
        }
        /// <summary>
        /// A tap with Y below 100 pixels lowers the eye by 0.1 while keeping the look-at point,
        /// then rebuilds the view.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Vector2 pos;
            if (Game1.instance.touchStatus.TapStat(out pos))
            {
                if (pos.Y < 100)
                {
                    this.position.X += 0f;
                    this.position.Y += 0f;
                    this.position.Z += -0.1f;
                    setViewMatrix();
                }
            }
        }
    }
}
