/*
 * Builds and holds one node of a binary space partition over a rectangle. TrySplit cuts a leaf
 * into two child rectangles, across its longer side or at random when it is near square.
 * CreateRooms then walks the tree children first: it places one random room inside each leaf and
 * joins the two subtrees of every split node with L-shaped corridors, which are stored on that
 * parent. FindRoom supplies the corridor endpoints by descending to the first leaf room it finds.
 * All nodes draw from the FastRandom given to their parent, so the order of calls shapes the
 * result.
 */
using System.Collections.Generic;
using ni.utils.math;
using UnityEngine;

namespace App
{
    /// <summary>
    /// Node of the binary space partitioning tree of a dungeon.
    /// </summary>
    public class BspNode
    {
        /// <summary>
        /// Shared by every tree and only ever incremented, so ids stay unique within the process
        /// and keep growing across trees.
        /// </summary>
        private static int _idGenerator;
        private BspNode myLeft;
        private BspNode myRight;
        private readonly UnityEngine.Rect myRect;
        private readonly int myId;
        private readonly List<UnityEngine.Rect> myCorridors = new List<UnityEngine.Rect>();
        private FastRandom myRandom;
        /// <summary>
        /// An x of -1 marks "no room"; interior nodes keep it, and FindRoom skips any result with
        /// that x.
        /// </summary>
        private UnityEngine.Rect myRoom = new UnityEngine.Rect(-1f, -1f, 0f, 0f);

