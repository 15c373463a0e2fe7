/*
 * Models dungeon items: gold, food, armor, weapons, scrolls, potions, wands, rings and the amulet.
 * Each item is a voxel creature whose class (what_is) and kind (which_kind) are set by Setup,
 * which calls a per-class generator and then SetupModel. The static constructor builds the model
 * table, the shop price tables and the per-game unidentified names. Identification lives in two
 * places: the item's own identified flag and a shared id_status per kind, which GetName reads
 * through IsIdentified. GetObjPack and RestoreObjPack copy the item state out and back in.
 */
using System;
using Microsoft.Xna.Framework;

namespace VelroRa
{
	/// <summary>
	/// Pair of model paths for one item class; model1 holds the second look used by fruit and by
	/// missile weapons.
	/// </summary>
	public struct Objdef
	{
		public string model0;
		public string model1;
		public Objdef(string md0, string md1){
			model0=md0;model1=md1;
		}
	}

	/// <summary>
	/// An item on the map; next lets items be chained into a singly linked list.
	/// </summary>
	class RgObj:CreatureBase
	{
		/// <summary>
		/// Map cell with X as column and Y as row, kept in step with the drawn position by SetPos.
		/// </summary>
		public Point rowcol;
		public RgObj next;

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

		/// <summary>
		/// obj_tab_org must exist before ObjInit, which sizes obj_tab from it, and the id arrays
		/// must be allocated before StaticInitialize writes into them.
		/// </summary>
		static RgObj()
		{
			obj_tab_org = new Objdef[]{
				new Objdef("rg/gold.txt",""),
				new Objdef("rg/ration.txt","rg/fruit.txt"),
				new Objdef("rg/armor.txt",""),
				new Objdef("rg/weapon.txt","rg/arrow.txt"),
				new Objdef("rg/scroll.txt",""),
				new Objdef("rg/potion.txt",""),
				new Objdef("rg/wand.txt",""),
				new Objdef("rg/ring.txt",""),
				new Objdef("rg/amulet.txt","")
			};
			
			// Base prices per kind, indexed by which_kind and read by GetValue.
			sc_weapons = new int[]{ 150, 8, 15, 27, 35, 360, 470, 580 };
			sc_armors = new int[]{ 300, 300, 400, 500, 600, 600, 700 };
			sc_wands = new int[]{ 25, 50, 45, 8, 55, 2, 25, 20, 20, 0 };
			sc_scrolls = new int[]{ 505, 200, 235, 235, 175, 190, 25, 610, 210, 100, 25, 180 };
			sc_potions = new int[]{ 100, 250, 100, 200, 10, 300, 10, 25, 100, 100, 10, 80, 150, 145 };
			sc_rings = new int[]{ 250, 100, 255, 295, 200, 250, 250, 25, 300, 290, 270 };

			id_potions = new RgObjId[POTION_COLORS];
			id_wands = new RgObjId[10];
			id_rings = new RgObjId[11];
			id_scrolls = new RgObjId[12];

			ObjInit();
			StaticInitialize();
		}

		/// <summary>
		/// Resets obj_tab to empty paths, so every model lookup falls back to the built-in asset in
		/// obj_tab_org until an entry is filled in.
		/// </summary>
		public static void ObjInit()
		{
			obj_tab=new Objdef[obj_tab_org.Length] ;
			for(int i=0;i<obj_tab.Length;i++){
				obj_tab[i].model0="";
				obj_tab[i].model1="";
			}
		}

