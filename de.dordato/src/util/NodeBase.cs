/*
 * An ordered tree in which each node holds a child list and a link to its parent. Adding or
 * removing a child sets that child's ParentNode and raises AfterAddNode or AfterRemoveNode on the
 * node itself and then on each ancestor, so a handler on the root hears changes anywhere below it.
 * Navigation walks these links, and node addresses are slash-separated child indices counted from
 * the root.
 */
using System;
using System.Collections;

namespace de.dordato.util {

    public class NodeBase {

        public NodeBase() {
        }

        public object Tag = null;
        /// <summary>
        /// ChildNodes hands out a copy of this list taken under a lock on it.
        /// </summary>
        protected readonly System.Collections.Generic.List<NodeBase> vChildNodes = new System.Collections.Generic.List<NodeBase>();
        [NonSerialized]
        protected NodeBase _ParentNode = null;

        public event EventHandler<NodeBaseEventArgs> AfterAddNode;
        /// <summary>
        /// Recurses through ParentNode with the same event args, so adding under a node two levels
        /// below the root fires three times: on that node, its parent and the root.
        /// </summary>
        protected virtual void OnAfterAddNode(NodeBaseEventArgs e) {
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(AfterAddNode, this, e);
            if (ParentNode != null) {
                ParentNode.OnAfterAddNode(e);
            }
        }

        public event EventHandler<NodeBaseEventArgs> AfterRemoveNode;
        protected virtual void OnAfterRemoveNode(NodeBaseEventArgs e) {
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(AfterRemoveNode, this, e);
            if (ParentNode != null) {
                ParentNode.OnAfterRemoveNode(e);
            }
        }

        public NodeBase[] ChildNodes {
            get {
                lock (vChildNodes) {
                    return vChildNodes.ToArray();
                }
            }
        }

        public void Add(NodeBase node) {
            InsertBefore(node, null);
        }

        public void AddRange(System.Collections.Generic.ICollection<NodeBase> nodes) {
            foreach (NodeBase nb in nodes) {
                Add(nb);
            }
        }

        /// <summary>
        /// Refuses a node that is this node or one of its ancestors, which would create a cycle. A
        /// null or unknown existingChildNode appends at the end, which is how Add works.
        /// </summary>
        public void InsertBefore(NodeBase nodeToInsert, NodeBase existingChildNode) {
            for (NodeBase node = this; node != null; node = node.ParentNode) {
                if (node == nodeToInsert) {
                    throw new ApplicationException("NodeBase added to itself.");
                }
            }
            int index = this.vChildNodes.IndexOf(existingChildNode);
            if (index < 0) {
                this.vChildNodes.Add(nodeToInsert);
            } else {
                this.vChildNodes.Insert(index, nodeToInsert);
            }
            // ParentNode is set before the event, so handlers already see the finished link.
            nodeToInsert.ParentNode = this;
            OnAfterAddNode(new NodeBaseEventArgs(nodeToInsert));
        }

        /// <summary>
        /// Does nothing and raises no event when node is not a direct child.
        /// </summary>
        public void Remove(NodeBase node) {
            if (this.vChildNodes.Contains(node)) {
                this.vChildNodes.Remove(node);
                node.ParentNode = null;
                OnAfterRemoveNode(new NodeBaseEventArgs(node));
            }
        }

        public void RemoveAllNodes() {
            // Iterates over a copy because Remove changes the list.
            foreach (NodeBase pNode in vChildNodes.ToArray()) {
                Remove(pNode);
            }
        }

        /// <summary>
        /// Snapshots the children first. newNode then takes this node's place in the parent,
        /// appended at the end rather than at the old index. Every child is removed from this node
        /// before it is added to newNode, so each child ends up in only one list.
        /// </summary>
        public void ReplaceNode(NodeBase newNode) {
            NodeBase parent = ParentNode;
            NodeBase[] children = ChildNodes;
            if (parent != null) {
                parent.Remove(this);
                parent.Add(newNode);
            }
            RemoveAllNodes();
            foreach (NodeBase child in children) {
                newNode.Add(child);
            }
        }

        /// <summary>
        ///     Do not use.
        /// </summary>
        public NodeBase ParentNode {
            [System.Diagnostics.DebuggerStepThrough]
            get {
                return _ParentNode;
            }
            set {
                _ParentNode = value;
            }
        }

        public NodeBase RootNode {
            get {
                NodeBase pNode = this;
                while (true) {
                    NodeBase pParentNode = pNode.ParentNode;
                    if (pParentNode == null) {
                        return pNode;
                    }
                    pNode = pParentNode;
                }
            }
        }

