/*
 * Holds two sentinel-based red-black trees and two sorting helpers. ObjectRedBlackTree orders
 * TreeNode objects using an optional IComparer or else the keys' own IComparable. RankedSet orders
 * RankNode objects by IComparable and keeps a subtree size in each node, so rank and index queries
 * follow one root-to-leaf path. In both trees one self-linked sentinel stands in for every empty
 * child and for the root's parent, and most public lookups turn it into null. Inserts link a leaf,
 * then recolor and rotate upward; removals unlink a node with at most one child, then rebalance
 * from the child moved into its place.
 */
namespace Collections;

/// <summary>
/// Ordered tree of object keys. Insert accepts duplicate keys, while TryInsert returns the existing
/// node instead of adding an equal key.
/// </summary>
public class ObjectRedBlackTree
{
    /// <summary>
    /// Points at the sentinel, not null, when the tree is empty, so every loop can stop on the
    /// sentinel.
    /// </summary>
    private TreeNode _root;
    /// <summary>
    /// Kept in step by Insert, TryInsert and RemoveNode; MinKey, MaxKey and their node forms test
    /// it for emptiness.
    /// </summary>
    private int _count;
    /// <summary>
    /// When null, Compare falls back to casting the first key to IComparable.
    /// </summary>
    readonly System.Collections.IComparer _comparer;
    /// <summary>
    /// All three links of a new node point at the sentinel, so it starts as a detached leaf.
    /// </summary>
    TreeNode CreateNode(object key)
    {
        return new TreeNode(key, _null);
    }

    void OnNodeRemoved(TreeNode node)
    {
    }

    /// <summary>
    /// Sentinel shared by every node as its empty child and by the root as its parent. Its default
    /// color 0 makes empty leaves count as black in the fixups, which treat 1 as red and 0 as
    /// black.
    /// </summary>
    internal readonly TreeNode _null = TreeNode.CreateSentinel();

