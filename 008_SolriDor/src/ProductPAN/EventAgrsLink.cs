/*
 * Builds a circular ring of reusable event-argument nodes of the derived type, each one reset
 * through SetEmpty when it is constructed.
 */
using System;

namespace SolriDor.ProductPAN
{
    public abstract class EventAgrsLink<E> : EventArgs where E : EventAgrsLink<E>, new()
    {
        public volatile E Next;
        public volatile bool IsEmpty;
        public int linkIndex = 0;

        /// <summary>
        /// A new node starts as a ring of one whose Next is itself.
        /// </summary>
        public EventAgrsLink()
        {
            Next = (E)this;
            SetEmpty();
        }

        public void AllocateLinks(int capacity)
        {
            AllocateLinks((E)this, capacity);
        }

        /// <summary>
        /// Splices capacity new nodes between lastLink and its old successor, numbering them on
        /// from lastLink; e.g. a lone node 0 given 3 becomes 0→1→2→3→0, and zero or less means 100.
        /// </summary>
        public void AllocateLinks(E lastLink, int capacity)
        {
            if (capacity <= 0)
            {
                capacity = 100;
            }
            var head = lastLink.Next;
            for (var count = 0; count < capacity; count++)
            {
                lastLink.Next = new E();
                lastLink.Next.linkIndex = lastLink.linkIndex + 1;
                lastLink = lastLink.Next;
            }
            lastLink.Next = head;
        }

        public abstract void SetEmpty();
    }
}
