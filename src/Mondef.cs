/*
 * One row of the monster table: its display character, the level range it appears in, damage as
 * text, hit points, experience, hit chance, drop chance, flag bits and a model name.
 */
namespace VelroRa
{
	// A row of the monster table (RgUnit.mon_tab)
	public struct Mondef
	{
		public char ichar;
		public int first_level;
		public int last_level;
		public string damage;
		public int hp_to_kill;
		public int kill_exp;
		public int hit_chance;
		public int stationary_damage;
		public int drop_percent;
		public int flags;
		public string model;
		public string name;

		public Mondef(char ichar, int first_level, int last_level, string damage, int hp_to_kill, int kill_exp,
			int hit_chance, int stationary_damage, int drop_percent, int flags, string model)
		{
			this.ichar = ichar;
			this.first_level = first_level;
			this.last_level = last_level;
			this.damage = damage;
			this.hp_to_kill = hp_to_kill;
			this.kill_exp = kill_exp;
			this.hit_chance = hit_chance;
			this.stationary_damage = stationary_damage;
			this.drop_percent = drop_percent;
			this.flags = flags;
			this.model = model;
			// The name is not a constructor argument and starts as an empty string.
			name = "";
		}
	}
}
