/*
 * Fixed-size pool of objects created up front, linked into a circular doubly linked list held in
 * an array. The run from First up to the Next cursor holds objects in use, and the slots after it
 * are free. GetObject hands out the slot at the Next cursor and advances it. RemoveObject unlinks
 * a slot, clears its object and relinks it after Last, so freed slots are reused later. First and
 * Next walk the in-use run with one shared work cursor, so only one traversal can run at a time.
 */
#region インクルード
#endregion

/// <summary>
/// MyListヘルパー
/// </summary>
namespace VelroRa
{
    /// <summary>
    /// 出力オブジェクトをGeneric指定することで、複数種の要素を持ったオブジェクトスタックを生成できる
    /// </summary>
    /// <typeparam name="outputObj">出力オブジェクトを指定</typeparam>

    public class MyList<outputObj> where outputObj : class, IMyList, new()
    {
        /// <summary>
        /// オブジェクトスタック
        /// </summary>
        private struct ObjectStack
        {
            public int next;
            public int prev;
            public outputObj obj;
        }


        /// <summary>
        ///  ObjectStack[]を作る
        ///  全体の数が決まってないといけない
        /// </summary>
        private ObjectStack[] objectStack;

        /// <summary>
        /// objectStackPositionNext marks the next free slot, objectStackPositionLast the most
        /// recently freed slot, and objectStackPositionWork the iteration cursor.
        /// </summary>
        private int objectCount=0;
        private int objectStackPositionFirst = 0;
        private int objectStackPositionNext = 0;
        private int objectStackPositionLast = 0;
        private int objectStackPositionWork = 0;
       

        int maxObject = 1;

        #region プロパティ
        /// <summary>
        /// Objectの個数を返す
        /// </summary>
        public int Count
        {
            get
            {
                return objectCount;
            }
        }
        #endregion

        #region コンストラクタ
        public MyList(int maxObj)
        {
            maxObject = maxObj;
            objectStack= new ObjectStack[maxObj];
            InitObjectStack();
        }        
        #endregion

        #region パブリッグメソッド群

        /// <summary>
        /// 参照用　リストの先頭を返す
        /// </summary>
        /// <returns></returns>
        public outputObj First()
        {
            objectStackPositionWork = objectStackPositionFirst;
            if (objectCount == 0) return null;
            return objectStack[objectStackPositionFirst].obj;
        }

        /// <summary>
        /// 参照用　次の要素を返す null で最後
        /// </summary>
        /// <returns></returns>
        public outputObj Next()
        {
            // The walk ends when the following slot is the first free one.
            if (objectStack[objectStackPositionWork].next == objectStackPositionNext)
            {
                return null;
            }
            objectStackPositionWork = objectStack[objectStackPositionWork].next;
            return objectStack[objectStackPositionWork].obj;
        }

        /// <summary>
        /// 参照用　最後を返す
        /// </summary>
        /// <returns></returns>
        public outputObj Last()
        {
            outputObj obj = First();
            outputObj lastobj=obj;

            while(obj!=null)
            {
                lastobj=obj;                
                obj = Next();
            }
            return lastobj;
        }

        public outputObj GetByNo(int stno)
        {
            // Indexes the raw slot array, so it returns the slot's object whether or not that
            // object is currently handed out.
            if (stno >= 0 && stno < maxObject) return objectStack[stno].obj;

            return null;
        }
        
        /// <summary>
        /// ObjectStackを初期化する
        /// </summary>
        public void InitObjectStack()
        {
            // Creates a new object for every slot and tags it with its index as stackNo, which
            // RemoveObject uses to find the slot. Capacity must be at least 1.
            for (int i = 0; i < maxObject; i++)
            {
                objectStack[i].obj = new outputObj();
                objectStack[i].obj.stackNo = i;
                objectStack[i].prev = i - 1; //前は自分から１減らした数
                objectStack[i].next = i + 1; //次は自分から１増やした数
            }
            objectStack[0].prev = maxObject - 1;            //最初の要素の前は　最大数
            objectStack[maxObject - 1].next = 0;            //最後の要素の次は　先頭の要素

            objectStackPositionFirst = 0;    //最初はここ
            objectStackPositionNext = 0;     //ここにとりこんでくよー
            objectStackPositionLast = maxObject - 1;     //最後はここ                                                
            objectCount = 0;
        }

        /// <summary>
        /// ObjectStackからObjectを取得する
        /// </summary>
        /// <returns>各Object型</returns>
        public bool GetObject(out outputObj obj)
        {
            //オブジェクトがもう無い
            if (objectStack[objectStackPositionNext].next == objectStackPositionLast)
            {
                obj = default(outputObj);

                return false;
            }


            obj = objectStack[objectStackPositionNext].obj;
            //参照先を変更する
            objectStackPositionNext = objectStack[objectStackPositionNext].next;

            objectCount++;

            return true;
        }

        /// <summary>
        /// ObjectStackからObjectを削除する
        /// </summary>
        /// <param name="obj">各Object型</param>
        public void RemoveObject(outputObj obj)
        {
            if(obj.stackNo<0)
            {
                //すでにオブジェクトは消されている
                return;
            }            
            // If the object being removed is the current iteration position, the cursor steps back
            // to its predecessor, so the next call to Next continues with the removed node's
            // successor.
            if (objectStackPositionWork == obj.stackNo&&objectStackPositionWork != objectStackPositionFirst)
            {
                objectStackPositionWork = objectStack[obj.stackNo].prev;
            }
            if (obj.stackNo == objectStackPositionFirst)
			{
				objectStackPositionFirst = objectStack[obj.stackNo].next;
			}
            int prev = objectStack[obj.stackNo].prev;
            int next = objectStack[obj.stackNo].next;
            obj.ClearData();
            objectStack[prev].next = next;                                          //前の要素が次の要素を参照します
            objectStack[next].prev = prev;                                          //次の要素が前の要素をしこします

            // Example with capacity 4, objects 0 and 1 in use and Last = 3: removing 0 gives the
            // ring 1, 2, 3, 0, with First = 1 and Last = 0.
            objectStack[obj.stackNo].prev = objectStackPositionLast;                //前の要素は　最後
            objectStack[obj.stackNo].next = objectStack[objectStackPositionLast].next;    //最後の要素の次にあった次はこいつの次になりました
            objectStack[objectStackPositionLast].next = obj.stackNo;                      //最後の参照した次の要素はこいつになりました
            objectStackPositionLast = obj.stackNo;                                        //コイツが仕事を終えたスタックの要素はこいつが      
            objectStack[objectStack[obj.stackNo].next].prev = obj.stackNo;          //最後の要素の次にあった次はこいつの次になりました
            objectCount--;

 
        }
        #endregion
    }
}
