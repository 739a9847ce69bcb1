/*
 * Implements a generic red-black search tree ordered by T's CompareTo, with one shared black
 * sentinel NIL standing in for every missing child and for the root's parent. Public methods take
 * and return keys only; nodes stay private. insert and delete rebalance through insertFixup and
 * deleteFixup, which recolor nodes and call leftRotate or rightRotate so that the height stays
 * logarithmic. When duplicates are disallowed, insert returns the equal key already stored instead
 * of adding one, which lets callers fetch and reuse a stored value. nodeCounter sizes the arrays
 * that the traversal methods fill, and no locking is done here.
 */
using System;

class RBTree<T> where T : IComparable<T>
{
    private enum Color
    {
        red,
        black
    };

    /// <summary>
    /// The parameterless constructor builds the sentinel, which is the only node created black;
    /// keyed nodes get their links and red color in insert.
    /// </summary>
    private class RBTreeNode
    {
        public Color color;
        public T key;
        public RBTreeNode p, left, right;

        public RBTreeNode()
        {
            color = Color.black;
        }

        public RBTreeNode(T key)
        {
            this.key = key;
        }
    }

    /// <summary>
    /// Every leaf link and the root's parent point here. Its p field is written by transplant and
    /// delete, and deleteFixup reads it when it starts from a NIL child.
    /// </summary>
    private RBTreeNode NIL;
    private RBTreeNode root; // Radice
    /// <summary>
    /// When false, insert rejects equal keys; when true, equal keys go into the right subtree.
    /// </summary>
    private bool allowDuplicateItems;
    /// <summary>
    /// The traversal arrays are sized from this count, so it must match the number of nodes.
    /// </summary>
    private int nodeCounter; // Per le chiavi

    public RBTree(bool allowDuplicateItems = true)
    {
        NIL = new RBTreeNode();
        root = NIL;
        this.allowDuplicateItems = allowDuplicateItems;
        nodeCounter = 0;
    }

    // Search a node by the key
    public bool search(T searchKey, ref T keyFound)
    {
        // With duplicates present, this returns whichever equal key the descent meets first.
        // keyFound is left untouched on a miss.
        RBTreeNode currentNode;
        currentNode = searchNode(searchKey);

        if (currentNode == NIL)
        {
            return false;
        }
        else
        {
            keyFound = currentNode.key;
            return true;
        }
    }

    // Ricerca il nodo che precede quello con chiave key, escluso questo nodo
    public bool predecessor(T key, ref T previousKey)
    {
        // Returns false both when the key is absent and when its node holds the smallest key.
        RBTreeNode currentNode;
        currentNode = searchNode(key);

        if (currentNode != NIL)
        {
            // With a left subtree, the predecessor is that subtree's largest key. Otherwise the
            // code climbs until it arrives from a right child: with 20 at the root and 30 as its
            // right leaf, the predecessor of 30 is 20 after one step up.
            if (currentNode.left != NIL)
            {
                previousKey = maximum(currentNode.left).key;
                return true;
            }

            RBTreeNode nodeFounded = currentNode.p;
            while (nodeFounded != NIL && currentNode == nodeFounded.left)
            {
                currentNode = nodeFounded;
                nodeFounded = nodeFounded.p;
            }

            if (nodeFounded != NIL)
            {
                previousKey = nodeFounded.key;
                return true;
            }

            return false;
        }

        return false;
    }

    // Ricerca il nodo che segue quello con chiave key, escluso questo nodo
    public bool successor(T key, ref T successorKey)
    {
        RBTreeNode currentNode;
        currentNode = searchNode(key);

        if (currentNode != NIL)
        {
            // Mirror of predecessor: the smallest key of the right subtree, or else the first
            // ancestor reached from a left child.
            if (currentNode.right != NIL)
            {
                successorKey = minimum(currentNode.right).key;
                return true;
            }

            RBTreeNode nodeFounded = currentNode.p;
            while (nodeFounded != NIL && currentNode == nodeFounded.right)
            {
                currentNode = nodeFounded;
                nodeFounded = nodeFounded.p;
            }

            if (nodeFounded != NIL)
            {
                successorKey = nodeFounded.key;
                return true;
            }

            return false;
        }

        return false;
    }

    // Return the minimum key, if there is at least one key, otherwise return false
    public bool minimum(ref T minKey)
    {
        // minKey stays unchanged when the tree is empty; maximum behaves the same way.
        if (root == NIL)
        {
            return false;
        }
        else
        {
            minKey = minimum(root).key;
            return true;
        }
    }

