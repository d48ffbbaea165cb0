using System.Collections.Generic;

namespace Caltavex.Utils.Collections
{
    /// <summary>A prefix tree keyed by sequences of keys; every node may hold a value. Child lookup and
    /// creation are thread safe; a node's Value is the caller's to guard.</summary>
    public class Trie<TKey, TValue>
    {
        private readonly Node<TKey, TValue> root_ = new Node<TKey, TValue>();

        /// <summary>The node of the empty sequence.</summary>
        public Node<TKey, TValue> Root
        {
            get { return root_; }
        }

        public class Node<TNodeKey, TNodeValue>
        {
            private readonly Dictionary<TNodeKey, Node<TNodeKey, TNodeValue>> children_ = new Dictionary<TNodeKey, Node<TNodeKey, TNodeValue>>();

            public TNodeValue Value { get; set; }

            /// <summary>The child under key. When there is none, a new empty child is added if create is set
            /// (next is null otherwise). Returns whether the child existed before.</summary>
            public bool GetNextNode(TNodeKey key, bool create, out Node<TNodeKey, TNodeValue> next)
            {
                lock (children_)
                {
                    if (children_.TryGetValue(key, out next))
                    {
                        return true;
                    }
                    if (create)
                    {
                        next = new Node<TNodeKey, TNodeValue>();
                        children_.Add(key, next);
                    }
                    return false;
                }
            }

            /// <summary>Drops every child, and with them all longer sequences through this node.</summary>
            public void RemoveChildNodes()
            {
                lock (children_)
                {
                    children_.Clear();
                }
            }
        }
    }
}
