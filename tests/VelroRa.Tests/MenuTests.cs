/*
 * Builds icon panes, selectors and toggle icons inside host.Do and checks where Align places them
 * and what a hit test does. Contain and Contains report whether a point falls on an icon, and on a
 * hit they also run its action or toggle its selection, so each hit assertion acts as a tap. A
 * deactivated pane claims no point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa;
using VelroRa.Menu;
using Xunit;

namespace VelroRa.Tests
{
	[Collection("Game")]
	public class MenuTests
	{
		readonly GameHost host;

		public MenuTests(GameHost host)
		{
			this.host = host;
		}

		[Fact]
		public void PaneLinesItsIconsUpInItsCornerAndTheirTapsRunTheirActions()
		{
			host.Do(() =>
			{
				var util = Game1.instance.util;
				int tapped = 0;
				var pane = new IconPane(ALIGN.BOTTOM_RIGHT);
				var first = new ActionIcon("ui/btn_target_change", 1f, () => tapped++);
				var second = new ActionIcon("ui/btn_pause");
				pane.Add(first);
				pane.Add(second);
				pane.Align();

				// Bottom-right alignment sets the window's right and bottom edges one margin in
				// from the screen's edges, and the icons line up in one row in the order they were
				// added.
				Rectangle r = pane.GetWindowRect();
				Assert.Equal((int)util.screenWidthPX - (int)util.marginPX, r.Right);
				Assert.Equal((int)util.screenHeightPX - (int)util.marginPX, r.Bottom);
				Assert.True(r.Contains(new Rectangle(first.X, first.Y, first.Width, first.Height)));
				Assert.True(second.X >= first.X + first.Width);
				Assert.Equal(first.Y, second.Y);

				// This hit runs first's action, so tapped becomes 1; second has no action.
				Assert.True(pane.Contain(Screen.Center(first)));
				Assert.Equal(1, tapped);
				Assert.True(pane.Contain(Screen.Center(second)));
				Assert.False(pane.Contain(new Vector2(r.X + 1, r.Y + 1)));//no background: the gap is not the pane's
				Assert.False(pane.Contain(new Vector2(r.X - 1, r.Y)));
				// After deactivation the pane does not claim the point or run the action, so
				// tapped stays at 1.
				pane.Activate(false);
				Assert.False(pane.Contain(Screen.Center(first)));
				Assert.Equal(1, tapped);
			});
		}

		[Fact]
		public void PaneAttachedAtTheTopLeftSitsUnderTheOtherAndTakesTapsOnItsBackground()
		{
			host.Do(() =>
			{
				var under = new IconPane(ALIGN.TOP_LEFT);
				under.Add(new ActionIcon("ui/btn_play"));
				under.Align();
				var pane = new IconPane(ALIGN.TOP_LEFT, true);
				pane.Add(new ActionIcon("ui/btn_pause"));
				// Align(under) places this pane below the given pane, at the same left margin.
				pane.Align(under);

				Rectangle r = pane.GetWindowRect();
				Assert.Equal((int)Game1.instance.util.marginPX, r.X);
				Assert.True(r.Y > under.GetWindowRect().Bottom);
				Assert.True(pane.Contain(new Vector2(r.X + 1, r.Y + 1)));
			});
		}

		[Fact]
		public void TappedToggleIconIsSelectedWithItsIndexAndTheOtherOneIsNot()
		{
			host.Do(() =>
			{
				Texture2D back = Utils.ContentLoad<Texture2D>("EditMenu/iconselected");
				int pen = 0;
				var selector = new IconSelector(ALIGN.BOTTOM_LEFT, true);
				// The first argument is the index passed to the callback when this icon is picked.
				var down = new ToggleIcon(-1, "EditMenu/btn_down", back, 1f, n => pen = n);
				var up = new ToggleIcon(1, "EditMenu/btn_up", back, 1f, n => pen = n);
				selector.Add(down);
				selector.Add(up);
				selector.Align();

				Assert.True(selector.Contain(Screen.Center(down)));
				Assert.Equal(-1, pen);
				Assert.True(down.Selected);
				Assert.False(up.Selected);
				// Picking up deselects down, because the selector keeps one icon selected at a
				// time.
				Assert.True(selector.Contain(Screen.Center(up)));
				Assert.Equal(1, pen);
				Assert.False(down.Selected);
				Assert.True(up.Selected);
			});
		}

		[Fact]
		public void ToggleIconOnItsOwnSwitchesOnAndOff()
		{
			host.Do(() =>
			{
				var icon = new ToggleIcon(3, "EditMenu/et_paint", Utils.ContentLoad<Texture2D>("EditMenu/iconselected"));
				icon.SetPosition(10, 10);

				// With no selector, each hit flips Selected. The point (9, 9) lies outside the
				// icon placed at (10, 10), so it leaves Selected unchanged.
				Assert.True(icon.Contains(Screen.Center(icon)));
				Assert.True(icon.Selected);
				Assert.True(icon.Contains(Screen.Center(icon)));
				Assert.False(icon.Selected);
				Assert.False(icon.Contains(new Vector2(9, 9)));
				Assert.False(icon.Selected);
			});
		}
	}
}
