/*
 * Defines scene objects derived from VoxelObjectBase that are updated and drawn each frame: a
 * burst of sparks with simple ballistic motion and a floor bounce, a floor arrow, a row of floor
 * blocks, a short-lived test block, floating text that rises and then expires, and a projectile
 * that moves, tests the floor and collisions, and notifies whatever creature it hits. Most of
 * these objects keep a local transform matrix and a world position, and each property setter
 * rebuilds the combined world matrix, so changes must go through the setters rather than the
 * fields. Draw usually queues a model through Game1.instance.AddDrawModel with the object as
 * owner, while the DrawDirect methods draw straight away with a given effect technique.
 * ShapeStatus is a separate record of counts and colour sums that can be cleared, copied or added
 * together.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace VelroRa {
    /// <summary>
    /// Spark burst: every spark has its own position, velocity and remaining life, and all sparks
    /// share one block model.
    /// </summary>
    class ObjExplosion : VoxelObjectBase {
        ModelSingleBlock model = new ModelSingleBlock();

        Matrix modelTranslation;     // 個々のモデルの位置・回転情報
        Matrix modelPosRot;          // オブジェクトのワールド
        Vector3 worldPos;
        /// <summary>
        /// positions, velocities and life are parallel arrays indexed by spark, each of length
        /// numSpark.
        /// </summary>
        Vector3[] positions;
        Vector3[] velocities;
        float[] life;
        int numSpark;
        /// <summary>
        /// Starts true so the object counts as alive before its first Update.
        /// </summary>
        bool alive_ = true;

        public override Matrix world { get { return modelPosRot; } }
        /// <summary>
        /// Both setters rebuild the world matrix as local transform then translation to worldPos,
        /// so scaling happens around the object's own origin.
        /// </summary>
        public Matrix translation { get { return modelTranslation; } set { modelTranslation = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }
        public Vector3 position { get { return worldPos; } set { worldPos = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }

        /// <summary>
        /// Builds the burst and registers it with the voxel object controller so it is updated and
        /// drawn.
        /// </summary>
        public static void CreateObjExplosion(Vector3 pos, Vector3 dir, float speedMin, float speedMax, int num, int color, float zoom = 1.0f) {
            Game1.instance.voxelObjectController.AddVoxelObject(new ObjExplosion(pos, dir, speedMin, speedMax, num, color, zoom));
        }

        public ObjExplosion(Vector3 pos, Vector3 v0, float speedMin, float speedMax, int num, int color, float zoom = 1.0f) {
            numSpark = num;
            model.Initialize(color, false);

            positions = new Vector3[numSpark];
            velocities = new Vector3[numSpark];
            life = new float[numSpark];

            // A zoom of exactly 1 gives the identity matrix, otherwise a uniform scale; this is
            // set before position so the position setter combines the final local transform.
            translation = (zoom == 1) ? Matrix.Identity : Matrix.CreateScale(zoom);
            position = pos;

            for (int i = 0; i < numSpark; i++) {
                positions[i] = pos;
                // Every spark starts 3 units above pos in Z.
                positions[i].Z += 3.0f;
                // Direction uses a random horizontal angle and a Z component in [0.5, 1.5), so
                // after normalising it always points upward; e.g. angle 0 and Z 0.5 give
                // (1,0,0.5), normalised to about (0.894,0,0.447).
                double a = Game1.instance.rnd.NextDouble() * (2.0 * Math.PI);
                velocities[i].X = (float)Math.Cos(a);
                velocities[i].Y = (float)Math.Sin(a);
                velocities[i].Z = (float)Game1.instance.rnd.NextDouble() + 0.5f;
                velocities[i].Normalize();
                // Scales the unit direction by a uniform random speed in [speedMin, speedMax);
                // with speed 10 the example direction becomes about (8.94,0,4.47) before v0 is
                // added.
                velocities[i] *= (float)(Game1.instance.rnd.NextDouble() * (speedMax - speedMin) + speedMin);
                velocities[i] += v0;
                // Life is staggered by i % 10 from 1.0 to 1.45 in steps of 0.05, so sparks expire
                // over a spread of time instead of all at once.
                life[i] = 1.0f + (i % 10) * 0.05f;
            }
        }

        public override void Update(float dt) {
            // Move the shard around.
            alive_ = false;
            // alive_ was cleared above and is set again by any spark with life left, so the burst
            // dies on the first Update after its last spark expires, or at once when num is 0.
            for (var i = 0; i < numSpark; i++) {
                life[i] -= dt;
                if (0 < life[i]) {
                    alive_ = true;
                    var velocity = velocities[i];
                    // Acceleration opposes the current horizontal velocity, acting as drag
                    // proportional to speed, and pulls down by a constant 60 in Z.
                    var gravity = new Vector3(-velocity.X, -velocity.Y, -60);
                    velocities[i] += gravity * dt;
                    // Moves by the average of the old and new velocity, which tracks the constant
                    // part of the acceleration more closely than using either one alone.
                    positions[i] += (velocity + velocities[i]) * 0.5f * dt;

                    // Bounces off the Z = 0 plane only while falling: Z speed is reversed and
                    // scaled by 0.8 (e.g. -10 becomes 8) and the spark is clamped to the plane.
                    if (positions[i].Z < 0 && velocities[i].Z < 0) {
                        velocities[i].Z = -velocities[i].Z * 0.8f;
                        positions[i].Z = 0;
                    }
                }
            }

        }

        public override void Draw() {
            // Draw the shards.
            if (alive_) {
                // Each live spark is drawn with a translation-only matrix, so the zoom held in
                // translation is not part of the spark's drawn transform.
                for (var i = 0; i < numSpark; i++) {
                    if (0 < life[i]) {
                        Game1.instance.AddDrawModel(Matrix.CreateTranslation(positions[i]), model, this);
                    }
                }
            }
        }

        public override bool Alive() { return alive_; }
    }


    /// <summary>
    /// Stationary floor arrow: Update does nothing and alive_ is never changed, so Alive stays
    /// true.
    /// </summary>
    internal class ObjFloorArrow : VoxelObjectBase {
        ModelFloorArrow model = new ModelFloorArrow();

        Matrix modelRotation;        // 個々のモデルの位置・回転情報
        Matrix modelPosRot;          // オブジェクトのワールド
        Vector3 worldPos;

        bool alive_ = true;

        public override Matrix world { get { return modelPosRot; } }
        /// <summary>
        /// Here translation comes before rotation, so the rotation also turns the position around
        /// the world origin, unlike the other objects in this file.
        /// </summary>
        public Matrix rotation { get { return modelRotation; } set { modelRotation = value; modelPosRot = Matrix.CreateTranslation(worldPos) * modelRotation; } }
        public Vector3 position { get { return worldPos; } set { worldPos = value; modelPosRot = Matrix.CreateTranslation(worldPos) * modelRotation; } }

        public ObjFloorArrow() {
            // 床の矢印
            model.Initialize(Game1.instance.GraphicsDevice);
            // The constructor writes the fields directly, so modelPosRot and therefore world keep
            // their default value until the rotation or position setter is called.
            modelRotation = Matrix.Identity;
            worldPos = Vector3.Zero;
        }

        /// <summary>
        /// Passes the mirror flag straight to the arrow model.
        /// </summary>
        public void MirrorMode(bool tf) {
            model.MirrorMode(tf);
        }

        public override void Update(float dt) {
        }

        public override void Draw() {
            Game1.instance.AddDrawModel(world, model, this);
        }

        public override bool Alive() { return alive_; }
    }

    // 床走るやつ
    public class ObjFloorRun : VoxelObjectBase {
        /// <summary>
        /// One block per column of the floor width; drawEnable marks which of them are queued by
        /// Draw.
        /// </summary>
        ModelSingleBlock[] blocks;
        bool[] drawEnable;
        int blockNum;

        Matrix modelTransition;      // 個々のモデルの位置・回転情報
        Matrix modelRotation;        // 個々のモデルの位置・回転情報
        Matrix worldPosRot;          // オブジェクトのワールド

        public Vector3 worldPosition;
        public Matrix worldTransition;
        Matrix dirX;

        public override Matrix world { get { return worldPosRot; } }
        /// <summary>
        /// World is model offset, then rotation, then the world translation held in
        /// worldTransition.
        /// </summary>
        public Matrix rotation { get { return modelRotation; } set { modelRotation = value; worldPosRot = modelTransition * modelRotation * worldTransition; } }
        public Vector3 position { get { return worldPosition; } set { worldPosition = value; worldTransition = Matrix.CreateTranslation(worldPosition); worldPosRot = modelTransition * modelRotation * worldTransition; } }
        public Matrix defaultTransition { get { return modelTransition; } }

        public ObjFloorRun() {
        }

        /// <summary>
        /// Arrays are reallocated only when the floor width changes; otherwise existing blocks are
        /// reused and only re-initialised from the new surface data.
        /// </summary>
        public void Initialize(FloorMapData floorMap, int zoom = 20) {
            if (blocks == null || blockNum != floorMap.floorWidth) {
                blockNum = floorMap.floorWidth;
                blocks = new ModelSingleBlock[blockNum];
                drawEnable = new bool[blockNum];
            }
            for (var i = 0; i < floorMap.floorWidth; i++) {
                // After reallocation every slot is null, so a fresh block is created for it here.
                if (blocks[i] == null) {
                    blocks[i] = new ModelSingleBlock();
                    drawEnable[i] = false;
                }

                blocks[i].drawShadowFlag = false;
                // Surface values above 1 pick palette value minus 2 (e.g. 5 gives palette 3); 0
                // and 1 leave the column hidden.
                if (floorMap.surfaceData[i] > 1) {
                    blocks[i].Initialize(floorMap.surfaceData[i] - 2, true);
                    drawEnable[i] = true;
                }
                else {
                    drawEnable[i] = false;
                }

                // オブジェクト用ブロック初期化
                blocks[i].DrawFloorOnly(true);
            }

            modelTransition = Matrix.CreateTranslation(0, 0, -10.501f);
            Vector3 pos;
            // The row's start is shifted back by the floor offsets in steps of 20, the same
            // spacing dirX uses between blocks.
            pos.X = -floorMap.floorOffsetWidth * 20;
            pos.Y = -floorMap.floorOffsetHeight * 20;
            pos.Z = 0;
            // The position and rotation setters both rebuild worldPosRot from the model offset set
            // above, so it reflects all three parts.
            position = pos;
            rotation = Matrix.Identity;
            // Step between neighbouring blocks: 20 units along local X.
            dirX = Matrix.CreateTranslation(Vector3.UnitX * 20f);
        }
        public void SetModelTransition(Vector3 trans, float scale) {
            // Translation is applied before the scale, so the scale also multiplies trans.
            modelTransition = Matrix.CreateTranslation(trans) * Matrix.CreateScale(scale);
            worldPosRot = modelTransition * modelRotation * worldTransition;
        }

        public override void Update(float dt) {
        }

        public override void Draw() {
            var mat = world;
            for (var i = 0; i < blockNum; i++) {
                if (drawEnable[i]) {
                    Game1.instance.AddDrawModel(mat, blocks[i], this);
                }
                // Pre-multiplying puts the 20-unit step in the object's local frame, so block i
                // sits at local X = 20 * i and the step is scaled and rotated with the object; it
                // advances for hidden columns too so blocks stay aligned to their column.
                mat = dirX * mat;
            }
        }
        /// <summary>
        /// Draws every block regardless of drawEnable and needs Initialize to have run; PreDraw on
        /// the first block runs only when first is true.
        /// </summary>
        public void DrawDirect(Matrix world, Microsoft.Xna.Framework.Graphics.EffectTechnique effect, bool first = true) {
            if (first) {
                blocks[0].PreDraw();
            }
            var mat = world;
            for (var i = 0; i < blockNum; i++) {
                blocks[i].Draw(mat, this, effect);
                mat = dirX * mat;
            }
        }
        /// <summary>
        /// Always reports not alive.
        /// </summary>
        public override bool Alive() { return false; }
    }

    // テストブロック
    class ObjTestBlock : VoxelObjectBase {
        ModelSingleBlock model = new ModelSingleBlock();

        Matrix modelTranslation;     // 個々のモデルの位置・回転情報
        Matrix modelPosRot;          // オブジェクトのワールド
        Vector3 worldPos;

        /// <summary>
        /// Counts Update calls rather than time.
        /// </summary>
        int count;

        bool alive_ = true;

        public override Matrix world { get { return modelPosRot; } }
        public Matrix translation { get { return modelTranslation; } set { modelTranslation = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }
        public Vector3 position { get { return worldPos; } set { worldPos = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }

        /// <summary>
        /// Scale is set before position so the position setter combines it.
        /// </summary>
        public ObjTestBlock(Vector3 pos, int pal = 10, float scale = 4.0f, int life = 1) {
            // オブジェクト
            model.Initialize(pal, false);

            translation = Matrix.CreateScale(scale);
            count = life;
            position = pos;
        }

        public override void Update(float dt) {
            // Decrements once per call whatever dt is; with life 1 the block stays alive after the
            // first Update (count 0) and is flagged dead on the second (count -1).
            count -= 1;
            if (count < 0) {
                alive_ = false;
            }
        }

        public override void Draw() {
            Game1.instance.AddDrawModel(world, model, this);
        }

        public override bool Alive() { return alive_; }
    }

    // 文字列オブジェクト
    class ObjText : VoxelObjectBase {
        ModelText model = new ModelText();

        Matrix modelTranslation;     // 個々のモデルの位置・回転情報
        Matrix modelPosRot;          // オブジェクトのワールド
        Vector3 worldPos;
        public Vector4 stringColor;
        public float stringScale;

        /// <summary>
        /// Starting position that the rise animation in Update offsets from each frame.
        /// </summary>
        Vector3 posOrg;
        double liveTime;
        double liveTimeRest;
        public string textData_;
        public string[] multiLineTextData_;
        /// <summary>
        /// One translation per character of textData_, newline characters included, filled in by
        /// GetWorld.
        /// </summary>
        Matrix[] textDataPos;
        Camera targetCamera;

        bool alive_ = true;
        bool multiLine;

        public override Matrix world { get { return modelPosRot; } }
        public Matrix translation { get { return modelTranslation; } set { modelTranslation = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }
        public Vector3 position { get { return worldPos; } set { worldPos = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }
        public string textData {
            get {
                return textData_;
            }
            set {
                // The position buffer only grows, never shrinks, so it is always at least as long
                // as the current text.
                if (textDataPos.Length < value.Length) textDataPos = new Matrix[value.Length];
                if (multiLine) {
                    // マルチ行モードなら、改行を入れて、行列化
                    textData_ = value;
                    SetMultiLine();
                } else {
                    // シングルライン処理
                    textData_ = value;
                }
            }
        }

        public static void CreateObjText(Vector3 pos, string str, Color col ,float scale = 1.0f, bool multiLineFlag = false) {
            Game1.instance.voxelObjectController.AddVoxelObject(new ObjText(pos, str, col, scale, multiLineFlag));
        }

        public int GetTextLength() {
            return textData.Length;
        }
        /// <summary>
        /// Index 0 recomputes every character position to face the target camera and cache it; any
        /// other index only reads the cache, so callers must ask for index 0 first.
        /// </summary>
        public void GetWorld(int t, out Matrix mat) {
            if (t == 0) {
                if (multiLine == false) {
                    // 行単位て位置決め
                    var inv = Matrix.Invert(targetCamera.ViewMatrix);
                    // The camera's right vector in world space, taken from the inverse view
                    // matrix.
                    var x = Vector3.TransformNormal(Vector3.UnitX, inv);
                    // Centres the text on position: with 5 drawn characters and scale 2, left is
                    // 4, so characters run from -4 to +4 along the camera's right vector.
                    var left = (Utils.CountDrawLength(textData_) - 1) * stringScale / 2.0f;
                    var temp = position - x * left;
                    for (int i = 0; i < textData_.Length; i++) {
                        textDataPos[i] = Matrix.CreateTranslation(temp);
                        // Characters below a space get a slot but do not advance the cursor,
                        // sharing a position with the next character.
                        if (textData_[i] >= ' ') {
                            temp += x * stringScale;
                        }
                    }
                } else {
                    // 複数行処理
                    // 行単位て位置決め
                    var inv = Matrix.Invert(targetCamera.ViewMatrix);
                    var x = Vector3.TransformNormal(Vector3.UnitX, inv);
                    var y = Vector3.TransformNormal(Vector3.UnitY, inv);

                    int ii = 0;
                    for (int ii2 = 0; ii2 < multiLineTextData_.Length; ii2++) {
                        var left = (Utils.CountDrawLength(multiLineTextData_[ii2]) - 1) * stringScale / 2.0f;
                        // Each line is centred on its own and moved down by scale times its line
                        // index along the camera's up vector.
                        var temp = position - x * left - y * stringScale * ii2;
                        for (int i = 0; i < multiLineTextData_[ii2].Length; i++) {
                            textDataPos[ii] = Matrix.CreateTranslation(temp);
                            ii++;
                            if (multiLineTextData_[ii2][i] >= ' ') {
                                temp += x * stringScale;
                            }
                        }

                        // 改行文字分の移動
                        if (ii2 < multiLineTextData_.Length - 1) {
                            textDataPos[ii] = Matrix.CreateTranslation(temp);
                            ii++;
                        }
                    }
                }
            }
            mat = textDataPos[t];
        }

        public ObjText(Vector3 pos, string str, Color col, float scale = 1.0f, bool multiLineFlag = false) {
            translation = Matrix.Identity;
            posOrg = pos;
            position = pos;
            // Whole lifetime is 1.0 in dt units.
            liveTime = 1.0;
            liveTimeRest = liveTime;
            
            textData_ = str;
            int len = str.Length;
            // Sized to the text so each character index has a position slot.
            textDataPos = new Matrix[len];
            stringScale = scale;
            stringColor = col.ToVector4();

            // Defaults to the game camera; SetTargetCamera can replace it.
            targetCamera = Game1.instance.camera;
            multiLine = multiLineFlag;
            if (multiLine) {
                // マルチ行モードなら、改行を入れて、行列化
                SetMultiLine();
            }
        }

        /// <summary>
        /// Splits textData_ on '\n': newlines are counted to size the array (newlines plus one
        /// lines), then characters are appended to the current line; a trailing newline leaves an
        /// empty last line.
        /// </summary>
        void SetMultiLine() {
            int ii = 1;
            int ii2 = 1;

            // 改行回数
            for (int i = 0; i < textData_.Length; i++) {
                if (textData_[i] == '\n') {
                    ii2++;
                }
            }
            multiLineTextData_ = new string[ii2];
            for (int i = 0; i < ii2; i++) {
                multiLineTextData_[i] = "";
            }
            ii = 0;
            for (int i = 0; i < textData_.Length; i++) {
                if (textData_[i] == '\n') {
                    ii++;
                } else {
                    multiLineTextData_[ii] += textData_[i];
                }
            }
        }

        public override void Update(float dt) {
            // 寿命処理
            liveTimeRest -= dt;
            var pos = posOrg;
            if (liveTimeRest > 0.0f) {
                // Progress runs twice as fast as elapsed time and is clamped at 1, so the rise
                // finishes within the first half of the lifetime.
                var t = (liveTime - liveTimeRest) * 2.0;
                if (t > 1.0) {
                    t = 1.0;
                }
                // Z offset rises from 0 to 8 along a cosine ease; e.g. elapsed 0.25 gives t 0.5
                // and an offset of 8 - 8cos(pi/4), about 2.34.
                pos.Z += 8f - (float)(Math.Cos(t * Math.PI / 2.0) * 8.0);

                position = pos;
            } else {
                // Once the lifetime runs out the text is flagged dead and its position is no
                // longer updated.
                alive_ = false;
            }
        }

        public override void Draw() {
            Game1.instance.AddDrawModel(world, model, this);
        }
        /// <summary>
        /// Draws immediately with the given technique; PreDraw runs only when first is true.
        /// </summary>
        public void DrawDirect(Matrix world, Microsoft.Xna.Framework.Graphics.EffectTechnique effect, bool first = true) {
            if (first) {
                model.PreDraw();
            }
            model.Draw(world, this, effect);
        }
        public void SetTargetCamera(Camera c) {
            targetCamera = c;
        }

        public override bool Alive() { return alive_; }
    }

    /// <summary>
    /// Projectile block that moves with optional gravity, dies at the end of its life, and on a hit
    /// notifies the creature it struck.
    /// </summary>
    public class ObjWeapon : VoxelObjectBase {
        ModelSingleBlock model = new ModelSingleBlock();

        Matrix modelTranslation;     // 個々のモデルの位置・回転情報
        Matrix modelPosRot;          // オブジェクトのワールド
        Vector3 worldPos;
        /// <summary>
        /// A negative hit group turns off all floor and collision tests in Update.
        /// </summary>
        int hitGroup;
        int atk;
        float life;
        float count;
        float gravity;
        float scale;
        Vector3 speed;
        Matrix orgTrans;

        bool alive_ = true;

        public override Matrix world { get { return modelPosRot; } }
        public Matrix translation { get { return modelTranslation; } set { modelTranslation = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }
        public Vector3 position { get { return worldPos; } set { worldPos = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); } }

        public ObjWeapon(int hitGroup, int atk, int paletteNo, Vector3 pos, Matrix translation, Vector3 speed, float life, float gravity = 0) {
            // Initialize resets every field, alive_ included, so an existing instance can be set
            // up again by calling it.
            Initialize(hitGroup, atk, paletteNo, pos, translation, speed, life, gravity);
        }

        public void Initialize(int hitGroup, int atk, int paletteNo, Vector3 pos, Matrix translation, Vector3 speed, float life, float gravity = 0) {
            // オブジェクト
            model.Initialize(paletteNo, false);
            this.hitGroup = hitGroup;
            this.atk = atk;
            this.life = life;
            this.speed = speed;
            this.gravity = gravity;

            // Fixed draw scale of 1.8, also passed to the collision test.
            scale = 1.0f * 1.8f;
            orgTrans = translation;
            modelTranslation = Matrix.CreateScale(scale) * translation;

            count = 0;
            position = pos;
            alive_ = true;
        }

        public override void Update(float dt) {
            count += dt;
            // Count is clamped and the object flagged dead, but it still moves and tests
            // collisions during this Update.
            if (count > life) {
                count = life;
                alive_ = false;
            }

            // Rebuilt every Update so a value set through Scale takes effect on the next frame.
            modelTranslation = Matrix.CreateScale(scale) * orgTrans;

            if (gravity != 0) {
                this.speed.Z -= gravity * dt;
            }
            // Goes through the position setter so world is rebuilt before the collision test uses
            // it.
            this.position += this.speed * dt;

            // あたり判定
            if (hitGroup >= 0) {
                // Falling below Z -2 or touching the floor ends the projectile before any creature
                // test.
                if (position.Z < -2) {
                    alive_ = false;
                    return;
                }
                if (Game1.instance.stage.HitTestFloor(position)) {
                    alive_ = false;
                    return;
                }

                List<VelroRa.HitTest.HitTestChain> hit = new List<VelroRa.HitTest.HitTestChain>();
                // Only the first hit entry is used; if it has no character the projectile keeps
                // flying.
                if (Game1.instance.stage.CheckCollision(scale, world, hitGroup, hit)) {
                    var opp = hit[0].character;
                    if (opp != null) {
                        int atk0 = atk;

                        // フラグメントを発生させる
                        opp.Notify(CreatureBase.SIGNAL.FRAGMENT, position, 0.5f);

                        opp.Notify(CreatureBase.SIGNAL.DEAL_DAMAGE, atk0);

                        alive_ = false;
                    }
                }
            }
        }

        public override void Draw() {
            Game1.instance.AddDrawModel(world, model, this);
        }

        public override bool Alive() { return alive_; }

        public float Scale { get => scale; set => scale = value; }
    }

    /// <summary>
    /// Counts of block kinds, size and summed colour values for a shape.
    /// </summary>
    public class ShapeStatus {
        public int numberBox;
        public int numberFuncBlock;
        public int numberJointBlock;
        public int numberSurface;
        public int sizeX;
        public int sizeY;
        public int sizeZ;
        public Vector3 rgbSurface;
        public Vector3 rgbSolid;
        public Vector3 cmySurface;
        public Vector3 cmySolid;

        public ShapeStatus() { }

        /// <summary>
        /// Sets every field to zero.
        /// </summary>
        public void Clear() {
            numberBox = 0;
            numberFuncBlock = 0;
            numberJointBlock = 0;
            numberSurface = 0;
            sizeX = 0;
            sizeY = 0;
            sizeZ = 0;
            rgbSurface = Vector3.Zero;
            rgbSolid = Vector3.Zero;
            cmySurface = Vector3.Zero;
            cmySolid = Vector3.Zero;
        }
        /// <summary>
        /// Copies every field from src.
        /// </summary>
        public void Copy(ShapeStatus src) {
            numberBox = src.numberBox;
            numberFuncBlock = src.numberFuncBlock;
            numberJointBlock = src.numberJointBlock;
            numberSurface = src.numberSurface;
            sizeX = src.sizeX;
            sizeY = src.sizeY;
            sizeZ = src.sizeZ;
            rgbSurface = src.rgbSurface;
            rgbSolid = src.rgbSolid;
            cmySurface = src.cmySurface;
            cmySolid = src.cmySolid;
        }
        /// <summary>
        /// Adds src's counts and colour sums into this one but leaves the sizes unchanged.
        /// </summary>
        public void Collect(ShapeStatus src) {
            numberBox += src.numberBox;
            numberFuncBlock += src.numberFuncBlock;
            numberJointBlock += src.numberJointBlock;
            numberSurface += src.numberSurface;
            rgbSurface += src.rgbSurface;
            rgbSolid += src.rgbSolid;
            cmySurface += src.cmySurface;
            cmySolid += src.cmySolid;
        }


    }
}