    // Return the maximum key, if there is at least one key, otherwise return false
    public bool maximum(ref T maxKey)
    {
        if (root == NIL)
        {
            return false;
        }
        else
        {
            maxKey = maximum(root).key;
            return true;
        }
    }

    /*
     * 
     * Algorithm research: Introduction to algorithm - Cormen, Thomas H. 1934- 
     * 
     */
    public T insert(T key)
    {
        // This extra descent tells whether an equal key already exists before any node is built.
        RBTreeNode nodeFounded = searchNode(key);

        if (allowDuplicateItems || nodeFounded == NIL)
        {
            RBTreeNode nodeToAdd = new RBTreeNode(key);
            RBTreeNode tempNode = NIL;
            RBTreeNode currentNode = root;

            // Descends to the leaf position. Ties go right, so allowed duplicates follow existing
            // equal keys in in-order sequence.
            while (currentNode != NIL)
            {
                tempNode = currentNode;
                if (nodeToAdd.key.CompareTo(currentNode.key) < 0)
                {
                    currentNode = currentNode.left;
                }
                else
                {
                    currentNode = currentNode.right;
                }
            }

            nodeToAdd.p = tempNode;
            if (tempNode == NIL)
            {
                root = nodeToAdd;
            }
            else
            {
                if (nodeToAdd.key.CompareTo(tempNode.key) < 0)
                {
                    tempNode.left = nodeToAdd;
                }
                else
                {
                    tempNode.right = nodeToAdd;
                }
            }
            nodeToAdd.left = NIL;
            nodeToAdd.right = NIL;
            // New nodes are red so that black heights stay equal; only a red node under a red
            // parent can arise, and insertFixup repairs it.
            nodeToAdd.color = Color.red;

            insertFixup(nodeToAdd);
            nodeCounter++;

            // Returns the caller's key on success and the stored equal key on rejection.
            return key;
        }

        // Add failed, == nodeFounded.key
        return nodeFounded.key;
    }

    /*
     * 
     * Algorithm research: Introduction to algorithm - Cormen, Thomas H. 1934- 
     * 
     */
    public bool delete(T key)
    {
        RBTreeNode nodeToRemove, currentNode;
        // Removes the first equal node that searchNode meets, or returns false if there is none.
        nodeToRemove = searchNode(key);

        if (nodeToRemove != NIL)
        {
            // Holds the color of the node actually taken out of its place: the removed node itself
            // when it has at most one child, otherwise its successor, which moves up to replace
            // it.
            Color purposedColor;

            currentNode = nodeToRemove;
            purposedColor = currentNode.color;

            // With one child missing, the other child (possibly NIL) takes the node's place and
            // becomes the starting point for deleteFixup.
            if (nodeToRemove.left == NIL)
            {
                currentNode = nodeToRemove.right;
                transplant(nodeToRemove, nodeToRemove.right);
            }
            else if (nodeToRemove.right == NIL)
            {
                currentNode = nodeToRemove.left;
                transplant(nodeToRemove, nodeToRemove.left);
            }
            else
            {
                // With two children, the successor is the minimum of the right subtree, so it has
                // no left child.
                currentNode = minimum(nodeToRemove.right);
                purposedColor = currentNode.color;
                RBTreeNode currentNodeRightChild = currentNode.right;
                if (currentNode.p == nodeToRemove)
                {
                    // When the successor is the direct right child, its right child stays under
                    // it. Setting p even when that child is NIL lets deleteFixup climb from it.
                    currentNodeRightChild.p = currentNode;
                }
                else
                {
                    transplant(currentNode, currentNode.right);
                    currentNode.right = nodeToRemove.right;
                    currentNode.right.p = currentNode;
                }

                transplant(nodeToRemove, currentNode);
                currentNode.left = nodeToRemove.left;
                currentNode.left.p = currentNode;
                // The successor takes the removed node's color, so only the successor's old
                // position can lose a black.
                currentNode.color = nodeToRemove.color;
                currentNode = currentNodeRightChild;
            }

            // Removing a red node keeps every black height intact; removing a black one leaves the
            // replacing node one black short, which deleteFixup repairs.
            if (purposedColor == Color.black)
            {
                deleteFixup(currentNode);
            }

            nodeCounter--;

            return true;
        }

        return false;
    }

    public T[] visitInorder()
    {
        // The length comes from nodeCounter, and the helper advances index once per node, so every
        // slot is filled.
        T[] nodes = new T[nodeCounter];
        int index = 0;

        visitInorder(nodes, ref index, root);

        return nodes;
    }

    public T[] visitPreorder()
    {
        T[] nodes = new T[nodeCounter];
        int index = 0;

        visitPreorder(nodes, ref index, root);

        return nodes;
    }

