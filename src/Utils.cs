/*
 * Collects shared helpers for an XNA-framework game running on Android. They cover screen metrics
 * and unit conversion (pixels, dp, sp, millimetres), SpriteBatch drawing of frames, scaled
 * textures, fills and shader arcs, and touch hit-testing on 2D rectangles and 3D voxel grids. They
 * also build native Android overlay views, validate voxel save data, and provide toasts, HTTP form
 * posts and small math and string helpers. Instance members depend on the DisplayMetrics and
 * layout sizes that ReCalcWindowSize stores, which the constructor runs first, so call it again
 * after the display changes. Static members share one stopwatch and one lock object across all
 * instances, and most drawing and view helpers read Game1.instance and Game.Activity, so those
 * must exist before use.
 */
using System;
using Android.Util;
using Microsoft.Xna.Framework;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.IO;
using Android.Graphics.Drawables;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;
using Android.Net;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Java.Util;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using Activity = Android.App.Activity;

namespace VelroRa
{
    /// <summary>
    /// Holds the screen metrics and UI scale derived from them, plus the one scrolling message
    /// view. Callers keep an instance and read its sizes and conversions instead of querying
    /// Android themselves.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Replaced on every ReCalcWindowSize call. The pixel-size properties and every dp/sp/mm
        /// conversion read it live, so they change as soon as it is refreshed.
        /// </summary>
        DisplayMetrics metrics;
        float screenWidthDP_org;
        float screenHeightDP_org;

        /// <summary>
        /// UI scale factor that fits seven 48dp icons, each with an 8dp gap, into the screen width.
        /// It starts at 1.5 and shrinks by 10% steps, and every padding, margin and icon size is
        /// multiplied by it.
        /// </summary>
        float scaleDPI;

        float paddingDP_org;
        float paddingPX_org;
        float marginDP_org;
        float marginPX_org;
        float iconPix_org;
        float iconDP_org;

        ScrollTextView scrollTextView;

        /// <summary>
        /// Once set, later ReCalcWindowSize calls reuse the first scaleDPI, so a rotation or resize
        /// updates the screen sizes but not the icon and padding scale.
        /// </summary>
        bool scaleDPIFIX = false;

        public float paddingDP
        {
            get { return paddingDP_org; }
        }
        public float paddingPX
        {
            get { return paddingPX_org; }
        }
        public float marginDP
        {
            get { return marginDP_org; }
        }
        public float marginPX
        {
            get { return marginPX_org; }
        }
        public float iconDP
        {
            get { return iconDP_org; }
        }
        public float iconPX
        {
            get { return iconPix_org; }
        }
        /// <summary>
        /// Read straight from metrics, unlike the dp sizes, which are snapshots taken in
        /// ReCalcWindowSize.
        /// </summary>
        public float screenWidthPX
        {
            get { return metrics.WidthPixels; }
        }

        public float screenHeightPX
        {
            get { return metrics.HeightPixels; }
        }

        public float screenWidthDP
        {
            get { return screenWidthDP_org; }
        }

        public float screenHeightDP
        {
            get { return screenHeightDP_org; }
        }

        public const string SERVER_KEY = "YOUR_SERVER_KEY";

        public string connectURL = "http://www.game-api.example/api/";
        public string gachaURL = "http://www.game-api.example/api/app_gacha.php";
        public string shopURL = "http://www.game-api.example/api/app_shops.php";
        public string shopInfoURL = "http://www.game-api.example/api/app_shopinfo.php";
        public string coinURL = "http://www.game-api.example/api/app_coin.php";
        public string hartsUrl = "http://www.game-api.example/api/app_hearts.php";

        /// <summary>
        /// Backing flags for the read-and-clear properties connectURLClicked and searchClicked
        /// further down.
        /// </summary>
        bool connectURLClicked_ = false;
        bool searchClicked_ = false;

        public static string authURL = "http://www.game-api.example/api/app_auth.php";

        /// <summary>
        /// Shared by every CheckLoadData call, so only one save string is parsed and validated at a
        /// time across threads.
        /// </summary>
        private static Object loadDataLockFlag = new Object();

        //Battle
        public const string BattleFieldURL = "http://www.game-api.example/api/app_battle_field.php";
        //Garden
        public const string GardenSaveURL = "http://www.game-api.example/api/app_garden_save.php";
        public const string GardenLoadURL = "http://www.game-api.example/api/app_garden_load.php";
        //Hit group
        public static class RangeID
        {
            /// <summary>
            /// Each constant is a single distinct bit, so several groups can be OR-ed into one mask
            /// and tested with AND.
            /// </summary>
            public const int CREATURE1 = 0x0400, CREATURE2 = 0x0800, CREATURE3 = 0x0200, ITEM = 0x2000;
        }
        public static string secretKey = "VelroRa";
        /// <summary>
        /// One static stopwatch serves every StopWatch call, so separate timings overlap if their
        /// calls interleave.
        /// </summary>
        private static Stopwatch stopWatch = new Stopwatch();

        public Utils()
        {
            // Fills metrics and every derived size before any property or conversion can be read.
            ReCalcWindowSize();
        }
        /// <summary>
        /// ReCalc
        /// </summary>
        public void ReCalcWindowSize()
        {
            // get screen size
            IWindowManager windowManager = Game.Activity.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            // A fresh DisplayMetrics is filled on every call, so values left from an earlier
            // display state do not survive.
            metrics = new DisplayMetrics();

            // When IsKitKat is false, GetMetrics reports the area usable by the app, excluding
            // system decorations. Otherwise GetRealMetrics reports the full physical display,
            // including areas under the navigation bar.
            if (!Game1.instance.IsKitKat)
            {
                windowManager.DefaultDisplay.GetMetrics(metrics);
            }
            else
            {
                windowManager.DefaultDisplay.GetRealMetrics(metrics);
            }

            // Dividing pixels by Density gives dp. For example, 1080 pixels at density 3.0 gives
            // 360dp.
            screenWidthDP_org = metrics.WidthPixels / metrics.Density;
            screenHeightDP_org = metrics.HeightPixels / metrics.Density;

            //アイコン(48DP)+余白(8DP)が7個、画面幅に収まるまで縮小する
            if(!scaleDPIFIX) { 
                // Each loop test truncates the icon and gap to whole dp before multiplying by
                // seven. For a 360dp-wide screen, the checks give 588, 518, 469, 420, 378 and then
                // 343, so the loop stops at scaleDPI ≈ 0.886 after five shrinks.
                scaleDPI = 1.5f;
                while (((int)(48 * scaleDPI) + (int)(8 * scaleDPI)) * 7 > screenWidthDP_org)
                {
                    scaleDPI *= 0.9f;
                }
                // Marks the scale as fixed so that later window recalculations skip the loop.
                scaleDPIFIX = true;
            }

            // Padding and margin share one value: 8dp scaled. At scaleDPI 0.886 that is about
            // 7.09dp, or about 21.3 pixels at density 3.0.
            paddingDP_org = marginDP_org = 8 * scaleDPI;
            paddingPX_org = marginPX_org = DPtoPix(8 * scaleDPI);
            iconDP_org = 48 * scaleDPI;
            // Equivalent to DPtoPix(iconDP). At 0.886 scale and density 3.0, the icon is about
            // 42.5dp, or 127.5 pixels.
            iconPix_org = 48 * scaleDPI * metrics.Density;
        }
        /// <summary>
        /// 画面サイズをDPで取得
        /// </summary>
        /// <returns></returns>
        public Vector2 GetScreenDP()
        {
            Vector2 v;

            v.X = screenWidthDP_org;
            v.Y = screenHeightDP_org;

            return v;
        }

