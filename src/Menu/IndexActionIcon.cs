/*
 * An ActionIcon that holds a fixed index and, on a hit, passes it to an IndexAction callback. Its
 * Action property hides the base one, so base.Contains first runs the base's parameterless
 * callback, which this constructor leaves null, and then this class calls its own callback with
 * the index.
 */
using System;
using Microsoft.Xna.Framework;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 汎用性は？　はがきのアクションアイコン
	//================================================================
	internal class IndexActionIcon: ActionIcon
	{
		int index;
		public IndexAction Action { get; set; }

		//================================================================
		public IndexActionIcon(int index, string image, float scale = 1f, IndexAction action = null): base(image, scale)
		{
			this.index = index;
			Action = action;
		}

		//================================================================
		public override bool Contains(Vector2 pos)
		{
			if(base.Contains(pos))
			{
				if (Action != null) { Action(index); }
				return true;
			}
			return false;
		}
	}
}
