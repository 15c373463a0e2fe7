using System;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 閉じるボタン
	//================================================================
	internal class CloseIcon: ActionIcon
	{
		//================================================================
		public CloseIcon(Action action): base("ui/btn_close", 1f, action)
		{
		}
	}
}
