using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The battle field's rules (J14): the side with no unit left loses; the team chosen in TeamMenu
	// (written to the game's Preference) is kept for the battle and the next start.
	[Collection("Game")]
	public class BattleFieldTests
	{
		readonly GameHost host;

		public BattleFieldTests(GameHost host)
		{
			this.host = host;
		}

		[Fact]
		public void SideWithNoUnitLeftLoses()
		{
			Assert.Equal(1, StageBattleField.Judge(new[] { 0, 3 }, new[] { 0, 0 }, false));
			Assert.Equal(0, StageBattleField.Judge(new[] { 1, 0 }, new[] { -8000, -1000 }, false));//whatever it lost before
			Assert.Equal(StageBattleField.DRAW, StageBattleField.Judge(new[] { 0, 0 }, new[] { 0, 0 }, false));
			Assert.Equal(-1, StageBattleField.Judge(new[] { 2, 1 }, new[] { -1000, 0 }, false));
			Assert.Equal(1, StageBattleField.Judge(new[] { 2, 1 }, new[] { -2000, -1000 }, true));//time up: fewer losses wins
		}

		[Fact]
		public void ChosenTeamIsKeptInPreference()
		{
			host.Do(() =>
			{
				Preference preference = Game1.instance.preference;
				preference.SetTeam(2, new[] { 0, 3, -1, -1, -1 });
				preference.SetSelectedTeam(2);
				preference.SaveData();

				var next = new Preference();
				Assert.Equal(2, next.GetSelectedTeam());
				Assert.Equal(new[] { 0, 3, -1, -1, -1 }, next.GetTeam(next.GetSelectedTeam()));
			});
		}
	}
}
