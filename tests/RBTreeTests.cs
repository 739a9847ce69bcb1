/*
 * Checks RBTree<T> against SortedSet<int>, used as a reference model, through a seeded random run
 * of inserts and deletes. The order, count and height bound are checked along the way. A second
 * test shows that inserting a key equal to one already stored keeps the first object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Extension_Indexer.Tests
{
    public class RBTreeTests
    {
        /// <summary>
        /// Ordered by name alone, so two keys can be equal and still be told apart by tag.
        /// </summary>
        private class NamedKey : IComparable<NamedKey>
        {
            public string name;
            public int tag;

            public int CompareTo(NamedKey other)
            {
                // Only name is compared, so keys with different tags are still equal.
                return name.CompareTo(other.name);
            }
        }

        [Fact]
        public void keysStayInOrderAndCountedThroughInsertsAndDeletes()
        {
            RBTree<int> tree = new RBTree<int>(false);
            SortedSet<int> expected = new SortedSet<int>();
            // The fixed seed makes every run repeat the same 20000 steps.
            Random random = new Random(1234);

            for (int step = 0; step < 20000; step++)
            {
                // Keys range from 0 to 499, so repeated inserts and deletes of absent keys are
                // common. About one step in three is a delete.
                int key = random.Next(500);
                if (random.Next(3) == 0)
                {
                    // delete must report whether the key was present, just as SortedSet.Remove
                    // does.
                    Assert.Equal(expected.Remove(key), tree.delete(key));
                }
                else
                {
                    expected.Add(key);
                    Assert.Equal(key, tree.insert(key));
                }

                // Checks the full order and height every 100 steps, including step 0.
                if (step % 100 == 0)
                {
                    Assert.Equal(expected.ToArray(), tree.visitInorder());
                    // A red-black tree of n keys is never higher than 2 log2(n + 1).
                    Assert.True(tree.getHeight() <= 2 * Math.Log(expected.Count + 1, 2));
                }
            }

            Assert.Equal(expected.Count, tree.countKeys());
            Assert.Equal(expected.ToArray(), tree.visitInorder());
        }

        [Fact]
        public void insertWithoutDuplicatesReturnsTheStoredKey()
        {
            RBTree<NamedKey> tree = new RBTree<NamedKey>(false);
            NamedKey stored = new NamedKey { name = "a", tag = 1 };
            tree.insert(stored);

            // The new key equals the stored one by name, so insert returns the first object (tag
            // 1) and the count stays at 1.
            Assert.Same(stored, tree.insert(new NamedKey { name = "a", tag = 2 }));
            Assert.Equal(1, tree.countKeys());
        }
    }
}
