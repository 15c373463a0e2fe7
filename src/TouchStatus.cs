/*
 * Collects one frame's touch input: Update reads the raw TouchPanel state for the first finger and
 * drains the gesture queue into flags and positions, which the query methods then report. Tap,
 * hold, flick, the per-frame drag movement and the ignore switch are reset at each Update. Drag,
 * pinch and drag-release state persist across frames until their completing gestures arrive or are
 * read. Update must run once per frame before any query. IgnoreTouchStatus, called after Update,
 * makes the flag queries return false for the rest of that frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

using System;

namespace VelroRa
{
    //=================================================================================================
    public class TouchStatus
    {
        /// <summary>
        /// TouchPanel only queues enabled gestures, and this list matches the seven types handled
        /// in Update.
        /// </summary>
        public TouchStatus()
        {
            TouchPanel.EnabledGestures = GestureType.Tap
                | GestureType.Hold
                | GestureType.FreeDrag
                | GestureType.DragComplete
                | GestureType.Flick
                | GestureType.Pinch
                | GestureType.PinchComplete;
        }

        private bool touchStart = false;
        private bool touchFlag = false;
        private Vector2 touchPos;

        private bool tapFlag = false;
        private Vector2 tapPos;

        private bool holdFlag = false;
        private Vector2 holdPos;

        private bool dragFlag = false;
        private Vector2 dragStartPos;
        private Vector2 dragPos;
        private Vector2 dragDelta;
        private bool dragReleaseFlag = false;

        private bool pinchFlag = false;
        private Vector2 pinchCenter;
        private Vector2 pinchCenterNow;
        private float pinchStartDistance;
        private float pinchDistance;
        private float pinchRatio;
        private Vector3 pinchRotationVector;
        private float pinchRotationDelta;
        private Vector2 pinchCenterDelta;

        private bool flickFlag = false;
        private Vector2 flickDelta;

        /// <summary>
        /// Count from the last frame that had any touch; it is not reset to zero when all fingers
        /// lift.
        /// </summary>
        private int fingers = 0;

        /// <summary>
        /// Set by IgnoreTouchStatus and cleared at the start of every Update.
        /// </summary>
        private bool ignoreState = false;

        //---------------------------------------------------------------------------------------------
        public void Update(GameTime gameTime)
        {
            // touchStart is true only in the frame where the first touch reports Pressed.
            this.touchStart = false;
            TouchCollection tc = TouchPanel.GetState();
            if (tc.Count > 0)
            {
                if (tc[0].State == TouchLocationState.Pressed)
                {
                    this.touchStart = true;
                }
                this.touchFlag = true;
                this.touchPos = tc[0].Position;
                this.fingers = tc.Count;
            }
            else
            {
                this.touchFlag = false;
            }
            // Single-frame results are cleared before this frame's gestures are read, while drag,
            // pinch and release state are kept.
            this.tapFlag = false;
            this.holdFlag = false;
            this.flickFlag = false;
            this.dragDelta = Vector2.Zero;
            this.flickDelta = Vector2.Zero;
            this.ignoreState = false;

            // Drains every queued gesture so none carry over to the next frame; several samples
            // can arrive in one frame.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gs = TouchPanel.ReadGesture();
                switch (gs.GestureType)
                {
                    case GestureType.Tap:
                        this.tapFlag = true;
                        this.tapPos = gs.Position;
                        break;
                    case GestureType.Hold:
                        this.holdFlag = true;
                        this.holdPos = gs.Position;
                        break;
                    case GestureType.FreeDrag:
                        if (!dragFlag)
                        {
                            this.dragFlag = true;
                            this.dragReleaseFlag = false;
                            // The first sample has already moved by Delta, so subtracting it gives
                            // the point where the drag began.
                            this.dragStartPos = gs.Position - gs.Delta;
                            this.dragPos = gs.Position;
                            this.dragDelta = gs.Delta;
                        }
                        else
                        {
                            this.dragPos = gs.Position;
                            // Summed so dragDelta is the whole movement within this frame, since
                            // Update zeroes it each time.
                            this.dragDelta += gs.Delta;
                        }
                        break;
                    case GestureType.DragComplete:
                        this.dragFlag = false;
                        // Stays set until DragStat reports it or a new drag begins.
                        this.dragReleaseFlag = true;
                        break;
                    case GestureType.Pinch:
                        if (!pinchFlag)
                        {
                            this.pinchFlag = true;
                            // Starting a pinch fixes the reference centre, the spacing and the
                            // finger-to-finger vector (first finger minus second) that later
                            // samples are compared against.
                            this.pinchCenter = (gs.Position + gs.Position2) / 2;
                            this.pinchCenterNow = pinchCenter;
                            this.pinchStartDistance = Vector2.Distance(gs.Position, gs.Position2);
                            this.pinchDistance = 0;
                            this.pinchRatio = 1.0f;
                            Vector2 v = gs.Position - gs.Position2;
                            this.pinchRotationVector.X = v.X;
                            this.pinchRotationVector.Y = v.Y;
                            this.pinchRotationVector.Z = 0;
                            this.pinchRotationDelta = 0;
                            this.pinchCenterDelta = Vector2.Zero;
                        }
                        else
                        {
                            // Adds the length of both fingers' combined movement for each sample,
                            // so it only grows while the pinch lasts.
                            this.pinchDistance += (gs.Delta + gs.Delta2).Length();
                            this.pinchCenterNow = (gs.Position + gs.Position2) / 2;
                            this.pinchCenterDelta = this.pinchCenterNow - this.pinchCenter;
                            // Ratio of the current spacing to the starting spacing; for example,
                            // 100 px at the start and 150 px now gives 1.5.
                            this.pinchRatio = Vector2.Distance(gs.Position, gs.Position2) / this.pinchStartDistance;

                            Vector2 v = (gs.Position + gs.Delta) - (gs.Position2 + gs.Delta2);
                            Vector3 v3;
                            v3.X = v.X;
                            v3.Y = v.Y;
                            v3.Z = 0;

                            // Measures the angle between the current vector and the vector at
                            // pinch start, so the value is the total turn, not a per-sample step.
                            // It is skipped when either vector has zero length, which avoids
                            // dividing by zero.
                            double length = v.Length() * this.pinchRotationVector.Length();
                            if (length != 0)
                            {
                                // Clamped because rounding can push the quotient just outside [-1,
                                // 1], where Acos returns NaN.
                                double cos = Math.Max(-1.0, Math.Min(1.0, Vector3.Dot(v3, this.pinchRotationVector) / length));
                                this.pinchRotationDelta = (float)Math.Acos(cos);
                                Vector3 v2 = Vector3.Cross(v3, this.pinchRotationVector);
                                // The sign comes from the cross product's Z. With a start vector
                                // (1,0) and a current vector (0,1), Z = -1, so the result stays
                                // +π/2; turning the other way gives Z >= 0 and a negative angle.
                                // The range is [-π, π].
                                if (v2.Z >= 0)
                                {
                                    this.pinchRotationDelta = -pinchRotationDelta;
                                }
                            }
                        }
                        break;
                    case GestureType.PinchComplete:
                        this.pinchFlag = false;
                        break;
                    case GestureType.Flick:
                        // Only the latest flick of the frame is kept, because each Flick sample
                        // overwrites the last.
                        this.flickDelta = gs.Delta;
                        this.flickFlag = true;
                        break;
                }
            }
        }

        //---------------------------------------------------------------------------------------------
        public bool CheckFinger(out Vector2 pos)
        {
            // The out values are always filled from the last stored position, even when the method
            // returns false.
            pos.X = this.touchPos.X;
            pos.Y = this.touchPos.Y;
            if (this.ignoreState)
            {
                return false;
            }
            return this.touchFlag;
        }

        //---------------------------------------------------------------------------------------------
        public int GetFingerCount()
        {
            // Not affected by IgnoreTouchStatus.
            return this.fingers;
        }

        //---------------------------------------------------------------------------------------------
        public bool isTouchStart()
        {
            // Not affected by IgnoreTouchStatus either.
            return this.touchStart;
        }

        //---------------------------------------------------------------------------------------------
        public bool TapStat(out Vector2 pos)
        {
            pos.X = this.tapPos.X;
            pos.Y = this.tapPos.Y;
            if (this.ignoreState)
            {
                return false;
            }
            return this.tapFlag;
        }

        //---------------------------------------------------------------------------------------------
        public bool HoldStat(out Vector2 pos)
        {
            pos.X = this.holdPos.X;
            pos.Y = this.holdPos.Y;
            if (this.ignoreState)
            {
                return false;
            }
            return this.holdFlag;
        }

        //---------------------------------------------------------------------------------------------
        public bool DragStat(out Vector2 pos1, out Vector2 pos2, out Vector2 vector, out bool released)
        {
            pos1.X = this.dragStartPos.X;
            pos1.Y = this.dragStartPos.Y;
            pos2.X = this.dragPos.X;
            pos2.Y = this.dragPos.Y;
            vector.X = this.dragDelta.X;
            vector.Y = this.dragDelta.Y;
            // A release is reported only once: the flag is cleared here even when ignoreState
            // makes the call return false.
            if (this.dragReleaseFlag)
            {
                this.dragReleaseFlag = false;
                released = true;
                if (this.ignoreState)
                {
                    return false;
                }
                return true;
            }
            released = false;
            if (this.ignoreState)
            {
                return false;
            }
            return this.dragFlag;
        }

        //---------------------------------------------------------------------------------------------
        public bool PinchStat(out Vector2 pos, out float distance, out float ratio, out float rotationDelta, out Vector2 centerDelta)
        {
            pos.X = this.pinchCenter.X;
            pos.Y = this.pinchCenter.Y;
            distance = this.pinchDistance;
            ratio = this.pinchRatio;
            rotationDelta = this.pinchRotationDelta;
            centerDelta = this.pinchCenterDelta;
            if (this.ignoreState)
            {
                return false;
            }
            return this.pinchFlag;
        }

        /// <summary>
        /// Centre of the active or most recent pinch; not affected by IgnoreTouchStatus.
        /// </summary>
        public Vector2 GetPinchCenter()
        {
            return this.pinchCenterNow;
        }

        //---------------------------------------------------------------------------------------------
        public bool FlickStat(out Vector2 dir)
        {
            dir.X = this.flickDelta.X;
            dir.Y = this.flickDelta.Y;
            if (this.ignoreState)
            {
                return false;
            }
            return this.flickFlag;
        }

        //---------------------------------------------------------------------------------------------
        public void IgnoreTouchStatus()
        {
            // Lasts only until the next Update clears it, so it must be called after Update in the
            // frame being suppressed.
            this.ignoreState = true;
        }
    }
}