    public ObjectRedBlackTree()
    {
        _null = TreeNode.CreateSentinel();
        _null._key = "sentinel";
        // Self-links mean reading _left, _right or _parent through a leaf yields the sentinel
        // again, never null.
        _null._left = _null;
        _null._right = _null;
        _null._parent = _null;
        _root = _null;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the sentinel and empty root exist before the
    /// comparer is stored.
    /// </summary>
    public ObjectRedBlackTree(System.Collections.IComparer comparer) : this()
    {
        _comparer = comparer;
    }

    /// <summary>
    /// Only drops the root and count; nodes handed out earlier keep their links to each other.
    /// </summary>
    public void Clear()
    {
        _count = 0;
        _root = _null;
    }

    public int Count
    {
        get { return _count; }
    }

    /// <summary>
    /// Plain binary search that returns the first equal node met on the path from the root, or null
    /// when no key compares equal.
    /// </summary>
    public TreeNode Find(object key)
    {
        for (var node = _root; node != _null;)
        {
            var result = Compare(key, node._key);
            if (result == 0)
            {
                return node;
            }
            else
            {
                node = result < 0 ? node._left : node._right;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns an exact match if one exists, otherwise the node with the greatest key below key, or
    /// null. With keys 10, 20, 30: key 20 gives 20, key 25 gives 20, key 5 gives null.
    /// </summary>
    public TreeNode FindCeiling(object key)
    {
        if (_root == _null)
        {
            return null;
        }

        var node = _root;
        TreeNode lower = _null;
        TreeNode match = null;
        while (node != _null)
        {
            var result = Compare(key, node._key);
            if (result == 0)
            {
                match = node;
            }

            // An equal key still moves left, so among duplicates on the path the deepest, leftmost
            // equal node is kept in match.
            if (result <= 0)
            {
                node = node._left;
            }
            else
            {
                lower = node;
                node = node._right;
            }
        }

        if (match != null)
        {
            return match;
        }

        if (lower == _null)
        {
            return null;
        }

        return lower;
    }

    /// <summary>
    /// Returns the node with the greatest key strictly below key, or null. With keys 10, 20, 30,
    /// key 20 gives 10 and key 10 gives null.
    /// </summary>
    public TreeNode FindUpperBound(object key)
    {
        if (_root == _null)
        {
            return null;
        }

        var node = _root;
        TreeNode lower = _null;
        while (node != _null)
        {
            if (Compare(key, node._key) > 0)
            {
                lower = node;
                node = node._right;
            }
            else
            {
                node = node._left;
            }
        }

        if (lower == _null)
        {
            return null;
        }

        return lower;
    }

    /// <summary>
    /// Returns an exact match, otherwise the node with the smallest key above key, or null. With
    /// keys 10, 20, 30: key 25 gives 30 and key 35 gives null.
    /// </summary>
    public TreeNode FindFloor(object key, object bound)
    {
        if (_root == _null)
        {
            return null;
        }

        var node = _root;
        TreeNode higher = _null;
        while (node != _null)
        {
            var result = Compare(key, node._key);
            if (result == 0)
            {
                return node;
            }

            if (result > 0)
            {
                node = node._right;
            }
            else
            {
                higher = node;
                node = node._left;
            }
        }

        if (higher == _null)
        {
            return null;
        }

        return higher;
    }

    /// <summary>
    /// A null node, such as a Find miss, or an empty tree makes this a no-op.
    /// </summary>
    public void RemoveNode(TreeNode node)
    {
        if (node == null || _count == 0)
        {
            return;
        }

        OnNodeRemoved(node);
        _count--;
        var target = node;
        TreeNode spliced;
        // A node with two children is not unlinked itself. Its successor, the leftmost node of its
        // right subtree, has no left child, so that node is spliced out instead.
        if (target._left == _null || target._right == _null)
        {
            spliced = target;
        }
        else
        {
            spliced = FindSuccessor(target);
        }

        TreeNode child;
        if (spliced._left != _null)
        {
            child = spliced._left;
        }
        else
        {
            child = spliced._right;
        }

        // The child may be the sentinel. Its parent is set anyway so FixAfterRemove can climb from
        // it.
        child._parent = spliced._parent;
        if (spliced._parent == _null)
        {
            _root = child;
        }
        else if (spliced == spliced._parent._left)
        {
            spliced._parent._left = child;
        }
        else
        {
            spliced._parent._right = child;
        }

        // The successor's key moves into the passed node, which stays in the tree. A caller still
        // holding the successor object holds a node that is no longer linked.
        if (spliced != target)
        {
            target._key = spliced._key;
        }

        // Unlinking a red node leaves every black height unchanged, so only a black spliced node
        // needs rebalancing.
        if (spliced._color == 0)
        {
            FixAfterRemove(child);
        }
    }

    /// <summary>
    /// An absent key makes Find return null, so nothing is removed.
    /// </summary>
    public void Remove(System.IComparable key)
    {
        RemoveNode(Find(key));
    }

    public void RemoveKey(object key)
    {
        RemoveNode(Find(key));
    }

    public object MinKey()
    {
        if (_count == 0)
        {
            return null;
        }

        return Rightmost(_root)._key;
    }

    /// <summary>
    /// Maps the sentinel to null for callers.
    /// </summary>
    public TreeNode GetRoot()
    {
        if (_root == _null)
        {
            return null;
        }

        return _root;
    }

    public TreeNode MinNode()
    {
        if (_count == 0)
        {
            return null;
        }

        return Rightmost(_root);
    }

    public object MaxKey()
    {
        if (_count == 0)
        {
            return null;
        }

        return Leftmost(_root)._key;
    }

    public TreeNode MaxNode()
    {
        if (_count == 0)
        {
            return null;
        }

        return Leftmost(_root);
    }

    /// <summary>
    /// Duplicates are allowed. InsertNode sends equal keys right, so a later duplicate sorts after
    /// earlier ones. The count grows only after rebalancing.
    /// </summary>
    public void Insert(object key)
    {
        var node = CreateNode(key);
        InsertNode(node);
        FixAfterInsert(node);
        _count++;
    }

    public void SetPair(object first, object second)
    {
    }

    /// <summary>
    /// The node carries an extra black. The loop pushes it up or resolves it until it reaches the
    /// root or a red node.
    /// </summary>
    void FixAfterRemove(TreeNode node)
    {
        while (node != _root && node._color == 0)
        {
            TreeNode sibling;
            if (node == node._parent._left)
            {
                sibling = node._parent._right;
                // Red sibling: recolor and rotate so the new sibling is black, which the cases
                // below need.
                if (sibling._color == 1)
                {
                    sibling._color = 0;
                    node._parent._color = 1;
                    RotateLeft(node._parent);
                    sibling = node._parent._right;
                }

                // Both nephews black: make the sibling red and move the extra black up to the
                // parent.
                if (sibling._left._color == 0 && (sibling._right._color == 0))
                {
                    sibling._color = 1;
                    node = node._parent;
                }
                else if (sibling._right._color == 0)
                {
                    // Far nephew black, near nephew red: rotate the sibling so the far nephew
                    // becomes red. The next pass then takes the final case.
                    sibling._left._color = 0;
                    sibling._color = 1;
                    RotateRight(sibling);
                    sibling = node._parent._right;
                }
                else
                {
                    // Far nephew red: one rotation at the parent, with recoloring, removes the
                    // extra black for good.
                    sibling._color = node._parent._color;
                    node._parent._color = 0;
                    sibling._right._color = 0;
                    RotateLeft(node._parent);
                    // Setting node to the root ends the loop.
                    node = _root;
                }
            }
            else
            {
                // Mirror of the branch above with left and right swapped.
                sibling = node._parent._left;
                if (sibling._color == 1)
                {
                    sibling._color = 0;
                    node._parent._color = 1;
                    RotateRight(node._parent);
                    sibling = node._parent._left;
                }

                if (sibling._right._color == 0 && (sibling._left._color == 0))
                {
                    sibling._color = 1;
                    node = node._parent;
                }
                else if (sibling._left._color == 0)
                {
                    sibling._right._color = 0;
                    sibling._color = 1;
                    RotateLeft(sibling);
                    sibling = node._parent._left;
                }
                else
                {
                    sibling._color = node._parent._color;
                    node._parent._color = 0;
                    sibling._left._color = 0;
                    RotateRight(node._parent);
                    node = _root;
                }
            }
        }

        // A red node that absorbs the extra black, or the root, ends up black.
        node._color = 0;
    }

    /// <summary>
    /// Returns null on an empty tree whatever node is passed; otherwise follows right links to the
    /// end.
    /// </summary>
    TreeNode Rightmost(TreeNode node)
    {
        if (_root == _null)
        {
            return null;
        }

        while (node._right != _null)
        {
            node = node._right;
        }

        return node;
    }

    TreeNode Leftmost(TreeNode node)
    {
        if (_root == _null)
        {
            return null;
        }

        while (node._left != _null)
        {
            node = node._left;
        }

        return node;
    }

    /// <summary>
    /// Maps the sentinel returned after the last node to null.
    /// </summary>
    public TreeNode Next(TreeNode node)
    {
        var successor = FindSuccessor(node);
        if (successor != _null)
        {
            return successor;
        }

        return null;
    }

    public TreeNode Previous(TreeNode node)
    {
        var predecessor = PredecessorOf(node);
        if (predecessor != _null)
        {
            return predecessor;
        }

        return null;
    }

    /// <summary>
    /// Uses the rightmost node of the left subtree when one exists; otherwise climbs until it
    /// arrives from a right child. Returns the sentinel when node is first.
    /// </summary>
    TreeNode PredecessorOf(TreeNode node)
    {
        if (node._left != _null)
        {
            return Rightmost(node._left);
        }

        var parent = node._parent;
        while (parent != _null && node == parent._left)
        {
            node = parent;
            parent = parent._parent;
        }

        return parent;
    }

    /// <summary>
    /// Public, but returns the sentinel rather than null when node is last. Next wraps it for
    /// callers. With keys 10, 20, 30, the successor of 20 is 30 and the successor of 30 is the
    /// sentinel.
    /// </summary>
    public TreeNode FindSuccessor(TreeNode node)
    {
        if (node._right != _null)
        {
            return Leftmost(node._right);
        }

        var parent = node._parent;
        while (parent != _null && node == parent._right)
        {
            node = parent;
            parent = parent._parent;
        }

        return parent;
    }

    /// <summary>
    /// Returns true with the existing node when an equal key is found, and changes nothing. Returns
    /// false after linking and rebalancing a new node.
    /// </summary>
    public bool TryInsert(object key, out TreeNode node)
    {
        var current = _root;
        var parent = _null;
        while (current != _null)
        {
            parent = current;
            var result = Compare(key, current._key);
            if (result < 0)
            {
                current = current._left;
            }
            else if (result > 0)
            {
                current = current._right;
            }
            else
            {
                node = current;
                return true;
            }
        }

        _count++;
        node = CreateNode(key);
        node._parent = parent;
        // On an empty tree the node becomes the root; FixAfterInsert then paints it black.
        if (parent == _null)
        {
            _root = node;
            FixAfterInsert(node);
            return false;
        }

        // The second compare against the last visited node picks which side the new leaf goes on.
        if (Compare(key, parent._key) < 0)
        {
            parent._left = node;
        }
        else
        {
            parent._right = node;
        }

        FixAfterInsert(node);
        return false;
    }

    /// <summary>
    /// Plain binary-search-tree insert with no coloring; FixAfterInsert must follow to restore the
    /// red-black rules.
    /// </summary>
    void InsertNode(TreeNode node)
    {
        var current = _root;
        var parent = _null;
        var key = node._key;
        while (current != _null)
        {
            parent = current;
            if (Compare(key, current._key) < 0)
            {
                current = current._left;
            }
            else
            {
                current = current._right;
            }
        }

        node._parent = parent;
        if (parent == _null)
        {
            _root = node;
            return;
        }

        if (Compare(key, parent._key) < 0)
        {
            parent._left = node;
            return;
        }

        parent._right = node;
    }

    /// <summary>
    /// The new node is painted red. The loop runs while its parent is also red, which breaks the
    /// no-red-child-of-red rule.
    /// </summary>
    void FixAfterInsert(TreeNode node)
    {
        node._color = 1;
        while (node != _root && node._parent._color == 1)
        {
            var parent = node._parent;
            var grandparent = parent._parent;
            if (parent == grandparent._left)
            {
                var uncle = grandparent._right;
                // Red uncle: push the red up two levels by recoloring, then continue from the
                // grandparent.
                if (uncle._color == 1)
                {
                    parent._color = 0;
                    uncle._color = 0;
                    grandparent._color = 1;
                    node = grandparent;
                }
                else if (node == parent._right)
                {
                    // Inner child: rotate at the parent to make it an outer child, then the next
                    // pass takes the outer case.
                    node = parent;
                    RotateLeft(node);
                }
                else
                {
                    // Outer child: recolor and rotate at the grandparent. The new subtree top is
                    // black, so the loop ends.
                    parent._color = 0;
                    grandparent._color = 1;
                    RotateRight(grandparent);
                }
            }
            else
            {
                var uncle = grandparent._left;
                if (uncle._color == 1)
                {
                    parent._color = 0;
                    uncle._color = 0;
                    grandparent._color = 1;
                    node = grandparent;
                }
                else if (node == parent._left)
                {
                    node = parent;
                    RotateRight(node);
                }
                else
                {
                    parent._color = 0;
                    grandparent._color = 1;
                    RotateLeft(grandparent);
                }
            }
        }

        // The recolor case can leave the root red; the root is reset to black.
        _root._color = 0;
    }

    /// <summary>
    /// Lifts the right child into node's place. Its left subtree becomes node's right subtree.
    /// Needs node._right to be a real node.
    /// </summary>
    void RotateLeft(TreeNode node)
    {
        TreeNode pivot = node._right;
        node._right = pivot._left;
        // Only a real node gets its parent updated; the sentinel's links are not touched here.
        if (pivot._left != _null)
        {
            pivot._left._parent = node;
        }

        // The pivot takes node's place under node's old parent, or becomes the root.
        pivot._parent = node._parent;
        TreeNode parent = node._parent;
        if (parent == _null)
        {
            _root = pivot;
        }
        else if (node == parent._left)
        {
            parent._left = pivot;
        }
        else
        {
            parent._right = pivot;
        }

        pivot._left = node;
        node._parent = pivot;
    }

    /// <summary>
    /// Mirror of RotateLeft: lifts the left child, and its right subtree becomes node's left.
    /// </summary>
    void RotateRight(TreeNode node)
    {
        var pivot = node._left;
        node._left = pivot._right;
        if (pivot._right != _null)
        {
            pivot._right._parent = node;
        }

        pivot._parent = node._parent;
        var parent = node._parent;
        if (parent == _null)
        {
            _root = pivot;
        }
        else if (node == parent._right)
        {
            parent._right = pivot;
        }
        else
        {
            parent._left = pivot;
        }

        pivot._right = node;
        node._parent = pivot;
    }

    /// <summary>
    /// Pre-order walk, parent before left and right, by recursion as deep as the tree. Does nothing
    /// on an empty tree or a null visitor.
    /// </summary>
    public void VisitAll(INodeVisitor visitor)
    {
        if (_root == _null || visitor == null)
        {
            return;
        }

        VisitAll(visitor, _root);
    }

    void VisitAll(INodeVisitor visitor, TreeNode node)
    {
        visitor.Handle(node);
        if (node._left != _null)
        {
            VisitAll(visitor, node._left);
        }

        if (node._right != _null)
        {
            VisitAll(visitor, node._right);
        }
    }

    public void ReleaseAll()
    {
        ReleaseSubtree(_root);
    }

    void ReleaseSubtree(TreeNode node)
    {
    }

    /// <summary>
    /// A comparer set at construction takes precedence. Otherwise any exception from the cast or
    /// from CompareTo is rethrown as NotImplementedException naming the first key's type.
    /// </summary>
    int Compare(object first, object second)
    {
        if (_comparer != null)
        {
            return _comparer.Compare(first, second);
        }

        try
        {
            return ((System.IComparable)first).CompareTo(second);
        }
        catch (System.Exception)
        {
            throw new System.NotImplementedException(first.GetType() + " must implement IComparable");
        }
    }
}

/// <summary>
/// Node for RankedSet carrying a key, a color and the size of its subtree.
/// </summary>
public class RankNode
{
    internal RankNode _left, _right, _parent;
    internal byte _color;
    internal System.IComparable _key;
    /// <summary>
    /// Number of nodes in this subtree including this one. The sentinel holds 0, so a leaf's
    /// left._size + 1 is 1.
    /// </summary>
    internal int _size;
    public System.IComparable Key
    {
        get { return _key; }
        set { _key = value; }
    }

    internal static RankNode CreateSentinel()
    {
        return new RankNode();
    }

    /// <summary>
    /// Builds the self-linked sentinel with size 0.
    /// </summary>
    RankNode()
    {
        _size = 0;
        _parent = this;
        _left = this;
        _right = this;
    }

    /// <summary>
    /// New leaves start with size 1 and all links on the given sentinel.
    /// </summary>
    internal RankNode(System.IComparable key, RankNode sentinel)
    {
        _key = key;
        _size = 1;
        _parent = sentinel;
        _left = sentinel;
        _right = sentinel;
    }

    public void ReadKey()
    {
        _ = _key;
    }

    /// <summary>
    /// Joins key, color and size with spaces, giving for example "42 1 1"; returns an empty string
    /// for a null key.
    /// </summary>
    public string Describe()
    {
        if (_key == null)
        {
            return string.Empty;
        }

        return _key + " " + _color.ToString() + " " + _size.ToString();
    }
}

public class RankedRange
{
    private int _count = 0;
    internal RankedRange(RankedSet rankedSet, System.IComparable start, System.IComparable end)
    {
        var node = rankedSet.FindNode(start);
        rankedSet.RankOfNode(node);
    }

    public int Count
    {
        get { return _count; }
    }
}

/// <summary>
/// Red-black tree of IComparable keys with subtree sizes, giving rank and index lookups in one
/// descent. Keys compare through their own CompareTo, so a key passed in must not be null.
/// </summary>
public class RankedSet
{
    private RankNode _root = null;
    private int _count = 0;
    readonly RankNode _null;
    public RankedSet()
    {
        _null = RankNode.CreateSentinel();
        _null = RankNode.CreateSentinel();
        _null._key = "sentinel";
        // Zero size on the sentinel lets size formulas treat empty children as holding no nodes.
        _null._size = 0;
        _null._left = _null;
        _null._right = _null;
        _null._parent = _null;
        _root = _null;
    }

    public int Count
    {
        get { return _count; }
    }

    /// <summary>
    /// Returns the first equal node on the search path, or null when absent.
    /// </summary>
    public RankNode FindNode(System.IComparable key)
    {
        for (var node = _root; node != _null;)
        {
            var result = key.CompareTo(node._key);
            if (result == 0)
            {
                return node;
            }
            else
            {
                node = result < 0 ? node._left : node._right;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the zero-based rank of a found key, otherwise the bitwise complement of its
    /// insertion index. With keys 10, 20, 30: key 20 gives 1, key 25 gives -3 (insert at 2), key 35
    /// gives -4 (insert at 3).
    /// </summary>
    public int IndexOfKey(System.IComparable key)
    {
        if (_root == _null)
        {
            return -1;
        }

        RankNode node = null;
        var result = Locate(key, out node);
        // Result 1 means key lies just after the returned node, so the insertion index is rank+1
        // and -(rank+1)-1 is -rank-2. Result -1 means key lies just before it, giving -rank-1.
        if (result == 0)
        {
            return RankOfKey(node._key);
        }
        else if (result == 1)
        {
            return -RankOfKey(node._key) - 2;
        }

        return -RankOfKey(node._key) - 1;
    }

    /// <summary>
    /// Returns an exact match, otherwise the node with the smallest key above key, or null.
    /// </summary>
    public RankNode CeilingNode(System.IComparable key, System.IComparable bound)
    {
        if (_root == _null)
        {
            return null;
        }

        var node = _root;
        var higher = _null;
        while (node != _null)
        {
            var result = key.CompareTo(node._key);
            if (result == 0)
            {
                return node;
            }

            if (result > 0)
            {
                node = node._right;
            }
            else
            {
                higher = node;
                node = node._left;
            }
        }

        if (higher == _null)
        {
            return null;
        }

        return higher;
    }

    /// <summary>
    /// Counts the node's left subtree and itself, then climbs to the root adding each left sibling
    /// subtree plus its parent whenever it climbs out of a right child. Returns the zero-based
    /// rank, or -1 for null. With root 20, left 10 and right 30, node 30 gives 0+1, then +1+1, so
    /// 3-1 = 2.
    /// </summary>
    public int RankOfNode(RankNode node)
    {
        if (node == null || node._left == null)
        {
            return -1;
        }

        var rank = node._left._size + 1;
        for (var current = node; current != _root; current = current._parent)
        {
            if (current == current._parent._right)
            {
                rank = rank + current._parent._left._size + 1;
            }
        }

        return rank - 1;
    }

    public int RankOfKey(System.IComparable key)
    {
        var node = FindNode(key);
        return RankOfNode(node);
    }

    /// <summary>
    /// Returns null outside 0..Count-1. Otherwise descends comparing a one-based index with each
    /// node's rank inside its subtree. With 20 over 10 and 30, index 2 becomes 3; the root's rank
    /// is 2, so it goes right with 3-2 = 1, and 30's rank is 1.
    /// </summary>
    public object KeyAt(int index)
    {
        if (index < 0 || index >= _count)
        {
            return null;
        }

        index++;
        var node = _root;
        var rank = node._left._size + 1;
        while (index != rank)
        {
            if (index < rank)
            {
                node = node._left;
            }
            else
            {
                node = node._right;
                index -= rank;
            }

            rank = node._left._size + 1;
        }

        return node._key;
    }

    /// <summary>
    /// Same splice as ObjectRedBlackTree.RemoveNode, with subtree sizes kept up to date.
    /// </summary>
    public void RemoveNode(RankNode node)
    {
        if (node == null || _count == 0)
        {
            return;
        }

        _count--;
        var target = node;
        RankNode spliced;
        if (target._left == _null || target._right == _null)
        {
            spliced = target;
        }
        else
        {
            spliced = SuccessorOf(target);
        }

        // Captured before unlinking. Every node from spliced's parent up to the root loses exactly
        // one node from its subtree.
        var ancestor = spliced._parent;
        RankNode child;
        if (spliced._left != _null)
        {
            child = spliced._left;
        }
        else
        {
            child = spliced._right;
        }

        child._parent = spliced._parent;
        if (spliced._parent == _null)
        {
            _root = child;
        }
        else if (spliced == spliced._parent._left)
        {
            spliced._parent._left = child;
        }
        else
        {
            spliced._parent._right = child;
        }

        if (spliced != target)
        {
            target._key = spliced._key;
        }

        // Sizes are corrected before FixAfterRemove, because its rotations rebuild sizes from the
        // children and need them right.
        if (ancestor != _null)
        {
            while (ancestor != _null)
            {
                ancestor._size--;
                ancestor = ancestor._parent;
            }
        }

        if (spliced._color == 0)
        {
            FixAfterRemove(child);
        }
    }

    public void Remove(System.IComparable key)
    {
        RemoveNode(FindNode(key));
    }

    public object MinKey()
    {
        if (_count == 0)
        {
            return null;
        }

        return Leftmost(_root)._key;
    }

    public RankNode MinNode()
    {
        if (_count == 0)
        {
            return null;
        }

        return Leftmost(_root);
    }

    public object MaxKey()
    {
        if (_count == 0)
        {
            return null;
        }

        return Rightmost(_root)._key;
    }

    public RankNode MaxNode()
    {
        if (_count == 0)
        {
            return null;
        }

        return Rightmost(_root);
    }

    /// <summary>
    /// Duplicates are allowed and go right. InsertNode raises sizes along the descent before
    /// linking.
    /// </summary>
    public void Add(System.IComparable key)
    {
        var node = new RankNode(key, _null);
        InsertNode(node);
        FixAfterInsert(node);
        _count++;
    }

    public void SetPair(object first, object second)
    {
    }

    public RankNode Successor(RankNode node)
    {
        var next = SuccessorOf(node);
        if (next != _null)
        {
            return next;
        }

        return null;
    }

    /// <summary>
    /// Needs a non-empty tree, since it compares with the root before checking for the sentinel.
    /// Returns 0 and the equal node, or 1 or -1 with the last real node when the search steps off
    /// its right or left side.
    /// </summary>
    int Locate(System.IComparable key, out RankNode node)
    {
        var current = _root;
        var leftEnd = _null;
        var rightEnd = _null;
        var result = key.CompareTo(current._key);
        while (current != _null && result != 0)
        {
            if (result < 0)
            {
                if (current._left == _null)
                {
                    leftEnd = current;
                }

                current = current._left;
            }
            else
            {
                if (current._right == _null)
                {
                    rightEnd = current;
                }

                current = current._right;
            }

            if (current != _null)
            {
                result = key.CompareTo(current._key);
            }
        }

        if (current == _null)
        {
            if (leftEnd == _null)
            {
                node = rightEnd;
                return 1;
            }
            else
            {
                node = leftEnd;
                return -1;
            }
        }

        node = current;
        return 0;
    }

    /// <summary>
    /// Same rebalancing as ObjectRedBlackTree.FixAfterRemove; sizes stay correct because both
    /// rotations recompute them.
    /// </summary>
    void FixAfterRemove(RankNode node)
    {
        while (node != _root && node._color == 0)
        {
            RankNode sibling;
            if (node == node._parent._left)
            {
                sibling = node._parent._right;
                if (sibling._color == 1)
                {
                    sibling._color = 0;
                    node._parent._color = 1;
                    RotateLeft(node._parent);
                    sibling = node._parent._right;
                }

                if (sibling._left._color == 0 && (sibling._right._color == 0))
                {
                    sibling._color = 1;
                    node = node._parent;
                }
                else if (sibling._right._color == 0)
                {
                    sibling._left._color = 0;
                    sibling._color = 1;
                    RotateRight(sibling);
                    sibling = node._parent._right;
                }
                else
                {
                    sibling._color = node._parent._color;
                    node._parent._color = 0;
                    sibling._right._color = 0;
                    RotateLeft(node._parent);
                    node = _root;
                }
            }
            else
            {
                sibling = node._parent._left;
                if (sibling._color == 1)
                {
                    sibling._color = 0;
                    node._parent._color = 1;
                    RotateRight(node._parent);
                    sibling = node._parent._left;
                }

                if (sibling._right._color == 0 && (sibling._left._color == 0))
                {
                    sibling._color = 1;
                    node = node._parent;
                }
                else if (sibling._left._color == 0)
                {
                    sibling._right._color = 0;
                    sibling._color = 1;
                    RotateLeft(sibling);
                    sibling = node._parent._left;
                }
                else
                {
                    sibling._color = node._parent._color;
                    node._parent._color = 0;
                    sibling._left._color = 0;
                    RotateRight(node._parent);
                    node = _root;
                }
            }
        }

        node._color = 0;
    }

    /// <summary>
    /// Returns null on an empty tree; otherwise follows right links to the end.
    /// </summary>
    RankNode Rightmost(RankNode node)
    {
        if (_root == _null)
        {
            return null;
        }

        while (node._right != _null)
        {
            node = node._right;
        }

        return node;
    }

    RankNode Leftmost(RankNode node)
    {
        if (_root == _null)
        {
            return null;
        }

        while (node._left != _null)
        {
            node = node._left;
        }

        return node;
    }

    /// <summary>
    /// Maps the sentinel returned for the first node to null.
    /// </summary>
    public RankNode PreviousNode(RankNode node)
    {
        var previous = PredecessorOf(node);
        if (previous != _null)
        {
            return previous;
        }

        return null;
    }

    RankNode PredecessorOf(RankNode node)
    {
        if (node._left != _null)
        {
            return Rightmost(node._left);
        }

        var parent = node._parent;
        while (parent != _null && node == parent._left)
        {
            node = parent;
            parent = parent._parent;
        }

        return parent;
    }

    RankNode SuccessorOf(RankNode node)
    {
        if (node._right != _null)
        {
            return Leftmost(node._right);
        }

        var parent = node._parent;
        while (parent != _null && node == parent._right)
        {
            node = parent;
            parent = parent._parent;
        }

        return parent;
    }

    /// <summary>
    /// Returns true with the existing node and changes nothing when an equal key exists. Otherwise
    /// links a new leaf, fixes sizes, rebalances and returns false.
    /// </summary>
    public bool TryAdd(System.IComparable key, out RankNode node)
    {
        var current = _root;
        var parent = _null;
        while (current != _null)
        {
            parent = current;
            var result = key.CompareTo(current._key);
            if (result < 0)
            {
                current = current._left;
            }
            else if (result > 0)
            {
                current = current._right;
            }
            else
            {
                node = current;
                return true;
            }
        }

        _count++;
        node = new RankNode(key, _null);
        node._parent = parent;
        if (parent == _null)
        {
            _root = node;
            FixAfterInsert(node);
            return false;
        }

        if (key.CompareTo(parent._key) < 0)
        {
            parent._left = node;
        }
        else
        {
            parent._right = node;
        }

        // After linking, every node from the new leaf's parent up to the root gains one node in
        // its subtree.
        while (parent != _null)
        {
            parent._size++;
            parent = parent._parent;
        }

        FixAfterInsert(node);
        return false;
    }

    /// <summary>
    /// Every node passed on the way down gets the new node in its subtree, so its size is raised
    /// before moving on.
    /// </summary>
    void InsertNode(RankNode node)
    {
        var current = _root;
        var parent = _null;
        var key = node._key;
        while (current != _null)
        {
            current._size++;
            parent = current;
            if (key.CompareTo(current._key) < 0)
            {
                current = current._left;
            }
            else
            {
                current = current._right;
            }
        }

        node._parent = parent;
        if (parent == _null)
        {
            _root = node;
            return;
        }

        if (key.CompareTo(parent._key) < 0)
        {
            parent._left = node;
            return;
        }

        parent._right = node;
    }

    void FixAfterInsert(RankNode node)
    {
        node._color = 1;
        while (node != _root && node._parent._color == 1)
        {
            var parent = node._parent;
            var grandparent = parent._parent;
            if (parent == grandparent._left)
            {
                var uncle = grandparent._right;
                if (uncle._color == 1)
                {
                    parent._color = 0;
                    uncle._color = 0;
                    grandparent._color = 1;
                    node = grandparent;
                }
                else if (node == parent._right)
                {
                    node = parent;
                    RotateLeft(node);
                }
                else
                {
                    parent._color = 0;
                    grandparent._color = 1;
                    RotateRight(grandparent);
                }
            }
            else
            {
                var uncle = grandparent._left;
                if (uncle._color == 1)
                {
                    parent._color = 0;
                    uncle._color = 0;
                    grandparent._color = 1;
                    node = grandparent;
                }
                else if (node == parent._left)
                {
                    node = parent;
                    RotateRight(node);
                }
                else
                {
                    parent._color = 0;
                    grandparent._color = 1;
                    RotateLeft(grandparent);
                }
            }
        }

        _root._color = 0;
    }

    /// <summary>
    /// Same rotation as in ObjectRedBlackTree, then sizes are repaired for the two nodes whose
    /// subtrees changed.
    /// </summary>
    void RotateLeft(RankNode node)
    {
        RankNode pivot = node._right;
        node._right = pivot._left;
        if (pivot._left != _null)
        {
            pivot._left._parent = node;
        }

        pivot._parent = node._parent;
        RankNode parent = node._parent;
        if (parent == _null)
        {
            _root = pivot;
        }
        else if (node == parent._left)
        {
            parent._left = pivot;
        }
        else
        {
            parent._right = pivot;
        }

        pivot._left = node;
        node._parent = pivot;
        // The pivot now roots exactly the nodes node rooted, so it takes node's old size; node is
        // then recomputed from its new children. Example: node size 5 with left size 1 and pivot
        // size 3 whose children hold 1 each; afterwards node is 1+1+1 = 3 and pivot is 5.
        pivot._size = node._size;
        node._size = node._left._size + node._right._size + 1;
    }

    void RotateRight(RankNode node)
    {
        var pivot = node._left;
        node._left = pivot._right;
        if (pivot._right != _null)
        {
            pivot._right._parent = node;
        }

        pivot._parent = node._parent;
        var parent = node._parent;
        if (parent == _null)
        {
            _root = pivot;
        }
        else if (node == parent._right)
        {
            parent._right = pivot;
        }
        else
        {
            parent._left = pivot;
        }

        pivot._right = node;
        node._parent = pivot;
        pivot._size = node._size;
        node._size = node._left._size + node._right._size + 1;
    }

    /// <summary>
    /// Pre-order recursive walk; does nothing on an empty tree or a null visitor.
    /// </summary>
    public void VisitAll(IRankedNodeVisitor visitor)
    {
        if (_root == _null || visitor == null)
        {
            return;
        }

        VisitAll(visitor, _root);
    }

    void VisitAll(IRankedNodeVisitor visitor, RankNode node)
    {
        visitor.Handle(node);
        if (node._left != _null)
        {
            VisitAll(visitor, node._left);
        }

        if (node._right != _null)
        {
            VisitAll(visitor, node._right);
        }
    }

    public void ReleaseAll()
    {
        ReleaseSubtree(_root);
    }

    void ReleaseSubtree(RankNode node)
    {
    }
}

/// <summary>
/// Node for ObjectRedBlackTree carrying an object key and a color.
/// </summary>
public class TreeNode
{
    internal TreeNode _left, _right, _parent;
    internal byte _color;
    internal object _key;
    public virtual object Key
    {
        get { return _key; }
        set { _key = value; }
    }

    internal static TreeNode CreateSentinel()
    {
        return new TreeNode();
    }

    /// <summary>
    /// Self-links give the sentinel non-null links that lead back to itself.
    /// </summary>
    protected TreeNode()
    {
        _parent = this;
        _left = this;
        _right = this;
    }

    internal TreeNode(object key, TreeNode sentinel)
    {
        _key = key;
        _parent = sentinel;
        _left = sentinel;
        _right = sentinel;
    }

    public void ReadKey()
    {
        _ = _key;
    }

    /// <summary>
    /// Joins key and color with a space; returns an empty string for a null key.
    /// </summary>
    public string Describe()
    {
        if (_key == null)
        {
            return string.Empty;
        }

        return _key.ToString() + " " + _color.ToString();
    }
}

public static class RadixSorter
{
    /// <summary>
    /// Least-significant-digit radix sort over four 8-bit passes, each a stable counting sort into
    /// the other buffer. An empty array passes through unchanged.
    /// </summary>
    public static void SortInts(int[] values)
    {
        var length = values.Length;
        var target = values;
        var source = new int[length];
        var counts = new int[256];
        // Four passes move the data values, scratch, values, scratch and back to values, so the
        // sorted result ends in the caller's array.
        for (var shift = 0; shift < 32; shift += 8)
        {
            for (var i = 0; i < 256; i++)
            {
                counts[i] = 0;
            }

            // The buffers swap before each pass, so the first pass reads from values.
            int[] swap = target;
            target = source;
            source = swap;
            // At shift 24 the mask is negative as an int; the unsigned >>> keeps the bucket in
            // 0..255. For example -1 lands in bucket 127 and 0 in bucket 128 on that pass.
            var mask = 255 << shift;
            for (var i = 0; i < length; i++)
            {
                // The sign bit is flipped, so the top pass puts negative numbers before the others.
                counts[((source[i] ^ int.MinValue) & mask) >>> shift]++;
            }

            // Running sums turn each count into the end position of its bucket.
            for (var i = 1; i < 256; i++)
            {
                counts[i] = counts[i] + counts[i - 1];
            }

            // Filling from the back keeps equal digits in their earlier order, which later passes
            // depend on.
            for (var i = length - 1; i >= 0; i--)
            {
                var value = source[i];
                var bucket = ((value ^ int.MinValue) & mask) >>> shift;
                counts[bucket]--;
                target[counts[bucket]] = value;
            }
        }
    }

    /// <summary>
    /// Same four-pass byte radix sort for unsigned values, without the sign flip.
    /// </summary>
    public static void SortUInts(uint[] values)
    {
        var length = values.Length;
        var target = values;
        var source = new uint[length];
        var counts = new uint[256];
        for (var shift = 0; shift < 32; shift += 8)
        {
            for (var i = 0; i < 256; i++)
            {
                counts[i] = 0;
            }

            uint[] swap = target;
            target = source;
            source = swap;
            var mask = 255 << shift;
            for (var i = 0; i < length; i++)
            {
                // The uint and int operands are combined as long; the sign-extended mask at shift
                // 24 only adds bits above 31, where a uint has none.
                counts[(int)((source[i] & mask) >> shift)]++;
            }

            for (var i = 1; i < 256; i++)
            {
                counts[i] = counts[i] + counts[i - 1];
            }

            for (var i = length - 1; i >= 0; i--)
            {
                var value = source[i];
                var bucket = (int)((value & mask) >> shift);
                counts[bucket]--;
                target[(int)counts[bucket]] = value;
            }
        }
    }
}

public static class QuickSorter
{
    /// <summary>
    /// end is exclusive and becomes the inclusive high index. Sorts in place with the comparer; a
    /// range shorter than two does nothing.
    /// </summary>
    public static void Sort<T>(T[] items, int start, int end, System.Collections.Generic.IComparer<T> comparer)
    {
        SortRange<T>(items, start, end - 1, comparer);
    }

    static void SortRange<T>(T[] items, int low, int high, System.Collections.Generic.IComparer<T> comparer)
    {
        if (low < high)
        {
            var pivotIndex = Partition<T>(items, low, high, comparer);
            SortRange<T>(items, low, pivotIndex - 1, comparer);
            SortRange<T>(items, pivotIndex + 1, high, comparer);
        }
    }

    /// <summary>
    /// Uses the last element as pivot, moves every item that compares at most equal to it to the
    /// front, then swaps the pivot in after them and returns its index. [3,1,2] becomes [1,3,2],
    /// then [1,2,3], returning 1.
    /// </summary>
    static int Partition<T>(T[] items, int low, int high, System.Collections.Generic.IComparer<T> comparer)
    {
        var pivot = items[high];
        var store = low - 1;
        int i;
        for (i = low; i < high; i++)
        {
            if (comparer.Compare(items[i], pivot) <= 0)
            {
                store++;
                var temp = items[store];
                items[store] = items[i];
                items[i] = temp;
            }
        }

        store++;
        var last = items[store];
        items[store] = items[high];
        items[high] = last;
        return store;
    }

    /// <summary>
    /// List form of the same half-open, in-place sort.
    /// </summary>
    public static void Sort<T>(System.Collections.Generic.List<T> items, int start, int end, System.Collections.Generic.IComparer<T> comparer)
    {
        SortRange<T>(items, start, end - 1, comparer);
    }

    static void SortRange<T>(System.Collections.Generic.List<T> items, int low, int high, System.Collections.Generic.IComparer<T> comparer)
    {
        if (low < high)
        {
            var pivotIndex = Partition<T>(items, low, high, comparer);
            SortRange<T>(items, low, pivotIndex - 1, comparer);
            SortRange<T>(items, pivotIndex + 1, high, comparer);
        }
    }

    static int Partition<T>(System.Collections.Generic.List<T> items, int low, int high, System.Collections.Generic.IComparer<T> comparer)
    {
        var pivot = items[high];
        var store = low - 1;
        int i;
        for (i = low; i < high; i++)
        {
            if (comparer.Compare(items[i], pivot) <= 0)
            {
                store++;
                var temp = items[store];
                items[store] = items[i];
                items[i] = temp;
            }
        }

        store++;
        var last = items[store];
        items[store] = items[high];
        items[high] = last;
        return store;
    }
}
