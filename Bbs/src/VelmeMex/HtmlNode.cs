/*
 * A node of a parsed HTML tree: a tag name, a node kind, attributes, children and a parent link.
 * InnerText flattens only the direct children, and the string indexer looks up attributes
 * regardless of case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelmeMex
{
    public class HtmlNode
    {
        #region TagName

        private string _tagName;
        public string TagName
        {
            get { return _tagName; }
            set { _tagName = value; }
        }

        #endregion

        #region NodeType

        private NodeType _nodeType;

        public NodeType NodeType
        {
            get { return _nodeType; }
            set { _nodeType = value; }
        }

        #endregion

        #region ChildNodes

        private HtmlNodeList _childNodes;
        public HtmlNodeList ChildNodes
        {
            get { return _childNodes; }
            set { _childNodes = value; }
        }


        #endregion

        #region ParentNode

        /// <summary>
        /// Not set by this class; whatever builds the tree has to set it.
        /// </summary>
        private HtmlNode _parentNode;
        public HtmlNode ParentNode
        {
            get { return _parentNode; }
            set { _parentNode = value; }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// The dictionary itself compares keys case-sensitively. Only the indexer below ignores
        /// case.
        /// </summary>
        private Dictionary<string, string> _attributes;
        public Dictionary<string, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }


        #endregion

        #region InnerText

        public string InnerText
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Only direct children are used. Text children add their text, self-complete
                // children add "<name/>", and empty tags add "<name>". A tag child that has
                // children of its own is skipped entirely: children [text "a", br self-complete, b
                // holding "x"] give "a<br/>".
                if (this.NodeType == NodeType.Tag)
                {
                    foreach (HtmlNode htmlNode in this.ChildNodes)
                    {
                        if (htmlNode is HtmlTextNode)
                        {
                            sb.Append((htmlNode as HtmlTextNode).Text);
                        }
                        else if (htmlNode.NodeType == NodeType.SelfComplete)
                        {
                            sb.Append("<" + htmlNode.TagName + "/>");
                        }
                        else if (htmlNode.NodeType == NodeType.Tag && htmlNode.ChildNodes.Count == 0)
                        {
                            sb.Append("<" + htmlNode.TagName + ">");
                        }
                    }
                }
                else if (this.NodeType == NodeType.Text)
                {
                    sb.Append((this as HtmlTextNode).Text);
                }

                return sb.ToString();
            }
        }

        #endregion

        #region this["key"]

        public string this[string name]
        {
            get
            {
                // A linear scan, so "HREF" finds a key "href". If two keys differ only in case,
                // the first one met in enumeration wins. Returns null when there is no match.
                foreach (string key in _attributes.Keys)
                {
                    if (key.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return _attributes[key];
                    }
                }

                return null;
            }
        }

        #endregion

        #region function

        /// <summary>
        /// Both collections start empty and non-null, so InnerText and the indexer work on a fresh
        /// node.
        /// </summary>
        public HtmlNode()
        {
            _childNodes = new HtmlNodeList();
            _attributes = new Dictionary<string, string>();
        }

        #endregion
    }

    public enum NodeType
    {
        Tag,
        Text,
        SelfComplete,
        EndToBegin
    }
}
