/*
 * Shows a garden fetched from a server for the id in CallAtCid. LoadStart posts the request and
 * starts the stage loader, and every Update polls it through LoadServerData. On success that
 * decodes the creatures, camera, map and name, and Loading then adds one creature per call. The
 * menu offers only exit, and Draw overlays the garden name.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using VelroRa.Device;
using VelroRa.Character;

namespace VelroRa
{
	class StageGardenMulti : StageGarden
	{
		private string gardenName;

		private GardenServerData loadingData = null;

		public override void Initialize()
		{
			base.Initialize();
			guideStat = 3;
		}
		protected override void Exit()
		{
			// Leaving signals a switch to the friends stage.
			Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageFriends;
		}

		protected override void InitMainMenu()
		{
			Utils util = Game1.instance.util;
			mainMenu = new MenuObject("gameMenu", null);

			mainMenu.Initialize(EnumPosition.TopRight, EnumDirection.Left, util.marginDP, util.marginDP, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
				new MenuObject.EnumMenuItems[] { MenuObject.EnumMenuItems.ButtonMenu });

			MenuObject sub = mainMenu.AddSubMenu(MenuObject.EnumMenuItems.ButtonMenu,
				"stageSubMenu");
			sub.Initialize(EnumPosition.BottomCenter, EnumDirection.Down, 0, 0, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
				new MenuObject.EnumMenuItems[] { MenuObject.EnumMenuItems.ButtonExit });
			sub.SetModal(true);
			sub.SetAutoHide(true);
			Game1.instance.AddRootMenu(mainMenu);
			mainMenu.OpenMenu();
		}
		protected override void InitIconPane()
		{
			icons = new Menu.IconPane(Menu.ALIGN.BOTTOM_RIGHT, false);
			icons.Add(new Menu.ActionIcon("ui/btn_target_change", 1.0f, new Menu.Action(NextCreature)));
			// The pause icon's selected state is inverted into the focused creature's Stay flag;
			// with no focus the tap does nothing.
			stayButton = new Menu.ActionIcon("ui/btn_pause", 1.0f, new Menu.Action(() => { if (focus != null) focus.Stay = !stayButton.Selected; }));
			var tp = Utils.ContentLoad<Texture2D>("ui/btn_play");
			stayButton.SetSelectedTexture(tp);
			stayButton.SelectedColor = Color.White;
			icons.Add(stayButton);

			icons.Align(null);
		}

		protected override void LoadFloorData()
		{
			// LoadServerData can replace this floor through the same InitFloorData call when the
			// response carries a map.
			string text = Utils.GetContentFromAsset(DEFAULT_ASSET);
			var map = JsonClass.FromJson<FloorMapData>(Encoding.Unicode.GetBytes(text));
			InitFloorData(map, Game1.FLOOR_ZOOM);
		}

		protected override void LoadStart()
		{
			httpPost = new HttpPost();
			// The request is sent only when this new HttpPost is not already working.
			if (httpPost.GetStatus() != HttpPost.PostStatus.Working)
			{
				httpPost.Post("http://games.example/api/garden_load.php", new Dictionary<string, string>() { { "uid", Game1.instance.userData.userID.ToString() }, { "sid", Game1.instance.userData.sessionID }, { "cid", Game1.instance.CallAtCid } });
			}
			Game1.instance.stageLoader.Start(9, null, 1);
		}

		private void LoadServerData()
		{
			// Runs on every Update; both Error and Success stop the stage loader, and an error, a
			// missing result or a nonzero stat each raise a toast and exit.
			var status = httpPost.GetStatus();
			if (status == HttpPost.PostStatus.Error)
			{
				Game1.instance.stageLoader.Cancel(1);
				Utils.Toast(Resource.String.toast_network_error_2, false);
				Exit();
				return;
			}
			if (status == HttpPost.PostStatus.Success)
			{
				Game1.instance.stageLoader.Cancel(1);
				var result = httpPost.GetResult<APIGardenLoadResult>();
				if (result == null)
				{
					Utils.Toast(Resource.String.toast_network_error_2, false);
					Exit();
				}
				else
				{
					if (result.stat != 0)
					{
						Utils.Toast(Resource.String.toast_network_error_2, false);
						Exit();
					}
					else
					{
						// An empty dat gives an empty asset list, so the first Loading call ends
						// loading without adding creatures; any other dat goes through
						// Base64AndUnZip and is parsed as UTF-8 JSON.
						loadingData = result.dat != "" ? JsonClass.FromJson<GardenServerData>(Encoding.UTF8.GetBytes(JsonClass.Base64AndUnZip(result.dat))) : new GardenServerData { assetNo = new List<int>() };
						loadCount = 0;
						loading = true;
						// The display name falls back to the cid when the name is empty.
						gardenName = result.name != "" ? result.name : result.cid;
						if (loadingData.camDistance > 0)
							camera.SetPosition(loadingData.camPos, loadingData.camAngX, loadingData.camAngZ, loadingData.camDistance);
						// The stored map is used only when dat_ver is positive and a map is
						// present; otherwise the default floor stays.
						if (result.dat_ver > 0 && loadingData.mapData != null)
						{
							mapData = loadingData.mapData;
							var map = JsonClass.FromJson<FloorMapData>(JsonClass.UnzipData(mapData));
							InitFloorData(map, Game1.FLOOR_ZOOM);
						}
						// bgm stops the song from restarting on later successful polls.
						if (!bgm)
						{
							bgm = true;
							Game1.instance.SongPlay(Game1.SONGS.WAKUWAKU, true);
						}
					}
				}
			}
		}



		protected override void Loading()
		{
			// Adds one creature per call. assetNo, positions, angles and stays are parallel lists
			// indexed by loadCount, and the values in assetNo index asset.
			int id = loadCount;
			if (id >= loadingData.assetNo.Count)
			{
				loadingData = null;
				loading = false;
				return;
			}
			int asset = loadingData.assetNo[id];

			var c = new Character.Creature.GardenCreature(asset.ToString(), loadingData.asset[asset]);
			c.SetPosition(loadingData.positions[id]);
			c.SetAngle(loadingData.angles[id]);
			c.Stay = loadingData.stays[id];
			c.UpdateTranslation();
			AddCreature(c);
			loadCount++;

			if (loadCount >= loadingData.assetNo.Count)
			{
				loadingData = null;
				loading = false;
			}
		}

		public override void MenuSelected(MenuObject menu)
		{
			if (menu.name == "stageSubMenu")
			{
				if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonExit)
				{
					Exit();
				}
			}
		}

		public override void Update(GameTime gameTime)
		{
			if (httpPost != null)
			{
				LoadServerData();
			}

			base.Update(gameTime);
		}

		public override void Draw(int phase)
		{
			base.Draw(phase);

			if (phase > 1)
			{
				if (gardenName != null)
				{
					Utils util = Game1.instance.util;
					SpriteBatch spriteBatch = Game1.instance.spriteBatch;
					Game1.instance.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);
					float size = util.DPtoPix(util.iconDP) / 2f;
					// Each character is assumed to be size pixels wide; e.g. with iconDP at 64 px,
					// size is 32, so a 10-character name spans 320 px and starts 160 px left of
					// centre.
					Vector2 pos = new Vector2(util.screenWidthPX / 2f - size * gardenName.Length / 2, util.DPtoPix(util.iconDP) * 2);
					Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch, pos, gardenName, size, Color.White, Color.Black, 2, false);
					spriteBatch.End();
				}
			}
		}
	}
}
