/*
 * Tests of the rogue-like parts, each run on the game thread through the shared GameHost. Levels
 * made for depths 0 to 39 are checked for room bounds, for doors that mirror each other, and for
 * every room being reachable from the first. A pack is checked for how items pile up, how they
 * leave and when it is full. A save is checked to read back equal and then be gone, the score list
 * to keep the ten best golds in order, and a level-up to raise hp and hp_max by the same amount.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	[Collection("Game")]
	public class RogueTests
	{
		readonly GameHost game;

		public RogueTests(GameHost game)
		{
			this.game = game;
		}

		const int REAL = 2;		// a room's is_room kind (RgLevel BL_REAL)

		/// <summary>
		/// Builds an item through RestoreObjPack, so each test sets only type, kind and quantity;
		/// damage is always "1d1".
		/// </summary>
		static RgObj Obj(int what_is, int which_kind, int quantity = 1)
		{
			RgObj obj = new RgObj();
			obj.RestoreObjPack(new RgObjPack { what_is = what_is, which_kind = which_kind, quantity = quantity, damage = "1d1" });
			return obj;
		}

		[Fact]
		public void LevelRoomsLieInTheMapAndTheirDoorsLeadToEachOther()
		{
			game.Do(() =>
			{
				for(int level = 0; level < 40; level++){
					RgLevel lv = new RgLevel();
					lv.Initialize();
					lv.Make(level);

					// Keeps the indices of real rooms and mazes in ascending order, the order the
					// reachability check compares against.
					var made = Enumerable.Range(0, RgLevel.MAXROOMS).Where(rn => lv.rooms[rn].isRoom(REAL | RgRoom.MAZE)).ToList();
					Assert.NotEmpty(made);
					foreach(int rn in made){
						RgRoom room = lv.rooms[rn];
						// Each room lies inside the map and spans at least two rows and two
						// columns.
						Assert.InRange(room.top_row, RgLevel.MIN_ROW, room.bottom_row - 2);
						Assert.InRange(room.bottom_row, room.top_row + 2, RgLevel.DROWS - 2);
						Assert.InRange(room.left_col, 0, room.right_col - 2);
						Assert.InRange(room.right_col, room.left_col + 2, RgLevel.DCOLS - 1);

						// Doors are indexed 0 to 3, and door d's partner sits at (d + 2) % 4 in
						// the other room; for example, door 1 pairs with door 3.
						for(int d = 0; d < 4; d++){
							RgDoor door = room.doors[d];
							if(door.oth_room < 0){
								continue;
							}
							Assert.True(door.door_row == room.top_row || door.door_row == room.bottom_row ||
								door.door_col == room.left_col || door.door_col == room.right_col);
							// Only non-maze rooms must have a door cell at the door's position.
							if(!room.isRoom(RgRoom.MAZE)){
								Assert.True(lv.isDoor(door.door_row, door.door_col));
							}
							RgDoor back = lv.rooms[door.oth_room].doors[(d + 2) % 4];
							Assert.Equal(rn, back.oth_room);
							Assert.Equal((back.door_row, back.door_col), (door.oth_row, door.oth_col));
							Assert.Equal((door.door_row, door.door_col), (back.oth_row, back.oth_col));
						}
					}

					// every room is reached from the first through the doors
					var reached = new System.Collections.Generic.HashSet<int> { made[0] };
					// Depth-first walk from the first made room, following every linked door once.
					var todo = new System.Collections.Generic.Stack<int>(reached);
					while(todo.Count > 0){
						foreach(RgDoor door in lv.rooms[todo.Pop()].doors){
							if(door.oth_room >= 0 && reached.Add(door.oth_room)){
								todo.Push(door.oth_room);
							}
						}
					}
					// Sorted reached rooms equal the made list only if exactly the made rooms were
					// reached.
					Assert.Equal(made, reached.OrderBy(n => n).ToList());

					if(level == 0){
						Assert.Equal(0, lv.getRoomNumber(24, 27));
						Assert.True(lv.isFloor(24, 27) && lv.isFloor(24, 33));
					}
				}
			});
		}

		[Fact]
		public void PackPilesUpLikeItemsAndRemovesOneAtATime()
		{
			game.Do(() =>
			{
				RgPack pack = new RgPack();
				RgObj potion = Obj(RgObj.T_POTION, RgObj.K_HEALING);
				Assert.True(pack.PutIn(potion));
				Assert.True(pack.PutIn(Obj(RgObj.T_POTION, RgObj.K_HEALING, 2)));
				Assert.True(pack.PutIn(Obj(RgObj.T_POTION, RgObj.K_POISON)));
				Assert.True(pack.PutIn(Obj(RgObj.T_WEAPON, RgObj.K_ARROW, 5)));
				Assert.True(pack.PutIn(Obj(RgObj.T_WEAPON, RgObj.K_ARROW, 4)));
				Assert.True(pack.PutIn(Obj(RgObj.T_WEAPON, RgObj.K_MACE)));
				Assert.True(pack.PutIn(Obj(RgObj.T_WEAPON, RgObj.K_MACE)));
				Assert.True(pack.PutIn(Obj(RgObj.T_ARMOR, RgObj.K_LEATHER)));
				Assert.True(pack.PutIn(Obj(RgObj.T_ARMOR, RgObj.K_LEATHER)));

				var saved = pack.GetSavePack();
				// Healing potions 1 + 2 pile to 3, poison stays 1, arrows 5 + 4 pile to 9, while
				// maces and leather armor stay separate entries of 1.
				Assert.Equal(new[] { 3, 1, 9, 1, 1, 1, 1 }, saved.Select(p => p.quantity));
				Assert.False(pack.IsAmulet());

				// Each Remove takes one from the healing pile (3 to 2 to 1); the third call
				// empties the pile, so poison and arrows move to the front.
				pack.Remove(potion);
				pack.Remove(potion);
				Assert.Equal(1, pack.GetSavePack()[0].quantity);
				pack.Remove(potion);
				Assert.Equal(new[] { RgObj.K_POISON, RgObj.K_ARROW }, pack.GetSavePack().Take(2).Select(p => p.which_kind));

				// 24 places: a pile of potions counts each potion, a pile of arrows once
				Assert.True(pack.PutIn(Obj(RgObj.T_SCROL, RgObj.K_IDENTIFY, 18)));
				// The pack now counts 6 places (poison, the arrow pile, two maces, two leathers)
				// plus 18 scrolls, which makes 24, so the amulet is refused while one more arrow
				// joins the existing pile.
				Assert.False(pack.PutIn(Obj(RgObj.T_AMULET, 0)));
				Assert.True(pack.PutIn(Obj(RgObj.T_WEAPON, RgObj.K_ARROW)));
			});
		}

		[Fact]
		public void SavedGameReadsBackAsSavedAndOnlyOnce()
		{
			game.Do(() =>
			{
				RgPack pack = new RgPack();
				pack.PutIn(Obj(RgObj.T_FOOD, RgObj.K_FRUIT, 2));
				RgObj ring = Obj(RgObj.T_RING, RgObj.K_ADD_STRENGTH);
				ring.o_class = 2;
				ring.is_used = true;
				pack.PutIn(ring);

				RgSaveData data = new RgSaveData();
				data.cur_level = 7;
				data.hp = 23;
				data.hp_max = 40;
				data.udat.Initialize();
				data.udat.gold = 1234;
				data.udat.see_invisible = true;
				data.id_potions = new[] { new RgObjId { title = "blue", real = "healing", id_status = 1 } };
				data.id_rings = new RgObjId[11];
				data.id_scrolls = new RgObjId[12];
				data.id_wands = new RgObjId[10];
				data.pack = pack.GetSavePack();
				Assert.True(RgSaveData.Save(data));
				Assert.True(RgSaveData.IsSaveData());

				RgSaveData back = RgSaveData.Load();
				Assert.Equal((7, 23, 40), (back.cur_level, back.hp, back.hp_max));
				Assert.Equal(data.udat, back.udat);
				Assert.Equal(data.id_potions, back.id_potions);
				Assert.Equal(data.id_rings, back.id_rings);
				Assert.Equal(data.pack, back.pack);
				// Load consumes the save, so afterwards no save is reported and a second Load
				// returns null.
				Assert.False(RgSaveData.IsSaveData());
				Assert.Null(RgSaveData.Load());
			});
		}

		[Fact]
		public void ScoreListKeepsTheBestTenInOrder()
		{
			game.Do(() =>
			{
				// With the score file deleted, Load gives only empty entries whose level is 0.
				File.Delete(RgScoreData.GetSaveFilePath());
				Assert.All(RgScoreData.Load(), s => Assert.Equal(0, s.level));

				int[] golds = { 50, 700, 10, 300, 900, 0, 450, 300, 80, 1200, 5, 60 };
				RgScore[] scores = null;
				for(int i = 0; i < golds.Length; i++){
					// Level is i + 1, so gold 1200 (i = 9) has level 10, 900 has level 5 and 700
					// has level 2.
					scores = RgScoreData.PutScore(golds[i], i + 1, i % 3, 0);
				}
				// Both 300s are kept, and the two lowest golds, 5 and 0, are dropped.
				Assert.Equal(golds.OrderByDescending(g => g).Take(10), scores.Select(s => s.score));
				Assert.Equal(new[] { 10, 5, 2 }, scores.Take(3).Select(s => s.level));
				Assert.Equal(scores, RgScoreData.Load());
			});
		}

		[Fact]
		public void LevelUpRaisesHitPointsAndTheirMaximumByTheSameRoll()
		{
			game.Do(() =>
			{
				RgFighter rogue = new RgFighter();
				rogue.hp = rogue.hp_max = 12;
				// Adding exactly the first threshold's points gives one level-up; the roll must
				// add 3 to 10 to hp_max and leave hp equal to it.
				rogue.AddExp(rogue.levelPoints[0]);
				Assert.InRange(rogue.hp_max - 12, 3, 10);
				Assert.Equal(rogue.hp_max, rogue.hp);
			});
		}
	}
}
