/*
 * Keeps a coarse grid of doubly linked lists of creature hit boxes, plus a per-tile floor level
 * map, and answers overlap queries against both. SetFloor sizes the grid so each coarse cell spans
 * 4 × 4 floor tiles and copies the levels. SetCreature and RemoveCreature then file or unlink each
 * voxel object's node, taken from chainStock, in the cell that holds the center of its world box.
 * ExecuteHitTest pairs nodes within a cell and with neighboring cells, filters them by group, mask
 * and controller, confirms each pair with an oriented-box separating-axis test and calls
 * HitCallBack, deferring any removal requested from inside a callback. The floor and line queries
 * run the same separating-axis test against floor columns or grid nodes, with fieldOffset shifting
 * world X and Y into grid space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
    namespace HitTest
    {

        //ヒットテストフィールド
        public class HitTestField
        {
            //当たり判定フィールド
            private HitTestChain[] field;
            /// <summary>
            /// Floor grid size in tiles; floor and floorZ are both indexed x + y * floorWidth and
            /// hold floorWidth * floorHeight entries.
            /// </summary>
            private int floorWidth;
            private int floorHeight;
            /// <summary>
            /// World units per floor tile, and the divisor that turns grid-space X and Y into tile
            /// indices in every floor query.
            /// </summary>
            private int floorZoom;

            /// <summary>
            /// Coarse grid size in cells, floorWidth / 4 + 1 by floorHeight / 4 + 1; field keeps
            /// one list head per cell, indexed x + y * charaHitWidth.
            /// </summary>
            private int charaHitWidth;
            private int charaHitHeight;
            /// <summary>
            /// World units per coarse cell, zoom * 4, so one cell spans four floor tiles on each
            /// side.
            /// </summary>
            private int charaHitMesh;

            private byte[] floor;     //Floor用当たり判定
            /// <summary>
            /// Per-tile level; a column's top is VoxelUtil.FLOOR_HEIGHT * floorZoom * level, and
            /// the box tests treat only tiles with a level above zero as solid.
            /// </summary>
            private int[] floorZ;     //Floor用当たり判定
            /// <summary>
            /// Added to world X and Y to get grid-space coordinates, in which tile and cell indices
            /// are plain divisions; Z stays zero, so subtracting it back leaves Z untouched.
            /// </summary>
            private Vector3 fieldOffset;



            //メモリキャッシュ
            private MyList<HitTestChain> chainStock = new MyList<HitTestChain>(6000);
            /// <summary>
            /// Scratch boxes reused by the line queries (tempBound) and the box queries (tempHTB),
            /// so a query allocates no bound; each call overwrites what the previous call left in
            /// them.
            /// </summary>
            private HitTestBound tempBound = new HitTestBound();
            private HitTestBound tempHTB = new HitTestBound();
            /// <summary>
            /// Ring of recently visited tile or cell indices used by the two line walks to skip
            /// repeats; 56 is the largest length HitTestFloorByLine can ask for, (5 + 2)² + (5 +
            /// 2).
            /// </summary>
            private int[] marker = new int[56];

            //コンストラクタ
            public HitTestField()
            {
                // At construction field is still null and both cell counts are zero, so the grid
                // loop does not run and only the chainStock nodes are cleared.
                Initialize();
            }



            //初期化
            public void Initialize()
            {
                // Drops every list head; the nodes themselves stay in chainStock and are cleared
                // below.
                for (int i = 0; i < charaHitWidth * charaHitHeight; i++)
                {
                    field[i] = null;
                }
                // Clears owner and links of chainStock slots 0 to 5999, the capacity it was
                // created with, so after a reset no slot still points at a creature, object or
                // neighbor.
                for (int i = 0; i < 6000; i++)
                {
                    HitTestChain htc = chainStock.GetByNo(i);
                    htc.character = null;
                    htc.obj = null;
                    htc.next = null;
                    htc.prev = null;

                }
            }

            //フィールドのセットアップ
            public void SetFloor(byte[] surfaceData, sbyte[] levelData, int width, int height, int zoom, Vector3 offset)
            {
                // Resets the previous grid and nodes before the arrays are replaced, so no node
                // keeps links into the old lists.
                Initialize();
                // Half a tile; with zoom 8 it is 4.0, so a world X of offset.X − 4 maps to grid X
                // 0, the left edge of tile 0.
                float offsetHosei = zoom / 2.0f;
                floorWidth = width;
                floorHeight = height;
                floorZoom = zoom;
                fieldOffset = new Vector3(-offset.X + offsetHosei, -offset.Y + offsetHosei, 0);

                // The + 1 leaves room for a trailing partial group of tiles: width 66 gives 66 / 4
                // + 1 = 17 cells, the last covering tiles 64 and 65; with zoom 8 each cell is 32
                // units wide.
                charaHitWidth = width / 4 + 1;
                charaHitHeight = height / 4 + 1;
                charaHitMesh = zoom * 4;
                field = new HitTestChain[charaHitWidth * charaHitHeight];

                floor = new byte[floorWidth * floorHeight];
                floorZ = new int[floorWidth * floorHeight];
                // Second reset runs over the freshly allocated field, so every head starts null
                // before any creature is filed.
                Initialize();

                // Copies width * height entries; both source arrays must be at least that long, or
                // the indexing throws.
                for (int i = 0; i < floorWidth * floorHeight; i++)
                {
                    floor[i] = surfaceData[i];
                    floorZ[i] = levelData[i];
                }
            }
            public void SetFloor(FloorMapData fm, int zoom)
            {
                Initialize();
                float offsetHosei = zoom / 2.0f;
                floorWidth = fm.floorWidth;
                floorHeight = fm.floorHeight;
                floorZoom = zoom;
                // The map's tile offsets are scaled to world units and added, e.g.
                // floorOffsetWidth 2 with zoom 8 gives 16, plus the half tile 4, so fieldOffset.X
                // is 20.
                float ofsw = fm.floorOffsetWidth * zoom;
                float ofsh = fm.floorOffsetHeight * zoom;
                fieldOffset = new Vector3(ofsw + offsetHosei, ofsh + offsetHosei, 0);

                charaHitWidth = fm.floorWidth / 4 + 1;
                charaHitHeight = fm.floorHeight / 4 + 1;
                charaHitMesh = zoom * 4;
                field = new HitTestChain[charaHitWidth * charaHitHeight];

                floor = new byte[floorWidth * floorHeight];
                floorZ = new int[floorWidth * floorHeight];
                Initialize();

                for (int i = 0; i < floorWidth * floorHeight; i++)
                {
                    floor[i] = fm.surfaceData[i];
                    floorZ[i] = fm.levelData[i];
                }
            }



            //デストラクタ
            ~HitTestField()
            {
                // On finalization the grid heads and node links are cleared the same way
                // Initialize does.
                Initialize();
            }

            //キャラセット
            public void SetCreature(CreatureBase cb)
            {
                // A creature with neither a group nor a mask can never pass the mask-against-group
                // filter in ExecuteHitTestSub, so it is not filed at all.
                if (cb.HitGroup == 0 && cb.HitMask == 0) return;
                int max;
                // Walks the creature's voxel objects by index; each GetVoxelObject call also
                // refreshes max, and the object at index 0 is used without a null check, so it
                // must exist.
                VoxelObjectBase vo = cb.GetVoxelObject(0, out max);

                for (int i = 0; max > i; )
                {
                    // Objects whose local box collapses to a single point have no hit volume and
                    // are skipped, though the walk still moves on to the next object.
                    if (vo.HitTestBound.wholeBox.before.Max != vo.HitTestBound.wholeBox.before.Min)
                    {
                        Matrix tw = vo.world;
                        // Recomputes the world-space box from the object's current world matrix;
                        // only the center of that box picks the cell.
                        vo.HitTestBound.MakeBoundingWhole(ref tw);

                        // Cell from the box center in grid space: world X from 40 to 60 with
                        // fieldOffset.X 4 and 32-unit cells gives (50 + 4) / 32 = 1; centers off
                        // the grid are clamped to the border cells, so every filed object lands in
                        // some cell.
                        int smashx = (int)(((vo.HitTestBound.wholeBox.after.Min.X + vo.HitTestBound.wholeBox.after.Max.X) / 2f + fieldOffset.X) / charaHitMesh);
                        int smashy = (int)(((vo.HitTestBound.wholeBox.after.Min.Y + vo.HitTestBound.wholeBox.after.Max.Y) / 2f + fieldOffset.Y) / charaHitMesh);
                        if (smashx < 0) smashx = 0;
                        if (smashy < 0) smashy = 0;
                        if (smashx >= charaHitWidth) smashx = charaHitWidth - 1;
                        if (smashy >= charaHitHeight) smashy = charaHitHeight - 1;

                        int f = (smashx) + (smashy) * charaHitWidth;

                        // StackNo names the object's chainStock slot; the node is reused only if
                        // it still belongs to this object, otherwise a new node is requested, and
                        // if chainStock.GetObject reports none the object is simply not filed this
                        // time.
                        HitTestChain htc = chainStock.GetByNo(vo.StackNo);
                        if (htc != null && htc.obj == vo)
                        {
                            htc.bound = vo.HitTestBound.wholeBox.after;
                            htc.hitTestGroup = cb.HitGroup;
                            htc.hitTestMask = cb.HitMask;
                            // Re-enables testing, so a node switched off by a callback that
                            // returned false in ExecuteHitTestSub takes part again after the next
                            // SetCreature.
                            htc.test = true;

                            //なんかフィールドが変わっちゃあった場合。
                            if (htc.pos != f)
                            {
                                //一旦切り離し
                                if (htc.next != null) htc.next.prev = htc.prev;
                                // Unlink from the old cell: a node without predecessor is the
                                // head, so the head moves to its successor; this indexes field
                                // with pos, which must therefore still hold the old cell.
                                if (htc.prev != null) htc.prev.next = htc.next;
                                else field[htc.pos] = htc.next;
                                // pos changes only after the unlink above, because that step needs
                                // the old cell index.
                                htc.pos = f;

                                //付け替え
                                HitTestChain chain = field[f];
                                // The node always goes to the head of the new cell's list, whether
                                // that list is empty or not.
                                if (chain == null)
                                {
                                    field[smashx + (smashy) * charaHitWidth] = htc;
                                    htc.prev = null;
                                    htc.next = null;
                                }
                                else
                                {
                                    // Inserting at the head needs no walk; the old head becomes
                                    // the second node and points back at the new one.
                                    chain.prev = htc;
                                    htc.next = chain;
                                    htc.prev = null;
                                    field[f] = htc;
                                }
                            }
                        }
                        else if (chainStock.GetObject(out htc))
                        {
                            // New node: StackNo is pointed at its slot so later SetCreature and
                            // RemoveCreature calls find it with one lookup, and the ownership
                            // check there can tell whether the slot still belongs to this object.
                            htc.character = cb;
                            vo.StackNo = htc.stackNo;
                            htc.obj = vo;
                            htc.bound = vo.HitTestBound.wholeBox.after;
                            htc.hitTestGroup = cb.HitGroup;
                            htc.hitTestMask = cb.HitMask;
                            htc.prev = null;
                            htc.next = null;
                            htc.test = true;
                            htc.pos = f;
                            //付け替え
                            HitTestChain chain = field[f];
                            if (chain == null)
                            {
                                field[f] = htc;

                            }
                            else
                            {
                                chain.prev = htc;
                                htc.next = chain;
                                field[f] = htc;

                            }
                        }
                    }

                    // Advances i to the next non-null object; if none is left, i reaches max and
                    // the outer loop ends.
                    for (++i; i != max; i++)
                    {
                        vo = cb.GetVoxelObject(i, out max);
                        if (vo != null) break;
                    }


                }
            }

            /// <summary>
            /// Where an interrupted walk resumes after a deferred removal: RemoveCreature turns it
            /// into the removed node's predecessor, or null when that node had no successor.
            /// </summary>
            private HitTestChain cbTgt = null;
            /// <summary>
            /// The pair whose callbacks are running; ExecuteHitTestSub sets them around each
            /// HitCallBack so RemoveCreature can spot a request to remove one of them.
            /// </summary>
            private HitTestChain cbTgt1 = null;
            private HitTestChain cbTgt2 = null;
            /// <summary>
            /// Set instead of removing when a callback asks to remove one of the two creatures
            /// under test; ExecuteHitTestSub carries out the removal after the callback returns,
            /// when its lists are safe to change.
            /// </summary>
            private bool cbTgt1Remove = false;
            private bool cbTgt2Remove = false;

            public void RemoveCreature(CreatureBase cb)
            {
                int max;
                HitTestChain htc;
                // Unlinks every voxel object's node from its cell and hands it back to chainStock,
                // keeping the walk resume point cbTgt valid if it is among them.
                VoxelObjectBase vo = cb.GetVoxelObject(0, out max);

                //一時対処として
                if (nowCallBack)
                {
                    // Inside a callback only the node of the creature's first voxel object is
                    // compared with the pair under test; on a match the removal is deferred so the
                    // lists ExecuteHitTestSub is walking do not change under it.
                    htc = chainStock.GetByNo(vo.StackNo);
                    if (htc == cbTgt1)
                    {
                        cbTgt1Remove = true;
                        return;
                    }
                    if (htc == cbTgt2)
                    {
                        cbTgt2Remove = true;
                        return;

                    }
                }

                for (int i = 0; max > i; )
                {
                    // Only a node still owned by this object is unlinked; a slot that now belongs
                    // to another object is left alone.
                    htc = chainStock.GetByNo(vo.StackNo);
                    if (htc != null && htc.obj == vo)
                    {
                        if (htc.next != null)
                        {
                            htc.next.prev = htc.prev;
                            // If the removed node is the walk's resume point, that point becomes
                            // its predecessor, so the caller's next step via next lands on the
                            // removed node's successor.
                            if (htc == cbTgt) cbTgt = htc.prev;
                        }
                        else
                        {
                            // With no successor there is nothing left to walk in this list, so the
                            // resume point becomes null and ends the walk.
                            if (htc == cbTgt) cbTgt = null;

                        }
                        if (htc.prev != null)
                        {
                            htc.prev.next = htc.next;
                        }
                        else
                        {
                            // A node without predecessor is the cell head; the head moves to the
                            // successor, or becomes null when the list empties.
                            field[htc.pos] = htc.next;
                        }


                        // The node goes back to chainStock; its slot may later be handed to
                        // another object, which is why the ownership check above compares obj.
                        chainStock.RemoveObject(htc);
                    }

                    for (++i; i != max; i++)
                    {
                        vo = cb.GetVoxelObject(i, out max);
                        if (vo != null) break;
                    }
                }

            }

            //ヒットテスト判定
            public void ExecuteHitTest()
            {
                // Rows except the last: each cell tests its own pairs, then its right, lower,
                // lower-right and (from the second column) lower-left neighbors, so each pair of
                // adjacent cells is visited from one side only.
                for (int i = 0; i < charaHitHeight - 1; i++)
                {
                    for (int j = 0; j < charaHitWidth - 1; j++)
                    {
                        int k = j + (i) * charaHitWidth;
                        if (field[k] != null)
                        {
                            // Within one cell ExecuteHitTestSub tests tgt1 against tgt2 and every
                            // node after it, so each unordered pair is tested once; the node it
                            // returns is where this walk continues.
                            HitTestChain tgt1 = field[k];
                            HitTestChain tgt2 = tgt1.next;
                            // The walk stops once tgt1 has no successor, since the last node has
                            // no later partner left.
                            while (tgt1 != null && tgt2 != null)
                            {
                                if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                // A null return means tgt1 was the head and was removed during a
                                // callback, which ends this cell's walk.
                                if (tgt1 != null)
                                {
                                    tgt1 = tgt1.next;
                                    tgt2 = tgt1 != null ? tgt1.next : null;
                                }
                            }

                            tgt1 = field[k];
                            // Cross-cell tests: every node of this cell against the whole
                            // right-hand list; that list's head is re-read each pass because a
                            // removal during a callback can replace it.
                            tgt2 = field[k + 1];
                            while (tgt1 != null && tgt2 != null)
                            {
                                if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                if (tgt1 != null)
                                {
                                    tgt1 = tgt1.next;
                                }
                                tgt2 = field[k + 1];
                            }
                            tgt1 = field[k];
                            tgt2 = field[k + charaHitWidth];
                            while (tgt1 != null && tgt2 != null)
                            {
                                if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                if (tgt1 != null)
                                {
                                    tgt1 = tgt1.next;
                                }
                                tgt2 = field[k + charaHitWidth];
                            }
                            tgt1 = field[k];
                            tgt2 = field[k + 1 + charaHitWidth];
                            while (tgt1 != null && tgt2 != null)
                            {
                                if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                if (tgt1 != null)
                                {
                                    tgt1 = tgt1.next;
                                }
                                tgt2 = field[k + 1 + charaHitWidth];
                            }
                            // The lower-left neighbor exists only from the second column on.
                            if (j > 0)
                            {
                                tgt1 = field[k];
                                tgt2 = field[k - 1 + charaHitWidth];
                                while (tgt1 != null && tgt2 != null)
                                {
                                    if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                    if (tgt1 != null)
                                    {
                                        tgt1 = tgt1.next;
                                    }
                                    tgt2 = field[k - 1 + charaHitWidth];
                                }
                            }

                        }

                    }
                    // Last column of the row: only pairs inside the cell are tested here.
                    int k2 = charaHitWidth - 1 + (i) * charaHitWidth;
                    if (field[k2] != null)
                    {
                        HitTestChain tgt1 = field[k2];
                        HitTestChain tgt2 = tgt1.next;
                        while (tgt1 != null && tgt2 != null)
                        {
                            if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                            if (tgt1 != null)
                            {
                                tgt1 = tgt1.next;
                                tgt2 = tgt1 != null ? tgt1.next : null;
                            }
                        }

                    }
                }
                //底行
                if (charaHitHeight > 0)
                {
                    // The bottom row has no row below, so only its own pairs and the right
                    // neighbor are tested.
                    for (int j = 0; j < charaHitWidth - 1; j++)
                    {
                        int k = j + (charaHitHeight - 1) * charaHitWidth;
                        if (field[k] != null)
                        {
                            HitTestChain tgt1 = field[k];
                            HitTestChain tgt2 = tgt1.next;
                            while (tgt1 != null && tgt2 != null)
                            {
                                if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                if (tgt1 != null)
                                {
                                    tgt1 = tgt1.next;
                                    tgt2 = tgt1 != null ? tgt1.next : null;
                                }
                            }
                            tgt1 = field[k];
                            tgt2 = field[k + 1];
                            while (tgt1 != null && tgt2 != null)
                            {
                                if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                                if (tgt1 != null)
                                {
                                    tgt1 = tgt1.next;

                                }
                                tgt2 = field[k + 1];
                            }
                        }
                    }
                    // Bottom-right cell: only pairs inside it are tested.
                    int k3 = charaHitWidth - 1 + (charaHitHeight - 1) * charaHitWidth;
                    if (field[k3] != null)
                    {
                        HitTestChain tgt1 = field[k3];
                        HitTestChain tgt2 = tgt1.next;
                        while (tgt1 != null && tgt2 != null)
                        {
                            if (tgt1.test) tgt1 = ExecuteHitTestSub(tgt1, tgt2);
                            if (tgt1 != null)
                            {
                                tgt1 = tgt1.next;
                                tgt2 = tgt1 != null ? tgt1.next : null;
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// True only while a HitCallBack runs; RemoveCreature reads it to decide whether to
            /// defer a removal.
            /// </summary>
            private bool nowCallBack = false;

            //ヒットテスト判定ルーチン
            
            private HitTestChain ExecuteHitTestSub(HitTestChain tgt1, HitTestChain tgt2)
            {
                // Tests tgt1 against tgt2 and each node after it in tgt2's list, and returns the
                // node the caller should continue from: tgt1 itself, or, if tgt1 was removed, its
                // predecessor or null.
                int t1group = tgt1.character.HitGroup;
                int t1mask = tgt1.character.HitMask;
                // The loop also ends as soon as tgt1.test goes false, which happens when tgt1's
                // own callback returns false.
                for (; tgt2 != null && tgt1.test; tgt2 = tgt2.next)   //tgt1の辿る順番が重要
                {
                    int t2group = tgt2.character.HitGroup;
                    int t2mask = tgt2.character.HitMask;
                    // Cheap filters come before any geometry: tgt2 must still be testable, the two
                    // must have different controllers, and one side's stored mask must share a bit
                    // with the other's group, e.g. mask 0b0010 against group 0b0110 passes.
                    if (tgt2.test)
                        if (tgt1.character.CreatureControllerUID != tgt2.character.CreatureControllerUID)
                            if ((tgt1.hitTestMask & t2group) != 0 || (tgt2.hitTestMask & t1group) != 0)
                            {
                                // Holds the oriented-box result, so the test runs at most once per
                                // pair even when both sides get a callback.
                                bool frag = false;
                                // Axis-aligned pre-check on the stored world boxes; only
                                // overlapping or touching boxes go on to the separating-axis test.
                                if (tgt1.bound.Contains(tgt2.bound)!=ContainmentType.Disjoint)
                                {
                                    // tgt1 hears of the hit only if its character's current mask
                                    // covers tgt2's group; a false return from its callback stops
                                    // further tests for tgt1.
                                    if ((t1mask & t2group) != 0)
                                    {
                                        frag = CheckCollision(tgt1.obj.HitTestBound, tgt2.obj.HitTestBound);
                                        if (frag)
                                        {
                                            nowCallBack = true;
                                            cbTgt1 = tgt1;
                                            cbTgt2 = tgt2;
                                            if (!tgt1.character.HitCallBack(tgt2.character, tgt1, tgt2)) tgt1.test = false;
                                            nowCallBack = false;
                                        }
                                    }
                                    // The reverse direction is checked on its own, so two
                                    // creatures that target each other both get a callback for one
                                    // contact.
                                    if ((t2mask & t1group) != 0)
                                    {
                                        if (!frag) frag = CheckCollision(tgt1.obj.HitTestBound, tgt2.obj.HitTestBound);
                                        if (frag)
                                        {
                                            nowCallBack = true;
                                            cbTgt1 = tgt1;
                                            cbTgt2 = tgt2;
                                            if (!tgt2.character.HitCallBack(tgt1.character, tgt2, tgt1)) tgt2.test = false;
                                            nowCallBack = false;
                                        }
                                    }

                                    bool breakFrag = false;
                                    // Deferred removal of tgt1: cbTgt is primed with tgt1 so
                                    // RemoveCreature turns it into the predecessor, and the loop
                                    // breaks because tgt1 has left its list.
                                    if (cbTgt1Remove)
                                    {
                                        cbTgt1Remove = false;
                                        cbTgt = cbTgt1;
                                        RemoveCreature(cbTgt1.character);
                                        tgt1 = cbTgt;
                                        breakFrag = true;
                                    }
                                    // Deferred removal of tgt2: the walk backs up to tgt2's
                                    // predecessor so the for-step lands on its successor; when
                                    // cbTgt comes back null the loop stops.
                                    if (cbTgt2Remove)
                                    {
                                        cbTgt2Remove = false;
                                        cbTgt = cbTgt2;
                                        RemoveCreature(cbTgt2.character);
                                        tgt2 = cbTgt;
                                        if (tgt2 == null) breakFrag = true;
                                    }
                                    cbTgt1 = null;
                                    cbTgt2 = null;
                                    if (breakFrag) break;
                                }
                            }
                }
                return tgt1;
            }
            

            /// <summary>
            /// ※バウンディングボックスのtempWorldはAfter.X/Afterで設定する長さのZ軸の高さに一致するものでなければならない
            /// ※前提としてバウンディングボックスは回転してもXyzの軸をまたがない。よって、ＢｅｆｏｒｅのＸｙｚとＡｆｔｅｒのＸｙｚはイコールで論じられる
            ///      ※回転していても、ボックスと軸の角度が1/4を超えてないってこと
            /// </summary>

            //当たり判定ルーチンその１（ボックスのコライダー２個）
            private bool CheckCollision(HitTestBound hba, HitTestBound hbb)
            {
                // Separating-axis test for two oriented boxes over 15 axes: three face axes per
                // box and nine cross products of one axis from each. The boxes are apart as soon
                // as the center distance projected on some axis exceeds the sum of both
                // half-lengths on it.
                Vector3 aCenter = (hba.wholeBox.after.Max + hba.wholeBox.after.Min) / 2;
                // Box axes come from each box's tempWorld, half-extents from its local before box;
                // e.g. before X from −2 to 2 gives aWkX 2 and aE1 = aX * 2.
                Vector3 aX = Vector3.TransformNormal(Vector3.UnitX, hba.wholeBox.tempWorld);
                Vector3 aY = Vector3.TransformNormal(Vector3.UnitY, hba.wholeBox.tempWorld);
                Vector3 aZ = Vector3.TransformNormal(Vector3.UnitZ, hba.wholeBox.tempWorld);
                float aWkX = (hba.wholeBox.before.Max.X - hba.wholeBox.before.Min.X) / 2;
                float aWkY = (hba.wholeBox.before.Max.Y - hba.wholeBox.before.Min.Y) / 2;
                float aWkZ = (hba.wholeBox.before.Max.Z - hba.wholeBox.before.Min.Z) / 2;
                Vector3 aE1, aE2, aE3;
                aE1 = aX * aWkX;
                aE2 = aY * aWkY;
                aE3 = aZ * aWkZ;

                Vector3 bCenter;
                Vector3 bX, bY, bZ;
                Vector3 bE1, bE2, bE3;
                bCenter = (hbb.wholeBox.after.Max + hbb.wholeBox.after.Min) / 2;
                bX = Vector3.TransformNormal(Vector3.UnitX, hbb.wholeBox.tempWorld);
                bY = Vector3.TransformNormal(Vector3.UnitY, hbb.wholeBox.tempWorld);
                bZ = Vector3.TransformNormal(Vector3.UnitZ, hbb.wholeBox.tempWorld);
                float bWkX = (hbb.wholeBox.before.Max.X - hbb.wholeBox.before.Min.X) / 2;
                float bWkY = (hbb.wholeBox.before.Max.Y - hbb.wholeBox.before.Min.Y) / 2;
                float bWkZ = (hbb.wholeBox.before.Max.Z - hbb.wholeBox.before.Min.Z) / 2;
                bE1 = bX * bWkX;
                bE2 = bY * bWkY;
                bE3 = bZ * bWkZ;

                Vector3 Interval = aCenter - bCenter;
                float rSep;
                float r;
                // On A's own axis, A's half-length is the length of aE1, which equals its
                // projection onto aX when aX has unit length.
                rSep = aE1.Length();
                r = LenSegOnSeparateAxis(ref aX, ref bE1, ref bE2, ref bE3);
                float t;
                // t is the center offset projected on the axis; if |t| exceeds both half-lengths
                // together there is a gap on that axis and the boxes cannot touch.
                Vector3.Dot(ref Interval, ref aX, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                rSep = aE2.Length();
                r = LenSegOnSeparateAxis(ref aY, ref bE1, ref bE2, ref bE3);
                Vector3.Dot(ref Interval, ref aY, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                rSep = aE3.Length();
                r = LenSegOnSeparateAxis(ref aZ, ref bE1, ref bE2, ref bE3);
                Vector3.Dot(ref Interval, ref aZ, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                // B's three face axes, with the roles of the boxes swapped.
                rSep = LenSegOnSeparateAxis(ref bX, ref aE1, ref aE2, ref aE3);
                r = bE1.Length();
                Vector3.Dot(ref Interval, ref bX, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                rSep = LenSegOnSeparateAxis(ref bY, ref aE1, ref aE2, ref aE3);
                r = bE2.Length();
                Vector3.Dot(ref Interval, ref bY, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                rSep = LenSegOnSeparateAxis(ref bZ, ref aE1, ref aE2, ref aE3);
                r = bE3.Length();
                Vector3.Dot(ref Interval, ref bZ, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                // Edge-pair axes: for aX × bX, aE1 and bE1 are perpendicular to the axis and
                // project to zero, so only the other two half-vectors of each box count.
                Vector3 Sep;
                Vector3.Cross(ref aX, ref bX, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                // Cross-product axes are not normalized, but t and both half-lengths scale by the
                // same factor, so the comparison is unaffected; for parallel axes the product is
                // zero, every term is zero and that axis never separates.
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }


                Vector3.Cross(ref aX, ref bY, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                Vector3.Cross(ref aX, ref bZ, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }


                Vector3.Cross(ref aY, ref bX, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                Vector3.Cross(ref aY, ref bY, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                Vector3.Cross(ref aY, ref bZ, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }


                Vector3.Cross(ref aZ, ref bX, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                Vector3.Cross(ref aZ, ref bY, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                Vector3.Cross(ref aZ, ref bZ, out Sep);
                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                Vector3.Dot(ref Interval, ref Sep, out t);
                if (Math.Abs(t) > rSep + r)
                {
                    return false;
                }

                // No separating axis was found, so the boxes overlap.
                return true;
            }


            //当たり判定ルーチン２（ボックスを当たり判定Ｔ１・縦横高さベクトル３個のコライダーで判定）
            public bool CheckCollision(ref Vector3 centerPos, ref Vector3 boxSize, ref Vector3 direction, int targetGroup, List<HitTestChain> lst)
            {
                Vector3[] minMax = new Vector3[2];
                minMax[0] = -boxSize;
                minMax[1] = boxSize;
                tempHTB.wholeBox.before = BoundingBox.CreateFromPoints(minMax);
                // Builds a box with half-size boxSize around the origin, turns it about Z by the
                // heading of direction plus π/2 and about X by an angle from direction.Z, then
                // moves it to centerPos; e.g. direction (1, 0, 0) gives direc = π/2 and an X angle
                // of atan2(0, −1) = π.
                float direc = (float)(Math.Atan2(direction.Y, direction.X) + Math.PI / 2.0);
                float cos = (float)Math.Sin(-direc);
                float sin = (float)Math.Cos(-direc);
                Matrix aka = Matrix.CreateRotationX((float)(Math.Atan2(direction.Z,(direction.X* cos +direction.Y* sin)))) * Matrix.CreateRotationZ(direc) * Matrix.CreateTranslation(centerPos);
                tempHTB.MakeBoundingWhole(ref aka);
                // The query box lives in tempHTB, which the next box query overwrites.
                return CheckCollision(tempHTB, targetGroup, lst);
            }

            //当たり判定ルーチン３（ボックスを当たり判定Ｔ１・１個のコライダーで判定）
            public bool CheckCollision(float cube_size, Matrix mat, int targetGroup, List<HitTestChain> lst)
            {
                // Cube of side cube_size centered on the origin, e.g. 4 gives −2 to 2 on each
                // axis, then placed by mat.
                Vector3[] minMax = new Vector3[2];
                minMax[0].X = minMax[0].Y = minMax[0].Z = -cube_size / 2;
                minMax[1].X = minMax[1].Y = minMax[1].Z = cube_size / 2;
                tempHTB.wholeBox.before = BoundingBox.CreateFromPoints(minMax);
                tempHTB.MakeBoundingWhole(ref mat);
                return CheckCollision(tempHTB, targetGroup, lst);
            }

            //当たり判定ルーチン４（リストモデル単位）
            public bool CheckCollision(HitTestBound hba, int targetGroup, List<HitTestChain> lst)
            {
                // Cells covered by the query's world box, clamped to the grid; e.g. X from 10 to
                // 70 with offset 4 and 32-unit cells scans columns 0 to 2.
                int hitWidthA = (int)((hba.wholeBox.after.Min.X + fieldOffset.X) / charaHitMesh);
                int hitHeightA = (int)((hba.wholeBox.after.Min.Y + fieldOffset.Y) / charaHitMesh);
                int hitWidthB = (int)((hba.wholeBox.after.Max.X + fieldOffset.X) / charaHitMesh);
                int hitHeightB = (int)((hba.wholeBox.after.Max.Y + fieldOffset.Y) / charaHitMesh);

                if (hitWidthA < 0) hitWidthA = 0;
                if (hitHeightA < 0) hitHeightA = 0;
                if (hitWidthA >= charaHitWidth) hitWidthA = charaHitWidth - 1;
                if (hitHeightA >= charaHitHeight) hitHeightA = charaHitHeight - 1;

                if (hitWidthB < 0) hitWidthB = 0;
                if (hitHeightB < 0) hitHeightB = 0;
                if (hitWidthB >= charaHitWidth) hitWidthB = charaHitWidth - 1;
                if (hitHeightB >= charaHitHeight) hitHeightB = charaHitHeight - 1;

                for (int ih = hitHeightA; ih <= hitHeightB; ih++)
                {
                    for (int iw = hitWidthA; iw <= hitWidthB; iw++)
                    {
                        int i = iw + ih * charaHitWidth;
                        if (field[i] != null)
                        {
                            // Reports each node whose stored group shares a bit with targetGroup
                            // and whose box passes the oriented-box test.
                            for (HitTestChain ct = field[i]; ct != null; ct = ct.next)
                            {
                                if ((ct.hitTestGroup & targetGroup) != 0)
                                    if (CheckCollision(hba, ct.obj.HitTestBound))
                                    {
                                        // A new, unlinked copy is appended rather than the node
                                        // itself, so later grid changes never touch it; its obj
                                        // and hitTestMask are left unset.
                                        HitTestChain newCt = new HitTestChain();
                                        newCt.bound = ct.obj.HitTestBound.wholeBox.after;
                                        newCt.character = ct.character;
                                        newCt.hitTestGroup = ct.hitTestGroup;
                                        newCt.next = null;
                                        lst.Add(newCt);
                                    }
                            }
                        }
                    }
                }
                // The result reflects lst as a whole, so entries already in lst before the call
                // also make it true.
                if (lst.Count <= 0) return false;
                return true;
            }

            //段リスト判定（ちょっとＲＰＧの判定入ってる）
            public bool HitTestFloor(CreatureBase ch, Vector3 newPos, Matrix newRotation)
            {
                // Places the creature's part tree at the proposed rotation and position and
                // reports whether any part overlaps a raised floor column; on true, hitPos holds
                // that column.
                ObjCreature obj = ch.GetParts();
                Matrix newWorldTrans = ch.PartsTranslationSave * newRotation * Matrix.CreateTranslation(newPos);


                return HitTestFloorSub(ref newWorldTrans, obj, true);
            }
            protected bool HitTestFloorSub(ref Matrix newWorldTrans, ObjCreature obj, bool first = false)
            {
                //		モデル回転の計算
                Matrix rot;
                // The root part takes its own attribute translation and rotation on top of the
                // proposed world matrix; a child gets its full transform from
                // funcObj.GetAllTransition relative to the parent's rot.
                if (!first) obj.funcObj.GetAllTransition(ref newWorldTrans, out rot);
                else rot = obj.funcObj.attribTranslation * obj.funcObj.rotation * newWorldTrans;

                HitTestBound htb = obj.HitTestBound;
                // A part whose local box collapses to a point is not tested itself, but its
                // children still are.
                if (htb.wholeBox.before.Max != htb.wholeBox.before.Min)
                {
                    htb.MakeBoundingWhole(ref rot);
                    // Tile range under the part's world box; Min is clamped only at zero and Max
                    // only at the far edge, so a box lying more than a tile off the map gives min
                    // above max and no tile is tested.
                    int intHTBMinX = (int)((htb.wholeBox.after.Min.X + fieldOffset.X) / floorZoom);
                    int intHTBMinY = (int)((htb.wholeBox.after.Min.Y + fieldOffset.Y) / floorZoom);
                    int intHTBMaxX = (int)((htb.wholeBox.after.Max.X + fieldOffset.X) / floorZoom);
                    int intHTBMaxY = (int)((htb.wholeBox.after.Max.Y + fieldOffset.Y) / floorZoom);
                    if (intHTBMinX < 0) intHTBMinX = 0;
                    if (intHTBMinY < 0) intHTBMinY = 0;
                    if (intHTBMaxX >= floorWidth) intHTBMaxX = floorWidth - 1;
                    if (intHTBMaxY >= floorHeight) intHTBMaxY = floorHeight - 1;

                    Vector3 aCenter;
                    Vector3 aX, aY, aZ;
                    Vector3 aE1, aE2, aE3;
                    // A's center is moved into grid space so it can be compared with tile centers
                    // built from tile indices.
                    aCenter = (htb.wholeBox.after.Max + htb.wholeBox.after.Min) / 2; aCenter.X += fieldOffset.X; aCenter.Y += fieldOffset.Y;
                    aX = Vector3.TransformNormal(Vector3.UnitX, rot);
                    aY = Vector3.TransformNormal(Vector3.UnitY, rot);
                    aZ = Vector3.TransformNormal(Vector3.UnitZ, rot);
                    Vector3 bX, bY, bZ;
                    Vector3 bE1, bE2, bE3;
                    float aWkX = (htb.wholeBox.before.Max.X - htb.wholeBox.before.Min.X) / 2;
                    float aWkY = (htb.wholeBox.before.Max.Y - htb.wholeBox.before.Min.Y) / 2;
                    float aWkZ = (htb.wholeBox.before.Max.Z - htb.wholeBox.before.Min.Z) / 2;
                    aE1 = aX * aWkX;
                    aE2 = aY * aWkY;
                    aE3 = aZ * aWkZ;
                    bX.X = 1; bX.Y = 0; bX.Z = 0;
                    bY.X = 0; bY.Y = 1; bY.Z = 0;
                    bZ.X = 0; bZ.Y = 0; bZ.Z = 1;
                    // Half a tile on X and Y; integer division, so zoom 5 gives 2, not 2.5.
                    float bWkX = floorZoom / 2;
                    float bWkY = floorZoom / 2;
                    bE1.X = bWkX; bE1.Y = 0; bE1.Z = 0;
                    bE2.X = 0; bE2.Y = bWkY; bE2.Z = 0;
                    // bE3.Z is filled per tile with half the column height.
                    bE3.X = 0; bE3.Y = 0; bE3.Z = 0;

                    for (int i = intHTBMinY; i <= intHTBMaxY; i++)
                    {
                        for (int j = intHTBMinX; j <= intHTBMaxX; j++)
                        {
                            // Only tiles with a positive level form a column; level zero or below
                            // is open floor for this test.
                            if (floorZ[j + i * floorWidth] > 0)
                            {
                                // A column runs from Z 0 to its top: level 3 with zoom 8 is 24 ×
                                // FLOOR_HEIGHT tall, so its half-height and center Z are both 12 ×
                                // FLOOR_HEIGHT.
                                bE3.Z = (VoxelUtil.FLOOR_HEIGHT * floorZoom * floorZ[j + i * floorWidth]) / 2.0f;
                                Vector3 bCenter;
                                bCenter.X = j * floorZoom + floorZoom / 2f;
                                bCenter.Y = i * floorZoom + floorZoom / 2f;
                                bCenter.Z = bE3.Z;

                                Vector3 Interval = aCenter - bCenter;
                                float rSep;
                                float r;
                                // On A's own axes A's half-length is added as its half-extent
                                // directly, and only B's half-vectors are projected.
                                rSep = LenSegOnSeparateAxis(ref aX, ref bE1, ref bE2, ref bE3) + aWkX;
                                float t;
                                Vector3.Dot(ref Interval, ref aX, out t);
                                if (Math.Abs(t) > rSep)
                                {
                                    // A separating axis rules out only this column, so the scan
                                    // moves on to the next tile.
                                    continue;
                                }

                                rSep = LenSegOnSeparateAxis(ref aY, ref bE1, ref bE2, ref bE3) + aWkY;
                                Vector3.Dot(ref Interval, ref aY, out t);
                                if (Math.Abs(t) > rSep)
                                {
                                    continue;
                                }

                                rSep = LenSegOnSeparateAxis(ref aZ, ref bE1, ref bE2, ref bE3) + aWkZ;
                                Vector3.Dot(ref Interval, ref aZ, out t);
                                if (Math.Abs(t) > rSep)
                                {
                                    continue;
                                }

                                rSep = LenSegOnSeparateAxis(ref bX, ref aE1, ref aE2, ref aE3);
                                r = bE1.Length();
                                Vector3.Dot(ref Interval, ref bX, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                rSep = LenSegOnSeparateAxis(ref bY, ref aE1, ref aE2, ref aE3);
                                r = bE2.Length();
                                Vector3.Dot(ref Interval, ref bY, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }
                                rSep = LenSegOnSeparateAxis(ref bZ, ref aE1, ref aE2, ref aE3);
                                r = bE3.Length();
                                Vector3.Dot(ref Interval, ref bZ, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                Vector3 Sep;
                                Vector3.Cross(ref aX, ref bX, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                Vector3.Cross(ref aX, ref bY, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                Vector3.Cross(ref aX, ref bZ, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }


                                Vector3.Cross(ref aY, ref bX, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                Vector3.Cross(ref aY, ref bY, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                Vector3.Cross(ref aY, ref bZ, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }


                                Vector3.Cross(ref aZ, ref bX, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }
                                Vector3.Cross(ref aZ, ref bY, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                Vector3.Cross(ref aZ, ref bZ, out Sep);
                                rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                                r = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                                Vector3.Dot(ref Interval, ref Sep, out t);
                                if (Math.Abs(t) > rSep + r)
                                {
                                    continue;
                                }

                                // The first overlapping column ends the search: hitPos gets its
                                // center in world X and Y and half its height as Z, since
                                // fieldOffset.Z is zero.
                                hitPos = bCenter - fieldOffset;
                                return true;

                            }
                        }
                    }
                }
                // Children are tested with this part's transform as parent; the first hit anywhere
                // in the tree ends the search.
                foreach (ObjCreature child in obj.childList)
                {
                    if (HitTestFloorSub(ref rot, child)) return true;
                }
                return false;
            }

            /// <summary>
            /// Written only when a floor test hits; after a miss it keeps the previous hit's value.
            /// </summary>
            public Vector3 hitPos;
            /// <summary>
            /// Half-length of a box on an axis, the absolute projections of its three half-vectors
            /// added; e.g. axis (1, 0, 0) with (2, 0, 0), (0, 3, 0), (0, 0, 1) gives 2.
            /// </summary>
            private float LenSegOnSeparateAxis(ref Vector3 Sep, ref Vector3 e1, ref Vector3 e2, ref Vector3 e3)
            {

                //３つの内積の絶対値の和で投影線分長を計算
                //分離軸Ｓｅｐは標準化されていること
                float r1, r2, r3;
                Vector3.Dot(ref Sep, ref e1, out r1);
                r1 = Math.Abs(r1);
                Vector3.Dot(ref Sep, ref e2, out r2);
                r2 = Math.Abs(r2);
                Vector3.Dot(ref Sep, ref e3, out r3);
                r3 = Math.Abs(r3);
                return r1 + r2 + r3;

            }
            /// <summary>
            /// Two-vector form for edge-pair axes, where the box's third half-vector is
            /// perpendicular to the axis and projects to zero.
            /// </summary>
            private float LenSegOnSeparateAxis2(ref Vector3 Sep, ref Vector3 e1, ref Vector3 e2)
            {
                float r1, r2;
                Vector3.Dot(ref Sep, ref e1, out r1);
                r1 = Math.Abs(r1);
                Vector3.Dot(ref Sep, ref e2, out r2);
                r2 = Math.Abs(r2);
                return r1 + r2;
            }


            //段の上を判定する関数、ｚの高さ（段の高さ）を調整することもできる
            public bool HitTestFloor(CreatureBase ch, Vector3 newPos, float newRotationZ, Vector3 oldPos, float oldRotationZ, out Vector3 correctedVector)
            {
                // Resolves a move against floor columns: on a hit it backs toward oldPos in steps,
                // then tries to give back the X and Y parts separately, and as a last resort
                // pushes away from the hit column; correctedVector is the offset to add to newPos.
                ObjCreature obj = ch.GetParts();
                Matrix rotZ = Matrix.CreateRotationZ(newRotationZ);
                Matrix newWorldTrans = ch.PartsTranslationSave * rotZ * Matrix.CreateTranslation(newPos);

                correctedVector = Vector3.Zero;
                bool frag = HitTestFloorSub(ref newWorldTrans, obj, true);
                if (frag)
                {
                    //とりあえずもと居た位置に戻して判定。
                    Vector3 bld = oldPos - newPos;
                    Vector3 cld = Vector3.Zero;
                    // Backs off in fifths of the way to oldPos: newPos (10, 0, 0) and oldPos (0,
                    // 0, 0) try (8, 0, 0), (6, 0, 0) and on to (0, 0, 0), stopping at the first
                    // clear spot.
                    for (int i = 1; frag && i <= 5; i++)
                    {
                        cld = bld * i / 5.0f;
                        newWorldTrans = ch.PartsTranslationSave * rotZ * Matrix.CreateTranslation(newPos + cld);
                        frag = HitTestFloorSub(ref newWorldTrans, obj, true);
                    }
                    if (!frag)
                    {
                        // From the clear spot it first re-adds the X part of the undone motion
                        // (with its Z part) and keeps it if still clear, then does the same for Y,
                        // so a blocked move can still slide along the free axis.
                        correctedVector = cld;
                        Vector3 dld = -cld;
                        dld.Y = 0;
                        newWorldTrans = ch.PartsTranslationSave * rotZ * Matrix.CreateTranslation(newPos + correctedVector + dld);
                        if (!HitTestFloorSub(ref newWorldTrans, obj, true)) correctedVector = correctedVector + dld;

                        dld = -cld;
                        dld.X = 0;
                        newWorldTrans = ch.PartsTranslationSave * rotZ * Matrix.CreateTranslation(newPos + correctedVector + dld);
                        if (!HitTestFloorSub(ref newWorldTrans, obj, true)) correctedVector = correctedVector + dld;
                    }
                    if (frag)
                    {
                        //なにやっても無理な時　キャラ中心の方に動かしてみる。
                        correctedVector = bld;
                        // Even oldPos collides: step up to 20 unit lengths in X and Y, at Z 0,
                        // away from the latest hit column; hitPos changes with each failing test,
                        // so the push direction follows whichever column blocked last.
                        Vector3 vldo = newPos;
                        vldo.Z = 0;
                        for (int j = 0; j < 20; j++)
                        {
                            Vector3 dld = vldo - hitPos;
                            dld.Z = 0;
                            dld.Normalize();
                            vldo += dld;

                            newWorldTrans = ch.PartsTranslationSave * rotZ * Matrix.CreateTranslation(vldo);
                            if (!HitTestFloorSub(ref newWorldTrans, obj, true))
                            {
                                frag = false;
                                // The offset includes −newPos.Z, because this search runs at Z 0.
                                correctedVector = vldo - newPos;
                                break;
                            }
                        }
                    }
                }
                // True only when every attempt collided, and correctedVector is then oldPos −
                // newPos.
                return frag;
            }

            //地面に下にブロックがある状態かどうか確認する
            private int getFloorDataIndex(Vector3 pos)
            {
                // e.g. pos.X 20 with fieldOffset.X 4 and zoom 8 gives column 3; the cast truncates
                // toward zero, so grid X just above −zoom still maps to column 0.
                int x = (int)((pos.X + fieldOffset.X) / floorZoom);
                int y = (int)((pos.Y + fieldOffset.Y) / floorZoom);
                if (x < 0 || x >= floorWidth || y < 0 || y >= floorHeight) return -1;

                return (y) * floorWidth + (x);
            }

            //床が下にあるかどうかVec3
            public bool HitTestFloor(Vector3 pos)
            {
                // A point below the column top counts as inside; a level-0 tile has its top at 0,
                // so there only Z below zero hits, and a point off the map never does.
                int index = getFloorDataIndex(pos);
                if (index >= 0)
                {
                    float hz = VoxelUtil.FLOOR_HEIGHT * floorZoom * floorZ[index];
                    if (pos.Z < hz) return true;
                }
                return false;
            }
            public float GetFloorHeight(Vector3 pos)
            {
                int index = getFloorDataIndex(pos);
                if (index >= 0)
                {
                    // Raised tiles report their top plus 0.01; for level zero or below the raw
                    // level is returned unscaled, and off the map 0.
                    if (floorZ[index] > 0) return VoxelUtil.FLOOR_HEIGHT * floorZoom * floorZ[index] + 0.01f;
                    return floorZ[index];
                }
                return 0;
            }
            public bool HitTestFloorByLine(Vector3 pos, float rotationZRad, Vector3 xyz, out Vector3 result)
            {
                bool rv = false;
                result = Vector3.Zero;
      
                // Search radius in tiles around each walk point, from the probe width: xyz.X 16
                // with zoom 8 gives 5, xyz.X 8 gives 3, capped at 5.
                int r = (int)(xyz.X / floorZoom)*2+1;
                if (r > 5) r = 5;
                // Ring size for skipped tiles: r 5 gives 7² + 7 = 56, the size of marker; r 3
                // gives 30.
                int length = (r + 2)*(r + 2) + (r + 2);
                

                Matrix rot = Matrix.CreateRotationZ(rotationZRad);
                Vector3 aPos;
                aPos.X = 0;
                aPos.Y = -xyz.Y;
                aPos.Z = 0;
                // The probe box reaches from pos back along its rotated −Y by xyz.Y; aPos2 is the
                // far end and the box center sits midway between the two.
                Vector3 aPos2 = pos + Vector3.Transform(aPos, rot);

                tempBound.wholeBox.before.Min = -xyz / 2;
                tempBound.wholeBox.before.Max = xyz / 2;
                tempBound.wholeBox.tempWorld = rot * Matrix.CreateTranslation((pos+ aPos2) / 2);

                tempBound.MakeBoundingWhole(ref tempBound.wholeBox.tempWorld);

                Vector3 aCenter;
                Vector3 aX, aY, aZ;
                Vector3 aE1, aE2, aE3;
                aCenter = (tempBound.wholeBox.after.Max + tempBound.wholeBox.after.Min) / 2; aCenter.X += fieldOffset.X; aCenter.Y += fieldOffset.Y;
                aX = Vector3.TransformNormal(Vector3.UnitX, tempBound.wholeBox.tempWorld);
                aY = Vector3.TransformNormal(Vector3.UnitY, tempBound.wholeBox.tempWorld);
                aZ = Vector3.TransformNormal(Vector3.UnitZ, tempBound.wholeBox.tempWorld);
                Vector3 bX, bY, bZ;
                Vector3 bE1, bE2, bE3;
                float aWkX = (tempBound.wholeBox.before.Max.X - tempBound.wholeBox.before.Min.X) / 2;
                float aWkY = (tempBound.wholeBox.before.Max.Y - tempBound.wholeBox.before.Min.Y) / 2;
                float aWkZ = (tempBound.wholeBox.before.Max.Z - tempBound.wholeBox.before.Min.Z) / 2;
                aE1 = aX * aWkX;
                aE2 = aY * aWkY;
                aE3 = aZ * aWkZ;
                bX.X = 1; bX.Y = 0; bX.Z = 0;
                bY.X = 0; bY.Y = 1; bY.Z = 0;
                bZ.X = 0; bZ.Y = 0; bZ.Z = 1;
                float bWkX = floorZoom / 2;
                float bWkY = floorZoom / 2;
                bE1.X = bWkX; bE1.Y = 0; bE1.Z = 0;
                bE2.X = 0; bE2.Y = bWkY; bE2.Z = 0;
                bE3.X = 0; bE3.Y = 0; bE3.Z = 0;

                // The tiles under both ends of the probe set up the walk between them.
                int posx = (int)((pos.X + fieldOffset.X) / floorZoom);
                int posy = (int)((pos.Y + fieldOffset.Y) / floorZoom);

                int aPos2x = (int)((aPos2.X + fieldOffset.X) / floorZoom);
                int aPos2y = (int)((aPos2.Y + fieldOffset.Y) / floorZoom);

                float widthDif = Math.Abs(aPos2x-posx);
                float heightDif = Math.Abs(aPos2y-posy);
                float forWidth = posx;
                float forHeight = posy;
                int forCount=0;
                
                //マス目歩数計算という演出
                if(widthDif > heightDif)
                {
                    // Walk along the longer axis one tile per step and move the other by the
                    // slope: tiles (2, 3) to (7, 5) take 6 steps of +1 in X and +0.4 in Y.
                    forCount = (int)widthDif+1;
                    heightDif = (heightDif / widthDif) * Math.Sign(aPos2y - posy);
                    widthDif = Math.Sign(aPos2x - posx);
                }else if (heightDif != 0)
                {
                    forCount = (int)heightDif + 1;
                    widthDif = (widthDif / heightDif) * Math.Sign(aPos2x - posx);
                    heightDif = Math.Sign(aPos2y - posy);
                }
                else
                {
                    // Both ends share a tile, so a single step at that tile is made.
                    forCount = 1;
                    widthDif = 0;
                    heightDif = 1;                
                }

                //Termialize
                for (int i = 0; i < length; i++)
                {
                    // Clears the first length entries of the ring; tiles are recorded before
                    // testing, so a tile tested at one step, hit or not, is not retested while it
                    // stays in the ring.
                    marker[i] = -1;
                }
                int itr=0;


                while (forCount>0)
                {
                    int fdIndex;
                    // Sentinel distance: any hit in this step lowers it, and the walk stops after
                    // the first step that found one.
                    float distanceMin = 100000;

                    // Scans the (2r + 1)² tiles around the current walk point, skipping those off
                    // the map.
                    for (int i = -r; i <= r; i++)
                    {
                        posy = (int)forHeight + i;

                        if (posy >= 0 && posy < floorHeight)
                        {
                            for (int n = -r; n <= r; n++)
                            {
                                posx = (int)forWidth + n;

                                if (posx >= 0 && posx < floorWidth)
                                {

                                    fdIndex = (posx) + (posy) * floorWidth;
                                    if (floorZ[fdIndex] > 0)
                                    {                                    
                                        bool newFrag = true;                                        
                                        for(int itr2=0;itr2<length;itr2++)
                                        {
                                            if (marker[itr2] == fdIndex)
                                            {
                                                newFrag = false;
                                                break;
                                            }
                                        }
                                        if (newFrag)
                                        {         
                                            // The ring wraps, so only the last length tiles
                                            // recorded are remembered.
                                            marker[itr] = fdIndex;
                                            itr = (itr + 1) % length;
                                            bE3.Z = VoxelUtil.FLOOR_HEIGHT * floorZoom * floorZ[fdIndex];
                                            Vector3 bCenter;

                                            bCenter.X = posx * floorZoom + floorZoom / 2f;
                                            bCenter.Y = posy * floorZoom + floorZoom / 2f;
                                            bCenter.Z = bE3.Z/2;

                                            Vector3 Interval = aCenter - bCenter;
                                            float rSep;
                                            float r2;
                                            rSep = LenSegOnSeparateAxis(ref aX, ref bE1, ref bE2, ref bE3) + aWkX;
                                            float t;
                                            Vector3.Dot(ref Interval, ref aX, out t);
                                            if (Math.Abs(t) > rSep)
                                            {
                                                continue;
                                            }

                                            rSep = LenSegOnSeparateAxis(ref aY, ref bE1, ref bE2, ref bE3) + aWkY;
                                            Vector3.Dot(ref Interval, ref aY, out t);
                                            if (Math.Abs(t) > rSep)
                                            {
                                                continue;
                                            }

                                            rSep = LenSegOnSeparateAxis(ref aZ, ref bE1, ref bE2, ref bE3) + aWkZ;
                                            Vector3.Dot(ref Interval, ref aZ, out t);
                                            if (Math.Abs(t) > rSep)
                                            {
                                                continue;
                                            }

                                            rSep = LenSegOnSeparateAxis(ref bX, ref aE1, ref aE2, ref aE3);
                                            r2 = bE1.Length();
                                            Vector3.Dot(ref Interval, ref bX, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            rSep = LenSegOnSeparateAxis(ref bY, ref aE1, ref aE2, ref aE3);
                                            r2 = bE2.Length();
                                            Vector3.Dot(ref Interval, ref bY, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            rSep = LenSegOnSeparateAxis(ref bZ, ref aE1, ref aE2, ref aE3);
                                            r2 = bE3.Length();
                                            Vector3.Dot(ref Interval, ref bZ, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3 Sep;
                                            Vector3.Cross(ref aX, ref bX, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3.Cross(ref aX, ref bY, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3.Cross(ref aX, ref bZ, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE2, ref aE3);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }


                                            Vector3.Cross(ref aY, ref bX, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3.Cross(ref aY, ref bY, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3.Cross(ref aY, ref bZ, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE3);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }


                                            Vector3.Cross(ref aZ, ref bX, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE2, ref bE3);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }
                                            Vector3.Cross(ref aZ, ref bY, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE3);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3.Cross(ref aZ, ref bZ, out Sep);
                                            rSep = LenSegOnSeparateAxis2(ref Sep, ref aE1, ref aE2);
                                            r2 = LenSegOnSeparateAxis2(ref Sep, ref bE1, ref bE2);
                                            Vector3.Dot(ref Interval, ref Sep, out t);
                                            if (Math.Abs(t) > rSep + r2)
                                            {
                                                continue;
                                            }

                                            Vector3 result2;
                                            // Hit tile center in world X and Y at the probe's own
                                            // Z, so the distance below is horizontal; the hit
                                            // closest to pos in this step becomes the result.
                                            result2.X = posx * floorZoom - fieldOffset.X + floorZoom / 2;
                                            result2.Y = posy * floorZoom - fieldOffset.Y + floorZoom / 2;
                                            result2.Z = pos.Z;

                                            float distance = (pos-result2).Length();
                                            if (distance < distanceMin)
                                            {
                                                distanceMin = distance;
                                                result = result2;
                                                rv = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    forCount--;
                    forWidth += widthDif;
                    forHeight += heightDif;

                    // Stops at the first step that produced a hit, so tiles farther along the line
                    // are not considered.
                    if (distanceMin < 100000) break;
                }
                // False, with result Vector3.Zero, when no raised tile overlaps the probe anywhere
                // along the walk.
                return rv;
            }

            //Createureのキャラ同士の当たり判定を台に使用するやつ

            public CreatureBase CheckCollisionByLine(CreatureBase baseCh, Vector3 pos, float rotationZRad, Vector3 xyz, int hitTestMask)
            {
                // Finds the creature nearest pos whose hit box overlaps the same kind of probe box
                // as HitTestFloorByLine, walking coarse cells from pos toward the far end; null if
                // none does.
                CreatureBase ret = null;

                Matrix rot = Matrix.CreateRotationZ(rotationZRad);
                Vector3 aPos;
                aPos.X = 0;
                aPos.Y = -xyz.Y;
                aPos.Z = 0;
                Vector3 aPos2 = pos + Vector3.Transform(aPos, rot);

                tempBound.wholeBox.before.Min = -xyz / 2;
                tempBound.wholeBox.before.Max = xyz / 2;
                tempBound.wholeBox.tempWorld = rot * Matrix.CreateTranslation((pos+ aPos2) / 2);

                tempBound.MakeBoundingWhole(ref tempBound.wholeBox.tempWorld);
                
                // This walk uses coarse cells of charaHitMesh units rather than floor tiles, and
                // each step scans the 3 × 3 block around the walk point.
                int posx = (int)((pos.X + fieldOffset.X) / charaHitMesh);
                int posy = (int)((pos.Y + fieldOffset.Y) / charaHitMesh);
                int pos2x = (int)((aPos2.X + fieldOffset.X) / charaHitMesh);
                int pos2y = (int)((aPos2.Y + fieldOffset.Y) / charaHitMesh);
                float widthDif = Math.Abs(pos2x - posx);
                float heightDif = Math.Abs(pos2y - posy);
                float forWidth = posx;
                float forHeight = posy;
                int forCount = 0;

                if (widthDif > heightDif)
                {
                    forCount = (int)widthDif + 1;
                    heightDif = (heightDif / widthDif) * Math.Sign(pos2y - posy);
                    widthDif = Math.Sign(pos2x - posx);
                }
                else if (heightDif != 0)
                {
                    forCount = (int)heightDif + 1;
                    widthDif = (widthDif / heightDif) * Math.Sign(pos2x - posx);
                    heightDif = Math.Sign(pos2y - posy);

                }
                else
                {
                    forCount = 1;
                    widthDif = 0;
                    heightDif = 1;
                }

                // Remembers the last 14 scanned cells, so the overlapping 3 × 3 blocks of
                // consecutive steps are not scanned twice.
                for (int i = 0; i < 14; i++)
                {
                    marker[i] = -1;

                }
                
                int markCount = 0;
                // Nodes from baseCh's own controller are never reported.
                int CUID = baseCh.CreatureControllerUID;
                while (forCount > 0)
                {
                    // Controller of the nearest candidate so far in this step; further nodes from
                    // it are skipped, and while it is 0, nodes whose controller UID is 0 are
                    // skipped too.
                    int ctUID = 0;
                    int matIndex;
                    float distanceMin = 100000;

                    for (int i = -1; i < 2; i++)
                    {
                        posy = (int)forHeight + i;
                        if (posy >= 0 && posy < charaHitHeight)
                        {
                            for (int n = -1; n < 2; n++)
                            {
                                posx = (int)forWidth + n;
                                if (posx >= 0 && posx < charaHitWidth)
                                {
                                    matIndex = (posx) + (posy) * charaHitWidth;
                                    if (field[matIndex] != null)
                                    {
                                        // The cell index is compared against all 14 ring entries;
                                        // only an unseen cell is recorded and scanned.
                                        if(marker[0]!=matIndex 
                                            && marker[1] != matIndex 
                                            && marker[2] != matIndex
                                            && marker[3] != matIndex
                                            && marker[4] != matIndex
                                            && marker[5] != matIndex
                                            && marker[6] != matIndex
                                            && marker[7] != matIndex
                                            && marker[8] != matIndex
                                            && marker[9] != matIndex
                                            && marker[10] != matIndex
                                            && marker[11] != matIndex
                                            && marker[12] != matIndex
                                            && marker[13] != matIndex)
                                        {
                                            marker[markCount] = matIndex;
                                            markCount = (markCount + 1) % 14;

                                        for (HitTestChain ct = field[matIndex]; ct != null; ct = ct.next)
                                        {
                                            // Filters in order of cost: stored group against
                                            // hitTestMask, then controller, then axis-aligned
                                            // overlap with the probe's world box, then the
                                            // oriented-box test.
                                            if ((ct.hitTestGroup & hitTestMask) != 0
                                                    && CUID != ct.character.CreatureControllerUID
                                                    && ctUID!= ct.character.CreatureControllerUID
                                                    && tempBound.wholeBox.after.Contains(ct.bound)!=ContainmentType.Disjoint
                                                    && CheckCollision(tempBound, ct.obj.HitTestBound))
                                            {
                                                // Distance runs from pos to the creature's position,
                                                // not to its hit box.
                                                float f = (pos - ct.character.GetPosition()).Length();
                                                if (f < distanceMin)
                                                {
                                                    distanceMin = f;
                                                    ret = ct.character;
                                                    ctUID = ct.character.CreatureControllerUID;
                                                }
                                            }
                                        }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    forCount--;
                    forWidth += widthDif;
                    forHeight += heightDif;

                    // Stops at the first step with a hit, so the nearest creature within that step
                    // wins.
                    if (ret != null) break;
                }
                return ret;
            }

        }

       

    }
}
