/*
 * Declares the shared enums, delegates, interfaces and plain structs that stages, menus, ads and
 * voxel drawing pass between each other. It holds no behavior. The enums serve as identifiers and
 * bit flags. The interfaces fix the contracts that stage, dialog, list, voxel model and ad classes
 * implement. The structs only bundle fields.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using VelroRa.Menu;
using VelroRa.Ads;


namespace VelroRa
{
    public delegate void AdsEventHandler();
    
    public enum EnumDirection
    {
        Up,
        Right,
        Down,
        Left,
        UpRight,
        UpLeft,
        DownRight,
        DownLeft
    }

    public enum EnumGameStateSignal
    {
        /// <summary>
        /// None is the zero value, so a default signal means no state change.
        /// </summary>
        None,
        ChangeToTitle,
        ChangeToStageEditModel,
        ChangeToStageSetting,
        ChangeToStageGarden,
        ChangeToStageFriends,
        ChangeToStageGardenView,
        ChangeToStageGacha,
        ChangeToStageFrog,
        ChangeToStageBattleField,
        ChangeToStageRogue,
        ChangeToStageRun,
        ChangeToStageEditMap,
        ChangeToTest
    };

    /// <summary>
    /// None comes first, so an uninitialized attribute reads as None.
    /// </summary>
    public enum EnumObjectAttibute
    {
        None,

        Core,
        Rotate,
        Swing,
        Spring,
        Slide,

        Emitter,
        Empty,

        Weapon,
        Switch,
        Aim
    }

    public enum EnumPosition
    {
        Center,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        TopCenter,
        BottomCenter,
        LeftCenter,
        RightCenter
    }

    public struct FileThumbnail
    {
        public int no;
        public int uid;
        public string fileName;
        public string data;
        public VoxelCharacterData dchr;
        public ObjCreature creature;
    }

    public enum FlagCoreMovement
    {
        /// <summary>
        /// Values are distinct bits that combine with bitwise OR, e.g. ZSwing | Hopping is 0x9.
        /// </summary>
        None = 0x0,
        ZSwing = 0x1,
        YSwing = 0x2,
        XSwing = 0x4,
        Hopping = 0x8
    }
    
    /// <summary>
    /// Implemented by UnityAdapter: Show returns false when no ad was ready, and OnRewarded fires
    /// after an ad finishes without being skipped.
    /// </summary>
    public interface IAdsAdapter
    {
        event EventHandler OnRewarded;
        bool IsAvailable();
        bool Show();
        void Resume();
    }

    /// <summary>
    /// Activity defaults to null, so Initialize can be called with no argument.
    /// </summary>
    public interface IMDialog
    {
        void Initialize(Activity act = null);
        void Dismiss();
    }

    public interface IMyList
    {
        int stackNo { get; set; }
        void ClearData();
    }

    public interface IStage
    {
        void Initialize();
        void Close();
        void MenuSelected(MenuObject menu);
        void Update(GameTime gameTime);
        void Draw(int phase);
    }

    public interface IVoxel
    {
        VoxelId id { get; }
        Microsoft.Xna.Framework.Graphics.VertexBuffer vertexBuffer { get; }
        Microsoft.Xna.Framework.Graphics.IndexBuffer indexBuffer { get; }
        Microsoft.Xna.Framework.Graphics.Texture2D texture2D { get; }
        void PreDraw();
        void PostDraw();
        bool Draw(Matrix world, VoxelObjectBase obj, Microsoft.Xna.Framework.Graphics.EffectTechnique effect);
    }

    public struct MenuObjParam
    {
        public EnumDisplayStatus displayStatus;
        public float pushedCount;

        public enum EnumDisplayStatus
        {
            /// <summary>
            /// Disable is the zero value, so a default MenuObjParam starts disabled.
            /// </summary>
            Disable,
            Enable,
            Red,
        }
    }

    public delegate void QRCodeScanResult(string data, int error);

    public struct RgObjId
    {
        public string title;
        public string real;
        public int id_status;
    }

    public struct RgObjPack
    {
        public int what_is;
        public int which_kind;
        public int quantity;
        public bool identified;
        public string damage;
        public int hit_enchant;
        public int d_enchant;
        public bool is_cursed;
        public int o_class;
        public bool is_protected;
        public bool is_used;
    }

    public struct RgScore
    {
        public int score;
        public int level;
        public int kill_by;
        public int other;
    }

    internal struct ValueArea
    {
        public Microsoft.Xna.Framework.Rectangle r;
        public int v;
        public int min;
        public int max;
        public bool show;
    }

    internal struct VoxelDrawData
    {
        /// <summary>
        /// Each draw record carries its own world matrix, so one IVoxel model can be drawn at many
        /// placements.
        /// </summary>
        public Matrix world;
        public VoxelObjectBase obj;
        public IVoxel model;
        public int next;
    }

    internal struct VoxelDrawHead
    {
        public int first;
        public int now;
        public int nextHeadNo;
    }

    public enum VoxelId
    {
        /// <summary>
        /// Ids before UseOriginTexture count up from 0 in order, so inserting one shifts every
        /// later standard id and StandardLastID.
        /// </summary>
        SingleVoxel,
        StandardVoxels,
        ModelArrow,
        ModelFuncBlock,
        ModelCreature,
        Loading,
        FloorSingleBlock,
        JumpPanel,
        AccelPanel,
        
        Tree,
        Grass,
        Cactus,
        Pillar,
        Stairs,
        
        Boar,
        Cat,
        Cow,
        Dog,
        Elephant,
        Goat,
        Lion,
        Pig,
        Rabbit,
        Sealion,
        Sheep,
        
        Chick,
        Chicken,
        Crow,
        Peacock,
        
        Frog,
        FrogGold,
        
		Enemy0,
		Enemy1,
		Enemy2,
		Enemy3,
		Enemy4,

        ProductionModel1,
        ProductionModel2,

        /// <summary>
        /// StandardLastID follows ProductionModel2 and marks the end of the standard range.
        /// </summary>
        StandardLastID,

        /// <summary>
        /// Setting 1000 starts a second range, so SpriteString is 1001, VoxelRoom 1002 and
        /// OriginTextureLastID 1003.
        /// </summary>
        UseOriginTexture = 1000, // 以下、テクスチャが単色じゃないボクセル
        SpriteString,
        VoxelRoom,
        
        OriginTextureLastID
    }
	
}