		/// <summary>
		/// Gives every potion, wand and ring kind a random appearance name (title) and its true
		/// name (real), and builds scroll titles from random syllables. For potions, wands and
		/// rings, guess marks appearance indices already taken, and the do-while rerolls until it
		/// finds a free one, so no two kinds of one class share an appearance. All id_status values
		/// start at 0, meaning unknown.
		/// </summary>
		public static void StaticInitialize(){
			string fmt;
			fmt=Game1.Activity.GetString(Resource.String.kind_of_potion);
			bool[] guess=new bool[POTION_COLORS];
			for(int i=0;i<POTION_COLORS;i++)guess[i]=false;
			for(int i=0;i<POTION_COLORS;i++){
				int j=0;
				do{
					j=Game1.instance.getRand(0,K_SEE_INVISIBLE);
				}while(guess[j]);
				guess[j]=true;
				id_potions[i].title=string.Format(fmt,Game1.Activity.GetString(Resource.String.potion_color0+j));
				id_potions[i].real=string.Format(fmt,Game1.Activity.GetString(Resource.String.potion0+i));
				id_potions[i].id_status = 0;
			}
			//wands
			fmt=Game1.Activity.GetString(Resource.String.kind_of_wand);
			guess=new bool[WAND_MATERIALS];
			for(int i=0;i<WAND_MATERIALS;i++)guess[i]=false;
			for(int i=0;i<10;i++){
				int j=0;
				do{
					j=Game1.instance.getRand(0,29);
				}while(guess[j]);
				guess[j]=true;
				id_wands[i].title = string.Format(fmt,Game1.Activity.GetString(Resource.String.wand_material0 + j));
				id_wands[i].real=string.Format(fmt,Game1.Activity.GetString(Resource.String.wand0+i));
				id_wands[i].id_status = 0;
			}
			//rings
			fmt=Game1.Activity.GetString(Resource.String.kind_of_ring);
			guess=new bool[POTION_COLORS];
			for(int i=0;i<POTION_COLORS;i++)guess[i]=false;
			for(int i=0;i<11;i++){
				int j=0;
				do{
					j=Game1.instance.getRand(0,K_SEE_INVISIBLE);
				}while(guess[j]);
				guess[j]=true;
				id_rings[i].title=string.Format(fmt ,Game1.Activity.GetString(Resource.String.ring_color0+j));
				id_rings[i].real=string.Format(fmt ,Game1.Activity.GetString(Resource.String.ring0+i));
				id_rings[i].id_status = 0;
			}
			//scrolls
			fmt=Game1.Activity.GetString(Resource.String.kind_of_scroll);
			string fmt1=Game1.Activity.GetString(Resource.String.paper);
			// A scroll title is 2 to 5 syllables drawn at random, joined by spaces, quoted and
			// followed by the paper suffix.
			for(int i=0;i<12;i++){
				string tt="'";
				int nn=Game1.instance.getRand(2,5);
				for(int j=0;j<nn;j++){
					if(j>0)tt+=" ";
					int jj=Game1.instance.getRand(1,39);
					tt+=Game1.Activity.GetString(Resource.String.syllables+jj);
				}
				tt+="'"+fmt1;
				id_scrolls[i].title=string.Format(fmt ,tt);
				id_scrolls[i].real=string.Format(fmt ,Game1.Activity.GetString(Resource.String.scroll0+i));
				id_scrolls[i].id_status = 0;
			}
		}

		public RgObj(){
			quantity=1;
			is_cursed=false;
			damage="1d1";
			identified=false;
			is_used=false;
		}
		public override void Initialize ()
		{
			base.Initialize ();
			next=null;
		}

		/// <summary>
		/// One map cell is 20 units in world space, so row 3, col 5 is drawn at (100, 60).
		/// </summary>
		public void SetPos(int row,int col){
			rowcol.X=col;rowcol.Y=row;
			SetPosition(col*20f,row*20f);
		}

		public void SetPos(Point p){
			SetPos(p.Y,p.X);
		}

		public int Row {get{return rowcol.Y;}}
		public int Col {get{return rowcol.X;}}
		private int getRand(int a,int b){ return Game1.instance.getRand(a,b); }
		private bool percent(int p){return Game1.instance.rnd.Next(0,99)<p;}

		public static Objdef[] obj_tab;
		public static Objdef[] obj_tab_org;
		/// <summary>
		/// Picks a random item class, and for food or weapons a random variant, and returns its
		/// model text; when obj_tab has an empty entry, asset is set true and the built-in path
		/// from obj_tab_org is returned instead.
		/// </summary>
		public static string GetRandomModel(out bool asset)
		{
			int k= Game1.instance.getRand(0,obj_tab.Length-1);
			int d=0;
			switch(k){
			case T_FOOD:case T_WEAPON:d=Game1.instance.getRand(0,1);break;
			}
			string t= d==0? obj_tab[k].model0 : obj_tab[k].model1;
			asset= t=="";
			if(asset){
				return d==0? obj_tab_org[k].model0 : obj_tab_org[k].model1;
			}
			return t;
		}


