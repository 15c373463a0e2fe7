namespace VelroRa
{
	// Monster flags of the rogue monster table (Mondef.flags), as StageRogue reads them
	static class Rg
	{
		public const int HASTED = RgUnit.HASTED;
		public const int WAKENS = RgUnit.WAKENS;
		public const int WANDERS = RgUnit.WANDERS;
		public const int FLIES = RgUnit.FLIES;
		public const int FLITS = RgUnit.FLITS;
		public const int CAN_FLIT = RgUnit.CAN_FLIT;
		public const int CONFUSED = RgUnit.CONFUSED;
		public const int RUSTS = RgUnit.RUSTS;
		public const int HOLDS = RgUnit.HOLDS;
		public const int FREEZES = RgUnit.FREEZES;
		public const int STEALS_GOLD = RgUnit.STEALS_GOLD;
		public const int STEALS_ITEM = RgUnit.STEALS_ITEM;
		public const int STINGS = RgUnit.STINGS;
		public const int DRAINS_LIFE = RgUnit.DRAINS_LIFE;
		public const int DROPS_LEVEL = RgUnit.DROPS_LEVEL;
		public const int SEEKS_GOLD = RgUnit.SEEKS_GOLD;
		public const int FREEZING_ROGUE = RgUnit.FREEZING_ROGUE;
		public const int CONFUSES = RgUnit.CONFUSES;
		public const int IMITATES = RgUnit.IMITATES;
		public const int FLAMES = RgUnit.FLAMES;
		public const int STATIONARY = RgUnit.STATIONARY;

		// the rogue names of the states RgUnit holds under its own names
		public const int SLEEPS = RgUnit.ASLEEP;			// asleep (RgUnit.Setup, WakeUp)
		public const int FULL_HUMAN = RgUnit.NAPPING;		// held asleep for nap_length turns (RgUnit.Sleep, RgFighter.TakeANap)
		public const int ISHASTE = RgUnit.HASTED;			// moves twice a turn (RgUnit.Haste)
		public const int UNIQUE_BEING = RgUnit.ALREADY_MOVED;	// skips its next move
	}
}
