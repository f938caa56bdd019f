/*
 * Tests a sorted tree, a ranked set and an int sorter through their public calls. Two helpers
 * build a tree by repeated Insert and read it back as a list, walking from MaxNode along Next
 * until Next gives null. Each test then compares that list, or a single lookup, with keys worked
 * out by hand. Every test builds its own collections, so no state is shared between tests.
 */
using System.Collections.Generic;
using Collections;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// ObjectRedBlackTree, the sorted tree that the job processor keeps its queue in: an in-order
    /// walk from MaxNode (the smallest key, despite the name) along Next, and the nearest-key
    /// lookups FindCeiling (the key, else the greatest key below it) and FindFloor (the key, else
    /// the smallest key above it). RankedSet's ends follow its ranks. RadixSorter, in the same file,
    /// sorts ints in place.
    /// </summary>
    public class CollectionsTests
    {
        /// <summary>
        /// Lists keys in the order the walk visits them; the cast to int holds only because every
        /// tree here is built by treeOf from ints.
        /// </summary>
        private static List<int> walk(ObjectRedBlackTree tree)
        {
            List<int> keys = new List<int>();
            for (TreeNode node = tree.MaxNode(); node != null; node = tree.Next(node))
            {
                keys.Add((int)node.Key);
            }
            return keys;
        }

        /// <summary>
        /// Inserts keys in the given order, duplicates included, so each test can choose the insert
        /// order it checks.
        /// </summary>
        private static ObjectRedBlackTree treeOf(params int[] keys)
        {
            ObjectRedBlackTree tree = new ObjectRedBlackTree();
            foreach (int key in keys)
            {
                tree.Insert(key);
            }
            return tree;
        }

        [Fact]
        public void KeysComeOutInOrderWhateverTheInsertOrder()
        {
            List<int> inserted = new List<int>();
            for (int i = 0; i < 200; i++)
            {
                // Because 73 and 200 share no factor, i * 73 mod 200 hits each of 0 to 199 exactly
                // once, in a scattered order: 0, 73, 146, 19, 92, and so on.
                inserted.Add((i * 73) % 200);
            }
            ObjectRedBlackTree tree = treeOf(inserted.ToArray());

            List<int> expected = new List<int>(inserted);
            expected.Sort();
            Assert.Equal(200, tree.Count);
            Assert.Equal(expected, walk(tree));
            // MaxKey gives the smallest key and MinKey the largest, matching MaxNode as the start
            // of the ascending walk.
            Assert.Equal(0, tree.MaxKey());
            Assert.Equal(199, tree.MinKey());
        }

        [Fact]
        public void RemovingKeysKeepsTheRestInOrder()
        {
            ObjectRedBlackTree tree = treeOf(50, 20, 80, 10, 30, 70, 90, 60, 40);
            // Two keys go by value and one through the node Find returns; nine keys less three
            // leave six.
            tree.Remove(20);
            tree.Remove(50);
            tree.RemoveNode(tree.Find(90));

            Assert.Equal(new List<int> { 10, 30, 40, 60, 70, 80 }, walk(tree));
            Assert.Equal(6, tree.Count);
            Assert.Null(tree.Find(50));
        }

        [Fact]
        public void EqualKeysAreAllKept()
        {
            ObjectRedBlackTree tree = treeOf(5, 3, 5, 5, 1);
            Assert.Equal(new List<int> { 1, 3, 5, 5, 5 }, walk(tree));
        }

        [Fact]
        public void CeilingGivesTheKeyOrTheGreatestBelowIt()
        {
            ObjectRedBlackTree tree = treeOf(10, 20, 30, 40);

            Assert.Equal(20, tree.FindCeiling(20).Key);
            // 25 is absent, so the lookup falls to 20, the greatest key below it; 5 lies below
            // every key, so nothing is found.
            Assert.Equal(20, tree.FindCeiling(25).Key);
            Assert.Equal(40, tree.FindCeiling(1000).Key);
            Assert.Null(tree.FindCeiling(5));
            Assert.Null(new ObjectRedBlackTree().FindCeiling(5));
        }

        [Fact]
        public void FloorGivesTheKeyOrTheSmallestAboveIt()
        {
            ObjectRedBlackTree tree = treeOf(10, 20, 30, 40);

            Assert.Equal(30, tree.FindFloor(30, null).Key);
            // 25 is absent, so the lookup rises to 30; 41 lies above every key, so the result is
            // null.
            Assert.Equal(30, tree.FindFloor(25, null).Key);
            Assert.Equal(10, tree.FindFloor(-7, null).Key);
            Assert.Null(tree.FindFloor(41, null));
            Assert.Null(new ObjectRedBlackTree().FindFloor(5, null));
        }

        [Fact]
        public void RankedSetEndsAreItsFirstAndLastKeys()
        {
            RankedSet set = new RankedSet();
            foreach (int key in new[] { 40, 10, 30, 50, 20 })
            {
                set.Add(key);
            }

            Assert.Equal(10, set.MinKey());
            // KeyAt counts ranks from 0, so rank 0 and rank Count - 1 must match the set's two
            // ends.
            Assert.Equal(set.KeyAt(0), set.MinKey());
            Assert.Equal(50, set.MaxKey());
            Assert.Equal(set.KeyAt(set.Count - 1), set.MaxKey());
            Assert.Equal(10, set.MinNode().Key);
            Assert.Equal(50, set.MaxNode().Key);
        }

        [Fact]
        public void RadixSortPutsNegativeNumbersBeforeTheOthers()
        {
            // Values on both sides of zero and beyond 16 bits check that negatives come first and
            // that large magnitudes are ordered correctly.
            int[] values = { 300, -1, 7, -70000, 0, 65536, -2 };
            RadixSorter.SortInts(values);
            Assert.Equal(new[] { -70000, -2, -1, 0, 7, 300, 65536 }, values);
        }
    }
}