		/// <summary>
		/// A kind below 0 asks the generator to choose one at random. k selects the model variant:
		/// the food kind (ration 0, fruit 1), or 1 for missile weapons. Any unknown type falls to
		/// gold, with the amount scaled by cur_level.
		/// </summary>
		public void Setup(int type,int kind,int cur_level){
			int k=0;
			switch(type){
			case T_FOOD: grFood();k=which_kind;break;
			case T_POTION:grPotion(kind);break;
			case T_WEAPON:grWeapon(kind);k= IsMissile()? 1:0;break;
			case T_SCROL:grScroll(kind);break;
			case T_ARMOR:grArmor(kind);break;
			case T_WAND:grWand(kind);break;
			case T_RING:grRing(kind);break;
			case T_AMULET:identified=true;break;
			default:
				type=T_GOLD;
				if(kind==K_RATION)
					quantity=getRand(cur_level*2,cur_level*16);
				else quantity=getRand(cur_level*15,cur_level*WAND_MATERIALS);
				break;
			}
			what_is=type;
			if(type>=0)SetupModel(type,k);
		}

		/// <summary>
		/// Initialize runs last and sets next to null, so an item set up while linked into a list
		/// loses its link.
		/// </summary>
		public void SetupModel(int t,int k){
			string s = k==0? obj_tab[t].model0 : obj_tab[t].model1;
			if(s==""){
				SetupVoxelObjectFromAsset(VoxelId.ModelCreature,k==0?obj_tab_org[t].model0:obj_tab_org[t].model1);
			}else{
				SetupVoxelObjectFromString(VoxelId.ModelCreature,s,"obj"+t);
			}
			Initialize();
		}


		private void grFood(){
			what_is=T_FOOD;
			which_kind= percent(80)? K_RATION :K_FRUIT;
		}

		/// <summary>
		/// Random potions use cumulative weights: the first threshold not below k wins. For k=12
		/// that is 20, giving kind 1; for k=117 it is 118, giving kind 13.
		/// </summary>
		private void grPotion(int kind){
			what_is=T_POTION;
			if(kind>=0){
				which_kind=kind;
				return;
			}
			int[] t={10,20,30,40,50,55,65,75,85,95,105,110,114,118};
			int k=getRand(1,118);
			for(int i=0;i<t.Length;i++){
				if(k<=t[i]){ which_kind=i; return; }
			}
		}

		public static int[] sc_weapons,sc_armors,sc_wands,sc_scrolls,sc_potions,sc_rings;
		public static RgObjId[] id_potions;
		public static RgObjId[] id_wands;
		public static RgObjId[] id_rings;
		public static RgObjId[] id_scrolls;

		/// <summary>
		/// The damage string comes from wd by kind, and darts, arrows, daggers and shuriken come in
		/// stacks. For random weapons, t from 1 to 16 gives tt steps of +1, t from 17 to 32 gives
		/// tt steps of -1 and a curse, and higher t leaves the weapon plain. Each step is added to
		/// hit or damage by a coin flip, so t=20, tt=2 might give hit -1 and damage -1.
		/// </summary>
		private void grWeapon(int kind){
			string[] wd= new string[]{ "1d1", "1d2", "1d3", "1d4", "2d3", "3d4", "4d5" };
			what_is=T_WEAPON;
			int i;
			if(kind<0){
				which_kind=getRand(0,wd.Length-1);
			}else which_kind=kind;
			i=which_kind;
			switch(i){
			case K_DART: case  K_ARROW : case  K_DAGGER : case  K_SHURIKEN :
				quantity=getRand(3,15); break;
			default: quantity=1;
				break;
			}
			damage=wd[which_kind];
			hit_enchant=d_enchant=0;
			is_cursed=false;
			if(kind<0){
				int t=getRand(1,96);
				int tt=getRand(1,3);
				int j=0;
				if(t<=16)j=1;
				else if(t<=32){ j=-1; is_cursed=true; }
				if(t<=32)for(i=0;i<tt;i++){
					if(percent(50))hit_enchant+=j; else d_enchant+=j;
				}
			}
		}

