/*
 * Wraps a loaded shader effect. The constructor caches its named parameters and techniques, and
 * each property setter writes its value straight into the matching shader parameter, keeping a
 * copy only where a getter exists. Off-screen passes work as on/off pairs.
 * SetShadowRenderTarget(true) sends drawing into the shadow target with the shadow-map technique;
 * the false call restores the back buffer, binds the result as a texture and picks the default
 * shadow technique through CurTeq. SetDrawTechique works the same way with a screen-sized target.
 * The support flags turn off when target creation throws, and later calls then skip those passes
 * or use simpler techniques.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
    public class MyEffect
    {
        /// <summary>
        /// The underlying shader; every parameter handle and technique below is looked up from it
        /// by name in the constructor.
        /// </summary>
        public Effect effect;

        /// <summary>
        /// Parameter handles are fetched once by name, so setters write to the GPU-side value
        /// without repeating the string lookup.
        /// </summary>
        private EffectParameter World_;
        private EffectParameter PosSub_;
        private EffectParameter CameraView_;
        private EffectParameter CameraProj_;
        private EffectParameter CameraPos_;
        private EffectParameter MeshTexture_;
        private EffectParameter LightPos_;
        private EffectParameter LightDir_;
        private EffectParameter LightAmbient_;
        private EffectParameter Shininess_;
        private EffectParameter ShadowMapTexture_;
        private EffectParameter FontTexture_;
        private EffectParameter SubColor1_;
        private EffectParameter SubColor2_;
        private EffectParameter FxParam1_;
        private EffectParameter FxParam2_;
        private EffectParameter FxParam3_;
        private EffectParameter mLightVP;
        private EffectParameter FxVectParam1_;
        public EffectParameter NormalMapTexture_;
        private EffectParameter TempScreenTexture_;
        private EffectParameter FogColor_;
        private EffectParameter FogCenter_;
        private EffectParameter FogR1_;
        private EffectParameter FogR2_;

        // Technique 配列の作成
        public EffectTechnique EffectShadowMap;
        public EffectTechnique EffectShadows;
        public EffectTechnique EffectShadows2;
        public EffectTechnique EffectFlat;
        public EffectTechnique EffectBlack;
        public EffectTechnique EffectBBText;//ビル―ボードテキスト
        public EffectTechnique EffectDrawArc;
        public EffectTechnique EffectZDisable;
        public EffectTechnique EffectNormalMap;
        public EffectTechnique EffectHQRender2D;
        public EffectTechnique EffectRoundEdge;//エッジ
        public EffectTechnique EffectSpecular;    
                
        /// <summary>
        /// Kept normalized by the DirectionalLight setter; SetUpLightMatrix and SetUpLightMatri2
        /// step back along it from the camera's look-at point to place the light.
        /// </summary>
        private Vector3 directionalLight;
        private Vector3 ambientLightColor;
        private float shininess;

        private float nearPlane = 1f;
        private float farPlane = 150f;

        private Vector3 posSub;
        private Matrix world;
        private Matrix view;
        private Matrix projection;
        /// <summary>
        /// Public, but assign through CurrentTechnique so that effect.CurrentTechnique changes with
        /// it; writing this field directly leaves the effect drawing with the old technique.
        /// </summary>
        public EffectTechnique currentTechnique;

        /// <summary>
        /// Reused sphere; SetUpLightMatrix overwrites its centre and radius on every call before
        /// building the light projection.
        /// </summary>
        private BoundingSphere bounds;

        /// <summary>
        /// Values for currentTequniqueDefault read by CurTeq; any other value makes CurTeq leave
        /// the current technique unchanged.
        /// </summary>
        public const int TEQNIQUE_SHADOWS = 0;
        public const int TEQNIQUE_SHADOWS2 = 1;
        private int currentTequniqueDefault;

        /// <summary>
        /// Put back on the device whenever an off-screen pass ends and drawing returns to the back
        /// buffer.
        /// </summary>
        private RasterizerState rasterizeState;
        /// <summary>
        /// Both start true in the constructor, are cleared when creating a render target throws,
        /// and can be set directly through EnableShawow and EnableHQRender.
        /// </summary>
        private bool shadowMapSupport;
        private bool hqRenderSupport;
            
        /// <summary>
        /// Created lazily and recreated whenever a target is null or reports IsContentLost.
        /// </summary>
        public RenderTarget2D shadowTarget;       
        public RenderTarget2D normalTarget;
        public RenderTarget2D tempScreenTarget;
        /// <summary>
        /// Viewport size at the moment normalTarget was last created.
        /// </summary>
        public Vector2 normalTargetSize;

        public Vector3 DirectionalLight
        {
            get { return directionalLight; }
            set
            {
                // Normalizes a copy so callers may pass any length; the vector must be non-zero,
                // since normalizing divides by its length.
                Vector3 lightDir = value;
                lightDir.Normalize();
                directionalLight = lightDir;
                LightDir_.SetValue(directionalLight);
            }
        }

        public void SetCurrentTequniqueDefault(int no)
        {
            currentTequniqueDefault = no;
        }

        public int GetCurrentTequniqueDefault()
        {
            return currentTequniqueDefault;
        }

        public void SetPlane(float nearP,float farP)
        {
            nearPlane = nearP;
            farPlane = farP;
        }

        /// <summary>
        /// Places the light 500 units behind the camera's look-at point along the light direction
        /// and fits the light frustum to a sphere around that point whose radius is the
        /// camera-to-target distance. Example: camera at (0,0,10), look-at at the origin and light
        /// direction (0,0,-1) give l = 10, a light at (0,0,500), and a sphere of radius 10 at the
        /// origin.
        /// </summary>
        public void SetUpLightMatrix(GraphicsDevice g, Camera camera)
        {
            if (shadowTarget != null)
            {
                float aspect = (float)shadowTarget.Width / shadowTarget.Height;
            }
            Vector3 lookAt = camera.CameraLookAt;
            Vector3 v = camera.CameraPosition - lookAt;
            float l = v.Length();
            Vector3 pos = -directionalLight * 500 + lookAt;
            bounds.Center = lookAt;
            bounds.Radius = l;
            // The view and projection are combined into one matrix for g_LightVP. The aspect is
            // fixed at 1, which matches the square 1024 by 1024 shadow target.
            Matrix lightViewProj = Matrix.CreateLookAt(pos, lookAt, Vector3.UnitZ) * CalcLightProjection(pos, bounds, 1f);

            mLightVP.SetValue(lightViewProj);
        }
        
        /// <summary>
        /// Builds a perspective projection whose cone just encloses the sphere as seen from the
        /// light. Crossing toLight with Up, and then crossing toLight with that result, gives a
        /// direction perpendicular to the light's line of sight. Scaled to the radius, it marks a
        /// point on the sphere's edge. The angle from the centre direction to that edge point is
        /// the half-angle of the cone.
        /// </summary>
        private static Matrix CalcLightProjection(Vector3 lightPos, BoundingSphere bounds, float aspect)
        {
            Vector3 toLight = lightPos - bounds.Center;

            Vector3 lightLeft;
            lightLeft = Vector3.Cross(toLight, Vector3.Up);
            lightLeft = Vector3.Cross(toLight, lightLeft);
            lightLeft.Normalize();

            lightLeft *= bounds.Radius;

            Vector3 lightsSideDir = (lightPos - (bounds.Center + lightLeft));
            // Example: light 500 units from the centre and radius 10 give a half-angle of about
            // atan(10/500), roughly 0.02 radians, so the doubled field of view is about 0.04
            // radians.
            float spreadAngle = (float)AngleBetweenVectors(-toLight, -lightsSideDir);
            
            spreadAngle *= 2f;  // otherwise the light will only cover a single side of the object. silly!

            // The near and far planes bracket the sphere along the light's line of sight: distance
            // 500 and radius 10 give 490 and 510.
            float nearZ = (toLight.Length() - bounds.Radius);
            float farZ = (toLight.Length() + bounds.Radius);


            float lightConeWidth = MathHelper.Clamp(spreadAngle, .01f, 179.99f);
            // When the light is inside the sphere, the distance minus the radius is negative, so
            // the near plane is raised to 0.01 to keep the projection valid.
            nearZ = MathHelper.Max(nearZ, 0.01f);
            return Matrix.CreatePerspectiveFieldOfView(lightConeWidth, aspect, nearZ, farZ);
        }

        /// <summary>
        /// Acos of the dot product divided by both lengths gives the angle in radians, between 0
        /// and π.
        /// </summary>
        private static double AngleBetweenVectors(Vector3 first, Vector3 second)
        {
            float dot = Vector3.Dot(first, second);
            float amt = first.Length() * second.Length();
            return Math.Acos(dot / amt);
        }

        /// <summary>
        /// Alternative light setup. The light sits at the camera's own distance behind the look-at
        /// point, for example 20 units back when the camera is 20 units from its target. It uses a
        /// fixed 45-degree field of view, clip planes 1 and 800, and the shadow target's aspect, or
        /// 1 when no target exists yet.
        /// </summary>
        public void SetUpLightMatri2(GraphicsDevice g, Camera camera)
        {
            float fieldOfView = MathHelper.PiOver4;
            float nearclip = 1;
            float farclip = 800;

            float aspect = 1f;
            if (shadowTarget != null)
                aspect = (float)shadowTarget.Width / shadowTarget.Height;

            Vector3 lookAt = camera.CameraLookAt;
            Vector3 v = camera.CameraPosition - lookAt;
            // The same value as v.Length(): the camera-to-target distance.
            float l=(float)System.Math.Sqrt((v.X*v.X + v.Y* v.Y + v.Z*v.Z));

            // 視線行列と射影行列
            Matrix lightViewProj = Matrix.CreateLookAt(-directionalLight * (l) + lookAt, lookAt, Vector3.UnitZ)
                    * Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspect, nearclip, farclip);

            mLightVP.SetValue(lightViewProj);
        }
        
        public Vector3 AmbientLightColor
        {
            get { return ambientLightColor; }
            set
            {
                ambientLightColor = value;
                LightAmbient_.SetValue(value);
            }
        }

        public float Shininess
        {
            get { return shininess; }
            set
            {
                shininess = value;
                Shininess_.SetValue(shininess);
            }
        }

        /// <summary>
        /// These setters write the shader parameter at once, so a new value is used by the next
        /// pass applied with this effect.
        /// </summary>
        public Matrix World
        {
            get { return world; }
            set
            {
                world = value;
                World_.SetValue(world);
            }
        }

        public Matrix View
        {
            get { return view; }
            set
            {
                view = value;
                CameraView_.SetValue(view);
            }
        }

        public Matrix Projection
        {
            get { return projection; }
            set
            {
                projection = value;
                CameraProj_.SetValue(projection);
            }
        }

        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique; }
            set
            {
                currentTechnique = value;
                effect.CurrentTechnique=currentTechnique;
            }
        }

        public Texture2D Texture
        {
            set { MeshTexture_.SetValue(value); }
        }

        public Vector3 PositionSub
        {
            get { return posSub; }
            set
            {
                posSub = value;
                PosSub_.SetValue(posSub);
            }
        }

        public Vector3 LightPosition
        {            
            set
            {               
                LightPos_.SetValue(value);
            }
        }

        public Vector3 CameraPosition
        {
            set
            {
                CameraPos_.SetValue(value);
            }
        }

        public Texture2D FontTexture
        {
            set { FontTexture_.SetValue(value); }
        }

        public Vector4 SubColor1
        {
            set
            {
                SubColor1_.SetValue(value);
            }
        }
        public Vector4 SubColor2
        {
            set
            {
                SubColor2_.SetValue(value);
            }
        }
        
        public float FxParam1
        {
            set
            {
                FxParam1_.SetValue(value);
            }
        }

        public float FxParam2
        {
            set
            {
                FxParam2_.SetValue(value);
            }
        }

        public float FxParam3
        {
            set
            {
                FxParam3_.SetValue(value);
            }
        }

        public Vector2 FxVectParam1
        {
            set 
            {
                FxVectParam1_.SetValue(value);
            }
        }

        public Vector4 FogColor
        {
            set 
            {
                FogColor_.SetValue(value);
            }
        }


        /// <summary>
        /// The shader receives the fog start radius and the fade width, both divided by 10. For
        /// example, r1 = 50 and r2 = 150 give g_fogR1 = 5 and g_fogR2 = 10. Equal radii give a
        /// width of 0.
        /// </summary>
        public void SetFogParam(Vector3 center, float r1, float r2)
        {            
            FogCenter_.SetValue(center);
            FogR1_.SetValue(r1 / 10);
            FogR2_.SetValue((r2-r1) / 10);
        }

        public bool ShadowMapSupport
        {
            get { return shadowMapSupport; }
        }


        public bool HQRenderSupport
        {
            get { return hqRenderSupport; }
        }



        /// <summary>
        /// Sets the diffuse and ambient light to half grey, then caches every parameter and
        /// technique by name, so the effect passed in must be the matching shader. It starts with
        /// the flat technique, both support flags on, and a default fog colour.
        /// </summary>
        public MyEffect(Effect effect)
        {
            this.effect = effect;
            effect.Parameters["g_LightDiffuse"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1f));
            effect.Parameters["g_LightAmbient"].SetValue(new Vector4(0.5f, 0.5f, 0.5f, 1f));


            World_ = effect.Parameters["g_World"];
            PosSub_ = effect.Parameters["g_PosSub"];
            CameraView_ = effect.Parameters["g_CameraView"];
            CameraPos_ = effect.Parameters["g_CameraPos"];
            CameraProj_ = effect.Parameters["g_CameraProj"];
            MeshTexture_ = effect.Parameters["g_MeshTexture"];
            ShadowMapTexture_ = effect.Parameters["g_ShadowMapTexture"];
            NormalMapTexture_ = effect.Parameters["g_NormalMapTexture"];
            TempScreenTexture_= effect.Parameters["g_TempScreenTexture"];
            FontTexture_ = effect.Parameters["g_MeshTexture2"];
            LightDir_ = effect.Parameters["g_LightDir"];
            LightPos_ = effect.Parameters["g_LightPos"];
            LightAmbient_ = effect.Parameters["g_LightAmbient"];
            Shininess_ = effect.Parameters["g_Shininess"];

            mLightVP = effect.Parameters["g_LightVP"];

            FogColor_ = effect.Parameters["g_fogColor"];
            FogCenter_ = effect.Parameters["g_fogCenter"];
            FogR1_ = effect.Parameters["g_fogR1"];
            FogR2_ = effect.Parameters["g_fogR2"];
            

            SubColor1_ = effect.Parameters["g_SubColor1"];
            SubColor2_ = effect.Parameters["g_SubColor2"];
            FxParam1_ = effect.Parameters["g_FxParam1"];
            FxParam2_ = effect.Parameters["g_FxParam2"];
            FxParam3_ = effect.Parameters["g_FxParam3"];
            FxVectParam1_ = effect.Parameters["g_FxVectParam1"];
            
            // Technique 配列の作成
            EffectShadowMap = effect.Techniques["ShadowMapRender"];
            EffectShadows = effect.Techniques["ShadowRender"];
            EffectShadows2 = effect.Techniques["ShadowRender2"];
            EffectFlat = effect.Techniques["FlatRender"];
            EffectBlack = effect.Techniques["BlackRender"];
            EffectBBText = effect.Techniques["BBTextRender"];
            EffectDrawArc = effect.Techniques["DrawArcRender"];
            EffectZDisable = effect.Techniques["ZDisableRender"];
            EffectNormalMap = effect.Techniques["NormalMapRender"];

            // 2Dハイクオリティー用。
            EffectHQRender2D = effect.Techniques["HQRender2D"];
            EffectRoundEdge = effect.Techniques["RoundEdgeRender"];
            EffectSpecular = effect.Techniques["SpecularRender"];

            // The cull mode that each off-screen pass puts back on the device when it ends.
            rasterizeState = RasterizerState.CullCounterClockwise;
            shadowMapSupport = true;
            hqRenderSupport = true;
            

            // Assigned through the property so that the effect's own technique is set as well.
            CurrentTechnique = EffectFlat;
            
            // Placeholder only; SetUpLightMatrix replaces the centre and radius before the sphere
            // is used.
            bounds = new BoundingSphere(Vector3.Zero, 1f);

            FogColor = new Vector4(0x87 / 255.0f, 0xCE / 255.0f, 0xEB / 255.0f, 1.0f);
        }



        public void RemapModel(Model model)
        {
            RemapModel(model, effect);
        }

        /// <summary>
        /// Replaces the effect on every part of every mesh, so drawing the model afterwards uses
        /// this shader and the parameters set through this class. Run it after loading a model and
        /// before drawing it.
        /// </summary>
        public static void RemapModel(Model model, Effect effect)
        {
            // モデルの全メッシュ×メッシュ部品にエフェクトを設定
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
            }
            
        }

        /// <summary>
        /// Loads the content asset named MyEffect. ContentManager caches loaded assets, so repeated
        /// calls on one manager wrap the same Effect instance.
        /// </summary>
        public static MyEffect LoadEffect(ContentManager content)
        {
            Effect effect_ = content.Load<Effect>("MyEffect");
            return new MyEffect(effect_);
        }

        /// <summary>
        /// Call with true before drawing shadow casters and with false before drawing the lit
        /// scene. The target is created on first use; if creation throws, shadowMapSupport becomes
        /// false and the second check returns before any target is bound.
        /// </summary>
        public void SetShadowRenderTarget(GraphicsDevice g,bool onOff=true)
        {
            if (!shadowMapSupport) return;
            if(shadowTarget==null||shadowTarget.IsContentLost)
            {
                shadowTarget = CreateRenderTargetForShadow(g, 1, SurfaceFormat.Single);
                if (!shadowMapSupport) return;
            }            

            if (onOff)
            {
                g.SetRenderTarget(shadowTarget);
                CurrentTechnique = EffectShadowMap;
            }
            else
            {
                g.SetRenderTarget(null);                
                // The target is unbound from the device first, so it can then be sampled as the
                // shadow map texture.
                ShadowMapTexture_.SetValue(shadowTarget);
                CurTeq();
                g.RasterizerState = rasterizeState;
            }
        }

        /// <summary>
        /// Switches to the shadow technique chosen by currentTequniqueDefault; other values keep
        /// the current technique.
        /// </summary>
        private void CurTeq()
        {
            switch(currentTequniqueDefault)
            {
                case TEQNIQUE_SHADOWS:
                    CurrentTechnique = EffectShadows;
                break;
                case TEQNIQUE_SHADOWS2:
                    CurrentTechnique = EffectShadows2;
                break;
            }
        }

        /// <summary>
        /// Changes only the technique, not the render target: true with shadow support gives the
        /// default shadow technique, and anything else gives flat.
        /// </summary>
        public void SetShadowTechnique(bool onoff)
        {
            if(onoff&&shadowMapSupport)
            {
                CurTeq();
            }
            else
            {
                CurrentTechnique = EffectFlat;
            }
        }

        /// <summary>
        /// With onoff true and both kinds of support, the scene is drawn into tempScreenTarget,
        /// cleared to transparent, using the shadow technique. With less support it draws directly,
        /// with the shadow technique if available or flat otherwise. With onoff false it returns to
        /// the back buffer, binds tempScreenTarget as g_TempScreenTexture and switches to flat.
        /// </summary>
        public void SetDrawTechique(GraphicsDevice g, bool onoff)
        {
            if (onoff)
            {
                //シャドウが使えて　ハイクオリィティーできるか

                if (shadowMapSupport && hqRenderSupport)
                {
                    if (normalTarget == null ||
                        normalTarget.IsContentLost
                    || tempScreenTarget == null
                    || tempScreenTarget.IsContentLost)
                    {
                        CreateRenderTargetForHQ(g);                       
                        // Creation threw and cleared hqRenderSupport, so the call returns with the
                        // render target and technique left as they were.
                        if (!hqRenderSupport) return;
                    }

                    g.SetRenderTarget(tempScreenTarget);
                    // Clearing to transparent leaves alpha at zero wherever nothing is drawn into
                    // the screen target.
                    g.Clear(Color.Transparent);
                    CurTeq();
                }
                else
                {
                    if (shadowMapSupport)
                    {
                        CurTeq();
                    }
                    else
                    {
                        CurrentTechnique = EffectFlat;
                    }
                    
                }
            }
            else
            {
                if (shadowMapSupport&&hqRenderSupport)
                {
                    g.SetRenderTarget(null);
                    if (TempScreenTexture_ != null) TempScreenTexture_.SetValue(tempScreenTarget);
                    CurrentTechnique = EffectFlat;
                    g.RasterizerState = rasterizeState;
                }
                else
                {
                    CurrentTechnique = EffectFlat;
                }
            }
        }

        
        
        /// <summary>
        /// シャドウマップ用レンダリングターゲットの作成
        /// </summary>
        /// <param name="device"></param>
        /// <param name="numberLevels"></param>
        /// <param name="surface"></param>
        /// <returns></returns>
        public RenderTarget2D CreateRenderTargetForShadow(
            GraphicsDevice device, int numberLevels = 1, SurfaceFormat surface = SurfaceFormat.Single)
        {
            // CheckTextureSize returns 1024 by 1024 for any back-buffer size, so the shadow map
            // always has that size. If creation throws, null is returned and shadowMapSupport is
            // turned off.
            int x, y;
            CheckTextureSize(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight,
                out x, out y);

            RenderTarget2D target = null;

            try
            {
                target = new RenderTarget2D(device, x, y, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            }
            catch (Exception e)
            {
                //ここに入るとシャドウマップなしで動くしかない
                shadowMapSupport = false;
            }
            
            return target;
        }

        public void SetNormalMapRenderTarget(GraphicsDevice g, bool onOff = true)
        {
            hqRenderSupport = false;
            if (!hqRenderSupport) return;

            if (normalTarget == null || 
                normalTarget.IsContentLost
                ||tempScreenTarget==null
                || tempScreenTarget.IsContentLost)
            {
                CreateRenderTargetForHQ(g);
                if (!hqRenderSupport) return;
            }

            if (onOff)
            {
                g.SetRenderTarget(normalTarget);
                CurrentTechnique = EffectNormalMap;
            }
            else
            {
                g.SetRenderTarget(null);                
                if (NormalMapTexture_ != null) NormalMapTexture_.SetValue(normalTarget);
                CurTeq();
                g.RasterizerState = rasterizeState;
            }
        }

        /// <summary>
        /// ハイクオリィティーレンダリング用　レンダリングターゲットの作成
        /// </summary>
        /// <param name="device"></param>
        public void CreateRenderTargetForHQ(GraphicsDevice device)
        {            
            // An exception from either allocation clears hqRenderSupport; a target that was
            // created before the failure is kept.
            try
            {
                // Each target is rebuilt on its own, only when it is null or lost, and at the
                // current viewport size; a change in viewport size alone does not rebuild either
                // target.
                if (normalTarget == null || normalTarget.IsContentLost)
                {
                    normalTargetSize.X = device.Viewport.Width;
                    normalTargetSize.Y = device.Viewport.Height;
                    normalTarget = new RenderTarget2D(device, (int)normalTargetSize.X, (int)normalTargetSize.Y, 
                        false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
                }

                if (tempScreenTarget == null || tempScreenTarget.IsContentLost)
                {
                    tempScreenTarget = new RenderTarget2D(device,
device.Viewport.Width, device.Viewport.Height,
                    false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
                }
            }
            catch (Exception e)
            {
                //ここに入るとハイクオリィティーレンダリングなしで動くしかない
                hqRenderSupport = false;
            }
            
        }


        

        /// <summary>
        /// Always outputs 1024 by 1024 and returns false, whatever width and height are passed.
        /// </summary>
        public static bool CheckTextureSize(int width, int height, out int newwidth, out int newheight)
        {
            bool checked_ = false;
            newwidth = 1024;
            newheight = 1024;

            
            return checked_;
        }

        /// <summary>
        /// The start and end angles are passed through as given, and the inner radius is sent as
        /// its squared distance from 0.5. Example: innerR = 0.3 gives (0.3 - 0.5)² = 0.04, and so
        /// does 0.7.
        /// </summary>
        public void SetArcParam(float beginRad, float endRad, float innerR, Color col1, Color col2)
        {
            FxParam1 = beginRad;
            FxParam2 = endRad;
            FxParam3 = (innerR - .5f) * (innerR - .5f);

            SubColor1 = col1.ToVector4();
            SubColor2 = col2.ToVector4();
        }

        /// <summary>
        /// Only sets the flag. If it is turned back on while shadowTarget is still null after a
        /// failure, the next SetShadowRenderTarget call tries to create the target again.
        /// </summary>
        public void EnableShawow(bool tf)
        {
            shadowMapSupport = tf;
        }

        public void EnableHQRender(bool tf)
        {
            hqRenderSupport = tf;
        }
    }
}
