/*
 * Runs a team-editing screen. A panel in the upper part of the screen holds a 3D viewport where
 * teams of up to MEMBER_MAX creatures stand side by side on a floor, one team per floor width
 * vlen. Swiping scrolls the camera between teams with inertia and snapping. A FileMenu lists saved
 * creatures, and tapping a slot button assigns the selected creature to that slot or clears the
 * slot. Tapping the OK button stores the teams in the preferences when usePref is set and raises
 * the finished flag. Initialize must run before Update and Draw, and Resize runs it again.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    public class TeamMenu
    {
        /// <summary>
        /// Slots per team. btns and btnUp hold MEMBER_MAX entries per team, at index team *
        /// MEMBER_MAX + slot.
        /// </summary>
        public const int MEMBER_MAX = 5;

        bool menuEnabled;
        FileMenu fileMenu;

        /// <summary>
        /// Panel rectangle in pixels. vpRect is the 3D viewport inside it, inset by the pixel
        /// margin, with an icon-high strip left free at the bottom for the OK button.
        /// </summary>
        Rectangle teamMenuRect;

        int widthMarginDP;
        int heightMarginDP;

        Rectangle vpRect;
        

        Camera cam1;
        Vector3 light;
        Vector3 lookAt;
        Vector3 camVect;
        float camDistance;
        Vector3 cameraPos;
        Vector3 vw1;
        Vector3 vw2;
        /// <summary>
        /// Floor distance covered by the viewport width at its vertical middle. Team i is centered
        /// at lookAt.X = vlen * i, and its slots sit at sixths of vlen.
        /// </summary>
        float vlen;

        ObjText emptyText;

        Texture2D upTex;
        Texture2D downTex;
        Texture2D okTex;

        ButtonObject[] btns;
        /// <summary>
        /// True while a slot button shows upTex, meaning the slot does not hold the selected
        /// creature; false while it shows downTex.
        /// </summary>
        bool[] btnUp;
        RasterizerState clipRasterizerState;

        ButtonObject okBtn;        
        int teamMax;
        int selectedTeam;
        /// <summary>
        /// team[i][slot] holds a creature file number, or -1 for an empty slot.
        /// </summary>
        int[][] team;

        /// <summary>
        /// A targetPos.X below 0 means there is no target. Otherwise Update eases the camera toward
        /// targetPos instead of reading swipes.
        /// </summary>
        Vector3 targetPos;
        /// <summary>
        /// Swipe direction on the floor (unit length or zero) and its speed in floor units per
        /// frame.
        /// </summary>
        Vector3 floorMoveVec;
        float floorMoveSpeed;

        bool finished;
        public int[] GetTeam()
        {
            return team[selectedTeam];
        }
        public bool isFinished()
        {
            return finished;
        }
        bool usePref = true;

        /// <summary>
        /// Loads the button textures. Initialize must still run before the menu is used.
        /// </summary>
        public TeamMenu()
        {
            menuEnabled = false;
            fileMenu = new FileMenu();

            upTex = Utils.ContentLoad<Texture2D>("ui/btn_up");
            downTex = Utils.ContentLoad<Texture2D>("ui/btn_down");
            okTex = Utils.ContentLoad<Texture2D>("ui/gm_start");
            okBtn = new ButtonObject();
        }
        /// <summary>
        /// Without preferences there is a single team that starts empty. With them there are five
        /// teams, loaded from the stored settings.
        /// </summary>
        public void Initialize(bool usePref = true)
        {
            var util = Game1.instance.util;
            menuEnabled = true;
            fileMenu.Initialize(FileMenu.MODE.LOAD, 0, true, false, false, false, 0);
            this.usePref = usePref;
            this.teamMax = this.usePref ? 5 : 1;
            this.btns=new ButtonObject[MEMBER_MAX*this.teamMax];
            this.btnUp = new bool[MEMBER_MAX * this.teamMax];
            this.team = new int[this.teamMax][];
            heightMarginDP = (int)util.marginDP;
            widthMarginDP = (int)util.marginDP;

            // The margin is doubled along the longer screen side, so landscape gets wider side
            // margins and portrait gets taller top margins.
            if(util.screenWidthDP>util.screenHeightDP)
            {
                widthMarginDP *= 2;
            }
            else
            {
                heightMarginDP *= 2;
            }

            teamMenuRect.X = (int)util.DPtoPix(widthMarginDP);
            teamMenuRect.Y = (int)util.DPtoPix(heightMarginDP);
            teamMenuRect.Width = (int)util.DPtoPix(util.screenWidthDP - widthMarginDP * 2);
            // The panel covers two fifths of the screen height, minus the top margin.
            teamMenuRect.Height = (int)util.DPtoPix((util.screenHeightDP*2f/5f) - heightMarginDP);            

            var temp = Game1.instance.GraphicsDevice.Viewport;
            var vp = temp;
            
            vpRect.X = (int)(teamMenuRect.X + util.marginPX);
            vpRect.Y = (int)(teamMenuRect.Y + util.marginPX);
            vpRect.Width = (int)(teamMenuRect.Width-util.marginPX*2);
            vpRect.Height = (int)(teamMenuRect.Height-util.marginPX*2-util.iconPX);

            vp.X = vpRect.X;
            vp.Y = vpRect.Y;
            vp.Width = vpRect.Width;
            vp.Height = vpRect.Height;
            // The viewport is switched to vpRect while the camera projection and floor picking are
            // set up. It is restored once the buttons are built.
            Game1.instance.GraphicsDevice.Viewport = vp;

            light=new Vector3(0.5f,0,-1);
            camDistance = 200;

            camVect = new Vector3(0, -0.01f, 1);
            lookAt = new Vector3(0, 0, 0);
            cameraPos = camVect * camDistance + lookAt;
           
            floorMoveVec = Vector3.Zero;

            cam1 = new Camera(Game1.instance.GraphicsDevice, cameraPos, lookAt, Vector3.UnitZ);
            cam1.CalcProjectionViewMatrix(vp);

            // Moves the camera one unit at a time until a sixth of vlen lies between 40 and 45
            // floor units, so the viewport spans 240 to 270 units. This gives the slots a similar
            // floor spacing whatever the screen shape. The loop stops after at most 501 passes,
            // even if that range is not reached.
            bool cont = true;            
            int count = 500;
            while(cont)
            {
                vw1 = util.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1,vpRect.X, vpRect.Y + vpRect.Height / 2,vp);
                vw2 = util.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1,vpRect.X + vpRect.Width, vpRect.Y + vpRect.Height / 2,vp);
                vlen = (vw2.X - vw1.X);
                if ((vlen / 6.0f) < 40)
                {
                    camDistance++;
                    cameraPos = camVect * camDistance + lookAt;
                    cam1.SetCameraPosition(cameraPos,lookAt);
                    cam1.CalcProjectionViewMatrix(vp);
                }
                else if ((vlen / 6.0f) > 45)
                {
                    camDistance--;
                    cameraPos = camVect * camDistance + lookAt;
                    cam1.SetCameraPosition(cameraPos,lookAt);
                    cam1.CalcProjectionViewMatrix(vp);
                }
                else
                {
                    cont = false;
                }
                count--;
                if(count<0)
                {
                    cont = false;
                }
            }
            // Label shown in the 3D view for empty slots.
            var msg = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.str_empty);
            emptyText = new ObjText(Vector3.Zero, msg, Color.White, 6);
            emptyText.SetTargetCamera(cam1);

            clipRasterizerState = new RasterizerState();
            clipRasterizerState.ScissorTestEnable = true;

            Rectangle rect=new Rectangle();
            rect.X = 0;
            rect.Y = 0;            
            rect.Width = (int)util.iconPX;
            rect.Height = (int)util.iconPX;
            for(int i=0;i<MEMBER_MAX*teamMax;i++)
            { 
                btns[i] = new ButtonObject();
                btns[i].Initialize(upTex, rect,true);
                btnUp[i] = true;
            }

            // The OK button is two icons wide and centered horizontally at the bottom of the
            // panel, below vpRect.
            rect.Width = (int)util.iconPX*2;
            rect.Height = (int)util.iconPX;
            rect.X = teamMenuRect.X+teamMenuRect.Width/2-rect.Width/2;
            rect.Y = (int)(teamMenuRect.Y + teamMenuRect.Height - rect.Height-util.marginPX);
            okBtn.Initialize(okTex, rect,true);

            Game1.instance.GraphicsDevice.Viewport = temp;

            if(usePref)
            {
                selectedTeam = Game1.instance.preference.GetSelectedTeam();
                for (int i = 0; i < teamMax; i++)
                {
                    team[i] = Game1.instance.preference.GetTeam(i);
                }
            }
            else
            {
                selectedTeam = 0;
                team[0] = new int[5] { -1, -1, -1, -1, -1 };
            }

            // Starts the camera over the selected team.
            lookAt.X = vlen * selectedTeam;
            
            targetPos.X = -1;
            targetPos.Y = 0;
        }

        /// <summary>
        /// Initialize rebuilds the team arrays. With preferences, the teams are reloaded from the
        /// stored settings; without them, the single edited team is carried over.
        /// </summary>
        public void Resize()
        {
            var keepTeam = team;
            Initialize(usePref);
            if (!usePref)
            {
                team[0] = keepTeam[0];
            }
        }

        /// <summary>
        /// Per-frame handling. A swipe or target easing moves the camera, and the selected team
        /// follows the camera position. The slot buttons of that team are placed and given textures
        /// that match the FileMenu selection. A tap then toggles a slot or confirms.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (menuEnabled == false)
            {
                return;
            }
            fileMenu.Update(elapsed);

            var util = Game1.instance.util;

            var selThumb = fileMenu.GetSelectedThumbNail();

            var reset = false;

            Vector2 start;
            Vector2 now;
            Vector2 vect;
            bool release;

            var temp = Game1.instance.GraphicsDevice.Viewport;
            var vp = temp;

            vp.X = vpRect.X;
            vp.Y = vpRect.Y;
            vp.Width = vpRect.Width;
            vp.Height = vpRect.Height;

            // A drag that starts in the viewport is converted to floor units by unprojecting the
            // previous and the current touch point. The direction is reversed so that the floor
            // follows the finger. Normalizing a zero vector yields NaN, which is reset to zero.
            if (targetPos.X < 0)
            {
                var hit = Game1.instance.touchStatus.DragStat(out start, out now, out vect,out release);
                if (hit)
                {
                    if (util.CheckTouchRect(vpRect, start,1,1) > -1)
                    {
                        if (vect.X != 0)
                        {                            
                            var st = util.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1, now.X - vect.X, now.Y, vp);                            
                            var en = util.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1, now.X, now.Y, vp);
                            floorMoveVec.X = st.X - en.X;
                            floorMoveSpeed = floorMoveVec.Length();
                            floorMoveVec.Normalize();
                            if (float.IsNaN(floorMoveVec.X))
                            {
                                floorMoveVec = Vector3.Zero;
                            }
                        }
                        reset = true;
                        Game1.instance.touchStatus.IgnoreTouchStatus();
                    }
                }
                else
                {
                    // A new touch without a drag stops any remaining glide.
                    if (Game1.instance.touchStatus.isTouchStart())
                    {
                        floorMoveVec = Vector3.Zero;
                    }
                }
            }
           
            if (targetPos.X < 0)
            {
                // Glide: the camera moves by speed along the direction, and the speed drops by 5%
                // per frame.
                var subLook = floorMoveVec * floorMoveSpeed;
                floorMoveSpeed *= 0.95f;

                lookAt += subLook;

                // Once not dragging, and with a horizontal speed under 4, the camera is pulled
                // toward a team center. With a vlen of 240 the rounding adds 80, so a lookAt.X of
                // 150 snaps to team 0 and 170 snaps to team 1 at 240. The camera closes half the
                // gap per frame, but only when the remaining glide does not already point toward
                // that center.
                if (!reset && Math.Abs((floorMoveSpeed * floorMoveVec.X)) < 4)
                {
                    var to = new Vector3(0, 0, 0);
                    to.X = ((int)((lookAt.X + (vlen / 2 - (vlen / 6.0f) * 1)) / vlen)) * vlen;

                    var sub = new Vector3(0, 0, 0);
                    if (Math.Sign(floorMoveVec.X) != Math.Sign((to.X - lookAt.X)))
                    {
                        sub.X = (to.X - lookAt.X) / 2;
                    }

                    lookAt.X += sub.X;
                }

                // Below a speed of 2 the glide ends, leaving only the snapping.
                if (!reset)
                {
                    if(Math.Abs(floorMoveSpeed)<2)
                    {
                        floorMoveSpeed = 0;
                        floorMoveVec = Vector3.Zero;
                    }
                }
                if (floorMoveVec != Vector3.Zero)
                {
                    floorMoveVec.Normalize();
                }
                if (float.IsNaN(floorMoveVec.X) || float.IsNaN(floorMoveVec.Y))
                {
                    floorMoveVec = Vector3.Zero;
                }
                
            }
            else
            {
                floorMoveVec = Vector3.Zero;
                floorMoveSpeed = 0;

                // Eases a quarter of the remaining distance per frame, so a gap of 100 units
                // becomes 75, then 56.25. The target is released once the camera is within 4
                // units.
                lookAt = (lookAt * 3 + targetPos) / 4;
                if (Math.Abs(lookAt.X - targetPos.X) < 4)
                {
                    targetPos.X = -1;
                }
            }
                        
            {
                // Keeps the camera between the first and last team center. The selected team is
                // then derived with the same rounding as the snap and clamped to a valid index.
                if(lookAt.X<0)
                {
                    lookAt.X = 0;
                }
                if(lookAt.X>vlen*(teamMax-1))
                {
                    lookAt.X = vlen * (teamMax - 1);
                }

                cameraPos = camVect * camDistance + lookAt;
                cam1.SetCameraPosition(cameraPos, lookAt);
                cam1.CalcProjectionViewMatrix(vp);
                selectedTeam = (int)((lookAt.X + (vlen / 2 - (vlen / 6.0f) * 1)) / vlen);
                if (selectedTeam < 0)
                {
                    selectedTeam = 0;
                }
                if (selectedTeam > teamMax - 1)
                {
                    selectedTeam = teamMax - 1;
                }
            }

            var fList = fileMenu.GetFileThumbnailList();

            // The FileMenu selection counts only if it still matches a listed file.
            bool isExist = false;
            for (int i = 0; i < fList.Count; i++)
            {
                if (fList[i].no == selThumb)
                {
                    isExist = true;
                }
            }

            for(int i=0;i<MEMBER_MAX;i++)
            {
                int offs = selectedTeam * MEMBER_MAX;

                // Screen-space mirror of the floor layout: the team row shifts one viewport width
                // for each vlen of camera movement. When the camera is on the team, slot i is
                // centered at (i + 1) sixths of the viewport width.
                btns[offs + i].X = (int)(vpRect.X - lookAt.X / vlen * vpRect.Width + vpRect.Width * selectedTeam + vpRect.Width / 6 * (i + 1) - util.iconPX / 2);
                btns[offs + i].Y = (int)(vpRect.Y + vpRect.Height - util.iconPX - util.marginPX);               

                // Slot buttons are hidden while no listed creature is selected.
                if (!isExist||selThumb==-1)
                {
                    btns[offs + i].Hide();
                }
                else
                {
                    btns[offs + i].Show();
                }

                if (isExist)
                {
                    
                    // Syncs the texture: down when the slot already holds the selected creature,
                    // up otherwise. btnUp records which texture is now shown, so the texture
                    // changes only on a switch.
                    if (btnUp[offs + i])
                    {
                        if (team[selectedTeam][i] == selThumb)
                        {
                            btns[offs + i].SetTexture(downTex);
                            btnUp[offs + i] = false;    
                        }                        
                    }
                    else
                    {
                        if(team[selectedTeam][i]!=selThumb)
                        {
                            btns[offs + i].SetTexture(upTex);
                            btnUp[offs + i] = true;
                        }
                    }
                }
            }

            // A tap on a visible slot of the current team toggles it: an up slot takes the
            // selected creature, and a down slot becomes empty.
            if(Game1.instance.touchStatus.TapStat(out start))
            {
                for(int i=0;i<MEMBER_MAX;i++)
                {
                    var offs = selectedTeam * MEMBER_MAX;
                    if (btns[offs+i].Contains(start)&&btns[offs+i].isShow())
                    {
                        if(btnUp[offs+i])
                        {
                            team[selectedTeam][i] = selThumb;
                        }
                        else
                        {
                            team[selectedTeam][i] = -1;
                        }
                    }
                }

                // OK stores the selected team and all five teams when preferences are used.
                // finished is set either way.
                if (okBtn.Contains(start))
                {
                    if(usePref)
                    {
                        Game1.instance.preference.SetSelectedTeam(selectedTeam);
                        for (int j = 0; j < 5; j++)
                        {
                            Game1.instance.preference.SetTeam(j, team[j]);
                        }
                        Game1.instance.preference.SaveData();
                    }
                    
                    finished = true;
                }
            }
        }

        /// <summary>
        /// Draws the panel, then the 3D floor view in vpRect, then the team labels and buttons
        /// clipped to the panel, and finally the FileMenu on top.
        /// </summary>
        public void Draw()
        {
            if(menuEnabled==false)
            {
                return;
            }
            var spriteBatch = Game1.instance.spriteBatch;
            var util = Game1.instance.util;

            spriteBatch.Begin();
            util.DrawCornerRect(spriteBatch, teamMenuRect, new Color(100, 100, 100), 511);
            spriteBatch.End();

            // 3d description
            {
                var graphicsDevice = Game1.instance.GraphicsDevice;
                var effect = Game1.instance.effect;
                
                var temp = graphicsDevice.Viewport;
                var vp = temp;
                vp.X = vpRect.X;
                vp.Y = vpRect.Y;
                vp.Width = vpRect.Width;
                vp.Height = vpRect.Height;
                graphicsDevice.Viewport=vp;
                // Only depth and stencil are cleared, so the panel drawn just before stays visible
                // behind the 3D models.
                graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1, 0);

                graphicsDevice.DepthStencilState = DepthStencilState.Default;

                // The effect's light is swapped for this view and restored after drawing.
                var saveDirectionalLight = effect.DirectionalLight;
                effect.DirectionalLight = light;

                var matrix=Matrix.Identity;
                effect.Projection = cam1.ProjectionMatrix;
                effect.View = cam1.ViewMatrix;
                effect.CameraPosition = cam1.CameraPosition;

                var pos=new Vector3();
                var fList = fileMenu.GetFileThumbnailList();
                if(fList!=null)
                {
                    float equal = -(float)(Math.PI / 2);
                    var mat1 = Matrix.CreateRotationX(equal);

                    float VLEN = vlen;
                    // Only the selected team and its neighbours are drawn, since the view spans
                    // about one vlen.
                    for (int i = selectedTeam-1; i <= selectedTeam+1; i++)
                    {
                        if(i>=0&&i<=teamMax-1)
                        { 
                            for (int j = 0; j < MEMBER_MAX; j++)
                            {
                                var isExist = false;
                                // Slot j sits at the team center plus (j - 2) sixths of vlen. With
                                // a vlen of 240, the five slots are at -80, -40, 0, 40 and 80 from
                                // the center.
                                pos.X = (i * VLEN) + VLEN * j / 6.0f - (VLEN / 2) + (VLEN / 6.0f) * 1;
                                pos.Y = -10;
                                pos.Z = 0;
              
                                matrix = Matrix.CreateTranslation(pos);
                                for (int k = 0; k < fList.Count; k++)
                                {
                                    if (fList[k].no == team[i][j])
                                    {
                                        isExist = true;

                                        // The model is rotated a quarter turn about X before being
                                        // moved to the slot position.
                                        fList[k].creature.DrawDirect(mat1 * matrix,effect.EffectFlat);
                                    }
                                }
                                // Only slots set to -1 show the empty label. A slot whose file is
                                // no longer listed draws nothing.
                                if (isExist == false)
                                {
                                    if(team[i][j]<=-1)
                                    {
                                        pos.Y = 0;
                                        emptyText.translation = Matrix.CreateScale(2f);
                                        emptyText.position = pos;
                                        emptyText.DrawDirect(Matrix.Identity,effect.EffectFlat, true);
                                    }                                    
                                }
                            }
                        }
                    }
                }                
                // The full viewport is restored before the sprite pass, whose coordinates are
                // screen pixels.
                graphicsDevice.Viewport=temp;
                
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, clipRasterizerState);
                spriteBatch.GraphicsDevice.ScissorRectangle = vpRect;

                var msg = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.str_team);
                // Each team label sits at the left edge of that team's screen column and moves
                // with the camera, like the slot buttons.
                for (int i = selectedTeam-1; i <= selectedTeam+1; i++)
                {
                    if(i>=0&&i<=teamMax-1)
                    {
                        var coodinate = new Vector2(vpRect.X - (lookAt.X / vlen) * vpRect.Width + vpRect.Width * i + util.iconPX / 2, vpRect.Y);                        
                        Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch, coodinate, msg+" "+(i+1), util.iconPX / 3, Color.White, Color.Black, 2, false);                        
                    }
                }
                
                for (int i = 0; i < MEMBER_MAX; i++)
                {
                    btns[selectedTeam * MEMBER_MAX + i].Draw(spriteBatch);
                }
                // The clip widens to the panel because the OK button lies below vpRect.
                spriteBatch.GraphicsDevice.ScissorRectangle = teamMenuRect;
                okBtn.Draw(spriteBatch);
                spriteBatch.End();

                effect.DirectionalLight = saveDirectionalLight;
                
                fileMenu.Draw();
            }
        }
    }    
}
