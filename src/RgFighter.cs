/*
 * Player fighter for the roguelike part of the game: RgUserData holds the player's counters and
 * status effects, RgRingStats holds bonuses derived from worn rings, and RgFighter applies monster
 * special attacks, experience and level changes, equipment slots and per-turn healing to them.
 * Ring bonuses are rebuilt from scratch by ringStats whenever a ring slot changes, and Strength,
 * Exp and SeeInvisible combine a base value with the ring bonus. Freeze and TakeANap set the
 * inherited Pause flag, and Unfreeze, Unnap and ClearLevel clear it. Messages and random rolls go
 * through Game1.instance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    /// <summary>
    /// Player counters and status effects; being a struct, it is held by value in RgFighter.udat
    /// and changed in place through that field.
    /// </summary>
    public struct RgUserData
    {
        public int gold;
        public int exp;
        public int exp_points;   // 1024->キャップを超えたら10000000単位で表現
        public int moves_left;
        public bool interrupted;
        public int m_moves;
        public int str_current;
        public int str_max;
        public bool being_held;
        public bool wizard;
        public int less_hp;
        public int halluc;
        public int blind;
        public int confused;
        public int levitate;
        public int haste_self;
        public bool see_invisible;
        public int extra_hp;
        public bool detect_monster;
        public bool detect_objects;
        public bool trap_door;
        public int bear_trap;
        public int freezing;

        /// <summary>
        /// Starting values: level 1 with no points, strength 16 of 16, 1250 moves left, and the
        /// listed effect counters and flags cleared.
        /// </summary>
        public void Initialize()
        {
            gold = 0;
            exp = 1;
            exp_points = 0;
            moves_left = 1250;
            wizard = false;
            interrupted = false;
            m_moves = 0;
            being_held = false;
            str_current = (16);
            str_max = (16);
            less_hp = 0;
            halluc = 0;
            blind = 0;
            confused = 0;
            levitate = 0;
            haste_self = 0;
            see_invisible = false;
            extra_hp = 0;
            detect_monster = false;
            detect_objects = false;
            trap_door = false;
            bear_trap = 0;
        }
    }

    /// <summary>
    /// Ring-derived bonuses; ringStats resets this with Initialize and re-adds every worn ring, so
    /// a value written here directly is lost at the next ring change.
    /// </summary>
    public struct RgRingStats
    {
        public int stealthy;
        public int r_rings;
        public int e_rings;
        public bool r_teleport;
        public bool sustain_strength;
        public int add_strength;
        public int regeneration;
        public int ring_exp;
        public bool r_see_invisible;
        public bool maintain_armor;
        public int auto_search;

        public void Initialize()
        {
            stealthy = 0;
            r_rings = 0;
            e_rings = 0;
            r_teleport = false;
            sustain_strength = false;
            add_strength = 0;
            regeneration = 0;
            ring_exp = 0;
            r_see_invisible = false;
            maintain_armor = false;
            auto_search = 0;
        }
    }

    class RgFighter:RgUnit
    {
        public RgUserData udat;
        public RgRingStats rdat;
        /// <summary>
        /// Experience thresholds: levelPoints[n-1] is the point total that lifts a player past
        /// level n, so 10 points reach level 2 and 20 reach level 3; getExpLevel scans these 20
        /// entries, which caps the computed level at MAX_EXP_LEVEL (21).
        /// </summary>
        public int[] levelPoints = {
            10,20,40,80,160,320,640,1300,2600,5200,
            10000,20000,40000,80000,160000,320000,
            1000000,3333333,10000000,99900000 };
        private const int MAX_EXP_LEVEL = 21;
        private const int MAX_EXP = 10000000;

        /// <summary>
        /// Monster whose attack froze the player; Freeze stores it so Unfreeze can remove that
        /// monster's FREEZING_ROGUE flag.
        /// </summary>
        public RgUnit freezingMonster;

        /// <summary>
        /// Cause of death set by KilledBy: the killing monster, or null with one of the KILLED_BY_
        /// codes below in killdByOther.
        /// </summary>
        public RgUnit killedByMonster;
        public int killdByOther;
        public const int KILLED_BY_HYPOTHERMIA=1;
        public const int KILLED_BY_STARVATION=2;
        public const int KILLED_BY_POISON_DART=3;
        public const int STRENGTH_MIN = 3;

        public RgObj weapon;        // what a knight is weilding
        public RgObj missile;       // to hit   : projectile worn
        public RgObj wand;
        public RgObj armor;         // what armor a knight is wearing
        /// <summary>
        /// Two ring slots; PutOnRing, Unwield and ringStats all loop over exactly two entries.
        /// </summary>
        public RgObj[] rings;
        
        /// <summary>
        /// heal_c counts Heal calls since the last heal, and heal_exp is the level heal_n was
        /// computed for.
        /// </summary>
        public int heal_c;
        public int heal_exp;
        public int heal_n;  // Heal hp every heal_n calls
        public bool heal_alt;  // Should we heal now or later?
        public int faint;       // True if player has st_lvl == 0
//------------------------------ - =[ψωψ]= - --------------------
        public RgFighter()
        {
            weapon = null;
            missile = null;
            wand = null;
            armor = null;
            rings = new RgObj[2];
            // Fills the player and ring structs with starting values; Initialize below resets only
            // unit-side fields and never touches udat or rdat.
            udat.Initialize();
            rdat.Initialize();
        }
        public override void Initialize()
        {
            base.Initialize();
            cur_level = 0;
            heal_c = 0;
            // -1 matches no level, so the first Heal call computes heal_n.
            heal_exp = -1;
            heal_n = 0;
            heal_alt = false;
            faint = 0;
            freezingMonster = null;
            killedByMonster = null;
            killdByOther = 0;
        }
        
        public override void Update(float dt)
        {
            bool pause = Pause;  // フリーズ時などはPause状態扱いで止まっている
            base.Update(dt);
            // Restoring the value read before base.Update discards any change to Pause made during
            // it, so a pause from Freeze or TakeANap is ended by calls such as Unfreeze, Unnap or
            // ClearLevel rather than by the base update.
            Pause = pause;
        }

        public override void Draw()
        {
            // The character's parts are drawn black while any stealth ring is worn.
            SetPartsColorBlack(rdat.stealthy > 0);
            base.Draw();
        }

        public void Setup()
        {
            SetupVoxelObjectFromAsset(VoxelId.ModelCreature, "rg/grave.txt", 1);
            Setup(0);   //　０はダミー。ほんとは形を形作るのだが、このばあいはRGの戦士なので
        }

        public int Strength
        {
            get
            {
                // Base strength plus ring bonus, so it can exceed str_max and is what damage uses;
                // Sting and DrainLife test and lower the base value, not this sum.
                return udat.str_current + rdat.add_strength;
            }
        }

        public int Exp
        {
            get
            {
                // Level plus ring bonus; hit chance, damage, Freeze and Sting use this sum, while
                // level-up bookkeeping uses udat.exp.
                return udat.exp + rdat.ring_exp;
            }
        }

        // レベルクリア
        public void ClearLevel()
        {
            // 階層で一回だけ使うペンダントはレベルクリアで無効にする
            cur_level++;
            udat.detect_monster = false;
            udat.detect_objects = false;
            udat.see_invisible = false;
            udat.being_held = false;
            udat.trap_door = false;
            udat.bear_trap = 0;
            // Clearing Pause lets the player act on the new level even if a freeze or nap was
            // still active.
            Pause = false;
        }

        // 以下、預言者、ゴブリン、ファントム等による行動阻害
        //
        public bool SeeInvisible        // r_see_invisibleはRINGの見えなくする効果を打ち消す別のスロットるのパラメータ
        {
            get { return udat.see_invisible || rdat.r_see_invisible; }
        }
        
        public void Freeze(RgUnit mon)
        {
            // An already-frozen player is not frozen again.
            if (udat.freezing > 0) return;
            if (Game1.instance.randPercent(12)) return; //12％の確率で退ける
            // Freeze strength: 99 minus 1.5 times strength, 4 per Exp, 5 per armor class point and
            // a third of max hp; e.g. strength 16, Exp 1, armor class 3 and hp_max 12 give 99 - 24
            // - 4 - 15 - 4 = 52.
            int nWearingHeat = 99;
            nWearingHeat -= udat.str_current + udat.str_current / 2;
            nWearingHeat -= Exp * 4;
            nWearingHeat -= GetArmorClass() * 5;
            nWearingHeat -= hp_max / 3;
            // At 10 or below the attack fails; above it the same number is also the percent chance
            // of dying of cold, 52% in the example.
            if (nWearingHeat > 10)
            {
                mon.SetFlags(FREEZING_ROGUE);
                Game1.instance.util.Message(Resource.String.freeze);        // と言った
                udat.freezing = Game1.instance.getRand(4, 8);
                Pause = true;
                freezingMonster = mon;
                if (Game1.instance.randPercent(nWearingHeat))
                {
                    // Death leaves the freeze state in place and records hypothermia with no
                    // monster.
                    hp = 0;
                    KilledBy(null, KILLED_BY_HYPOTHERMIA);
                }
            }
        }

        public void Unfreeze()
        {
            // freezingMonster must still be set from Freeze, since its flag is removed without a
            // null check.
            Pause = false;
            freezingMonster.RmFlags(RgUnit.FREEZING_ROGUE);
            freezingMonster = null;
            Game1.instance.util.Message(Resource.String.notfreeze);
        }
        
        public void TakeANap()
        {
            Game1.instance.util.Message(Resource.String.taketanap);     // と言った
            Pause = true;
            SetBreakDown(true);
            SetFlags(NAPPING);
            nap_length = Game1.instance.getRand(2, 5);
        }

        public void Unnap()
        {
            // Reverses each step of TakeANap; it shows the same notfreeze message as Unfreeze.
            Pause = false;
            SetBreakDown(false);
            RmFlags(NAPPING);
            Game1.instance.util.Message(Resource.String.notfreeze);
        }

        public void Sting(RgUnit mon)
        {
            // No effect when base strength is already 3 or lower or a sustain-strength ring is
            // worn, so a sting never takes it below 3.
            if (udat.str_current <= 3 || rdat.sustain_strength) return;
            int chance = 35;
            // Chance starts at 35, gains 6 per armor class point below 6 (loses 6 per point
            // above), and loses 6 per Exp above 8; e.g. armor class 3 and Exp 10 give 35 + 18 - 12
            // = 41%.
            chance += 6 * (6 - GetArmorClass());
            if (Exp > 8)
            {
                chance -= 6 * (Exp - 8);
            }
            if (Game1.instance.randPercent(chance))
            {
                string str = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.stng);     // "The $ stings" と言った(%sは敵の名前に置き換わる
                Game1.instance.util.Message(String.Format(str, mon.Name));
                // Only current strength drops; str_max is left as is.
                udat.str_current--;
            }
        }

        public void DrainLife()
        {
            // Nothing happens 60% of the time, or when hp_max is 30 or less or hp is 10 or less.
            if ((Game1.instance.randPercent(60)) || (hp_max <= 30) || (hp <= 10)) return;
            // what picks the effect: 1 drains hp only, 2 drains strength only, any other value
            // both; the message appears whenever hp is drained, and also when a strength drain is
            // blocked by a sustain-strength ring.
            int what = Game1.instance.getRand(1, 3);
            if ((what != 2) || (rdat.sustain_strength))
            {
                Game1.instance.util.Message(Resource.String.gethn);     // と言った
            }
            if (what != 2)
            {
                hp_max--;
                hp--;
                // less_hp counts the max hp lost this way.
                udat.less_hp++;
            }
            if ((what != 1) && (udat.str_current > 3) && (!rdat.sustain_strength))
            {
                udat.str_current--;
                // The same drain also lowers str_max half the time.
                if (Game1.instance.randPercent(50)) udat.str_max--;
            }
        }

        public bool MConfuse(RgUnit mon)
        {
            // 45%: the monster loses its CONFUSES ability with no effect; otherwise 55%: it loses
            // it and a roll between 12 and 22 is added to confused; otherwise it keeps it and
            // nothing happens, so about 30% of attempts confuse (0.55 x 0.55). True is returned
            // only when the player is confused.
            if (Game1.instance.randPercent(45))
            {
                mon.RmFlags(RgUnit.CONFUSES);
                return false;
            }
            if (Game1.instance.randPercent(55))
            {
                mon.RmFlags(RgUnit.CONFUSES);
                udat.confused += Game1.instance.getRand(12, 22);
                return true;
            }
            return false;
        }

//------------------------------ - =[ψωψ]= - --------------------
        // 敵を倒したりして経験値を得てレベルアップする場合
        public void AddExp(int e, bool promotion=true)
        {
            udat.exp_points += e;
            if (udat.exp_points >= levelPoints[udat.exp - 1])    // この値となった時にレベルアップする 
            {
                // The target level is computed before the clamp, so clamping never changes how
                // many levels are gained. E.g. level 1 with 8 points gaining 35 reaches 43;
                // getExpLevel(43) is 4 (40 <= 43 < 80), so the loop announces levels 2, 3 and 4.
                int nlevel = getExpLevel(udat.exp_points);
                if (udat.exp_points > MAX_EXP)
                {
                    udat.exp_points = MAX_EXP + 1; // ここから10000000単位で丸める
                }
                // One message and, with promotion, one hpRaise per level gained, so a multi-level
                // jump raises hp once per level; udat.exp ends at nlevel. DropLevel passes false
                // to climb back without hp gain.
                for (int i = udat.exp + 1; i <= nlevel; i++)
                {
                    string s = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.levelup);
                    s = String.Format(s,i);
                    Game1.instance.util.Message(s);
                    if (promotion == true)
                    {
                        int i2 = hpRaise();
                        hp += i2;
                        hp_max += i2;
                    }
                    udat.exp = i;
                }
            }
        }

        private int getExpLevel(int e)
        {
            int i;

            // Returns one more than the number of leading thresholds at or below e: 0 points give
            // 1, 10 give 2, 39 give 3, and anything at or over the last threshold gives 21.
            for (i = 0; i < MAX_EXP_LEVEL - 1; i++)
                if (levelPoints[i] > e)
                    break;
            return (i + 1);
        }

        private int hpRaise()
        {
            // Wizard mode gains or loses a fixed 10 hp per level; otherwise a roll between 3 and
            // 10.
            if (udat.wizard == false)
                return Game1.instance.getRand(3, 10);
            else
                return 10;
        }

        // 教祖にあっているときにレベルアップすさせる
        public void RaiseLevel()
        {
            // Setting points exactly to the next threshold and adding 1 makes AddExp raise exactly
            // one level with hp gain; e.g. at level 3 points become 40, then 41, and
            // getExpLevel(41) is 4.
            udat.exp_points = levelPoints[udat.exp - 1];
            AddExp(1, true);
        }

        // ドラキュラ等の攻撃でレベルダウンする
        public void DropLevel()
        {
            int i2;
            // Only 20% of attacks drain, and never at level 5 or below.
            if ((Game1.instance.randPercent(80)) || (udat.exp <= 5))
                return;
            // Points go a little under the threshold of the level below, and exp drops by two;
            // AddExp(1, false) then climbs back one. E.g. at level 7 with a roll of 20: 320 - 20 =
            // 300, exp 5, then 301 gives level 6, a net loss of one level with points just under
            // the 320 needed for 7.
            udat.exp_points = levelPoints[udat.exp - 2] - Game1.instance.getRand(9, 29);
            udat.exp -= 2;
            // hp and hp_max both lose one level's hpRaise but are floored at 1.
            i2 = hpRaise();
            if ((hp -= i2) <= 0)
                hp = 1;
            hp_max -= i2;
            if (hp_max <= 0)
                hp_max = 1;
            AddExp(1, false);
        }

        //------------------------------ - =[ψωψ]= - --------------------
        // 装備系
        //
        // 武器、杖、矢(neg1を装備する)
        public bool Wield(RgObj obj, ref RgObj old)
        {
            // Wands take the wand slot without a curse check and are not marked identified;
            // missiles and other weapons refuse when the item already in their slot is cursed.
            if (obj.what_is == RgObj.T_WAND)   // 杖
            {
                old = wand;
                wand = obj;
            }
            else if (obj.IsMissile()) // 矢の場合
            {
                old = missile;
                if ((old != null) && (old.is_cursed))	// 呪いがかかっている場合ははずせない
                {
                    // old still refers to the cursed item on this false return, so the caller sees
                    // which item blocked the change.
                    return false;
                }
                missile = obj;
                obj.identified = true;
            }
            else	// その他の武器の場合
            {
                old = weapon;
                if ((old != null) && 	// 元々はめているものがCursed ならType16
                    (old.is_cursed))	// 変更不可能で戻って終わりと言うのが元の処理
                { 
                    return false;
                }
                weapon = obj;
                obj.identified = true;
            }
            // On success the new item is marked in use and the replaced one, if any, released.
            obj.is_used = true;
            if (old != null)
            {
                old.is_used = false;
            }
            return true;
        }
        
        // 探す・使うでUnwieldする
        public bool Unwield(RgObj obj)
        {

            // Slots are searched in the order weapon, missile, wand, rings, armor and only the
            // first match is cleared; no curse check is made, and false means the object was not
            // equipped.
            if (weapon == obj)
            {
                obj.is_used = false;
                weapon = null;
                return true;
            }
            else if (missile == obj)
            {
                obj.is_used = false;
                missile = null;
                return true;
            }
            else if (wand == obj)
            {
                obj.is_used = false;
                wand = null;
                return true;
            }
            for (int i = 0; i < 2; i++)
            {
                if (rings[i] == obj)
                {
                    obj.is_used = false;
                    rings[i] = null;
                    // Ring bonuses are rebuilt after a ring is removed.
                    ringStats();
                    return true;
                }
            }
            if (armor == obj)
            {
                obj.is_used = false;
                armor = null;
                return true;
            }
            return false;
        }

        // 鎧
        public bool Wear(RgObj obj, ref RgObj old)
        {
            // A cursed current armor blocks the change, with old left pointing to it; otherwise
            // the old one is released and the new one worn and identified.
            old = armor;
            if (old != null)
            {
                if (old.is_cursed == true)
                {
                    return false;
                }
                old.is_used = false;
            }
            armor = obj;
            armor.is_used = true;
            obj.identified = true;
            return true;

        }

        // 鎧を脱ぐ
        public RgObj Unwear()
        {
            // Removes armor without a curse check and returns what was worn, or null.
            RgObj old = armor;
            if (old != null)
            {
                old.is_used = false;
            }
            armor = null;
            return old;
        }

        // 指輪はめる
        public bool PutOnRing(RgObj obj)
        {
            // Takes the first empty slot of the two and rebuilds ring bonuses; false when both are
            // full.
            for (var i = 0; i < 2; i++)
            {
                if (rings[i] != null) continue;
                rings[i] = obj;
                obj.is_used = true;
                ringStats();
                return true;
            }
            return false;
        }

        private void ringStats()
        {
            // Starts from zero and adds each worn ring: every ring adds 1 to r_rings and e_rings,
            // kind 3 then takes 2 off e_rings and kind 7 takes 1 off, kinds 4 and 6 add the ring's
            // o_class to strength or experience, and kinds outside 0 to 10 only count toward the
            // totals. E.g. a kind 3 and a kind 7 ring give r_rings 2 and e_rings -1.
            rdat.Initialize();
            for (int i = 0; i < 2; i++)
                {
                    RgObj r = rings[i];
                    if (r == null) continue;
                    rdat.r_rings++;
                    rdat.e_rings++;
                    switch (r.which_kind)
                    {
                        case 0:     // 隠れ身
                            rdat.stealthy++;
                            break;
                        case 1:     // テレポ
                            rdat.r_teleport = true;
                            break;
                        case 2:     // HP回復
                            rdat.regeneration++;
                            break;
                        case 3:     // 呪いの指輪                   
                            rdat.e_rings -= 2;
                            break;
                        case 4:     // 力を加える
                            rdat.add_strength += r.o_class;
                            break;
                        case 5:     // 力維持
                            rdat.sustain_strength = true;
                            break;
                        case 6:     // 経験値
                            rdat.ring_exp += r.o_class;
                            break;
                        case 7:     // 空腹の指輪 
                            rdat.e_rings--;
                            break;
                        case 10:
                            rdat.auto_search++;   // 探す
                            break;
                        case 8:     // 見えないものを見る
                            rdat.r_see_invisible = true;
                            break;
                        case 9:     // 保護
                            rdat.maintain_armor = true;
                            break;
                    }
                }
        }

        public int GetHitChance(RgObj obj = null)
        {
            if (obj == null) obj = weapon;
            // クラスLv、武器効果、色々で増える
            int hit=40;
            int bonus;
            // No weapon counts as a to-hit of 1. Hit chance is 40 + 3 x to-hit + 2 x Exp - number
            // of rings; e.g. no weapon, Exp 3 and one ring give 40 + 3 + 6 - 1 = 48.
            hit += 3 * ((obj != null) ? obj.ToHit() : 1);
            bonus = 2 * Exp;
            bonus -= rdat.r_rings;
            hit += bonus;
            return hit;
        }

        public int GetArmorClass()
        {
            if (armor != null)
            {
                return armor.GetArmorClass();
            }
            return 0;
        }

        public int GetWeaponDamage(RgObj obj = null)
        {
            // Damage = weapon damage + strength bonus + (Exp - rings + 1) / 2, floored at 0; e.g.
            // weapon damage 4, strength 16 (bonus 3) and Exp 3 with no rings give 4 + 3 + 2 = 9.
            // Integer division truncates, so Exp 1 with two rings adds 0.
            int hurt = 0;
            if (obj == null)
            {
                obj = weapon;   // 通常の武器特性は使わない場合は、直接Objを指定すればいい
            }
            if (obj != null)
            {
                hurt += obj.GetWDamage();    // hurt=1db
            }
            hurt += damageForStringth();        // StringthがMAX-7ならさらに+6
            hurt += ((Exp - rdat.r_rings)+1) / 2;
            if (hurt < 0) hurt = 0;
            return hurt;
        }

        // 力lvが7以上の場合にこの値になる
        private int damageForStringth()
        {
            int[] what = {14,17,18,20,21,30,999};
            int[] add = {1,3,4,5,6,7,8};
            int strength = Strength;
            // Strength 6 or less gives strength - 5, a penalty below 5 (3 gives -2). Above that
            // the first bound not below strength picks the bonus: 7-14 give 1, 15-17 give 3, 18
            // gives 4, 19-20 give 5, 21 gives 6, 22-30 give 7, 31-999 give 8.
            if (strength <= 6)
            {
                return strength - 5;
            }
            int pos = 0;
            while (true)
            {
                if (strength <= what[pos])
                {
                    return add[pos];
                }
                pos++;
            }
        }
        
        // 鉄のモンスター
        public void Rust(RgUnit mon)
        {
            // No effect without armor, with armor class 1 or less, or on leather armor.
            if (armor==null) return;
            if (GetArmorClass() <= 1) return;
            if (armor.which_kind == RgObj.K_LEATHER) return; // NULLはMetal armorじゃない
            // Protected armor or a maintain-armor ring blocks the rust; the message shows once per
            // monster, tracked by its RUST_VANISHED flag, and not at all when mon is null.
            // Otherwise each hit takes 1 off the armor's enchantment.
            if((armor.is_protected==true)||(rdat.maintain_armor==true))
            {
                if ((mon != null) && (!mon.IsFlags(RgUnit.RUST_VANISHED)))
                {
                    Game1.instance.util.Message(Resource.String.rust);
                    mon.SetFlags(RgUnit.RUST_VANISHED);
                }
            }
            else
            {
                armor.d_enchant -= 1;
                Game1.instance.util.Message(Resource.String.rust2);
            }
        }

        public void AddGold(int g)
        {
            udat.gold += g;
        }
        
        //
        // 目を悪くしたり、混乱させたり
        //
        public void GoBlind(bool message=true)
        {
            // The message is shown only when sight is lost now, not when already blind; further
            // blindness stacks onto the remaining count.
            if (udat.blind==0 & message == true)
            {
                Game1.instance.util.Message(Resource.String.gobrind);
            }
            udat.blind += Game1.instance.getRand(500, 800);
        }

        // 魔法書とか使って元に戻してくれる
        public void Unblind()
        {
            // Message only if the player was blind.
            if (udat.blind > 0)
            {
                udat.blind = 0;
                Game1.instance.util.Message(Resource.String.unbrind);
            }
        }

        // 混乱
        public void Confuse()
        {
            // Confusion stacks rather than resets.
            udat.confused += Game1.instance.getRand(12, 22);
        }
        
        // 薬とか魔法薬とかで治す
        public void Unconfuse()
        {
            // Always clears confusion and shows a message, picking its text by whether the player
            // is hallucinating.
            udat.confused = 0;
            if (udat.halluc > 0)
            {
                Game1.instance.util.Message(Resource.String.uncond1);
            }
            else
            {
                Game1.instance.util.Message(Resource.String.uncond2);
            }
        }
        
        // GreenMedsで回復する場合は値が違うが、こっちはレベルにより違う
        public void Heal()
        {
            // Calls between heals by level: index is udat.exp for levels 1 to 11, and heal_n is 2
            // outside that range, so index 0 is never read.
            int[] what = {0,20,18,17,14,13,10,9,8,7,4,3};
            // At full hp the counter resets, so healing restarts its wait after the next damage.
            if (hp == hp_max)
            {
                heal_c = 0;
                return;
            }
            // heal_n is recomputed only when the level changes; e.g. level 3 gives 17, so every
            // 17th call heals.
            if (udat.exp != heal_exp)
            {
                heal_exp = udat.exp;
                heal_n = ((heal_exp < 1) || (heal_exp > 11)) ? 2 : what[heal_exp];
            }
            heal_c++;
            if (heal_c >= heal_n)
            {
                heal_c = 0;
                hp += 1;
                // Assignment, not comparison: heal_alt flips on each heal and adds a second point
                // when it turns true, so heals alternate 2 and 1 hp (starting with 2 after
                // Initialize), plus 1 per regeneration ring, capped at hp_max.
                if (heal_alt = !heal_alt)
                    hp += 1;
                hp += rdat.regeneration;
                if (hp > hp_max)
                    hp = hp_max;
            }
        }
        
        // プレイヤーが死んだ時の処理
        public void KilledBy(RgUnit mon,int other)
        {
            // Only records the cause; hp is set by the caller, as Freeze does before calling this.
            killedByMonster = mon;
            killdByOther = other;
        }
    }
}