        /// <summary>
        /// True when this node is any ancestor of node, not only its direct parent; false for the
        /// node itself and for null.
        /// </summary>
        public bool IsParentOf(NodeBase node) {
            while (node != null) {
                node = node.ParentNode;
                if (node == this) {
                    return true;
                }
            }
            return false;
        }

        public int GetChildIndexOf(NodeBase childNode) {
            for (int i = 0; i < this.ChildNodes.Length; i++) {
                if (ChildNodes[i] == childNode) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Null for a root or a first child; GetNextSibling mirrors this for a last child.
        /// </summary>
        public NodeBase GetPreviousSibling() {
            NodeBase pParent = ParentNode;
            if (pParent == null)
                return null;
            NodeBase[] vAll = pParent.ChildNodes;
            for (int i = 0; i < vAll.Length; i++) {
                if (vAll[i] == this) {
                    if (i > 0)
                        return vAll[i - 1];
                }
            }
            return null;
        }

        public NodeBase GetNextSibling() {
            NodeBase pParent = ParentNode;
            if (pParent == null)
                return null;
            NodeBase[] vAll = pParent.ChildNodes;
            for (int i = 0; i < vAll.Length; i++) {
                if (vAll[i] == this) {
                    if (i + 1 < vAll.Length)
                        return vAll[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        ///     Returns all child nodes recusively in a flat array including the node it is called from.
        /// </summary>
        public NodeBase[] GetAllNodesFlat() {
            System.Collections.Generic.List<NodeBase> lAllNodes = new System.Collections.Generic.List<NodeBase>();
            _GetAllNodesFlat(this, lAllNodes);
            return lAllNodes.ToArray();
        }

        private static void _GetAllNodesFlat(NodeBase node, System.Collections.Generic.List<NodeBase> lAllNodes) {
            lAllNodes.Add(node);
            foreach (NodeBase childNode in node.ChildNodes) {
                _GetAllNodesFlat(childNode, lAllNodes);
            }
        }

        /// <summary>
        /// Returns the pre-order successor: the first child if there is one, else the next sibling,
        /// else the next sibling of the nearest ancestor that has one, and null after the last
        /// node. Example: for a root with children A (with child B) and C, B's successor is C and
        /// C's is null.
        /// </summary>
        public static NodeBase GetNextNode(NodeBase node) {
            NodeBase[] vChildNodes = node.ChildNodes;
            if (vChildNodes.Length != 0)
                return vChildNodes[0];
            NodeBase pNext;
            try {
                pNext = node.GetNextSibling();
            }
            catch (NullReferenceException) {
                pNext = null;
            }
            if (pNext == null) {
                NodeBase pParent;
                while (true) {
                    pParent = node.ParentNode;
                    if (pParent == null)
                        break;
                    node = pParent;
                    pNext = pParent.GetNextSibling();
                    if (pNext != null)
                        break;
                }
            }
            return pNext;
        }

        /// <summary>
        /// Prepends one child index per level while climbing, so "0/2" addresses the third child of
        /// the root's first child; the root itself yields an empty string.
        /// </summary>
        public string GetNodeAddr() {
            string v = "";
            NodeBase pParentNode;
            NodeBase pNode = this;
            while (true) {
                pParentNode = pNode.ParentNode;
                if (pParentNode == null)
                    break;
                int nChildIndex = pParentNode.GetChildIndexOf(pNode);
                if (v.Length > 0) {
                    v = "/" + v;
                }
                v = de.dordato.pm.core.PmConversion.ToString(nChildIndex) + v;
                pNode = pParentNode;
            }
            return v;
        }

        /// <summary>
        /// Inverse of GetNodeAddr, starting from this node (normally the root). Empty parts are
        /// skipped, and an index past the last child returns null.
        /// </summary>
        public NodeBase GetNodeByAddr(string sAddress) {
            NodeBase pNode = this;
            string[] saAddressParts = Parsing.getStringsFromTokenString(sAddress, '/');
            for (int i = 0; i < saAddressParts.Length; i++) {
                if (saAddressParts[i].Length > 0) {
                    int j = de.dordato.pm.core.PmConversion.ToInt(saAddressParts[i]);
                    if (j >= pNode.ChildNodes.Length)
                        return null;
                    pNode = pNode.ChildNodes[j];
                }
            }
            return pNode;
        }
    }

    /// <summary>
    /// Carries the node that was added or removed.
    /// </summary>
    public class NodeBaseEventArgs : System.EventArgs {
        private NodeBase _NodeBase;
        public NodeBaseEventArgs(NodeBase nodeBase) {
            this._NodeBase = nodeBase;
        }
        public NodeBase NodeBase {
            get {
                return this._NodeBase;
            }
        }
    }
}