		/// <summary>
		/// Armor class is the kind plus 2, except splint and plate, which get one less: leather 2
		/// through banded 6, splint 6, plate 7. A random roll of 16 or less curses the armor and
		/// lowers d_enchant by 1 to 3; a roll from 17 to 33 raises it by 1 to 3.
		/// </summary>
		private void grArmor(int kind){
			what_is=T_ARMOR;
			if(kind<0)which_kind=getRand(0,6); else which_kind=kind;
			o_class=which_kind+2;
			switch(which_kind){
			case K_SPLINT : case K_PLATE : o_class--; break;
			}
			is_protected=false;
			d_enchant=0;
			if(kind<0){
				int i=getRand(1,100);
				int j=getRand(1,3);
				if(i<=16){ is_cursed=true;d_enchant-=j;}
				else if(i<=33)d_enchant+=j;
			}
		}

		/// <summary>
		/// Charges depend on the kind: magic missile gets the largest range, cancellation the next,
		/// and all other kinds 3 to 6.
		/// </summary>
		private void grWand(int kind){
			what_is=T_WAND;
			if(kind>=0)which_kind=kind;
			else which_kind=getRand(0,9);
			switch(which_kind){
			case K_MAGIC_MISSILE : quantity=getRand(6,12);break;
			case K_CANCELLATION : quantity=getRand(5,9); break;
			default:quantity=getRand(3,6);break;
			}
		}

		/// <summary>
		/// For strength and dexterity rings, o_class is drawn from -2 to 2 and redrawn while 0, so
		/// the bonus is never zero, and a negative bonus curses the ring. o_class stays 0 for every
		/// other kind.
		/// </summary>
		private void grRing(int kind){
			what_is=T_RING;
			int i;
			if(kind>=0)which_kind=kind;
			else which_kind=getRand(0,10);
			o_class=0;
			switch(i=which_kind){
			case K_R_TELEPORT : is_cursed=true;break;
			case K_ADD_STRENGTH : case K_DEXTERITY :
				do{o_class=i=getRand(0,4)-2;}while(i==0);
				is_cursed= o_class<0;
				break;
			case K_ADORNMENT :
				is_cursed=percent(50); break;
			}
		}

		/// <summary>
		/// The same cumulative scheme as potions: j=12 first fits tab[2]=16, giving kind 2. The
		/// last entry is 85, so the search ends for any j up to 85.
		/// </summary>
		private void grScroll(int kind){
			int[] tab={ 5, 11, 16, 21, 36, 44, 51, 56, 65, 74, 80, 85 };
			what_is=T_SCROL;
			if(kind>=0){
				which_kind=kind;
				return;
			}
			int i,j=getRand(0,85);
			for(i=0;;i++) if(j<=tab[i]){ which_kind=i; break; }
		}


		/// <summary>
		/// Armor appends its signed enchantment, such as "+2" or "-1". Weapons append hit and
		/// damage as "+1/-1" when either is nonzero. Potions, wands, rings and scrolls show their
		/// real name once known and their appearance name until then.
		/// </summary>
		public string GetName(){
			string s="???";
			switch(what_is){
			case T_GOLD : s=string.Format(Game1.Activity.GetString(Resource.String.Gold),quantity); break;
			case T_FOOD : 
				s= which_kind==K_RATION? Game1.Activity.GetString(Resource.String.Food) : 
					Game1.Activity.GetString(Resource.String.Fruit);
				break;
			case T_ARMOR:
				s=Game1.Activity.GetString(Resource.String.armor0+which_kind);
				if(identified && d_enchant!=0)
					s+=(d_enchant>0? "+":"")+d_enchant;
				break;
			case T_WEAPON:
				s=Game1.Activity.GetString(Resource.String.weapon0+which_kind);
				if(identified && (hit_enchant!=0 || d_enchant!=0))
					s+=((hit_enchant>0)? "+":"")+hit_enchant+"/"+(
						(d_enchant>0)? "+":"")+d_enchant;
				break;
			case T_POTION:
				s= IsIdentified()? id_potions[which_kind].real : id_potions[which_kind].title;
				break;
			case T_WAND:
				s= IsIdentified()? id_wands[which_kind].real : id_wands[which_kind].title;
				break;
			case T_RING:
				s= IsIdentified()? id_rings[which_kind].real : id_rings[which_kind].title;
				break;
			case T_SCROL:
				s= IsIdentified()? id_scrolls[which_kind].real : id_scrolls[which_kind].title;
				break;
			case T_AMULET:
				s = Game1.Activity.GetString(Resource.String.amulet);
				break;
		}
		return s;
	}

