/*
 * Holds up to a fixed number of creatures in a ring of slots linked both ways. Live creatures run
 * from creatureStackPositionFirst along next, empty slots follow them, and AddCreature fills the
 * slot at creatureStackPositionNext. A handle packs the slot index into the low 11 bits and a
 * rolling counter above them, so handles to removed creatures are rejected. Update, Draw,
 * Initialize and Pause all walk the list through the shared cursor creatureStackPositionWork, so
 * these loops must not run inside one another.
 */
using System;

using Microsoft.Xna.Framework;

namespace VelroRa
{
	class CreatureController
	{
	    private struct CreatureStack
    	{
    		public int next;
    		public int prev;
    		public int uid;
    		public CreatureBase obj;
	    }

    	private int maxObject = 1;
    	private int objectCount;
    	private CreatureStack[] creatureStacks;
        private int creatureStackPositionFirst;
        private int creatureStackPositionNext;
		private int creatureStackPositionLast;
    	private int creatureStackPositionWork;
    	private int uid;

    	public CreatureBase GetCreature(int no)
    	{
    		int n = no;
			no &= 2047;
			// A handle is valid only if its slot still holds a creature with exactly that handle.
			// For example, handle 2048 maps to slot 0; after slot 0 is reused as 4096, handle 2048
			// returns null.
			if( no < 0 || no >= maxObject || creatureStacks[no].obj ==null || creatureStacks[no].uid != n)
			{
				return null;
			}
			return creatureStacks[no].obj;
    	}

	    public CreatureController( int maxObj)
    	{
    		maxObject = maxObj;
    		creatureStacks = new CreatureStack[maxObj];
    		Clear();
    	}

        public int Count
        {get{return objectCount;}}
    	
    	public void Update(float dt)
    	{
    		CreatureBase obj = First();
    		while( obj != null)
    		{
    			obj.Update(dt);
    			if( !obj.Active)
    			{
    				// The handle is read before Next() moves the cursor. Removing the creature
    				// after stepping leaves the cursor on its successor, so the walk continues.
    				int uid = creatureStacks[creatureStackPositionWork].uid;
    				obj = Next();
    				RemoveCreature( uid);
    			}
    			else
    			{
    				if( obj.HitGroup != 0)
    				{
    					// Only creatures with a nonzero HitGroup are registered for hit testing
    					// each frame.
    					Game1.instance.stage.SetHitTest(obj);
					}
    				obj = Next();
    			}
			}
		}

    	public void Draw()
    	{
			for( CreatureBase obj=First() ; obj != null ; obj = Next())
    		{
    			obj.Draw();
    		}
    	}

    	private CreatureBase First()
    	{
            creatureStackPositionWork = creatureStackPositionFirst;
            return creatureStacks[creatureStackPositionFirst].obj;
        }

	    private CreatureBase Next()
    	{
    		// The walk ends at the ring's last slot. Callers also stop on the first empty slot,
    		// since First and Next then return null.
    		if( creatureStackPositionWork == this.creatureStackPositionLast)
    		{
    			return null;
    		}
    		creatureStackPositionWork = creatureStacks[creatureStackPositionWork].next;
    		return creatureStacks[creatureStackPositionWork].obj;
    	}

	    public void Clear()
    	{
			for( int a=0 ; a<maxObject ; a++)
    		{
    			if( creatureStacks[a].obj != null)
    			{
    				creatureStacks[a].obj.CreatureControllerUID = 0;
    			}
    			creatureStacks[a].obj = null;
    			// Links the slots into a ring: slot a points to a-1 and a+1, and the ends wrap at
    			// the next line.
    			creatureStacks[a].prev = a-1;
    			creatureStacks[a].next = a+1;
    		}
    		creatureStacks[0].prev = maxObject-1;
    		creatureStacks[maxObject-1].next = 0;

    		creatureStackPositionFirst = 0;
    		creatureStackPositionNext = 0;
			creatureStackPositionLast = maxObject-1;
			
    		uid=0;
    	}

