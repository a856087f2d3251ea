/*
 * A growable list of ints backed by an array that starts with 10 slots and grows by half its
 * length when full, so 10 becomes 15, then 22. count marks the used prefix, and removal shifts
 * later items down.
 */
namespace talvoria
{
    sealed class RBN
    {
        const int InitialCapacity = 10;

        public RBN()
        {
            U();
        }

        //clear
        public void U()
        {
            count=0;
            items=new int[InitialCapacity];
        }

        public int T()
        {
            return count;
        }
        /// <summary>
        /// Callers must keep index below T(); the array length is the only bound enforced here.
        /// </summary>
        public int U(int index)
        {
            return items[index];
        }
        /// <summary>
        /// Copies the other list's whole array, including slots past its count.
        /// </summary>
        public void T(RBN other)
        {
            items=new int[other.items.Length];
            RBH.Y(other.items, 0, items, 0, items.Length);
            count=other.count;
        }
        public void p(int value)
        {
            if (count==items.Length)
            {
                int[] grown=new int[items.Length+items.Length/2];
                RBH.Y(items, 0, grown, 0, items.Length);
                items=grown;
            }
            items[count]=value;
            count++;
        }
        /// <summary>
        /// Out-of-range indexes are ignored. Removing the last item only lowers count, because
        /// nothing needs shifting.
        /// </summary>
        public void v(int index)
        {
            int size=T();
            if (index<0||index>=size)
            {
                return;
            }
            if (index<size-1)
            {
                int from=index+1;
                int length=size-from;
                RBH.Y(items, from, items, index, length);
            }
            count--;
        }

        int count;
        int[] items;
    }
}