        /// <summary>
        /// PIXEL→DP変換
        /// </summary>
        public float PixtoDP(float px)
        {
            return px / metrics.Density;
        }
        /// <summary>
        /// DP→PIXEL変換
        /// </summary>
        /// <returns></returns>
        public float DPtoPix(float dp)
        {
            return dp * metrics.Density;
        }
        /// <summary>
        /// MM(25.4mm=1inch)→DP変換
        /// </summary>
        public float MMtoDP(float mm)
        {
            // The millimetre value is converted to inches, then to physical pixels through the
            // horizontal dpi, then to dp. For example, 25.4mm at Xdpi 320 and density 2.0 gives
            // 320 pixels and then 160dp.
            return mm / 25.4f * metrics.Xdpi / metrics.Density;
        }
        public float MMtoPix(float mm)
        {
            return mm / 25.4f * metrics.Xdpi;
        }

        public int MMtoNearDP(float mm)
        {
            // Adding 0.5 before the int cast rounds to the nearest dp for non-negative input. For
            // example, 10mm at Xdpi 320 and density 2.0 gives 62.99, which becomes 63.
            return (int)(mm / 25.4f * metrics.Xdpi / metrics.Density + 0.5f); 
        }

        /// <summary>
        /// PIXEL→SP変換
        /// </summary>
        public float PixtoSP(float px)
        {
            // ScaledDensity also includes the user's font-size setting, so sp values track text
            // size, unlike the dp conversions above.
            return px / metrics.ScaledDensity;
        }

        /// <summary>
        /// SP→PIXEL変換
        /// </summary>
        /// <returns></returns>
        public float SptoPix(float sp)
        {
            return sp * metrics.ScaledDensity;
        }

