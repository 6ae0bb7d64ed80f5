using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAREN.Extensions
{
    public static class General
    {
        /// <summary>
        /// Groups the adjacent elements of a sequence according to a specified
        /// key selector function and compares the keys by using the default equality comparer.
        /// </summary>
        /// <typeparam name="TSource">
        /// The type of the elements of <paramref name="source"/>.
        /// </typeparam>
        /// <typeparam name="TKey">
        /// The type of the key returned by <paramref name="keySelector"/>.
        /// </typeparam>
        /// <param name="source">An IEnumerable whose adjacent elements to group.</param>
        /// <param name="keySelector">
        /// A function to extract the key for each element.
        /// </param>
        /// <returns>
        /// A sequence of groups of adjacent elements from <paramref name="source"/>,
        /// according to a specified key selector function. The default equality
        /// comparer is used to compare keys.
        /// </returns>
        ///<remarks>
        /// <para>
        /// This operator uses deferred execution and streams its results -- a group
        /// is only formed when an element has been read that either starts a new
        /// group or terminates the group in-progress.
        /// </para>
        /// <para>
        /// A group's key is determined only once and never re-evaluated. If an element
        /// has been read for the purposes of evaluating the key of a group, this element
        /// will not appear in the output if it is not added to the group.
        /// </para>
        /// </remarks>
        public static IEnumerable<IGrouping<TKey, TSource>>
            ChunkBy<TSource, TKey>(
               this IEnumerable<TSource> source,
               Func<TSource, TKey> keySelector)
        {
            return source.ChunkBy(keySelector,
                                  EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Groups the adjacent elements of a sequence according to a specified
        /// key selector function and compares the keys by using a specified comparer.
        /// </summary>
        /// <typeparam name="TSource">
        /// The type of the elements of <paramref name="source"/>.
        /// </typeparam>
        /// <typeparam name="TKey">
        /// The type of the key returned by <paramref name="keySelector"/>.
        /// </typeparam>
        /// <param name="source">An IEnumerable whose adjacent elements to group.</param>
        /// <param name="keySelector">
        /// A function to extract the key for each element.
        /// </param>
        /// <param name="comparer">
        /// An IEqualityComparer to compare keys with.
        /// </param>
        /// <returns>
        /// A sequence of groups of adjacent elements from <paramref name="source"/>,
        /// according to a specified key selector function.
        /// </returns>
        ///<remarks>
        /// <para>
        /// This operator uses deferred execution and streams its results -- a group
        /// is only formed when an element has been read that either starts a new
        /// group or terminates the group in-progress.
        /// </para>
        /// <para>
        /// A group's key is determined only once and never re-evaluated. If an element
        /// has been read for the purposes of evaluating the key of a group, this element
        /// will not appear in the output if it is not added to the group.
        /// </para>
        /// </remarks>
        public static IEnumerable<IGrouping<TKey, TSource>>
            ChunkBy<TSource, TKey>(
               this IEnumerable<TSource> source,
               Func<TSource, TKey> keySelector,
               IEqualityComparer<TKey> comparer)
        {
            // The single source enumerator is shared by every chunk, so chunks must be consumed in
            // order.
            using var enumerator = source.GetEnumerator();
            if (!enumerator.MoveNext())
                yield break;

            Chunk<TKey, TSource> current;

            do
            {
                // The key is taken from the chunk's first element and never recomputed; later
                // elements join while the comparer says their key equals it.
                var key = keySelector(enumerator.Current);
                current =
                    new Chunk<TKey, TSource>(key, enumerator, value =>
                        comparer.Equals(key, keySelector(value))
                    );
                yield return current;
            // current.CopyAllChunkElements() returns true if the underlying enumerator
            // reaches its end, false otherwise. This is necessary because a) Chunk's
            // enumerator will only enumerate a single chunk instead of the entire
            // source and b) because not reading all elements from a chunk means the
            // next chunk (group) cannot be started.
            } while (!current.CopyAllChunkElements());
        }

        /// <summary>
        /// A lazily filled group backed by a linked list; elements are pulled from the shared
        /// enumerator only when needed and then cached.
        /// </summary>
        class Chunk<TKey, TSource> : IGrouping<TKey, TSource>
        {
            // Stores the internal list of items in the chunk
            private class ChunkItem
            {
                public readonly TSource Value;
                public ChunkItem Next;
                public ChunkItem(TSource value) { Value = value; }
            }
            readonly TKey key;
            System.Collections.Generic.IEnumerator<TSource> enumerator;
            Func<TSource, bool> predicate;
            readonly ChunkItem head;
            ChunkItem tail;
            internal bool isLastSourceElement;

            public Chunk(TKey key,
                         System.Collections.Generic.IEnumerator<TSource> enumerator,
                         Func<TSource, bool> predicate)
            {
                this.key = key;
                this.enumerator = enumerator;
                this.predicate = predicate;

                // The current element already belongs to this chunk, so it seeds the list.
                head = new ChunkItem(enumerator.Current);
                tail = head;
                m_Lock = new object();
            }

            /// <summary>
            /// Copies all the elements of this chunk to the internal array.
            /// </summary>
            /// <returns>
            /// True if the source enumerator has reached the end; false otherwise.
            /// </returns>
            internal bool CopyAllChunkElements()
            {
                // Drains the rest of this chunk so the shared enumerator sits on the first element
                // of the next chunk.
                while (true)
                    lock (m_Lock)
                    {
                        if (DoneCopyingChunk)
                            return isLastSourceElement;
                        CopyNextChunkElement();
                    }
            }

            object m_Lock;
            bool DoneCopyingChunk
            {
                // Tail becomes null once the terminating element has been seen, marking the chunk
                // complete.
                get { return tail == null; }
            }

            /// <summary>
            /// Evaluates the predicate to determine if the next element
            /// of the source belongs to this chunk. If yes, add it to
            /// the internal array; otherwise free enumeration resources
            /// and release references.
            /// </summary>
            void CopyNextChunkElement()
            {
                // Advances the shared enumerator; an element that fails the predicate stays as
                // Current for the next chunk to start from.
                isLastSourceElement = !enumerator.MoveNext();

                if (isLastSourceElement ||
                    !predicate(enumerator.Current))
                {
                    // Dropping the references marks this chunk finished and prevents it from
                    // advancing the enumerator again.
                    enumerator = null;
                    predicate = null;
                }
                else
                    tail.Next = new ChunkItem(enumerator.Current);

                // After a terminating element tail.Next is null, so tail becomes null and the
                // chunk is done.
                tail = tail.Next;
            }

            public TKey Key
            {
                get { return key; }
            }

            public System.Collections.Generic.IEnumerator<TSource> GetEnumerator()
            {
                var current = head;
                while (current != null)
                {
                    yield return current.Value;
                    // Check to see if enumerator needs to be accessed
                    // If so, make sure only one thread at a time
                    lock (m_Lock)
                    {
                        // Only the reader at the end of the cached list pulls a new element;
                        // earlier readers just follow the cache.
                        if (current == tail)
                            CopyNextChunkElement();
                    }
                    current = current.Next;
                }
            }

            System.Collections.IEnumerator
                System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
