/*
 * Wraps List<T> behind the portable add, membership test, clear and emptiness check; Contains uses
 * the element type's default equality.
 */
using System.Collections.Generic;

namespace Intuit.Spc.Foundations.Portability.Collections
{
    public class SpcfList<T>
    {
        private List<T> mList = new List<T>();

        public void Add(T item)
        {
            mList.Add(item);
        }

        public bool Contains(T item)
        {
            return mList.Contains(item);
        }

        public void Clear()
        {
            mList.Clear();
        }

        public bool IsEmpty()
        {
            return mList.Count == 0;
        }
    }
}
