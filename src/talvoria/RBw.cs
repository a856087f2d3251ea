/*
 * A growable list of longs backed by an array that starts with 10 slots and grows by half its
 * length when full, so 10 becomes 15, then 22. count marks the used prefix, and removal shifts
 * later items down.
 */
namespace talvoria
{
    sealed class RBw
    {
        const int InitialCapacity = 10;

        public RBw()
        {
            f();
        }

        //clear
        public void f()
        {
            count=0;
            items=new long[InitialCapacity];
        }
        public int X()
        {
            return count;
        }
        /// <summary>
        /// Callers must keep index below X(); the array length is the only bound enforced here.
        /// </summary>
        public long s(int index)
        {
            return items[index];
        }
        /// <summary>
        /// Copies the other list's whole array, including slots past its count.
        /// </summary>
        public void e(RBw other)
        {
            items=new long[other.items.Length];
            RBH.Y(other.items, 0, items, 0, items.Length);
            count=other.count;
        }
        public void f(long value)
        {
            if (count==items.Length)
            {
                long[] grown=new long[items.Length+items.Length/2];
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
        public void w(int index)
        {
            int size=X();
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
        long[] items;
    }
}
