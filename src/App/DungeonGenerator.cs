using Animation2;
using ni.utils.math;
using UnityEngine;

namespace App
{
    /// <summary>
    /// Generates dungeon layouts by binary space partitioning.
    /// </summary>
    public class DungeonGenerator
    {
        private readonly int myWidth;
        private readonly int myHeight;
        private readonly int myMinRoomSize;
        private readonly int myMaxRoomSize;
        private BspNode myRootBspTree;
        private readonly FastRandom myRandom;

        /// <summary>
        /// Main constructor of this Bsp-generator.
        /// </summary>
        /// <param name="seed">Random seed for repeatable results.</param>
        /// <param name="width">Generation width.</param>
        /// <param name="height">Generation height.</param>
        /// <param name="minRoomSize">Minimum dungeon room size. Must be positive.</param>
        /// <param name="maxRoomSize">Maximum dungeon room size. Must be positive.</param>
        /// <exception cref="T:Animation2.GameDataException" />
        public DungeonGenerator(int seed, int width, int height, int minRoomSize, int maxRoomSize)
        {
            if (width <= 0)
            {
                throw new GameDataException("width must be positive");
            }
            if (height <= 0)
            {
                throw new GameDataException("height must be positive");
            }
            if (minRoomSize <= 0)
            {
                throw new GameDataException("minRoomSize must be positive");
            }
            if (maxRoomSize <= 0)
            {
                throw new GameDataException("maxRoomSize must be positive");
            }
            if (minRoomSize > maxRoomSize)
            {
                throw new GameDataException("minRoomSize must be less or equal to maxRoomSize");
            }
            myWidth = width;
            myHeight = height;
            myMinRoomSize = minRoomSize;
            myMaxRoomSize = maxRoomSize;
            myRandom = new FastRandom();
            myRandom.setSeed(seed);
        }

        /// <summary>
        /// Generates Bsp-tree corresponding to constructor parameters.
        /// </summary>
        /// <returns></returns>
        public BspNode Generate()
        {
            // A new tree is built on every call, and it continues the same random stream, so
            // repeated calls give different layouts.
            myRootBspTree = new BspNode(myRandom, new Rect(0f, 0f, myWidth, myHeight));
            Split(myRootBspTree);
            myRootBspTree.CreateRooms();
            return myRootBspTree;
        }

        /// <summary>
        /// Splits the node recursively at random.
        /// </summary>
        /// <param name="node"> node </param>
        private void Split(BspNode node)
        {
            if (node.IsLeaf() && (
                node.Bounds().width > myMaxRoomSize ||
                node.Bounds().height > myMaxRoomSize ||
                myRandom.randomNormal(0, 100) > 25
            ) &&
            node.TrySplit(myMinRoomSize, myMaxRoomSize))
            {
                Split(node.Left());
                Split(node.Right());
            }
        }
    }
}
