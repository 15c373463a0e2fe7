/*
 * Holds one entry of the editor's undo stack. undoType stores one of the TYPE_ codes, and
 * position, param and paramBytes carry that operation's data. stackNo gives its place in the list.
 */
using Android.Content;
using Microsoft.Xna.Framework;

namespace VelroRa
{
	//編集で記録するundostack
	public class StageEditUndo : IMyList
	{
		//control
		public const int TYPE_PUTBLOCK = 1;
		public const int TYPE_ERASEBLOCK = 2;
		public const int TYPE_MANYERASEBLOCK = 3;
		public const int TYPE_ERASEFUNCBLOCK = 4;
		public const int TYPE_PAINTBLOCK = 5;
		public const int TYPE_PALETTECHANGE = 6;
		public const int TYPE_ROTATION = 8;
		public const int TYPE_FUNKBLOCKRELATION = 9;
		public const int TYPE_REPLACEBLOCK = 10;
		public const int TYPE_FUNCTONORMAL = 11;
		public const int TYPE_MIRROR = 12;
		public const int TYPE_ERASEHALFBLOCK = 13;
		public const int TYPE_PAINTHALFBLOCK = 14;
		public const int TYPE_SPLITHALFBLOCK = 15;

		private int stackNo_ = 0;
		public int stackNo { get { return stackNo_; } set { stackNo_ = value; } }

		public int undoType;
		public bool continueFlag;
		public int position;
		public byte[] paramBytes;

		/// <summary>
		/// Releases only the byte payload; param keeps its ten values.
		/// </summary>
		public void ClearData()
		{
			paramBytes = null;
		}

		public int[] param = new int[10];
		public StageEditUndo()
		{
		}
	}

}
