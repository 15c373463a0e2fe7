/*
 * Loads a shop catalog on background threads and answers UI queries from it. ResetShop starts
 * ShopInitSub, which takes either a built-in JSON list or the reply to an HTTP post of the user
 * and session ids, records which shops are open now and the coin count, and sets the status to
 * Ready or Error. IsShopItemReady then starts ShopItemInitSub for one shop on demand, filling that
 * shop's item list and syncing ownership with a bitmask saved in preferences. Callers poll these
 * checks; the getters index the lists directly and need the matching load to have finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static Android.Text.Format.DateFormat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading.Tasks;

namespace VelroRa
{
    public class Shop
    {
        ///---- =[ψωψ]= ----

        private SStatus shopStatus;                         // 状態
        /// <summary>
        /// One worker slot shared by the list and item loaders; ResetShop, IsShopReady and
        /// IsShopItemReady drop it once its state reads Stopped, and a new worker starts only when
        /// it is empty.
        /// </summary>
        private System.Threading.Thread shopThread;
        System.Object threadLock = new System.Object();     // スレッドロック用のロックオブジェクト

        private List<APIShopListShop> shopList;             // ショップラインナップ
        /// <summary>
        /// Indices into shopList of shops open at load time; only the first openShopCount entries
        /// are valid.
        /// </summary>
        private int[] openShopList;                         // 開いているショップ
        private int openShopCount;                          // 開いているショップの数

        /// <summary>
        /// One slot per shop, null until ShopItemInitSub loads that shop's items.
        /// </summary>
        private APIShopInfoList[] shopInfo;                 // ショップ内容の確認

        /// <summary>
        /// Set to one minute after a reset begins; ResetShop does nothing before then.
        /// </summary>
        private DateTimeOffset lastGetTime;                 // サーバーからリストを最後に取得した時間

        ///---- =[ψωψ]= ----

        public Shop()
        {
            shopList = new List<APIShopListShop>();
            shopInfo = null;

            ResetShop();
        }

        public void ResetShop()
        {
            // Resets are rate-limited: a call within a minute of the previous one returns at once,
            // while the default value lets the first call through.
            if(lastGetTime > DateTimeOffset.Now)
            {
                return;
            }
            // A still-running worker also blocks a reset; a stopped one is released.
            if (shopThread != null)
            {
                if(shopThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    shopThread = null;
                }
                else
                {
                    return;
                }
            }
            // Status goes back to WaitForInitialize before the new worker starts, so IsShopReady
            // reports false until it finishes.
            shopList.Clear();
            shopStatus = SStatus.WaitForInitialize;
            lastGetTime = DateTimeOffset.Now.AddMinutes(1);
            shopThread = new System.Threading.Thread(ShopInitSub);
            shopThread.Start();
        }

        // オンラインショップの準備が完了したか
        public bool IsShopReady
        {
            get
            {
                if(shopThread != null)
                {
                    if (shopThread.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        shopThread = null;
                    }
                }
                if( shopStatus != SStatus.Ready)
                {
                    return false;
                }
                // 高速化のためApi通信はしない
                return true;
            }
        }

        // オンラインショップの準備中に通信エラーが起きたか？
        public bool IsShopError
        {
            get
            {
                return (shopStatus == SStatus.Error);
            }
        }

        // ショップアイテムのラインナップ準備が完了したか
        public bool IsShopItemReady(int no)
        {
            // shopInfo is allocated by ShopInitSub, so this needs the shop list loaded first; a
            // filled slot means ready.
            if (shopInfo[no] != null)
            {
                return true;
            }
            if (shopStatus == SStatus.Error)
            {
                return false;
            }

            if (shopThread != null)
            {
                if (shopThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    shopThread = null;
                }
            }
            // Starts a loader for this shop only when no worker is running; otherwise the caller
            // keeps polling and a later call starts it. targetShopNo is written before the thread
            // starts, and the worker reads it on entry.
            if(shopThread == null)
            {
                targetShopNo = no;
                shopThread = new System.Threading.Thread(ShopItemInitSub);
                shopThread.Start();
            }
            return false;
        }

        // ショップのラインナップ数
        public int GetShopNum()
        {
            return shopList.Count;
        }

        // ラインナップされたショップの開店数
        public int GetOpenShopNum()
        {
            return openShopCount;
        }

        // 開いているショップ番号
        public int GetOpenShopNo(int no)
        {
            // no is a position among open shops; the result indexes shopList.
            return openShopList[no];
        }

        // ショップの種別
        public int GetShopSeries(int no)
        {
            return shopList[no].sno;
        }

        // ショップのアイテム数
        public int GetItemNum(int no)
        {
            return shopList[no].num;
        }

        // ショップのカバー画像ファイル名
        public string GetShopIcon(int i)
        {
            return "bnr/" + shopList[i].bnr;
        }

        // ショップのアイテム値段
        public int GetShopPrice(int i)
        {
            return shopList[i].price;
        }

        // ショップのアイテムアセットファイル名
        public string GetItemAssetName(int no,int sel)
        {
            return shopInfo[no].items[sel].cname + ".txt";
        }

        // ショップのアイテムについているキャラクター番号
        public int GetItemCNO(int no, int sel)
        {
            return shopInfo[no].items[sel].cno;
        }

        // ショップのアイテムを持っているか
        public int HasItem(int no,int sel)
        {
            // Returns the owned count of the item, 0 when not owned.
            return shopInfo[no].items[sel].num;
        }
        public int SetItemNum(int no,int sel, int num)
        {
            // Stores and returns the new count.
            return shopInfo[no].items[sel].num = num;

        }

        // コインの所持数
        private int myCoin = -1;
        /// <summary>
        /// myCoin is -1 until ShopInitSub stores the coin count from the list reply.
        /// </summary>
        public int GetMyCoin()
        {
                    return myCoin;
        }
        public void SetMyCoin(int c)
        {
            myCoin = c;
        }

        // API通信して、ガチャ結果を取得
        public ApiGachaResult GetGachaResult(int sno)
        {
            ApiGachaResult ret = new ApiGachaResult();

            // Only the standalone path fills the result; otherwise a default-constructed
            // ApiGachaResult is returned.
            if (StandaloneMode.Limit())
            {
                // sno is 1-based; a random item is drawn from the shop's list, and the coin
                // balance after paying the price and the item's owned count plus one are reported,
                // while shopInfo itself is not changed.
                var inf = shopInfo[sno - 1];
                int p = Game1.instance.rnd.Next(0, inf.items.Count);
                ret.cno = inf.items[p].cno;
                ret.coin = Game1.instance.coin.GetCoinNum() - inf.price;
                ret.cname = inf.items[p].cname;
                ret.num = inf.items[p].num + 1;
                ret.stat = 0;
                ret.listNo = p;
            }
            return ret;
        }

        public int GetListNoFromCno(int sno,int cno)
        {
            // sno is 1-based; returns the index of the first item with that cno, or 0 when none
            // matches, which looks the same as a match on the first item.
            int ret = 0;

            var inf = shopInfo[sno - 1];
            for(int i=0;i<inf.items.Count; i++)
            {
                if(inf.items[i].cno == cno)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// -----------------
        ///

        private enum SStatus
        {
            NoInitialize,   // 初期化されていない
            WaitForInitialize,  // 初期化中
            Ready,          // 準備完了
            Error           // 初期化れない
        };

        // ショップリスト取得用スレッド関数
        private async void ShopInitSub()
        {
            if (!StandaloneMode.Limit())
            {
                int lim = 0;
                // Outside standalone mode, waits in one-second steps for a session id and gives up
                // with Error after 10 tries.
                while (Game1.instance.userData.sessionID == "" && lim < 10)
                {
                    lim++;
                    await Task.Delay(1000);
                }
                if (lim == 10)
                {
                    shopStatus = SStatus.Error;
                    return;
                }
            }
            // Both loaders run under threadLock, so they do not write shop fields at the same
            // time.
            lock (threadLock)
            {
                string strRet;
                if (StandaloneMode.Limit())
                {
                    // Standalone list: four built-in shops with price 0 and both times 0, so each
                    // is open.
                    strRet = "{ \"stat\":0,\"coin\":\"0\",\"shops\":[{\"sno\":\"1\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"bnr\":\"bnr1\",\"num\":18},{\"sno\":\"2\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"bnr\":\"bnr2\",\"num\":18},{\"sno\":\"3\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"bnr\":\"bnr3\",\"num\":12},{\"sno\":\"4\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"bnr\":\"bnr4\",\"num\":12}]}";
                }
                else
                {
                    int dt = 0;
                    string url = Game1.instance.util.shopURL;
                    var dic = new Dictionary<string, string>
                    {
                        { "uid", Game1.instance.userData.userID.ToString() },
                        { "sid", Game1.instance.userData.sessionID },
                    };
                    // Blocks this worker on the HTTP post; the text Error marks a failed request.
                    strRet = Utils.HttpPost(dt, url, dic).Result;
                    if (strRet == "Error")
                    {
                        shopStatus = SStatus.Error;
                        return;
                    }
                }

                // シリアライズ(JSON形式の文字列をクラス化)
                APIShopList json = JsonClass.FromJson<APIShopList>(
                    Encoding.UTF8.GetBytes(strRet));
                // A reply that fails to parse or has a nonzero stat sets Error before any list is
                // filled.
                if( json == null)
                {
                    shopStatus = SStatus.Error;
                    return;
                }
                if(json.stat != 0)
                {
                    shopStatus = SStatus.Error;
                    return;
                }
                // Times are Unix seconds; a shop is open when its open time is 0 or already
                // reached and its close time is 0 or still ahead, e.g. open 1000 and close 2000 is
                // open at 1500 but not at 2000.
                var n = DateTimeOffset.Now;
                openShopList = new int[json.shops.Count];
                openShopCount = 0;
                myCoin = json.coin;
                // Every shop's item slot starts null, so IsShopItemReady starts a loader for it.
                shopInfo = new APIShopInfoList[json.shops.Count];
                for (var i = 0; i < json.shops.Count; i++)
                {
                    shopList.Add(json.shops[i]);
                    shopInfo[i] = null;
                    if(json.shops[i].opdate == 0 || n >= DateTimeOffset.FromUnixTimeSeconds(json.shops[i].opdate))
                    {
                        if(json.shops[i].cldate == 0 || DateTimeOffset.FromUnixTimeSeconds(json.shops[i].cldate) > n)
                        {
                            openShopList[openShopCount] = i;
                            openShopCount++;
                        }
                    }
                }
                // Ready is set only after all fields above are filled.
                shopStatus = SStatus.Ready;
                if (!StandaloneMode.Limit())
                {
                    // Outside standalone mode, the server's coin count is pushed to the coin
                    // manager.
                    Game1.instance.coin.SetCoin(myCoin);
                }
            }
        }

        // ショップアイテムのラインナップ取得用
        private int targetShopNo;

        private void ShopItemInitSub()
        {
            lock (threadLock)
            {
                // Copied once under the lock from the value IsShopItemReady set.
                int shopno = targetShopNo;
                APIShopInfoList json;
                if (StandaloneMode.Limit())
                {
                    // In standalone mode shopno indexes shopDataJson directly, and a value outside
                    // its entries sets Error.
                    Game1.instance.coin.CheckCoin();
                    if (shopno < 0 || shopno >= shopDataJson.Length)
                    {
                        shopStatus = SStatus.Error;
                        return;
                    }
                    json = JsonClass.FromJson<APIShopInfoList>(
                        Encoding.UTF8.GetBytes(shopDataJson[shopno]));
                    // Ownership comes from the saved gacha bitmask: bit i of pg[shopno] marks item
                    // i, e.g. 5 (binary 101) marks items 0 and 2 as owned.
                    int[] pg = Game1.instance.preference.GetGacha(false);
                    int hData = 1;
                    for (int i = 0; i < json.items.Count; i++)
                    {
                        if ((pg[shopno] & hData) != 0)
                        {
                            json.items[i].num = 1;
                        }
                        hData *= 2;
                    }
                }
                else
                {
                    int dt = 0;
                    string url = Game1.instance.util.shopInfoURL;
                    var dic = new Dictionary<string, string>
                    {
                        { "uid", Game1.instance.userData.userID.ToString() },
                        { "sid", Game1.instance.userData.sessionID },
                        { "sno", shopList[shopno].sno.ToString() },
                    };
                    string strRet = Utils.HttpPost(dt, url, dic).Result;
                    if (strRet == "Error")
                    {
                        shopStatus = SStatus.Error;
                        return;
                    }

                    // シリアライズ(JSON形式の文字列をクラス化)
                    json = JsonClass.FromJson<APIShopInfoList>(
                    Encoding.UTF8.GetBytes(strRet));
                    if (json == null)
                    {
                        shopStatus = SStatus.Error;
                        return;
                    }
                    int[] pg = Game1.instance.preference.GetGacha(false);
                    int hData = 1;
                    bool mod = false;
                    for (int i = 0; i < json.items.Count; i++)
                    {
                        // The server's counts are kept and mirrored into the bitmask: any owned
                        // item whose bit is clear gets it set, and preferences are saved only when
                        // a bit changed.
                        if ((pg[shopno] & hData) == 0 && json.items[i].num != 0)
                        {
                            pg[shopno] = pg[shopno] | hData;
                            mod = true;
                        }
                        hData *= 2;
                    }
                    if (mod)
                    {
                        Game1.instance.preference.SetGacha(pg);
                        Game1.instance.preference.SaveData();
                    }
                }
                // Checked for both paths; on success the parsed list fills this shop's slot, which
                // IsShopItemReady then reports as ready.
                if (json == null)
                {
                    shopStatus = SStatus.Error;
                    return;
                }
                if (json.stat != 0)
                {
                    shopStatus = SStatus.Error;
                    return;
                }
                shopInfo[shopno] = json;
            }
        }

        /// <summary>
        /// Standalone item lists, one JSON document per shop in the order of the built-in shop
        /// list; each item's num starts at 0 and ShopItemInitSub sets it from the saved bits.
        /// </summary>
        static string[] shopDataJson = {
            "{ \"stat\":0,\"coin\":\"0\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"items\"" +
            ":[" +
            "{\"cno\":\"1\",\"cname\":\"an/boar\",\"num\":0}," +
            "{\"cno\":\"3\",\"cname\":\"an/cat\",\"num\":0}," +
            "{\"cno\":\"5\",\"cname\":\"an/cow\",\"num\":0}," +
            "{\"cno\":\"7\",\"cname\":\"an/dog\",\"num\":0}," +
            "{\"cno\":\"9\",\"cname\":\"an/elephant\",\"num\":0}," +
            "{\"cno\":\"11\",\"cname\":\"an/goat\",\"num\":0}," +
            "{\"cno\":\"13\",\"cname\":\"an/lion\",\"num\":0}," +
            "{\"cno\":\"15\",\"cname\":\"an/pig\",\"num\":0}," +
            "{\"cno\":\"17\",\"cname\":\"an/rabbit\",\"num\":0}," +
            "{\"cno\":\"19\",\"cname\":\"an/sealion\",\"num\":0}," +
            "{\"cno\":\"21\",\"cname\":\"an/sheep\",\"num\":0}," +
            "{\"cno\":\"23\",\"cname\":\"an/chick\",\"num\":0}," +
            "{\"cno\":\"25\",\"cname\":\"an/chicken\",\"num\":0}," +
            "{\"cno\":\"27\",\"cname\":\"an/crow\",\"num\":0}," +
            "{\"cno\":\"29\",\"cname\":\"an/peacock\",\"num\":0}," +
            "{\"cno\":\"31\",\"cname\":\"an/penguin\",\"num\":0}," +
            "{\"cno\":\"33\",\"cname\":\"an/frog\",\"num\":0}," +
            "{\"cno\":\"35\",\"cname\":\"an/eagle\",\"num\":0}" +
            "]" +
            ",\"bnr\":\"bnr1\"}",
            "{ \"stat\":0,\"coin\":\"0\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"items\"" +
            ":[" +
            "{\"cno\":\"2\",\"cname\":\"an/boar_l\",\"num\":0}," +
            "{\"cno\":\"4\",\"cname\":\"an/cat_l\",\"num\":0}," +
            "{\"cno\":\"6\",\"cname\":\"an/cow_l\",\"num\":0}," +
            "{\"cno\":\"8\",\"cname\":\"an/dog_l\",\"num\":0}," +
            "{\"cno\":\"10\",\"cname\":\"an/elephant_l\",\"num\":0}," +
            "{\"cno\":\"12\",\"cname\":\"an/goat_l\",\"num\":0}," +
            "{\"cno\":\"14\",\"cname\":\"an/lion_l\",\"num\":0}," +
            "{\"cno\":\"16\",\"cname\":\"an/pig_l\",\"num\":0}," +
            "{\"cno\":\"18\",\"cname\":\"an/rabbit_l\",\"num\":0}," +
            "{\"cno\":\"20\",\"cname\":\"an/sealion_l\",\"num\":0}," +
            "{\"cno\":\"22\",\"cname\":\"an/sheep_l\",\"num\":0}," +
            "{\"cno\":\"24\",\"cname\":\"an/chick_l\",\"num\":0}," +
            "{\"cno\":\"26\",\"cname\":\"an/chicken_l\",\"num\":0}," +
            "{\"cno\":\"28\",\"cname\":\"an/crow_l\",\"num\":0}," +
            "{\"cno\":\"30\",\"cname\":\"an/peacock_l\",\"num\":0}," +
            "{\"cno\":\"32\",\"cname\":\"an/penguin_l\",\"num\":0}," +
            "{\"cno\":\"34\",\"cname\":\"an/frog_l\",\"num\":0}," +
            "{\"cno\":\"36\",\"cname\":\"an/eagle_l\",\"num\":0}" +
            "]" +
            ",\"bnr\":\"bnr2\"}",
            "{ \"stat\":0,\"coin\":\"0\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"items\"" +
            ":[" +
            "{\"cno\":\"200\",\"cname\":\"mf/mf1\",\"num\":0}," +
            "{\"cno\":\"201\",\"cname\":\"mf/mf2\",\"num\":0}," +
            "{\"cno\":\"202\",\"cname\":\"mf/mf3\",\"num\":0}," +
            "{\"cno\":\"203\",\"cname\":\"mf/mf4\",\"num\":0}," +
            "{\"cno\":\"204\",\"cname\":\"mf/mf5\",\"num\":0}," +
            "{\"cno\":\"205\",\"cname\":\"mf/ml1\",\"num\":0}," +
            "{\"cno\":\"206\",\"cname\":\"mf/tel\",\"num\":0}," +
            "{\"cno\":\"207\",\"cname\":\"mf/demae\",\"num\":0}," +
            "{\"cno\":\"208\",\"cname\":\"mf/wl1\",\"num\":0}," +
            "{\"cno\":\"209\",\"cname\":\"mf/car1\",\"num\":0}," +
            "{\"cno\":\"210\",\"cname\":\"mf/nasca1\",\"num\":0}," +
            "{\"cno\":\"211\",\"cname\":\"mf/nasca2\",\"num\":0}" +
            "]" +
            ",\"bnr\":\"bnr3\"}",
            "{ \"stat\":0,\"coin\":\"0\",\"price\":\"0\",\"opdate\":\"0\",\"cldate\":\"0\",\"items\"" +
            ":[" +
            "{\"cno\":\"100\",\"cname\":\"sh/bs1\",\"num\":0}," +
            "{\"cno\":\"101\",\"cname\":\"sh/bs2\",\"num\":0}," +
            "{\"cno\":\"102\",\"cname\":\"sh/bs3\",\"num\":0}," +
            "{\"cno\":\"103\",\"cname\":\"sh/bs4\",\"num\":0}," +
            "{\"cno\":\"104\",\"cname\":\"sh/bs5\",\"num\":0}," +
            "{\"cno\":\"105\",\"cname\":\"sh/bs6\",\"num\":0}," +
            "{\"cno\":\"106\",\"cname\":\"sh/bs7\",\"num\":0}," +
            "{\"cno\":\"107\",\"cname\":\"sh/bs8\",\"num\":0}," +
            "{\"cno\":\"108\",\"cname\":\"sh/ac1\",\"num\":0}," +
            "{\"cno\":\"109\",\"cname\":\"sh/dd1\",\"num\":0}," +
            "{\"cno\":\"110\",\"cname\":\"sh/ss1\",\"num\":0}," +
            "{\"cno\":\"111\",\"cname\":\"sh/ic1\",\"num\":0}" +
            "]" +
            ",\"bnr\":\"bnr4\"}"
        };

    }
}