    public T[] visitPostorder()
    {
        T[] nodes = new T[nodeCounter];
        int index = 0;

        visitPostorder(nodes, ref index, root);

        return nodes;
    }

    /// <summary>
    /// Recursion depth equals the tree height, which a red-black tree keeps at most 2·log2(n+1).
    /// </summary>
    private void visitInorder(T[] list, ref int index, RBTreeNode node)
    {
        if (node != NIL)
        {
            visitInorder(list, ref index, node.left);
            list[index++] = node.key;
            visitInorder(list, ref index, node.right);
        }
    }

    private void visitPreorder(T[] list, ref int index, RBTreeNode node)
    {
        if (node != NIL)
        {
            list[index++] = node.key;
            visitPreorder(list, ref index, node.left);
            visitPreorder(list, ref index, node.right);
        }
    }

    private void visitPostorder(T[] list, ref int index, RBTreeNode node)
    {
        if (node != NIL)
        {
            visitPostorder(list, ref index, node.left);
            visitPostorder(list, ref index, node.right);
            list[index++] = node.key;
        }
    }

    public int countKeys()
    {
        return nodeCounter;
    }

    // Restituisce il numero di nodi nel cammino radice-nodo più lontano
    public int getHeight()
    {
        return getHeight(root);
    }

    /// <summary>
    /// Counts nodes along the longest path: an empty tree gives 0, a single node 1, and a root with
    /// one child 2.
    /// </summary>
    private int getHeight(RBTreeNode node)
    {
        if (node != NIL)
        {
            int heightLeft = 1 + getHeight(node.left), heightRight = 1 + getHeight(node.right);
            return (heightLeft <= heightRight ? heightRight : heightLeft);
        }
        return 0;
    }

    // Ricerca un nodo dato il suo valore
    private RBTreeNode searchNode(T key)
    {
        RBTreeNode currentNode;

        currentNode = root;

        while (currentNode != NIL)
        {
            int comparation = currentNode.key.CompareTo(key);

            if (comparation == 0)
            {
                break;
            }
            else if (comparation > 0)
            {
                currentNode = currentNode.left;
            }
            else
            {
                currentNode = currentNode.right;
            }
        }

        return currentNode;
    }

    /// <summary>
    /// Returns NIL for an empty subtree; delete and the public wrappers only call it on a non-empty
    /// one.
    /// </summary>
    private RBTreeNode minimum(RBTreeNode treeRoot)
    {
        if (treeRoot == NIL)
        {
            return NIL;
        }

        RBTreeNode currentNode;
        currentNode = treeRoot;

        while (currentNode.left != NIL)
        {
            currentNode = currentNode.left;
        }

        return currentNode;
    }

    private RBTreeNode maximum(RBTreeNode treeRoot)
    {
        if (treeRoot == NIL)
        {
            return NIL;
        }

        RBTreeNode currentNode;
        currentNode = treeRoot;
        while (currentNode.right != NIL)
        {
            currentNode = currentNode.right;
        }

        return currentNode;
    }

    /// <summary>
    /// Makes x's right child y the root of the subtree: x becomes y's left child and y's old left
    /// subtree becomes x's right, so in-order sequence is kept. Throws if x or its right child is
    /// NIL.
    /// </summary>
    private void leftRotate(RBTreeNode x)
    {
        if (x == NIL)
        {
            throw new ArgumentNullException("The node can't be NIL");
        }
        if (x.right == NIL)
        {
            throw new ArgumentException("The node hasn't a right child");
        }

        RBTreeNode y;
        y = x.right;
        x.right = y.left;

        if (y.left != NIL)
        {
            y.left.p = x;
        }

        y.p = x.p;

        if (x.p == NIL)
        {
            root = y;
        }
        else
        {
            if (x == x.p.left)
            {
                x.p.left = y;
            }
            else
            {
                x.p.right = y;
            }
        }

        y.left = x;
        x.p = y;
    }

    /// <summary>
    /// Mirror of leftRotate: y's left child rises, and that child's old right subtree moves under
    /// y's left.
    /// </summary>
    private void rightRotate(RBTreeNode y)
    {
        if (y == NIL)
        {
            throw new ArgumentNullException("The node can't be NIL");
        }
        if (y.left == NIL)
        {
            throw new ArgumentException("The node hasn't a left child");
        }

        RBTreeNode x;
        x = y.left;
        y.left = x.right;

        if (x.right != NIL)
        {
            x.right.p = y;
        }

        x.p = y.p;
        if (y.p == NIL)
        {
            root = x;
        }
        else
        {
            if (y == y.p.right)
            {
                y.p.right = x;
            }
            else
            {
                y.p.left = x;
            }
        }

        x.right = y;
        y.p = x;
    }