        /// <summary>
        /// フレームのような四角を表示
        /// </summary>
        /// <param name="bat"></param>
        /// <param name="rct"></param>
        public void DrawCornerRect(SpriteBatch bat, Rectangle rct, Microsoft.Xna.Framework.Color col, int drawbit =255 | 256)
        {
            // Draws a nine-part frame around rct from slices of wakuTex. Each bit of drawbit turns
            // on one piece: 1, 2 and 4 are top-left, top and top-right; 8, 16, 32, 64 and 128 go
            // clockwise through right, bottom-right, bottom, bottom-left and left; 256 fills the
            // interior with whiteTex. The default, 255 | 256, draws all nine.
            Rectangle sr, dr;
            //12はテクスチャから取ってきた, 縦パーツの幅
            int cornerSize = 12;
            //11はテクスチャから取ってきた, 横パーツの幅
            int centerLineSize = 11;
            //2はテクスチャから取ってきた, 横パーツの折り返しによる横パーツの縦幅
            int foldWidthSize = 2;
            //LeftTop
            if ((drawbit & 1) != 0)
            {
                // Corners are 12×12 pieces placed entirely outside rct. The frame therefore grows
                // the covered area by 12 pixels on every side, and rct itself stays the inner
                // area.
                sr.X = 0;
                sr.Y = 0;
                sr.Width = cornerSize;
                sr.Height = cornerSize;

                dr.X = rct.X - cornerSize;
                dr.Y = rct.Y - cornerSize;
                dr.Width = cornerSize;
                dr.Height = cornerSize;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //CenterTop
            if ((drawbit & 2) != 0)
            {
                // Edge pieces take a 2-pixel-wide slice starting at texture x = 11 and stretch it
                // across the full width of rct. The left and right edges do the same vertically,
                // using the slice at y = 11.
                sr.X = centerLineSize;
                sr.Y = 0;
                sr.Width = foldWidthSize;
                sr.Height = cornerSize;

                dr.X = rct.X;
                dr.Y = rct.Y - cornerSize;
                dr.Width = rct.Width;
                dr.Height = cornerSize;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //RightTop
            if ((drawbit & 4) != 0)
            {
                sr.X = cornerSize;
                sr.Y = 0;
                sr.Width = cornerSize;
                sr.Height = cornerSize;

                dr.X = rct.X + rct.Width;
                dr.Y = rct.Y - cornerSize;
                dr.Width = cornerSize;
                dr.Height = cornerSize;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //Right Center
            if ((drawbit & 8) != 0)
            {
                sr.X = cornerSize;
                sr.Y = centerLineSize;
                sr.Width = cornerSize;
                sr.Height = foldWidthSize;

                dr.X = rct.X + rct.Width;
                dr.Y = rct.Y;
                dr.Width = cornerSize;
                dr.Height = rct.Height;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //Right Bottom
            if ((drawbit & 16) != 0)
            {
                sr.X = cornerSize;
                sr.Y = cornerSize;
                sr.Width = cornerSize;
                sr.Height = cornerSize;

                dr.X = rct.X + rct.Width;
                dr.Y = rct.Y + rct.Height;
                dr.Width = cornerSize;
                dr.Height = cornerSize;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //Center Bottom
            if ((drawbit & 32) != 0)
            {
                sr.X = centerLineSize;
                sr.Y = cornerSize;
                sr.Width = foldWidthSize;
                sr.Height = cornerSize;

                dr.X = rct.X;
                dr.Y = rct.Y + rct.Height;
                dr.Width = rct.Width;
                dr.Height = cornerSize;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //Left Bottom
            if ((drawbit & 64) != 0)
            {
                sr.X = 0;
                sr.Y = cornerSize;
                sr.Width = cornerSize;
                sr.Height = cornerSize;

                dr.X = rct.X - cornerSize;
                dr.Y = rct.Y + rct.Height;
                dr.Width = cornerSize;
                dr.Height = cornerSize;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            //Left Center
            if ((drawbit & 128) != 0)
            {
                sr.X = 0;
                sr.Y = centerLineSize;
                sr.Width = cornerSize;
                sr.Height = foldWidthSize;

                dr.X = rct.X - cornerSize;
                dr.Y = rct.Y;
                dr.Width = cornerSize;
                dr.Height = rct.Height;

                bat.Draw(Game1.instance.wakuTex, dr, sr, col);
            }
            // The fill uses the same colour as the frame, so a frame with a different fill colour
            // needs two calls with different bit masks.
            if((drawbit & 256) != 0)
            {
                bat.Draw(Game1.instance.whiteTex, rct, col);
            }
        }

        /// <summary>
        /// Draw Texture by fixed height
        /// </summary>
        /// <param name="s"></param>
        /// <param name="tex"></param>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <param name="height"></param>

        public void DrawTextureH(SpriteBatch s, Texture2D tex, Microsoft.Xna.Framework.Color c, int px,int py, int height, int align =0)
        {
            // Keeps the texture's aspect ratio at a fixed pixel height. For example, a 200×100
            // texture at height 50 is drawn 100 pixels wide.
            var rct = new Rectangle();
            rct.Height = height;
            // Multiplying before dividing keeps precision in integer math; only the final division
            // truncates.
            rct.Width = rct.Height * tex.Width / tex.Height;
            rct.X = px;
            rct.Y = py;

            // Align 1 makes px the horizontal centre: with width 100, X becomes px − 50. Any other
            // value leaves px as the left edge. The vertical position is always the top edge.
            if (align == 1)
            {
                rct.X -= rct.Width / 2;
            }

            s.Draw(tex,rct, c);
        }

        /// <summary>
        /// タッチ領域のチェック
        /// </summary>
        /// <param name="rct"></param>
        /// <param name="v"></param>
        /// <param name="xnum"></param>
        /// <param name="ynum"></param>
        /// <returns></returns>
        public int CheckTouchRect(Rectangle rct, Vector2 v, int xnum = 1, int ynum = 1)
        {
            // Returns -1 when v lies outside rct. Otherwise it returns the cell index in an xnum ×
            // ynum grid laid over rct, numbered row by row from the top-left.
            int ret = -1;

            // The left and top edges count as inside but the right and bottom edges do not, so
            // neighbouring rectangles never both claim a point on their shared border.
            if (rct.X <= v.X && rct.Y <= v.Y && (rct.X + rct.Width) > v.X && (rct.Y + rct.Height) > v.Y)
            {
                // For rct (100,200,300,100), v (250,260), xnum 3 and ynum 2: the column is
                // (150/300)·3 = 1.5, truncated to 1; the row is (60/100)·2 = 1.2, truncated to 1;
                // so the result is 1 + 1·3 = 4.
                ret = (int)(((float)(v.X - rct.X) / rct.Width) * xnum) + (int)(((float)(v.Y - rct.Y) / rct.Height) * ynum) * xnum;
            }
            return ret;
        }
        /// <summary>
        /// 画面上の基準位置からオブジェクトの表示位置を返す
        /// </summary>
        /// <param name="basePos"></param>
        /// <param name="objOffs"></param>
        /// <param name="width_dp"></param>
        /// <param name="height_dp"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public Vector2 GetPos(EnumPosition basePos, EnumPosition objOffs, float width_dp, float height_dp, EnumDirection dir = EnumDirection.Down, int count_x = 0, int count_y = 0, float margin_x = 0, float margin_y = 0)
        {
            // Works in dp. It picks a screen anchor, then shifts by the object's own anchor so
            // that anchor lands on the screen point, then steps count whole cells of object size
            // plus margin in direction dir.
            Vector2 vt;
            vt.X = 0;
            vt.Y = 0;

            // Any basePos value not listed here leaves the anchor at (0,0), the screen's top-left.
            switch (basePos)
            {
                case EnumPosition.Center: vt.X = screenWidthDP / 2.0f; vt.Y = screenHeightDP / 2.0f; break;
                case EnumPosition.TopRight: vt.X = screenWidthDP; break;
                case EnumPosition.BottomLeft: vt.Y = screenHeightDP; break;
                case EnumPosition.BottomRight: vt.X = screenWidthDP; vt.Y = screenHeightDP; break;
                case EnumPosition.TopCenter: vt.X = screenWidthDP / 2.0f; break;
                case EnumPosition.BottomCenter: vt.X = screenWidthDP / 2.0f; vt.Y = screenHeightDP; break;
                case EnumPosition.LeftCenter: vt.Y = screenHeightDP / 2.0f; break;
                case EnumPosition.RightCenter: vt.X = screenWidthDP; vt.Y = screenHeightDP / 2.0f; break;
                default: break;
            }

            // Subtracting the object's size moves its top-left so that the chosen object point
            // sits on the anchor. For example, BottomRight with a 48dp object puts the object's
            // bottom-right corner exactly on the anchor.
            switch (objOffs)
            {
                case EnumPosition.Center: vt.X -= width_dp / 2; vt.Y -= height_dp / 2; break;
                case EnumPosition.TopRight: vt.X -= width_dp; break;
                case EnumPosition.BottomLeft: vt.Y -= height_dp; break;
                case EnumPosition.BottomRight: vt.X -= width_dp; vt.Y -= height_dp; break;
                case EnumPosition.TopCenter: vt.X -= width_dp / 2; break;
                case EnumPosition.BottomCenter: vt.X -= width_dp / 2; vt.Y -= height_dp; break;
                case EnumPosition.LeftCenter: vt.Y -= height_dp / 2; break;
                case EnumPosition.RightCenter: vt.X -= width_dp; vt.Y -= height_dp / 2; break;

                default: break;
            }

            // Horizontal directions use only count_x and margin_x, and vertical ones only count_y
            // and margin_y. Trace: a 360×640dp screen, BottomRight/BottomRight, 48×48dp, Left,
            // count_x 2, margin_x 8 gives (360,640), then (312,592), then X − 56·2, so the result
            // is (200,592). The default Down with count_y 0 adds nothing.
            switch (dir)
            {
                case EnumDirection.Up:
                    vt.Y -= (height_dp + margin_y) * count_y;
                    break;
                case EnumDirection.Right:
                    vt.X += (width_dp + margin_x) * count_x;
                    break;
                case EnumDirection.Down:
                    vt.Y += (height_dp + margin_y) * count_y;
                    break;
                case EnumDirection.Left:
                    vt.X -= (width_dp + margin_x) * count_x;
                    break;
                case EnumDirection.UpRight:
                    vt.Y -= (height_dp + margin_y) * count_y;
                    vt.X += (width_dp + margin_x) * count_x;
                    break;
                case EnumDirection.UpLeft:
                    vt.Y -= (height_dp + margin_y) * count_y;
                    vt.X -= (width_dp + margin_x) * count_x;
                    break;
                case EnumDirection.DownRight:
                    vt.Y += (height_dp + margin_y) * count_y;
                    vt.X += (width_dp + margin_x) * count_x;
                    break;
                case EnumDirection.DownLeft:
                    vt.Y += (height_dp + margin_y) * count_y;
                    vt.X -= (width_dp + margin_x) * count_x;
                    break;

                default: break;
            }

            return vt;
        }

        /// <summary>
        /// 吹き出しを表示(0で非表示)
        /// </summary>
        /// <param name="StringId"></param>
        public void Balloon(int StringId, Rectangle disp)
        {
            // Shows a native gradient speech box along the bottom of the screen, over the game
            // view. The view is found or created through a fixed view id, so at most one balloon
            // exists at a time.
            FrameLayout main = (FrameLayout)((Activity)Game.Activity).FindViewById(2131492985);

            TextView tv = (TextView)((Activity)Game.Activity).FindViewById(2131492879);

            // Any earlier balloon is removed first, so a call replaces it and StringId 0 simply
            // hides it.
            if (tv != null)
            {
                ((ViewGroup)main).RemoveView(tv);
            }
            if (StringId == 0)
            {
                return;
            }

            // A new TextView is created on each call rather than updated, because the old one was
            // just removed.
            tv = new TextView(Game.Activity);

            GradientDrawable grad = new GradientDrawable(
            Android.Graphics.Drawables.GradientDrawable.Orientation.LeftRight,
            new int[] {
    Android.Graphics.Color.White,
    Android.Graphics.Color.Yellow,
    Android.Graphics.Color.Red,
    Android.Graphics.Color.Blue});
            grad.SetStroke(2, Android.Graphics.Color.Black);
            grad.SetCornerRadius(15f);
            tv.Background = grad;

            int fontSize = 16;

            tv.TextSize = fontSize;
            tv.Id = 2131492879;
            int lines = 4;
            // The width is the screen width minus one padding on each side, converted to pixels,
            // so together with the left margin the box is centred horizontally.
            int width = (int)DPtoPix(screenWidthDP - paddingDP * 2f);
            // The height allows four lines at 16 units each plus top and bottom padding, in dp. At
            // padding 7.09dp, that is 64 + 14.17 = 78.17dp.
            float height_dp = fontSize * lines + paddingDP * 2f;
            int height = (int)DPtoPix(height_dp);

            tv.SetMaxLines(lines);
            tv.SetMinLines(lines);
            tv.SetMaxWidth(width);
            tv.SetMinWidth(width);
            tv.SetMaxHeight(height);
            tv.SetMinHeight(height);

            tv.SetPadding((int)paddingPX, (int)paddingPX, (int)paddingPX, (int)paddingPX);
            tv.SetText(StringId);
            tv.SetTextColor(Android.Graphics.Color.Black);

            FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(width, height);
            // The top margin puts the box's bottom edge one padding above the screen bottom. On a
            // 640dp-tall screen with the numbers above, the top is at 640 − 78.17 − 7.09 ≈
            // 554.7dp.
            lp.SetMargins((int)paddingPX, (int)DPtoPix(screenHeightDP - height_dp - paddingDP), 0, 0);

            ((ViewGroup)main).AddView(tv, lp);
        }

        public void TipsWindow(int stringId)
        {
            // Same construction as Balloon, with a different view id and colours, so a tip and a
            // balloon can be shown together. It is placed near the vertical middle instead of at
            // the bottom.
            FrameLayout main = (FrameLayout)((Activity)Game.Activity).FindViewById(2131492985);

            TextView tv = (TextView)((Activity)Game.Activity).FindViewById(2131492880);

            if (tv != null)
            {
                ((ViewGroup)main).RemoveView(tv);
            }
            if (stringId == 0)
            {
                return;
            }

            tv = new TextView(Game.Activity);

            GradientDrawable grad = new GradientDrawable(
    Android.Graphics.Drawables.GradientDrawable.Orientation.LeftRight,
    new int[] {
    Android.Graphics.Color.Aqua,
    Android.Graphics.Color.White,
    Android.Graphics.Color.White,
    Android.Graphics.Color.Aqua});
            grad.SetStroke(2, Android.Graphics.Color.Black);
            grad.SetCornerRadius(15f);
            tv.Background = grad;

            int fontSize = 16;

            tv.TextSize = fontSize;
            tv.Id = 2131492880;
            int lines = 4;
            float width_dp = screenWidthDP - paddingDP * 2f;
            float x = paddingDP;
            int width = (int)DPtoPix(width_dp);
            float height_dp = fontSize * lines + paddingDP * 2f;
            int height = (int)DPtoPix(height_dp);

            tv.SetMaxLines(lines);
            tv.SetMinLines(lines);
            tv.SetMaxWidth(width);
            tv.SetMinWidth(width);
            tv.SetMaxHeight(height);
            tv.SetMinHeight(height);

            tv.SetPadding((int)paddingPX, (int)paddingPX, (int)paddingPX, (int)paddingPX);
            tv.SetText(stringId);
            tv.SetTextColor(Android.Graphics.Color.Black);

            FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(width, height);
            // The top margin centres the box vertically and then raises it by one padding. On a
            // 640dp screen with a 78.17dp box, the top is at 320 − 39.09 − 7.09 ≈ 273.8dp.
            lp.SetMargins((int)x, (int)DPtoPix(screenHeightDP / 2 - height_dp / 2 - paddingDP), 0, 0);

            ((ViewGroup)main).AddView(tv, lp);
        }


        /// <summary>
        /// デバッグ表示
        /// </summary>
        /// <param name="fps"></param>
        public void DebugFPS(float fps)
        {
            // Keeps one small white label near the top-left corner. Unlike Balloon, it is created
            // only on the first call and its text is updated afterwards.
            FrameLayout main = (FrameLayout)((Activity)Game.Activity).FindViewById(2131492985);

            TextView tv = (TextView)((Activity)Game.Activity).FindViewById(2131492878);

            // The label is looked up by its id each call, so it survives across frames without a
            // field holding it.
            if (tv == null)
            {
                tv = new TextView(Game.Activity);

                tv.TextSize = 12;
                tv.Id = 2131492878;
                tv.SetBackgroundColor(Android.Graphics.Color.Transparent);
                tv.SetMaxLines(1);
                tv.SetMaxWidth(256);
                tv.SetMinWidth(256);
                tv.SetMinHeight(64);
                tv.SetTextColor(Android.Graphics.Color.White);

                FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(256, 64);
                lp.SetMargins(8, 8, 0, 0);

                ((ViewGroup)main).AddView(tv, lp);
            }

            // Two decimal places are used. For example, 59.876 is shown as "59.88 FPS".
            tv.SetText((string.Format("{0:F2}", fps) + " FPS"), TextView.BufferType.Normal);
        }
        /// <summary>
        /// デバッグ表示
        /// </summary>
        /// <param name="str"></param>
        public void DebugText(string str)
        {
        }

        /// <summary>
        /// タップ位置のオブジェクトの抽出(ブロックVer1 明度用)
        /// </summary>
        /// <param name="dat">データ</param>
        /// <param name="blockSize">ブロックのサイズ</param>
        /// <param name="world">ワールド座標</param>
        /// <param name="offs">ワールドのオフセット(6/2,6/2)</param>
        /// <param name="g">グラフィックデバイス</param>
        /// <param name="cam">カメラ</param>
        /// <param name="tapx">タップ位置</param>
        /// <param name="tapy">タップ位置</param>
        /// <param name="u">方向</param>
        /// <returns>インデックス</returns>
        public int getTouchObjectByArray(byte[] dat, float blockSize,int xSize, int ySize, int zSize, Matrix world,
            Vector3 offs, GraphicsDevice g, Camera cam, int tapx, int tapy, out int u)
        {
            // Casts a ray from the camera through the tapped pixel into a flat voxel array and
            // returns the index of the nearest solid voxel, or -1 if none is hit. u receives a 0–7
            // code for the ray's octant.
            int rap = -1;
            Vector3 touchPoint;

            touchPoint.X = tapx;
            touchPoint.Y = tapy;
            touchPoint.Z = 1;

            // Unprojecting at depth 1 gives a far-plane point under the tap; the ray runs from the
            // camera position toward it.
            Vector3 target1 = g.Viewport.Unproject(touchPoint, cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);

            Ray ray = new Ray(cam.CameraPosition, Vector3.Normalize(target1 - cam.CameraPosition));

            // Both ray points go through the inverse world matrix, and the direction is taken as
            // their difference. This puts the ray in the grid's local space, including translation
            // and any scale.
            Matrix InvertMatA = Matrix.Invert(world);
            Vector3 origPos = Vector3.Transform(ray.Position, InvertMatA);
            Vector3 direction = Vector3.Transform(ray.Position + ray.Direction, InvertMatA);
            direction -= origPos;

            int i = 0;

            float hitdist = 100000;

            // offs shifts the ray origin rather than the grid, so voxel (x,y,z) can stay at
            // (x,y,z)·blockSize in the loop below.
            origPos.X += offs.X;
            origPos.Y += offs.Y;
            origPos.Z += offs.Z;

            //Voxel数分同じこと繰り返す
            //オブジェクトは(blockSize,blosckSize,blockSize)
            Vector3 p;

            // Squared length of the direction, used to turn a dot product into a distance along
            // the ray.
            float len2 = direction.X * direction.X + direction.Y * direction.Y + direction.Z * direction.Z;

            for (int z = 0; z < zSize; z++)
            {
                for (int y = 0; y < ySize; y++)
                {
                    for (int x = 0; x < xSize; x++)
                    {
                        // dat is walked with x fastest, then y, then z, so i = x + y·xSize +
                        // z·xSize·ySize, and dat needs at least xSize·ySize·zSize entries. Zero
                        // bytes are empty and are skipped but still counted.
                        if (dat[i] == 0)
                        {
                            i++;
                            continue;
                        }
                        p.X = x * blockSize - origPos.X;
                        p.Y = y * blockSize - origPos.Y;
                        p.Z = z * blockSize - origPos.Z;

                        Vector3 wk = Vector3.Cross(direction, p);
                        // |direction × p|² equals |direction|² times the squared distance from the
                        // voxel centre to the ray's line. With a unit direction, a voxel is hit
                        // when its centre is within √0.5 ≈ 0.707 of the line.
                        if (wk.X * wk.X + wk.Y * wk.Y + wk.Z * wk.Z < 0.5f)
                        {
                            // Projecting p onto the direction and dividing by len2 gives the
                            // parameter t along the ray. The smallest t wins, so the hit nearest
                            // the origin is kept.
                            float d = Vector3.Dot(p, direction) / len2;
                            if (d < hitdist)
                            {
                                hitdist = d;
                                rap = i;
                            }
                        }
                        i++;
                    }
                }
            }

            if (rap != -1)
            {
                // Recovers the grid coordinates from the flat index. For example, with xSize and
                // ySize 4, index 27 gives x 3, y 2, z 1.
                int xPos = rap % xSize;
                int yPos = (rap / xSize) % ySize;
                int zPos = rap / (xSize * ySize);

                origPos.X += xPos;
                origPos.Y += yPos;
                origPos.Z += zPos;

                u = 0;

                // The octant code is 4 when Z ≤ 0, plus 2 when X ≤ 0, plus 1 when Y ≤ 0; a zero
                // component counts as non-positive. For example, a direction (+,−,+) gives 1, and
                // (−,−,−) gives 7.
                if (direction.Z > 0)
                {
                    if (direction.X > 0)
                    {
                        if (direction.Y > 0)
                        {
                            u = 0;
                        }
                        else
                        {
                            u = 1;
                        }
                    }
                    else
                    {
                        if (direction.Y > 0)
                        {
                            u = 2;
                        }
                        else
                        {
                            u = 3;
                        }
                    }
                }
                else
                {
                    if (direction.X > 0)
                    {
                        if (direction.Y > 0)
                        {
                            u = 4;
                        }
                        else
                        {
                            u = 5;
                        }
                    }
                    else
                    {
                        if (direction.Y > 0)
                        {
                            u = 6;
                        }
                        else
                        {
                            u = 7;
                        }
                    }
                }
            }

            else
            {
                u = 0;
            }

            return rap;
        }
        /// <summary>
        ///
        /// </summary>
        /// <param name="dat">データ</param>
        /// <param name="blockSize">ブロックのサイズ</param>
        /// <param name="world">ワールド座標</param>
        /// <param name="offs">ワールドのオフセット(6/2,6/2)</param>
        /// <param name="g">グラフィックデバイス</param>
        /// <param name="cam">カメラ</param>
        /// <param name="tapx">タップ位置</param>
        /// <param name="tapy">タップ位置</param>
        /// <param name="u">方向</param>
        /// <returns>インデックス</returns>
        public int getTouchObjectByArray2(byte[] dat, byte[] qBlock, bool qblockMode, float blockSize, int xSize, int ySize, int zSize, Matrix world,
    Vector3 offs, GraphicsDevice g, Camera cam, int tapx, int tapy, out int u,out int q, out int qtap)
        {
            // Extends getTouchObjectByArray to voxels split into a 2×2×2 set of sub-cubes. qBlock
            // holds an 8-bit presence mask per voxel. q returns the hit sub-cube and qtap returns
            // 0–5, which of six points around that sub-cube lies nearest the ray, or -1.
            int rap = -1;
            Vector3 touchPoint;

            touchPoint.X = tapx;
            touchPoint.Y = tapy;
            touchPoint.Z = 1;

            Vector3 target1 = g.Viewport.Unproject(touchPoint, cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);

            Ray ray = new Ray(cam.CameraPosition, Vector3.Normalize(target1 - cam.CameraPosition));

            //ワールド座標系を逆回転させる
            Matrix InvertMatA = Matrix.Invert(world);
            Vector3 origPos = Vector3.Transform(ray.Position, InvertMatA);
            Vector3 direction = Vector3.Transform(ray.Position + ray.Direction, InvertMatA);
            direction -= origPos;

            // q stays 0 when the nearest hit came from the whole-voxel test, so later code then
            // uses sub-cube 0.
            q = 0;

            int i = 0;

            float hitdist = 100000;

            origPos.X += offs.X;
            origPos.Y += offs.Y;
            origPos.Z += offs.Z;

            //Voxel数分同じこと繰り返す
            //オブジェクトは(blockSize,blosckSize,blockSize)
            Vector3 p;

            float len2 = direction.X * direction.X + direction.Y * direction.Y + direction.Z * direction.Z;

            for (int z = 0; z < zSize; z++)
            {
                for (int y = 0; y < ySize; y++)
                {
                    for (int x = 0; x < xSize; x++)
                    {
                        if (dat[i] == 0)
                        {
                            i++;
                            continue;
                        }
                        p.X = x * blockSize - origPos.X;
                        p.Y = y * blockSize - origPos.Y;
                        p.Z = z * blockSize - origPos.Z;

                        Vector3 wk = Vector3.Cross(direction, p);
                        if (wk.X * wk.X + wk.Y * wk.Y + wk.Z * wk.Z < 0.5f)
                        {
                            // In qblockMode a mask of 0 means all eight sub-cubes are present.
                            // Outside that mode, 0 selects the whole-voxel test and a non-zero
                            // mask still selects the sub-cube test.
                            byte d = qBlock[i];
                            if (d == 0 && qblockMode) d = 255;

                            //qBlock無しモードかつqBlock無し
                            if (qblockMode == false && d == 0)
                            {
                                // Uses the same 0.5 squared-distance threshold and nearest-t rule
                                // as getTouchObjectByArray.
                                float d2 = Vector3.Dot(p, direction) / len2;
                                if (d2 < hitdist)
                                {
                                    hitdist = d2;
                                    rap = i;
                                }
                            }
                            //qBlockあり検査
                            else
                            {
                                // The offsets −0.25 and +0.25 are exact in binary, so each loop
                                // runs exactly twice. qp counts x fastest, so bit 1 is +x, bit 2
                                // is +y and bit 4 is +z. For example, qp 5 is the sub-cube at (+x,
                                // −y, +z).
                                int qp = 0;
                                for (float zz = -0.25f; zz <= 0.25f; zz += 0.5f)
                                {
                                    for (float yy = -0.25f; yy <= 0.25f; yy += 0.5f)
                                    {
                                        for (float xx = -0.25f; xx <= 0.25f; xx += 0.5f)
                                        {
                                            if ((d & (1 << qp)) != 0)
                                            {
                                                p.X = (x + xx) * blockSize - origPos.X;
                                                p.Y = (y + yy) * blockSize - origPos.Y;
                                                p.Z = (z + zz) * blockSize - origPos.Z;
                                                wk = Vector3.Cross(direction, p);
                                                // Sub-cubes use the tighter threshold 0.5·0.375 =
                                                // 0.1875, which is a radius of about 0.43 with a
                                                // unit direction, matching their smaller size.
                                                if (wk.X * wk.X + wk.Y * wk.Y + wk.Z * wk.Z < 0.5f * 0.375)
                                                {
                                                    float d2 = Vector3.Dot(p, direction) / len2;
                                                    if (d2 < hitdist)
                                                    {
                                                        hitdist = d2;
                                                        rap = i;
                                                        q = qp;
                                                    }
                                                }
                                            }
                                            qp++;
                                        }
                                    }
                                }
                            }
                        }
                        i++;
                    }
                }
            }

            if (rap != -1)
            {
                u = 0;

                if (direction.Z > 0)
                {
                    if (direction.X > 0)
                    {
                        if (direction.Y > 0)
                        {
                            u = 0;
                        }
                        else
                        {
                            u = 1;
                        }
                    }
                    else
                    {
                        if (direction.Y > 0)
                        {
                            u = 2;
                        }
                        else
                        {
                            u = 3;
                        }
                    }
                }
                else
                {
                    if (direction.X > 0)
                    {
                        if (direction.Y > 0)
                        {
                            u = 4;
                        }
                        else
                        {
                            u = 5;
                        }
                    }
                    else
                    {
                        if (direction.Y > 0)
                        {
                            u = 6;
                        }
                        else
                        {
                            u = 7;
                        }
                    }
                }
            }

            else
            {
                u = 0;
            }
            qtap = -1;
            // A mask of 0 is read as 0xff, as in qblockMode, so d3 is never zero and the face
            // check runs whenever a voxel was hit.
            int d3 = (rap < 0) ? 255 : qBlock[rap];
            if (d3 == 0) d3 = 0xff;


            if (rap >= 0 && d3 != 0)
            {
                int xPos = rap % xSize;
                int yPos = (rap / xSize) % ySize;
                int zPos = rap / (xSize * ySize);

                // Rebuilds the centre of sub-cube q from its bits, using the same bit order as the
                // loop above. For example, q 6 gives (x − 0.25, y + 0.25, z + 0.25), scaled by
                // blockSize and taken relative to the ray origin.
                if ((q & 1) == 1)
                    p.X = (xPos + 0.25f) * blockSize - origPos.X;
                else
                    p.X = (xPos - 0.25f) * blockSize - origPos.X;
                if ((q & 2) == 2)
                    p.Y = (yPos + 0.25f) * blockSize - origPos.Y;
                else
                    p.Y = (yPos - 0.25f) * blockSize - origPos.Y;
                if ((q & 4) == 4)
                    p.Z = (zPos + 0.25f) * blockSize - origPos.Z;
                else
                    p.Z = (zPos - 0.25f) * blockSize - origPos.Z;
                hitdist = 10000;
                // Six x,y,z offset triples, each moving the sub-cube centre by 0.5 along one axis
                // in one direction. Their order fixes which qtap value goes with which
                // neighbouring point, so reordering them changes what callers receive.
                float[] oof = new float[] { 0.00f, 0.50f, 0.00f, 0.00f, -0.50f, 0.00f, -0.50f, 0.00f, 0.00f, 0.00f, 0.0f, 0.50f, 0.50f, 0.00f, 0.00f, 0.00f, 0.00f, -0.50f };
                qtap = -1;
                for (i = 0; i < 6; i++)
                {
                    Vector3 p2 = p;
                    p2.X += oof[i * 3 + 0];
                    p2.Y += oof[i * 3 + 1];
                    p2.Z += oof[i * 3 + 2];
                    Vector3 wk = Vector3.Cross(direction, p2);
                    if (wk.X * wk.X + wk.Y * wk.Y + wk.Z * wk.Z < 0.5f * 0.375)
                    {
                        float d2 = Vector3.Dot(p2, direction) / len2;
                        if (d2 < hitdist)
                        {
                            hitdist = d2;
                            qtap = i;
                        }
                    }
                }
            }
            return rap;
        }

        /// <summary>
        /// 回転行列を正規化する
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        public static Matrix NormalRotationMatrix(Matrix mat)
        {
            // Re-orthonormalizes the rotation part by Gram-Schmidt on the first two columns. x is
            // normalized, then y loses its component along x and is normalized, and z is rebuilt
            // as x × y, which keeps the basis right-handed.
            var x = new Vector3(mat.M11, mat.M21, mat.M31);
            var y = new Vector3(mat.M12, mat.M22, mat.M32);

            x.Normalize();
            y -= Vector3.Dot(y, x) * x;
            y.Normalize();

            // The original third column is discarded, so any error in it disappears rather than
            // being averaged in. The translation row and fourth column are left unchanged.
            var z = Vector3.Cross(x, y);

            mat.M11 = x.X;
            mat.M21 = x.Y;
            mat.M31 = x.Z;

            mat.M12 = y.X;
            mat.M22 = y.Y;
            mat.M32 = y.Z;

            mat.M13 = z.X;
            mat.M23 = z.Y;
            mat.M33 = z.Z;

            return mat;
        }

        /// <summary>
        /// タップ位置の空間座標を返す
        /// Z=0の平面との交点
        /// </summary>
        /// <param name="g"></param>
        /// <param name="cam"></param>
        /// <param name="tapx"></param>
        /// <param name="tapy"></param>
        /// <returns></returns>
        public Vector3 GetTouchFloorPos(GraphicsDevice g, Camera cam, float tapx, float tapy, Microsoft.Xna.Framework.Graphics.Viewport vp)
        {
            // Finds where the line through the tapped pixel meets the plane Z = 0 by unprojecting
            // the tap at the near plane (depth 0) and the far plane (depth 1).
            var worldNearPos = new Vector3(tapx, tapy, 0);
            var tmpPos = vp.Unproject(worldNearPos, cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);
            worldNearPos.Z = 1;
            var worldFarPos = new Vector3(tapx, tapy, 1);
            var tmpFPos = vp.Unproject(worldFarPos, cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);

            // The direction points from far to near. Its sign and length cancel in the
            // intersection formula, so only the line matters.
            var tmpDirection = Vector3.Normalize(tmpPos - tmpFPos);

            Vector3 ret;
            //Z==0とヒットする場合の空間座標
            if (tmpDirection.Z != 0) {
                // Solving near.Z + t·dir.Z = 0 gives t = −near.Z/dir.Z, and X and Y follow from
                // the same t. For example, near (1,2,10) and dir (0.1,0,−1) give t = 10, so the
                // result is (2,2,0).
                ret.X = tmpPos.X - tmpDirection.X * (tmpPos.Z) / tmpDirection.Z;
                ret.Y = tmpPos.Y - tmpDirection.Y * (tmpPos.Z ) / tmpDirection.Z;
                ret.Z = 0;
            }
            else
            {
                // A line parallel to the plane never meets it, so the origin is returned. Callers
                // cannot tell this apart from a real hit at (0,0,0).
                ret = Vector3.Zero;
            }

            return ret;
        }
        public bool connectURLClicked
        {
            get
            {
                // Read-and-clear: each true value is reported to only the first reader, and later
                // reads return false until the flag is set again.
                var b = connectURLClicked_;
                connectURLClicked_ = false; //なら消す
                return b;
            }
        }
        public bool searchClicked
        {
            get
            {
                var b = searchClicked_;
                searchClicked_ = false; //済んだら消す
                return b;
            }
        }

        public static string MakeFileNameInFile(int t)
        {
            // Builds an app-private path from the slot number. For example, t = 3 gives a file
            // named savefile3.txt in the Personal folder.
            var sdPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            var filePath = sdPath + "/savefile" + t.ToString() + ".txt";
            return filePath;
        }

        public static bool CheckLoadData(string str,out VoxelCharacterData dchr)
        {
            bool ok;

            // The whole parse and validation runs under the shared lock, and every exception
            // inside it turns into a false result with dchr null.
            lock (loadDataLockFlag)
            {
                try
                {
                    ok = true;

                    // The string is parsed as UTF-8 JSON. The voxel layers are then decompressed
                    // in place, and Data3 only when present.
                    var bytes = System.Text.Encoding.UTF8.GetBytes(str);
                    dchr = JsonClass.FromJson<VoxelCharacterData>(bytes);
                    dchr.Data1 = JsonClass.UnzipData(dchr.Data1);
                    dchr.Data2 = JsonClass.UnzipData(dchr.Data2);
                    if (dchr.Data3 != null) {
                        dchr.Data3 = JsonClass.UnzipData(dchr.Data3);
                    }

                    // Data1 must be a cube of side n. Math.Pow can land just below a whole number,
                    // for example 32768 gives 31.999…, which truncates to 31, so the checks also
                    // try n + 1 and then n − 1 before treating the data as broken.
                    var n = (int)Math.Pow(dchr.Data1.Length, 1.0 / 3.0);  //キーの数
                    if (n * n * n != dchr.Data1.Length)
                    {
                        n++;
                        if (n * n * n != dchr.Data1.Length)
                        {
                            n -= 2;
                            if (n * n * n != dchr.Data1.Length)
                            {
                                //値が入ってない
                                throw new Exception("Data destroyed");
                            }
                        }
                    }

                    // Data2, the palette layer, must have the same cube size as Data1.
                    if (n * n * n != dchr.Data2.Length)
                    {
                        throw new Exception("Data destroyed");
                    }

                    //何かおかしければNGにする
                    if (dchr.version != 1)
                    {
                        // Version 0 data keeps only the low 5 bits of each palette byte, limiting
                        // values to 0–31, and is then marked as version 1. Any other version is
                        // relabelled 1 without changes.
                        if (dchr.version == 0)
                        {
                            for (int i = 0; i < dchr.Data2.Length; i++)
                            {
                                dchr.Data2[i] = (byte)(dchr.Data2[i] & 0x1f);
                            }
                        }

                        dchr.version = 1;
                    }

                    // kk marks which key numbers 1–25 have a valid key block; index 0 is never
                    // set. c counts the valid entries found, including repeats of the same number.
                    int[] kk = new int[26];
                    int c = 0;
                    //キーの数を読み込む
                    for (int i = 0; i < dchr.fb.Count; i++)
                    {
                        if (dchr.fb[i].no != 0)
                        {
                            // A key counts only when its coordinates are within 0–32, its number
                            // is 1–25, and the voxel at that spot is solid with a palette value
                            // equal to the key number.
                            if (dchr.fb[i].x >= 0 && dchr.fb[i].x < 33 && dchr.fb[i].y >= 0 && dchr.fb[i].y < 33 && dchr.fb[i].z >= 0 && dchr.fb[i].z < 33 && dchr.fb[i].no > 0 && dchr.fb[i].no <= 25 && dchr.Data1.Length == dchr.Data2.Length)
                            {
                                if (dchr.Data1[dchr.fb[i].z * n * n + dchr.fb[i].y * n + dchr.fb[i].x] != 0 && dchr.Data2[dchr.fb[i].z * n * n + dchr.fb[i].y * n + dchr.fb[i].x] == dchr.fb[i].no)
                                {
                                    kk[dchr.fb[i].no] = 1;
                                    c++;
                                }
                            }
                            else
                            {
                                if (dchr.Data1[dchr.fb[i].z * n * n + dchr.fb[i].y * n + dchr.fb[i].x] == 0 && dchr.Data2[dchr.fb[i].z * n * n + dchr.fb[i].y * n + dchr.fb[i].x] == 0)
                                {
                                    ok = true;
                                }
                            }
                        }
                    }

                    // Data with no valid key at all is rejected, and dchr is returned as null.
                    if (c == 0)
                    {
                        ok = false;
                    }

                    //チェック有効ならキーの持ってないの以外はぶち殺す
                    if (ok)
                    {
                        // Cleans the voxels: a solid voxel with palette 0 is emptied, and a voxel
                        // whose palette number has no valid key loses both its shape and palette
                        // bytes.
                        for (int i = 0; i < dchr.Data1.Length; i++)
                        {
                            if (dchr.Data2[i] == 0)
                            {
                                if (dchr.Data1[i] != 0)
                                {
                                    dchr.Data1[i] = 0;
                                }
                            }
                            else
                            {
                                // Data2 values here must be 0–25. A larger one indexes past kk,
                                // throws, and the catch turns the whole load into a false result.
                                if (kk[dchr.Data2[i]] == 0)
                                {
                                    dchr.Data1[i] = 0;
                                    dchr.Data2[i] = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        dchr = null;
                    }
                }
                catch (Exception e)
                {
                    ok = false;
                    dchr = null;

                }
            }

            return ok;
        }

        public static void Toast(int stringID, bool longTime = false)
        {
            // Failures while building or showing the toast are swallowed, so a missing activity or
            // a bad string id just shows nothing.
            try { 
                var toast = Android.Widget.Toast.MakeText(Game.Activity, stringID, longTime ? ToastLength.Long : ToastLength.Short);
                toast.Show();
            }
            catch (Exception ex)
            {

            }
        }
        public static void Toast(string str, bool longTime = false)
        {
            var toast = Android.Widget.Toast.MakeText(Game.Activity, str, longTime ? ToastLength.Long : ToastLength.Short);
            toast.Show();
        }


        public async static void DelayedToast(int stringID, bool longTime = false)
        {
            // Waits on a thread-pool thread for up to ten 100 ms checks, about one second, for the
            // activity window to gain focus. It then shows the toast whether or not focus arrived.
            await Task.Run(() => {
                //Toastは単独では表示されない：Window生成完了を待つ
                for (int i = 0; i < 10 /*1秒*/; i++)
                {
                    if (((Activity)Game.Activity).HasWindowFocus) break;
                    Thread.Sleep(100);
                }
            });
            // After the await, execution resumes on the caller's synchronization context when one
            // exists, so a call from the UI thread shows the toast there. Being async void, any
            // error here cannot be awaited by the caller.
            Toast(stringID, longTime);
        }

        /// <summary>
        /// 分離して計算する
        /// 
        /// newVector  = nowVector-nowVector*decayPerSec*dt;
        /// </summary>
        /// <param name="nowVector"></param>
        /// <param name="decayPerSec"></param>
        /// <param name="dt"></param>
        /// <param name="newVector"></param>
        /// <returns></returns>
        static public Vector3 CalcDecayVector(Vector3 nowVector, float decayPerSec, float dt, out Vector3 newVector)
        {
            // newVector is one explicit decay step, v·(1 − decayPerSec·dt). The return value is
            // the displacement over dt, using the average of the old and new vectors. For example,
            // v (10,0,0), decay 0.5 and dt 0.1 give newVector (9.5,0,0) and a displacement of
            // (0.975,0,0).
            newVector = nowVector + -nowVector * decayPerSec * dt;

            return (nowVector + newVector) * 0.5f * dt;
        }

        static public float CalcDecayFloat(float orgFloat, float nowFloat, float decayPerSec, float dt, out float newFloat)
        {
            // Same step as CalcDecayVector for a scalar. For example, now 10, decay 0.5 and dt 0.1
            // give newFloat 9.5 and a return of 0.975.
            newFloat = nowFloat + -nowFloat * decayPerSec * dt;

            return (nowFloat + newFloat) * 0.5f * dt;
        }

        /// <summary>
        ///   0:計測開始
        ///   1:計測停止して経過秒を返す
        ///   それ以外:経過秒を返す
        /// </summary>
        /// <param name="startstop"></param>
        public static float StopWatch(int startstop, string log = null)
        {
            float ret = 0;
            // Mode 0 resets and starts the shared stopwatch and returns 0. Mode 1 stops it and
            // returns the elapsed seconds. Any other value reads the elapsed seconds while it
            // keeps running.
            if (startstop == 0)
            {
                stopWatch.Reset();
                stopWatch.Start();
            }
            else if (startstop == 1)
            {
                stopWatch.Stop();
                // Dividing raw ticks by Stopwatch.Frequency gives seconds independent of the
                // timer's resolution. For example, 250 ms elapsed returns 0.25.
                ret = (float)((double)stopWatch.ElapsedTicks / (double)System.Diagnostics.Stopwatch.Frequency);
            }
            else
            {
                ret = (float)((double)stopWatch.ElapsedTicks / (double)System.Diagnostics.Stopwatch.Frequency);
            }
            // The optional log text is written at debug level under the game's tag after the timer
            // action, whatever the mode.
            if (log != null) Log.Debug("VelroRa", log);
            return ret;
        }
        /// <summary>
        /// 現在の画面サイズに合わせたRectangleで塗りつぶす
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        public void DrawFill(SpriteBatch s, Microsoft.Xna.Framework.Color c)
        {
            Rectangle rct;
            rct.X = rct.Y = 0;
            // Covers the full pixel size of the current metrics; the SpriteBatch must already be
            // inside Begin.
            rct.Width = (int)screenWidthPX;
            rct.Height = (int)screenHeightPX;
            s.Draw(Game1.instance.whiteTex, rct, c);

        }
        public void DrawArc(SpriteBatch s, MyEffect efct, Vector2 center, float r, float innerR, float beginRad, float endRad, Microsoft.Xna.Framework.Color col1, Microsoft.Xna.Framework.Color col2)
        {
            // Draws a ring segment from beginRad to endRad with a shader by stretching whiteTex
            // over the circle's bounding square. The effect computes which pixels belong to the
            // arc.
            EffectTechnique et = efct.CurrentTechnique;
            efct.CurrentTechnique = efct.EffectDrawArc;

            Rectangle rct;
            rct.X = (int)(center.X - r);
            rct.Y = (int)(center.Y - r);
            rct.Width = (int)(r * 2);
            rct.Height = (int)(r * 2);
            // This opens its own Begin/End pair, so the caller's SpriteBatch must not be inside
            // Begin at the time. Immediate mode applies the effect at Draw time, which is why the
            // arc parameters can be set after Begin.
            s.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, efct.effect);

            efct.SetArcParam(beginRad, endRad, innerR,col1,col2);

            s.Draw(Game1.instance.whiteTex, rct, Microsoft.Xna.Framework.Color.White);

            s.End();

            // The previous technique is restored so that later users of the shared effect see it
            // unchanged.
            efct.CurrentTechnique = et;
        }


        public static string GetContentFromAsset(string name)
        {
            string sql;

            // Reads the whole asset as text; the reader and the asset stream are disposed when the
            // block ends.
            using (StreamReader sr = new StreamReader(Game.Activity.Assets.Open(name)))
            {
                sql = sr.ReadToEnd();
            }
            return sql;
        }

        public static byte GetRealPallette(byte[] userpal, byte pal)
        {
            //パレット情報の変換
            if (pal > 127)
            {
                // Values 0–127 are used directly, and 128–255 map through the user palette. For
                // example, 130 becomes userpal[2], so userpal needs up to 128 entries for every
                // value to resolve.
                pal = userpal[pal - 128];
            }
            return pal;
        }

        public static float GetVectorAngleZ(Vector3 v, ref Matrix rotation) {
            //垂直成分はいらない
            v.Z = 0;
            // Only the horizontal part counts; a vertical or zero vector has no heading and gives
            // 0.
            if (v.Length() <= 0) return 0;

            v.Normalize();

            //オブジェクトの前方向そのまま
            var rotVec = new Vector3(rotation.M12, -rotation.M22, 0);

            // The dot product of the flattened direction with the forward vector, built from M12
            // and −M22 of the rotation, feeds the angle between them.
            var cosv = Vector3.Dot(v, rotVec);
            var crossv = Vector3.Cross(v, rotVec);

            var the = (float)Math.Acos(cosv);
            // Rounding can push the dot product just past ±1, which makes Acos return NaN; that
            // case is treated as no turn.
            if (float.IsNaN(the)) the = 0;

            // The sign comes from the Z of the cross product. For example, v (1,0,0) against
            // forward (0,1,0) gives a dot of 0 and a cross Z of +1, so the result is −π/2.
            if (crossv.Z > 0)
            {
                the = -the;
            }
            return the;
        }

        public static async Task<string> HttpPost(int no, string url, Dictionary<string, string> post)
        {
            string str = "";

            // Without an active connected network, the call returns "Error" at once without trying
            // the request.
            var connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService("connectivity");
            var networkInfo = connectivityManager.ActiveNetworkInfo;

            if (networkInfo == null || !networkInfo.IsConnected)
            {
                return "Error";
            }


                using (var ht = new HttpClient())
            {
                try
                {
                    // A request still running after 10 seconds is cancelled, which throws and is
                    // reported as "Error".
                    ht.Timeout = TimeSpan.FromSeconds(10.0);

                    var content = new FormUrlEncodedContent(post);

                    var result = await ht.PostAsync(url, content);

                    // The body is returned whatever the HTTP status code, so a server error page
                    // comes back as normal text.
                    str = await result.Content.ReadAsStringAsync();


                }
                catch (HttpRequestException e)
                {
                    // Every failure yields the same "Error" string, which callers cannot tell
                    // apart from a server reply whose text is exactly "Error".
                    str = "Error";
                }
                catch (System.Exception e)
                {
                    str = "Error";
                }
            }

            return str;
        }
        /// <summary>
        /// MD5作成
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string MD5(string data)
        {
            string hashString = "";

            // Hashes the UTF-8 bytes and writes each of the 16 bytes as two lowercase hex digits,
            // giving a 32-character string.
            var md5 = System.Security.Cryptography.MD5.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(data);
            var hash = md5.ComputeHash(bytes);

            for (int i = 0; i < hash.Length; i++)
            {
                hashString += hash[i].ToString("x2");
            }
            return hashString;
        }
        /// <summary>
        /// 文字数のカウント
        /// </summary>
        /// <param name="s"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static int CountChar(string s, char c)
        {
            // Counts by measuring how much shorter the string gets with c removed. For example,
            // "banana" with 'a' gives 6 − 3 = 3.
            return s.Length - s.Replace(c.ToString(), "").Length;
        }
        /// <summary>
        /// マスク文字を除外した数を表示
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int CountDrawLength(string s)
        {
            // Tabs are treated as mask characters that take no drawn width. For example, "ab\tc"
            // counts as 3.
            return s.Replace("\t", "").Length;
        }
        /// <summary>
        /// 日本語読み込み
        /// </summary>
        public static T ContentLoad<T>(string name)
        {
            // When the device language is Japanese, a copy under "jp/" is tried first. A load
            // failure or a null result falls through to the default asset name.
            if (Locale.Default.Language == Locale.Japanese.Language)
            {
                try
                {
                    var ret = Game1.instance.Content.Load<T>("jp/" + name);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
                catch (Exception ex)
                {

                }
            }
            // This fallback load is not wrapped, so a missing default asset throws to the caller.
            return Game1.instance.Content.Load<T>(name);
        }

        public bool messageEnabled
        {
            get
            {
                // True between OpenMessage and CloseMessage. The Message methods do nothing while
                // it is false.
                return (scrollTextView != null);
            }
        }

        public void OpenMessage(Rectangle rect, int textsizePX = 0, float scrollTime = 3.0f,bool close = true)
        {
            // With close true, any open view is disposed and a fresh one is created. With close
            // false, an existing view is reused and keeps its text while its rectangle and timing
            // are reset.
            if (close)
            {
                CloseMessage();
            }

            // The view is created lazily here, and this is the only place that creates it.
            if (scrollTextView == null)
            {
                scrollTextView = new ScrollTextView(Game.Activity);
            }

            scrollTextView.SetBackGroundColor(Microsoft.Xna.Framework.Color.Transparent);
            scrollTextView.SetWindowRect(rect);
            scrollTextView.SetLifeTime(scrollTime);
            if (textsizePX > 0)
            {
                scrollTextView.SetTextSizeInPX(textsizePX);
                // The line count is the lines that fit in the rectangle plus two. For example, a
                // 200-pixel-high rect at 24 pixels per line gives 8 + 2 = 10.
                scrollTextView.SetTextLines(rect.Height / textsizePX + 2);
            }
            // Align runs after the size, text size and line settings, so layout uses the final
            // values.
            scrollTextView.Align();
        }

        public void CloseMessage()
        {
            // Clears the text, closes the view and drops the reference, so a later OpenMessage
            // starts from a new view.
            if (scrollTextView != null)
            {
                scrollTextView.ClearText();
                scrollTextView.Close();
                scrollTextView = null;
            }
        }

        public void MessageColor(Microsoft.Xna.Framework.Color color)
        {
            if (scrollTextView != null)
            {
                scrollTextView.SetTextColor(color);
            }
        }

        public void Message(int msg_id, Microsoft.Xna.Framework.Color color)
        {
            // Resolves the string resource through the activity before forwarding, so the id must
            // exist or GetString throws.
            string str = ((Context)Game.Activity).GetString(msg_id);
            Message(str, color);
        }

        public void Message(int msg_id)
        {
            string str = ((Context)Game.Activity).GetString(msg_id);
            Message(str);
        }

        public void Message(string msg, Microsoft.Xna.Framework.Color color)
        {
            if (scrollTextView != null)
            {
                scrollTextView.SetTextColor(color);
            }
            Message(msg);
        }

        public void Message(string msg)
        {
            // Text sent while no message view is open is dropped, not queued.
            if (scrollTextView == null) return;

            scrollTextView.SetText(msg);
        }

        public void MessageUpdate()
        {
            if (scrollTextView != null)
            {
                // Must be called every frame to advance the view's scrolling and lifetime; it uses
                // the game's current frame delta.
                scrollTextView.Update(Game1.instance.deltaTime);
            }
        }
    }
}