        public BspNode(FastRandom random, UnityEngine.Rect rect)
        {
            myRect = rect;
            myId = _idGenerator;
            _idGenerator++;
            myRandom = random;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<UnityEngine.Rect> Corridors()
        {
            return myCorridors;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public BspNode Left()
        {
            return myLeft;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public BspNode Right()
        {
            return myRight;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Rect Bounds()
        {
            return myRect;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Rect Room()
        {
            return myRoom;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Id()
        {
            return myId;
        }

        public bool IsLeaf()
        {
            return myLeft == null && myRight == null;
        }

        /// <summary>
        /// Returns false for an interior node or one too small to halve; otherwise it gives the
        /// node exactly two children.
        /// </summary>
        public bool TrySplit(int minSize, int maxSize)
        {
            bool horizontal;
            if (!IsLeaf())
            {
                return false;
            }
            // A 50×30 rect gives 1.67 against 0.6, so the width is cut (horizontal = false); a
            // 30×30 rect gives 1 and 1, so a coin flip decides.
            float widthRatio = myRect.width / myRect.height;
            float heightRatio = myRect.height / myRect.width;
            if (widthRatio > heightRatio && widthRatio >= 1.25)
            {
                horizontal = false;
            }
            else if (widthRatio < heightRatio && heightRatio >= 1.25)
            {
                horizontal = true;
            }
            else
            {
                horizontal = myRandom.randomNormal(0, 100) > 50;
            }
            // The shorter side is checked whatever the chosen axis: with minSize 6, a 20×11 rect
            // fails (5.5 < 6) even though its width could be halved. The random draw above has
            // already been consumed.
            if (Mathf.Min(myRect.height, myRect.width) / 2f < (float)minSize)
            {
                return false;
            }
            if (horizontal)
            {
                // The cut is drawn between minSize and height − minSize from the top; the two
                // children tile the parent with no gap or overlap.
                int split = myRandom.randomNormal(minSize, (int)(myRect.height - (float)minSize));
                myLeft = new BspNode(myRandom, new UnityEngine.Rect(myRect.x, myRect.y, myRect.width, split));
                myRight = new BspNode(myRandom, new UnityEngine.Rect(myRect.x, myRect.y + (float)split, myRect.width, myRect.height - (float)split));
            }
            else
            {
                int split = myRandom.randomNormal(minSize, (int)(myRect.width - (float)minSize));
                myLeft = new BspNode(myRandom, new UnityEngine.Rect(myRect.x, myRect.y, split, myRect.height));
                myRight = new BspNode(myRandom, new UnityEngine.Rect(myRect.x + (float)split, myRect.y, myRect.width - (float)split, myRect.height));
            }
            return true;
        }

        /// <summary>
        /// Children come first so their rooms exist before ConnectRooms looks them up through
        /// FindRoom.
        /// </summary>
        public void CreateRooms()
        {
            if (myLeft != null)
            {
                myLeft.CreateRooms();
            }
            if (myRight != null)
            {
                myRight.CreateRooms();
            }
            if (myLeft != null && myRight != null)
            {
                ConnectRooms(myLeft, myRight);
            }
            if (IsLeaf())
            {
                // For a 20×12 leaf, the width is drawn from 10 to 18 and the height from 6 to 10.
                // The offsets start at 1 so the room sits inside the leaf with a margin.
                int roomWidth = myRandom.randomNormal((int)myRect.width / 2, (int)myRect.width - 2);
                int roomHeight = myRandom.randomNormal((int)myRect.height / 2, (int)myRect.height - 2);
                int offsetX = myRandom.randomNormal(1, (int)myRect.width - roomWidth - 1);
                int offsetY = myRandom.randomNormal(1, (int)myRect.height - roomHeight - 1);
                // The offsets are relative to the leaf, so its origin is added to give world
                // coordinates.
                myRoom = new UnityEngine.Rect(myRect.x + (float)offsetX, myRect.y + (float)offsetY, roomWidth, roomHeight);
            }
        }

        /// <summary>
        /// Connects rooms of two subtrees with corridors.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public void ConnectRooms(BspNode left, BspNode right)
        {
            // Each subtree is represented by its first room, reached by going left first.
            UnityEngine.Rect roomA = left.FindRoom();
            UnityEngine.Rect roomB = right.FindRoom();
            // The endpoint is kept one cell in from each edge of the room.
            UnityEngine.Vector2 pointA = new UnityEngine.Vector2((float)myRandom.randomNormal((int)roomA.x + 1, (int)(roomA.xMax) - 1), (float)myRandom.randomNormal((int)roomA.y + 1, (int)(roomA.yMax) - 1));
            UnityEngine.Vector2 pointB = new UnityEngine.Vector2((float)myRandom.randomNormal((int)roomB.x + 1, (int)(roomB.xMax) - 1), (float)myRandom.randomNormal((int)roomB.y + 1, (int)(roomB.yMax) - 1));
            // After the swap pointA is the leftmost point, so every horizontal leg runs rightward
            // from pointA.x.
            if (pointA.x > pointB.x) {
                UnityEngine.Vector2 vector = pointA;
                pointA = pointB;
                pointB = vector;
            }
            // dx is now zero or negative; dy can have either sign.
            int dx = (int)(pointA.x - pointB.x);
            int dy = (int)(pointA.y - pointB.y);

            if (dx != 0)
            {
                if (myRandom.randomNormal(0, 100) > 50) {
                    // |dx| + 1 includes both end cells: for A(3,5) and B(9,2), dx = −6 and the
                    // width of 7 covers x 3 to 9.
                    myCorridors.Add(new UnityEngine.Rect(pointA.x, pointA.y, Mathf.Abs(dx) + 1, 1f));
                    if (dy < 0) {
                        myCorridors.Add(new UnityEngine.Rect(pointB.x, pointA.y, 1f, Mathf.Abs(dy)));
                    }
                    else {
                        // With dy ≥ 0, B lies at or above A.y. A negative height makes the Rect
                        // extend from A.y back toward B.y; in the example, dy = 3 gives
                        // Rect(9,5,1,−3).
                        myCorridors.Add(new UnityEngine.Rect(pointB.x, pointA.y, 1f, -Mathf.Abs(dy)));
                    }
                }
                else {
                    // This branch draws the vertical leg at A's column and then the horizontal leg
                    // at B's row.
                    if (dy < 0) {
                        myCorridors.Add(new UnityEngine.Rect(pointA.x, pointA.y, 1f, Mathf.Abs(dy)));
                    }
                    else {
                        myCorridors.Add(new UnityEngine.Rect(pointA.x, pointB.y, 1f, Mathf.Abs(dy)));
                    }
                    myCorridors.Add(new UnityEngine.Rect(pointA.x, pointB.y, Mathf.Abs(dx) + 1, 1f));
                }
            }
            else
            {
                // Both points share a column, so one vertical segment starting at the smaller y is
                // enough.
                if (dy < 0) {
                    myCorridors.Add(new UnityEngine.Rect((int)pointA.x, (int)pointA.y, 1f, Mathf.Abs(dy)));
                }
                else {
                    myCorridors.Add(new UnityEngine.Rect((int)pointB.x, (int)pointB.y, 1f, Mathf.Abs(dy)));
                }
            }
        }

        /// <summary>
        /// Returns the room of the first leaf found depth-first, left before right. If neither
        /// subtree yields a room whose x is not −1, it returns a default Rect.
        /// </summary>
        public UnityEngine.Rect FindRoom()
        {
            if (IsLeaf())
            {
                return myRoom;
            }
            if (myLeft != null)
            {
                UnityEngine.Rect leftRoom = myLeft.FindRoom();
                if (leftRoom.x != -1f)
                {
                    return leftRoom;
                }
            }
            if (myRight != null)
            {
                UnityEngine.Rect rightRoom = myRight.FindRoom();
                if (rightRoom.x != -1f)
                {
                    return rightRoom;
                }
            }
            return default(UnityEngine.Rect);
        }
    }
}