		/// <summary>
		/// Setting id_status marks the whole kind as known, so every other item of that kind also
		/// shows its real name.
		/// </summary>
		public void Identify(){
			identified=true;
			switch(what_is){
			case T_POTION: id_potions[which_kind].id_status=1;break;
			case T_WAND: id_wands[which_kind].id_status=1;break;
			case T_RING: id_rings[which_kind].id_status=1;break;
			case T_SCROL: id_scrolls[which_kind].id_status=1;break;
			}
		}

		/// <summary>
		/// True if this item was identified itself, or if its kind has been identified through any
		/// other item.
		/// </summary>
		public bool IsIdentified(){
			if(identified)return true;
			switch(what_is){
			case T_POTION: return id_potions[which_kind].id_status==1;
			case T_WAND: return id_wands[which_kind].id_status==1;
			case T_RING: return id_rings[which_kind].id_status==1;
			case T_SCROL: return id_scrolls[which_kind].id_status==1;
			}
			return false;
		}

		public bool IsMissile(){
			return what_is==T_WEAPON && (which_kind==K_DART || which_kind==K_ARROW ||
				which_kind==K_SHURIKEN || which_kind==K_DAGGER);
		}
		
		/// <summary>
		/// Returns the number of dice in the damage string plus hit_enchant: "2d3" with hit_enchant
		/// 1 gives 3. Non-weapons return 1.
		/// </summary>
		public int ToHit(){
			if(what_is!=T_WEAPON)return 1;
			string s=damage;
			int i=0,c=0;
			while(i<s.Length && (s[i]>='0' && s[i]<'9'))c=10*c+s[i++]-'0';
			c+=hit_enchant;
			return c;
		}

		/// <summary>
		/// Parses "NdS" into a dice count and a side count, adds hit_enchant to the count and
		/// d_enchant to the sides, then rolls. For "3d4" with hit_enchant 1 and d_enchant -1, it
		/// rolls 4 dice of 3 sides. Non-weapons return -1.
		/// </summary>
		public int GetWDamage(){
			if(what_is!=T_WEAPON)return -1;
			string s=damage;
			int i=0,c=0;
			while(i<s.Length && (s[i]>='0' && s[i]<'9'))c=10*c+s[i++]-'0';
			c+=hit_enchant;
			while(i<s.Length && s[i++]!='d');
			int d=0;
			while(i<s.Length && (s[i]>='0' && s[i]<'9'))d=10*d+s[i++]-'0';
			d+=d_enchant;
			return getDamage(c,d);
		}

		/// <summary>
		/// Sums hit rolls of getRand(1,d); a hit of zero or less gives 0 damage.
		/// </summary>
		private int getDamage(int hit, int d){
			int dam=0;
			for(int i=0;i<hit;i++)
				dam+=Game1.instance.getRand(1,d);
			return dam;
		}

		/// <summary>
		/// Base class from grArmor or grRing plus enchantment, so splint with d_enchant -2 gives 4.
		/// </summary>
		public int GetArmorClass(){
			return o_class+d_enchant;
		}

		/// <summary>
		/// Missile stacks are priced per piece: 10 darts is 150*10 plus 85 per enchant point. Wands
		/// count charges plus one, so magic missile with 8 charges is 20*9=180. Rings scale by
		/// o_class+1, so a -1 strength ring comes to 0. Any total of 0 or less becomes 10.
		/// </summary>
		public int GetValue(){
			int v=0;
			switch(what_is){
			case T_FOOD:return 0;
			case T_WEAPON: v=sc_weapons[which_kind];
				if(IsMissile())v *= quantity;
				v += d_enchant*85 + hit_enchant*85;
				break;
			case T_ARMOR: v=sc_armors[which_kind]+d_enchant*75;
				if(is_protected)v+=200;
				break;
			case T_WAND: v=sc_wands[which_kind]*(quantity+1);break;
			case T_SCROL: v=sc_scrolls[which_kind]*quantity;break;
			case T_POTION: v=sc_potions[which_kind]+quantity;break;
			case T_AMULET:v=5000;break;
			case T_RING: v=sc_rings[which_kind]*(o_class+1); break;
			}
			if(v<=0)v=10;
			return v;
		}

