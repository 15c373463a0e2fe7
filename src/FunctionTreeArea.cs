/*
 * Shows a tree of function icons and turns taps into edit requests that the caller reads from
 * public fields. Return values below 1000 are tree nodes, which are drawn with connectors and can
 * be deleted or mirrored. Values 1000–1999 are selectable but not drawn in the tree. Values of
 * 2000 and up are drop targets, shown only while an icon is selected and only where CheckTree
 * allows the move. Tapping the trash, mirror or a visible target sets selectedFunction (and
 * targetIcon for a move), and the caller undoes the selection with ResetState. SetTrashBox and
 * SetMirrorBtn must be called before Update, which uses both buttons without null checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.Linq;

namespace VelroRa
{
    public class FunctionTreeArea:SlideArea
    {
        public enum Function
        {
            None =0,
            Translate = 1,
            RemoveFuncBlock = 2,
            Mirror = 3,
        }

        /// <summary>
        /// Return value of the selected icon, or -1 when none is selected.
        /// </summary>
        public int selectedIcon;
        public int pushedIcon;
        public int selectedFunction;
        /// <summary>
        /// Starts at -1, and ResetState only sets it back to -1; this class never assigns it
        /// anything else.
        /// </summary>
        public int tmpPushedIcon = -1;
        public int targetIcon;

        private ButtonObject trashBox = null;
        private ButtonObject mirrorBtn = null;
        /// <summary>
        /// Parent return value for each button, indexed like btns and returnValues.
        /// </summary>
        private List<int> parentId = new List<int>();

        /// <summary>
        /// Whether the mirror button may appear for the node at each index.
        /// </summary>
        private List<bool> mirrorEnable = new List<bool>();

        private Rectangle selectedRect;


        public FunctionTreeArea() { }

        public override void Update()
        {
            var util = Game1.instance.util;
            var ts = Game1.instance.touchStatus;

            // Tap handling goes in priority order: trash, then mirror, then the tree area. Each
            // handled tap is consumed with IgnoreTouchStatus.
            if (ts.TapStat(out Vector2 pos1))
            {
                 if(trashBox.Enable && trashBox.isShow() &&trashBox.Contains(pos1))
                {
                    ts.IgnoreTouchStatus();
                    trashBox.pushed();
                    selectedFunction = (int)Function.RemoveFuncBlock;
                }
                 else if (mirrorBtn.Enable && mirrorBtn.isShow() && mirrorBtn.Contains(pos1))
                {
                    ts.IgnoreTouchStatus();
                    mirrorBtn.pushed();
                    selectedFunction = (int)Function.Mirror;
                }
                else if(util.CheckTouchRect(dispRect, pos1) > -1)
                {
                    // With nothing selected, the first icon under the finger wins. Value 0 is only
                    // recorded in pushedIcon and selects nothing.
                    if (selectedIcon < 0)
                    {
                        for (int i = 0; i < btns.Count; i++)
                        {
                            if (returnValues[i] < 2000)
                            {
                                if (btns[i].Contains(pos1))
                                {
                                    btns[i].pushed();
                                    pushedIcon = returnValues[i];
                                    if (returnValues[i] == 0) break;
                                    selectedIcon = returnValues[i];
                                    btns[i].Selected = true;

                                    break;
                                }
                            }
                        }
                    }
                    else
                    {

                        // With an icon already selected, tapping icon 0 clears the selection and
                        // tapping another icon moves it. The inner loop clears Selected on every
                        // other button, including targets.
                        for (int i = 0; i < btns.Count; i++)
                        {
                            if (returnValues[i] < 2000)
                            {
                                if (btns[i].Contains(pos1))
                                {
                                    btns[i].pushed();
                                    pushedIcon = returnValues[i];
                                    if (returnValues[i] == 0)
                                    {
                                        selectedIcon = -1;
                                    }
                                    else
                                    {
                                        selectedIcon = returnValues[i];
                                        btns[i].Selected = true;
                                    }
                                    for (int j = 0; j < btns.Count; j++)
                                    {
                                        if (i != j) btns[j].Selected = false;
                                    }


                                    break;
                                }
                            }
                            else
                            {
                                // This loop does not break, so if several targets contain the
                                // point, the last one's parent becomes targetIcon. selectedIcon is
                                // left unchanged, so the caller has both the node to move and its
                                // destination.
                                if (btns[i].Contains(pos1))
                                {
                                    btns[i].pushed();
                                    selectedFunction = (int)Function.Translate;
                                    targetIcon = parentId[i];

                                }
                            }
                        }
                    }
                     // Rebuilt after any tap inside the area, so trash, mirror and target
                     // visibility always follow the new selection.
                     BuildTreeDisp();

                    ts.IgnoreTouchStatus();
                }
            }

            // Scrolling is handled whether or not a tap happened this frame.
            if (DragProc())
            {
                CalcPos();            
            }

        }

        /// <summary>
        /// Syncs the trash, the mirror and the drop targets with selectedIcon. Only tree nodes
        /// (below 1000) get the trash. The mirror also needs a button index above 0 whose
        /// mirrorEnable entry is true. GetBtnNo returns -1 for an unknown value, and that case also
        /// hides the mirror.
        /// </summary>
        void BuildTreeDisp()
        {
            if (selectedIcon >= 0)
            {
                if (selectedIcon < 1000)
                {
                    trashBox.Enable = true;
                    trashBox.Show();
                    int no = GetBtnNo(selectedIcon);
                    if (no > 0 && mirrorEnable[no])
                    {
                        mirrorBtn.Enable = true;
                        mirrorBtn.Show();
                    }
                    else
                    {
                        mirrorBtn.Enable = false;
                        mirrorBtn.Hide();
                    }
                }
                else
                {
                    trashBox.Enable = false;
                    trashBox.Hide();
                    mirrorBtn.Enable = false;
                    mirrorBtn.Hide();
                }
                // Targets are re-evaluated only while something is selected. When the selection is
                // cleared, the targets keep whatever visibility they had until ResetState hides
                // them.
                for (int i = 0; i < btns.Count; i++)
                {
                    if (returnValues[i] >= 2000)
                    {
                        if (CheckTree(selectedIcon, i))
                        {
                            btns[i].Show();
                            btns[i].Enable = true;

                        }
                        else
                        {
                            btns[i].Hide();
                        }
                    }
                }

            }
            else
            {
                trashBox.Enable = false;
                trashBox.Hide();
                mirrorBtn.Enable = false;
                mirrorBtn.Hide();
            }

        }

        int GetBtnNo(int no)
        {
            for (int i = 0; i < btns.Count; i++)
            {
                if (returnValues[i] == no)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decides whether target button i is a legal destination for selected value tgt. Example:
        /// if node 5 is selected and target 9 has parentId 5, the loop returns false, because a
        /// node cannot go under itself.
        /// </summary>
        bool CheckTree(int tgt, int i)
        {
            int ptr = 0;
            // For a value from 1000 to 1999, only the target whose value is tgt - 1000 + 2000 is
            // refused. For example, 1005 hides target 2005 and allows every other target.
            if (tgt >= 1000)
            {
                tgt -= 1000;
                if (returnValues[i] == (tgt + 2000)) return (false);
                return (true);
            }

            // ptr becomes the selected node's parent, or stays 0 if the value is not found. A
            // target under that same parent is refused because the move would change nothing.
            for (int j = 0; j < btns.Count; j++)
            {
                if (returnValues[j] == tgt)
                {
                    ptr = parentId[j];
                    break;
                }
            }
            if (parentId[i] == ptr) return (false);          // cannot move;
            // Walks up from the target toward the root. After `i = parentId[i]`, i holds a return
            // value, and the search turns it back into the index of the button carrying that
            // value. The walk ends when i becomes 0.
            while (i != 0)
            {
                if (parentId[i] == tgt) return (false);
                i = parentId[i];
                for (int j = 0; j < btns.Count; j++)
                {
                    if (returnValues[j] == i)
                    {
                        i = j;
                        break;
                    }
                }
            }
            return (true);
        }


        /// <summary>
        /// Back to the idle state: nothing selected, no function, and trash and mirror hidden.
        /// Icons end up shown and enabled, and drop targets end up hidden but still enabled.
        /// </summary>
        public void ResetState(int ss = -1)
        {
            selectedIcon = -1;
            pushedIcon = -1;
            selectedFunction = (int)Function.None;
            tmpPushedIcon = -1;
            if (trashBox != null)
            {
                trashBox.Enable = false;
                trashBox.Hide();
            }
            if (mirrorBtn != null)
            {
                mirrorBtn.Enable = false;
                mirrorBtn.Hide();
            }

            for(int i = 0; i < btns.Count; i++)
            {
                if (returnValues[i] < 2000)
                {
                    btns[i].Enable = true;
                    btns[i].Selected = false;
                    btns[i].Show();
                }
                else
                {
                    btns[i].Selected = false;
                    btns[i].Hide();
                    btns[i].Enable = true;

                }
            }
        }

        /// <summary>
        /// Every button whose value matches is marked Selected. Other buttons' Selected flags are
        /// not cleared here.
        /// </summary>
        public void SelectFunctionTreeNode(int rtValue)
        {
            for (int i = 0; i < returnValues.Count; i++)
            {
                if (returnValues[i] == rtValue)
                {
                    selectedIcon = rtValue;
                    btns[i].Selected = true;
                }
            }
            BuildTreeDisp();
        }

        public void SetTrashBox(ButtonObject btn)
        {
            trashBox = btn;        
        }

        public void SetMirrorBtn(ButtonObject btn)
        {
            mirrorBtn = btn;
        }


        /// <summary>
        /// The class reads parentId[i] and mirrorEnable[i] with the same index as btns[i], so
        /// buttons must be added through this overload to keep the lists aligned.
        /// </summary>
        public void AddButton(ButtonObject btn, int rtValue,int parent,bool mirror)
        {
            base.AddButton(btn, rtValue, false, 0);
            parentId.Add(parent);
            mirrorEnable.Add(mirror);
        }


        /// <summary>
        /// Starts the connector drawing from the first button's position, so at least one button
        /// must exist. Trash and mirror are drawn after the lines so they sit on top of them.
        /// </summary>
        public override void DrawSub(SpriteBatch s)
        {
            var util = Game1.instance.util;

            Vector2 pos = new Vector2();

            pos.X = btns[0].X + util.iconPX;
            pos.Y = btns[0].Y + util.iconPX / 2 - util.marginPX / 4 ;
            DrawFunctionTreeSubA(s, 0,pos);

            if(trashBox!=null)trashBox.Draw(s);
            if (mirrorBtn != null) mirrorBtn.Draw(s);

        }

        /// <summary>
        /// Recursively draws gray connector lines for the children of node tgt and returns the
        /// position below the last drawn descendant. The next sibling is placed at that returned Y,
        /// so a deep subtree pushes later siblings down.
        /// </summary>
        Vector2 DrawFunctionTreeSubA(SpriteBatch s, int tgt,Vector2 xy)
        {
            var util = Game1.instance.util;
            bool first = true;
            Vector2 xy2 = xy;
            for (int i = 0; i < btns.Count; i++)
            {
                int rtValue = returnValues[i];
                // Skipping tgt itself prevents endless recursion for a node listed as its own
                // parent. Values outside 0–999 never appear in the tree.
                if (rtValue == tgt) continue;
                if (rtValue < 0 || rtValue >= 1000) continue;
                if (parentId[i] != tgt) continue;

                // The first child gets a vertical stub below its parent and a horizontal arm, then
                // xy shifts right by marginPX. With iconPX 64 and marginPX 16, the stub is 8×32 at
                // (x-32, y+32) and the arm is 48×8.
                if (first)
                {
                    Rectangle r;
                    r.X = (int)(xy.X - util.iconPX / 2);
                    r.Y = (int)(xy.Y + util.iconPX / 2);
                    r.Width = (int)(util.marginPX / 2);
                    r.Height = (int)(util.iconPX / 2);
                    s.Draw(Game1.instance.whiteTex, r, Color.Gray);
                    r.Y = r.Y + r.Height;
                    r.Width = (int)(util.iconPX / 2 + util.marginPX);
                    r.Height = (int)(util.marginPX / 2);
                    s.Draw(Game1.instance.whiteTex, r, Color.Gray);
                    xy.X += util.marginPX;
                    xy2 = xy;
                    xy2.Y = xy2.Y + util.iconPX;
                    first = false;
                }
                else
                {
                    // Each later sibling extends the vertical line from the previous branch point
                    // down to its own row. For leaf siblings the returned Y equals the previous
                    // row, so rows end up iconPX apart.
                    Rectangle r;
                    r.X = (int)(xy2.X);
                    r.Y = (int)(xy2.Y);
                    r.Width = (int)(util.marginPX / 2);
                    r.Height = (int)(xy.Y - xy2.Y + util.iconPX + util.marginPX / 2);
                    s.Draw(Game1.instance.whiteTex, r, Color.Gray);
                    xy2.Y += (xy.Y - xy2.Y + util.iconPX);
                }

                Rectangle r2;
                r2.X = (int)(xy2.X);
                r2.Y = (int)(xy2.Y);
                r2.Width = (int)(util.marginPX);
                r2.Height = (int)(util.marginPX / 2);
                s.Draw(Game1.instance.whiteTex, r2, Color.Gray);
                Vector2 xy3 = xy2;
                xy3.X = xy3.X + util.marginPX + util.iconPX;
                // The child's subtree starts one margin plus one icon to the right, and xy.Y takes
                // its returned depth.
                xy3 = DrawFunctionTreeSubA(s, rtValue, xy3);
                xy.Y = xy3.Y;
            }
            return (xy);

        }

    }
}
