/*
 * Batches voxel draw requests so that requests for the same model id are drawn together.
 * AddDrawList stores each request in a fixed-size pool and chains it under a head chosen by model
 * id. Ids below 1000 use heads kept in an ascending linked list, and ids 1000 to 1002 use a
 * separate fixed set of heads. Draw walks the sorted heads first and then the separate set.
 * ClearDrawList must run before a new frame is collected, because it empties the heads and rewinds
 * the pool.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace VelroRa
{
	/// <summary>
	/// Drawing voxel controller.
	/// </summary>
	public class DrawVoxelController
	{
		const int HEAD_NUM = 38;
		const int HEAD2_START = 1000;
		const int HEAD2_END = 1003;

		VoxelDrawData[] dataArray;
		VoxelDrawHead[] headArray;
		VoxelDrawHead[] headArray2;
		/// <summary>
		/// Index of the smallest id that has requests this frame; each head's nextHeadNo links to
		/// the next larger id, and -1 ends the list or marks it empty.
		/// </summary>
		int firstHeadNo = -1;
		int maxPtr;

		/// <summary>
		/// Next free slot in dataArray, which is also the number of requests stored this frame.
		/// </summary>
		int dataPtr;

		public DrawVoxelController(int max)
		{
			dataArray = new VoxelDrawData[max];
			headArray = new VoxelDrawHead[HEAD_NUM];
			headArray2 = new VoxelDrawHead[HEAD2_END];
			maxPtr = max;

			for (int i = 0; i < HEAD_NUM; i++)
			{
				headArray[i].first = -1;
				headArray[i].nextHeadNo = -1;
			}
			for (int i = 0; i < HEAD2_END; i++)
			{
				headArray2[i].first = -1;
				headArray2[i].nextHeadNo = -1;
			}
			firstHeadNo = -1;
		}

		/// <summary>
		/// Clears the draw list.
		/// </summary>
		public void ClearDrawList()
		{
			int max = HEAD_NUM;

			// Walks only the heads linked this frame and unlinks each one; now is left stale
			// because first == -1 alone marks a head as empty.
			for (int no = firstHeadNo; no >= 0; )
			{
				headArray[no].first = -1;
				int next = no;

				no = headArray[no].nextHeadNo;
				headArray[next].nextHeadNo = -1;
			}
			firstHeadNo = -1;

			max = HEAD2_END;
			for (int i = HEAD2_START; i < max; i++)
			{
				headArray2[i - HEAD2_START].first = -1;
			}

			dataPtr = 0;
		}

		/// <summary>
		/// Adds to draw list.
		/// </summary>
		/// <param name="world">World.</param>
		/// <param name="model">Model.</param>
		/// <param name="obj">Object.</param>
		public void AddDrawList(Matrix world, IVoxel model, VoxelObjectBase obj)
		{
			// Once the pool is full, any further request this frame is dropped without notice.
			if (dataPtr >= maxPtr)
				return;

			int no = (int)model.id;

			if (no < HEAD2_START)
			{
				if (headArray[no].first == -1)
				{
					headArray[no].first = dataPtr;
					headArray[no].now = dataPtr;

					dataArray[dataPtr].world = world;
					dataArray[dataPtr].obj = obj;
					dataArray[dataPtr].model = model;
					dataArray[dataPtr].next = -1;

					// Keeps the head list ascending, e.g. with 3 -> 7 linked, adding 5 stops at
					// head 3 because its nextHeadNo 7 > 5, giving 3 -> 5 -> 7; adding 2 becomes
					// the new firstHeadNo.
					if ((firstHeadNo == -1) || (firstHeadNo > no))
					{
						headArray[no].nextHeadNo = firstHeadNo;
						firstHeadNo = no;
					}
					else
					{
						for (int next = firstHeadNo; next >= 0; )
						{
							if ((headArray[next].nextHeadNo > no) || (headArray[next].nextHeadNo == -1))
							{
								headArray[no].nextHeadNo = headArray[next].nextHeadNo;
								headArray[next].nextHeadNo = no;
								next = -1;
							}
							else
								next = headArray[next].nextHeadNo;
						}
					}
				}
				else
				{
					// Appends after the tail stored in now, so items for one id are drawn in call
					// order without walking the chain.
					dataArray[headArray[no].now].next = dataPtr;
					headArray[no].now = dataPtr;
					dataArray[dataPtr].world = world;
					dataArray[dataPtr].obj = obj;
					dataArray[dataPtr].model = model;
					dataArray[dataPtr].next = -1;
				}
			}
			else
			{
				// Maps ids 1000, 1001 and 1002 to slots 0, 1 and 2.
				no -= HEAD2_START;
				if (headArray2[no].first == -1)
				{
					headArray2[no].first = dataPtr;
					headArray2[no].now = dataPtr;

					dataArray[dataPtr].world = world;
					dataArray[dataPtr].obj = obj;
					dataArray[dataPtr].model = model;
					dataArray[dataPtr].next = -1;
				}
				else
				{
					dataArray[headArray2[no].now].next = dataPtr;
					headArray2[no].now = dataPtr;

					dataArray[dataPtr].world = world;
					dataArray[dataPtr].obj = obj;
					dataArray[dataPtr].model = model;
					dataArray[dataPtr].next = -1;
				}
			}

			dataPtr++;
		}

		/// <summary>
		/// Draw voxel list.
		/// </summary>
		/// <param name="effect">Effect.</param>
		public void Draw(EffectTechnique effect = null)
		{
			int max = HEAD_NUM;

			for (int i = firstHeadNo; i >= 0; )
			{
				bool isFirst = false;

				for (int no = headArray[i].first; no != -1; )
				{
					if (isFirst == false)
						dataArray[no].model.PreDraw();

					// PreDraw runs before the first item of each id and again after any Draw that
					// returned false.
					isFirst = dataArray[no].model.Draw(dataArray[no].world, dataArray[no].obj, effect);

					no = dataArray[no].next;
				}
				i = headArray[i].nextHeadNo;
			}

			max = HEAD2_END;
			for (int i = HEAD2_START; i < max; i++)
			{
				if (headArray2[i - HEAD2_START].first != -1)
				{
					int no = headArray2[i - HEAD2_START].first;
					// The separate set gets one PreDraw per id, and PostDraw after its last item.
					dataArray[no].model.PreDraw();

					for (;no != -1; )
					{
						dataArray[no].model.Draw(dataArray[no].world, dataArray[no].obj, effect);
						if (dataArray[no].next == -1)
							dataArray[no].model.PostDraw();

						no = dataArray[no].next;
					}
				}
			}
		}
	}
}