	    public int AddCreature(CreatureBase obj)
    	{
    		// A nonzero CreatureControllerUID marks a creature that is already registered, so 0 is
    		// returned instead of a handle.
    		if( obj.CreatureControllerUID != 0)	//既に生成済み
    		{
    			return 0;
    		}

    		// 保存場所を探す
    		if( creatureStacks[creatureStackPositionNext].obj != null)
    		{
    			return 0;
    		}
    		
    		// 登録する
    		uid += 2048;	// uid-->  位数  iiiiiiiiiiip     pppppppppppp
    		// The counter wraps before slot plus counter can go past int.MaxValue. Slot indices
    		// must fit the 2047 mask, so maxObject is at most 2048.
    		uid %= (2048*(1024*1024-1));
			int setuid = creatureStackPositionNext + uid;

			creatureStacks[creatureStackPositionNext].obj = obj;
    		creatureStacks[creatureStackPositionNext].uid = setuid;

    		creatureStackPositionNext = creatureStacks[creatureStackPositionNext].next;

    		obj.CreatureControllerUID = setuid;
    		objectCount++;
    		return setuid;
    	}

	    public void RemoveCreature(int no)
    	{
    		int n = no;
			no &= 2047;

			if( no < 0 || creatureStacks[no].obj == null || creatureStacks[no].uid != n)
			{
				return;
			}
			
			// Keeps a running walk valid by stepping the cursor back to the previous slot. Next()
			// then reaches the removed slot's old successor.
			if( creatureStackPositionWork == no)
			{
				if( creatureStackPositionWork != creatureStackPositionFirst)
				{
					creatureStackPositionWork = creatureStacks[no].prev;
				}
			}

			// リストからの削除
			if( no == creatureStackPositionFirst)
			{
				creatureStackPositionFirst = creatureStacks[no].next;
			}
			Game1.instance.stage.RemoveHitTest( creatureStacks[no].obj);

			int prev = creatureStacks[no].prev;
			int next = creatureStacks[no].next;
			creatureStacks[no].obj.CreatureControllerUID = 0;
			creatureStacks[no].obj = null;
			// The freed slot is unlinked and moved to the tail after creatureStackPositionLast.
			// This keeps all empty slots after the live ones.
			if( no != creatureStackPositionLast)
			{
				creatureStacks[prev].next = next;
				creatureStacks[next].prev = prev;
			
				creatureStacks[no].prev = creatureStackPositionLast;
				creatureStacks[no].next = creatureStacks[creatureStackPositionLast].next;
				creatureStacks[creatureStackPositionLast].next = no;
				creatureStackPositionLast = no;
				creatureStacks[creatureStacks[no].next].prev = no;
			}
			// An occupied Next slot means the pool was full. The slot just freed becomes the place
			// for the next add.
			if( creatureStacks[creatureStackPositionNext].obj != null)
			{
				creatureStackPositionNext = no;
			}

			objectCount--;
    	}

		public CreatureBase SearchCreature(string name)
		{
			int pos=creatureStackPositionFirst;
			// Walks live creatures only, stopping at the tail or the first empty slot, and returns
			// the first name match.
			while( pos!=creatureStackPositionLast)
			{
				CreatureBase cr = creatureStacks[pos].obj;
				if( cr == null){
					break;
				}
				if( cr.Name == name)
				{
					return cr;
				}
				pos = creatureStacks[pos].next;
			}
			return null;
		}

		public CreatureBase SearchCreature( Vector3 pos, float maxd, ref Matrix rotation, float da, int hitTestMask)
		{
			CreatureBase rt= null;
			// Squared distances avoid a square root. mmd shrinks with each hit, so the nearest
			// match wins. For example, with maxd 10, a creature at distance 6 gives 36 < 100, so
			// it is kept and mmd becomes 36.
			float mmd = maxd * maxd;

			int p = creatureStackPositionFirst;
			while( p != creatureStackPositionLast)
			{
				CreatureBase tcr = creatureStacks[p].obj;
				if( tcr==null){
					break;
				}

				// Candidates must be active, alive, share a bit with hitTestMask, and not be in
				// stealth.
				if( tcr.Active && tcr.Hp >0 && (tcr.HitGroup & hitTestMask) >0 && !tcr.Stealth)
				{
					Vector3 d = tcr.GetPosition() - pos;
					float ld = d.LengthSquared();
					if( ld < mmd)
					{
						// A da of zero or less turns off the angle limit. Otherwise the Z angle of
						// the offset, relative to rotation, must be within ±da.
						if( (da<=0f) || (Math.Abs( Utils.GetVectorAngleZ( d, ref rotation)) < da))
						{
							mmd = ld;
							rt = tcr;
						}
					}
				}
				p = creatureStacks[p].next;
			}
			return rt;
		}

		public void Initialize()
		{
			for( CreatureBase cr=First() ; cr != null ; cr =Next())
			{
				cr.Initialize();
			}
		}

		public void Pause( bool tf)
		{
			for( CreatureBase cr=First() ; cr != null ; cr =Next())
			{
				cr.Pause = tf;
			}
		}
	}
}
