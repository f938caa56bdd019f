/*
 * Buckets pathing graph nodes into a coarse grid of voxels, each sized for about 10 by 10 spots,
 * so nodes can be looked up by area. addSpots walks the spots tree from its maximum node using
 * Next. It adds each SpotNode to the graph and files the resulting node in its home voxel, plus
 * any other voxel reached by the corners of a square one spot diameter around it. Voxels are
 * created lazily on first lookup and are kept both in a key map and in a creation-ordered list.
 */
namespace ni.game.spots
{
	using System;
	using System.Collections.Generic;
    using ni.algo.graph;
    using Collections;
    using UnityEngine;

    /// <summary>
    /// Keeps the graph nodes in insertion order for iteration, and a set of their SpotNodes for
    /// membership tests.
    /// </summary>
    public class SpotVoxel
    {
        public long myKey;

        private readonly List<Node<SpotNode>> mySpots = new List<Node<SpotNode>>();
        private readonly HashSet<SpotNode> mySpotNodes = new HashSet<SpotNode>();

        public SpotVoxel(long key)
        {
            myKey = key;
        }

        public bool hasSpot(SpotNode spotNode)
        {
            return mySpotNodes.Contains(spotNode);
        }

        public void addNode(Node<SpotNode> node)
        {
            mySpots.Add(node);
            mySpotNodes.Add(node.getValue());
        }

        public List<Node<SpotNode>> getSpots()
        {
            return mySpots;
        }
    }

    public class SpotVoxelManager
    {
        private readonly HashMap<long, SpotVoxel> myMap;

        private readonly List<SpotVoxel> myVoxels;

        private readonly float mySpotDiameter;

        private readonly float myClipX;
        private readonly float myClipY;
        
        private const long myHighKey =  1000;

        public SpotVoxelManager(int spotCountX, int spotCountY, float fieldWidth, float fieldHeight)
        {
            float numberOfSpotsInVoxelSide = 10; // voxel contains square 10x10 spots
            
            mySpotDiameter = 0.17999999f;
            
            // Voxel width is the field width divided by the number of voxels across. For example,
            // 200 spots across a field 36 wide gives 20 voxels, each 1.8 wide.
            myClipX = fieldWidth / (spotCountX / numberOfSpotsInVoxelSide);
            myClipY = fieldHeight / (spotCountY / numberOfSpotsInVoxelSide);

            // Only a capacity hint; the map and list grow as voxels are created.
            int voxelCount = (int) ((spotCountX / numberOfSpotsInVoxelSide) * (spotCountY / numberOfSpotsInVoxelSide));
            
            myMap = new HashMap<long, SpotVoxel>(voxelCount);
            
            myVoxels = new List<SpotVoxel>(voxelCount);
        }

        /// <summary>
        /// The key is 1000 times the row plus the column. For example, with clip sizes of 1.8, the
        /// point (5.0, 4.0) gives column 2 and row 2, so key 2002. Keys stay distinct only while
        /// there are fewer than 1000 columns, and the cast truncates toward zero, so small negative
        /// coordinates fall into column or row 0.
        /// </summary>
        public long getVoxelKey(float posX, float posY)
        {
            long i = (long)(posX / myClipX);
            long j = (long)(posY / myClipY);

            return myHighKey * j + i;
        }

        public SpotVoxel getSpotVoxel(float posX, float posY)
        {
            return getSpotVoxel(getVoxelKey(posX, posY));
        }
        
        /// <summary>
        /// A missing key yields null from the map. A new voxel is then registered in both the map
        /// and the list, so getVoxels sees it.
        /// </summary>
        private SpotVoxel getSpotVoxel(long key)
        {
            SpotVoxel spotVoxel = myMap[key];

            if (spotVoxel == null)
            {
                spotVoxel = new SpotVoxel(key);
                myVoxels.Add(spotVoxel);
                myMap.Put(key, spotVoxel);
            }

            return spotVoxel;
        }

        /// <summary>
        /// Adds the node only when the corner point lies in a voxel other than the node's home
        /// voxel.
        /// </summary>
        public void testRimVoxel(float x, float y, long key, Node<SpotNode> addNode)
        {
            long otherKey = getVoxelKey(x, y);
            if (otherKey != key)    // point is in another voxel
            {
                getSpotVoxel(otherKey).addNode(addNode);
            }
        }

        public void addSpots(Graph<SpotNode> graph, ObjectRedBlackTree spots)
        {
            var next = spots.MaxNode();
            while (next != null)
            {
                var spotNode = (SpotNode) next.Key;
                
                var pos = spotNode.Position;
                long key = getVoxelKey(pos.x, pos.y);
                var spotVoxel = getSpotVoxel(key);

                var node = graph.addNode(spotNode);
                spotNode.myGraphNode = node;
                // Copies the spot's Enabled flag at insertion time; later changes to
                // SpotNode.Enabled are not seen here.
                node.Enabled = spotNode.Enabled;
                
                spotVoxel.addNode(node);

                // Corners one spot diameter out let a node near a voxel edge also appear in up to
                // four other voxels, so searches within one voxel still reach neighbours across
                // the edge.
                float minX = pos.x - mySpotDiameter;
                float minY = pos.y - mySpotDiameter;
                float maxX = pos.x + mySpotDiameter;
                float maxY = pos.y + mySpotDiameter;
                testRimVoxel(minX, minY, key, node);
                testRimVoxel(minX, maxY, key, node);
                testRimVoxel(maxX, minY, key, node);
                testRimVoxel(maxX, maxY, key, node);
                
                next = spots.Next(next);
            }
        }
        
        public IReadOnlyList<SpotVoxel> getVoxels()
        {
            return myVoxels;
        }
    }
}