    /// <summary>
    /// Loops while z and its parent are both red, so the parent is not the root and a grandparent
    /// exists. A red uncle makes the parent and uncle black, the grandparent red, and moves z up
    /// two levels. A black uncle first rotates z into the outer position if needed, then recolors
    /// and rotates the grandparent, which ends the loop. The sentinel's black color stops the loop
    /// at the root.
    /// </summary>
    private void insertFixup(RBTreeNode z)
    {
        if (z != NIL)
        {
            while (z.p.color == Color.red)
            {
                if (z.p == z.p.p.left)
                {
                    RBTreeNode y = z.p.p.right;
                    if (y.color == Color.red)
                    {
                        z.p.color = Color.black;
                        y.color = Color.black;
                        z.p.p.color = Color.red;
                        z = z.p.p;
                    }
                    else
                    {
                        if (z == z.p.right)
                        {
                            z = z.p;
                            leftRotate(z);
                        }

                        z.p.color = Color.black;
                        z.p.p.color = Color.red;
                        rightRotate(z.p.p);
                    }
                }
                else
                {
                    RBTreeNode y = z.p.p.left;
                    if (y.color == Color.red)
                    {
                        z.p.color = Color.black;
                        y.color = Color.black;
                        z.p.p.color = Color.red;
                        z = z.p.p;
                    }
                    else
                    {
                        if (z == z.p.left)
                        {
                            z = z.p;
                            rightRotate(z);
                        }

                        z.p.color = Color.black;
                        z.p.p.color = Color.red;
                        leftRotate(z.p.p);
                    }
                }
            }

            root.color = Color.black;
        }
        else
        {
            throw new ArgumentNullException("The node can't be NIL");
        }
    }

    /// <summary>
    /// x carries one extra black and w is its sibling. A red sibling is rotated away to get a black
    /// one. A black sibling with two black children turns red and the extra black moves up to the
    /// parent. Otherwise the sibling is rotated, if needed, so its far child is red, then
    /// recoloring and a rotation at the parent absorb the extra black and x jumps to the root to
    /// end the loop.
    /// </summary>
    private void deleteFixup(RBTreeNode x)
    {
        while (x != root && x.color == Color.black)
        {
            if (x == x.p.left)
            {
                RBTreeNode w = x.p.right;
                if (w.color == Color.red)
                {
                    w.color = Color.black;
                    x.p.color = Color.red;
                    leftRotate(x.p);
                    w = x.p.right;
                }

                if (w.left.color == Color.black && w.right.color == Color.black)
                {
                    w.color = Color.red;
                    x = x.p;
                }
                else
                {
                    if (w.right.color == Color.black)
                    {
                        w.left.color = Color.black;
                        w.color = Color.red;
                        rightRotate(w);
                        w = x.p.right;
                    }

                    w.color = x.p.color;
                    x.p.color = Color.black;
                    w.right.color = Color.black;
                    leftRotate(x.p);
                    x = root;
                }
            }
            else
            {
                RBTreeNode w = x.p.left;
                if (w.color == Color.red)
                {
                    w.color = Color.black;
                    x.p.color = Color.red;
                    rightRotate(x.p);
                    w = x.p.left;
                }

                if (w.left.color == Color.black && w.right.color == Color.black)
                {
                    w.color = Color.red;
                    x = x.p;
                }
                else
                {
                    if (w.left.color == Color.black)
                    {
                        w.right.color = Color.black;
                        w.color = Color.red;
                        leftRotate(w);
                        w = x.p.left;
                    }

                    w.color = x.p.color;
                    x.p.color = Color.black;
                    w.left.color = Color.black;
                    rightRotate(x.p);
                    x = root;
                }
            }
        }

        // A red x absorbs the extra black here, and the root always ends black.
        x.color = Color.black;
    }

    /// <summary>
    /// Puts subtree v in u's place under u's parent, or as root, leaving u's own links and v's
    /// children as they are. v.p is set even when v is NIL.
    /// </summary>
    private void transplant(RBTreeNode u, RBTreeNode v)
    {
        if (u == NIL)
        {
            throw new ArgumentNullException("The node u can't be NIL");
        }

        if (u.p == NIL)
        {
            root = v;
        }
        else
        {
            if (u == u.p.left)
            {
                u.p.left = v;
            }
            else
            {
                u.p.right = v;
            }
        }

        v.p = u.p;
    }
}
