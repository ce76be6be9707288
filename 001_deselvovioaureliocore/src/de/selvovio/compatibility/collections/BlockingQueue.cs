/*
 * A collection with blocking-queue operations: offer, poll with a millisecond timeout, take, and
 * new Add and Count members.
 */
using System.Collections.Generic;

namespace de.selvovio.compatibility.collections {
    public interface BlockingQueue<T> : ICollection<T> {
        void offer(T item);
        T poll(long milliseconds);
        new void Add(T item);
        new int Count { get; }
        T take();
    }
}