		/// <summary>
		/// Copies the item's state fields into a pack; position, next and the model are not part of
		/// it.
		/// </summary>
		public RgObjPack GetObjPack(){
			RgObjPack ss;
			ss.damage=damage;
			ss.d_enchant=d_enchant;
			ss.hit_enchant=hit_enchant;
			ss.identified=identified;
			ss.is_cursed=is_cursed;
			ss.is_protected=is_protected;
			ss.is_used=is_used;
			ss.o_class=o_class;
			ss.quantity=quantity;
			ss.what_is=what_is;
			ss.which_kind=which_kind;
			return ss;
		}

		public void RestoreObjPack(RgObjPack p){
			damage=p.damage;
			d_enchant=p.d_enchant;
			hit_enchant=p.hit_enchant;
			identified=p.identified;
			is_cursed=p.is_cursed;
			is_protected=p.is_protected;
			is_used=p.is_used;
			o_class=p.o_class;
			quantity=p.quantity;
			what_is=p.what_is;
			which_kind=p.which_kind;
		}

		/// <summary>
		/// Item class codes held in what_is; they also index obj_tab and obj_tab_org.
		/// </summary>
		public const int T_GOLD=0;
		public const int T_FOOD=1;
		public const int T_ARMOR=2;
		public const int T_WEAPON=3;
		public const int T_SCROL=4;
		public const int T_POTION=5;
		public const int T_WAND=6;
		public const int T_RING=7;
		public const int T_AMULET=8;

		/// <summary>
		/// Kind codes are per class and reuse the same numbers, so which_kind only has meaning
		/// together with what_is; the K_POTIONS, K_SCROLS, K_WEAPONS, K_ARMORS, K_WANDS and K_RINGS
		/// values are the kind counts.
		/// </summary>
		public const int K_RATION=0;
		public const int K_FRUIT=1;

		public const int K_INCREASE_STRENGTH=0,K_RESTORE_STRENGTH=1,K_HEALING=2, K_EXTRA_HEALING=3;
		public const int K_POISON=4,K_RAISE_LEVEL=5,K_BLINDNESS=6,K_HALLUCINATION=7;
		public const int K_DETECT_MONSTER=8,K_DETECT_OBJECTS=9,K_CONFUSION=10,K_LEVITATION=11;
		public const int K_HASTE_SELF=12,K_SEE_INVISIBLE=13,K_POTIONS=14;
		public const int POTION_COLORS=14;

		public const int	K_PROTECT_ARMOR=0,K_HOLD_MONSTER=1,K_ENCH_WEAPON=2,K_ENCH_ARMOR=3;
		public const int	K_IDENTIFY=4,K_TELEPORT=5,K_SLEEP=6,K_SCARE_MONSTER=7;
		public const int	K_REMOVE_CURSE=8,K_CREATE_MONSTER=9,K_AGGRAVATE_MONSTER=10,K_MAGIC_MAPPING=11;
		public const int	K_SCROLS=12;

		public const int K_DART=0,K_ARROW=1,K_DAGGER=2,K_SHURIKEN=3,K_MACE=4,K_LONG_SWORD=5,K_TOW_HANDED_SWORD=6,K_WEAPONS=7;
		public const int	K_LEATHER=0,K_RINGMAIL=1,K_SCALE=2,K_CHAIN=3,K_BANDED=4,K_SPLINT=5,K_PLATE=6,K_ARMORS=7;

		public const int	K_TELE_AWAY=0,K_SLOW_MONSTER=1,K_CONFUSE_MONSTER=2,K_INVISIBILITY=3,K_POLYMORPH=4;
		public const int	K_HASTE_MONSTER=5,K_PUT_TO_SLEEP=6,K_MAGIC_MISSILE=7,K_CANCELLATION=8,K_DO_NOTHING=9,K_WANDS=10;
		public const int WAND_MATERIALS=30;

		public const int	K_STEALTH=0,K_R_TELEPORT=1,K_REGENERATION=2,K_SLOW_DIGEST=3,K_ADD_STRENGTH=4;
		public const int	K_SUSTAIN_STRENGTH=5,K_DEXTERITY=6,K_ADORNMENT=7,K_R_SEE_INVISIBLE=8,K_MAINTAIN_ARMOR=9;
		public const int	K_SEARCHING=10,K_RINGS=11;

		public const int GEMS=14;
		public const int MAXSYLLABLES=40;

	}
}
