/*
 * Turns HTML text into a loose tree of HtmlNode objects and finds elements by tag name. LoadHtml
 * tokenizes with one regex, keeps a stack of open elements and attaches each token to the element
 * on top. Elements left unclosed, such as br or input, are flattened by Unnest, so what would have
 * been their children become their following siblings. GetNodesByTagName walks the tree built by
 * the most recent LoadHtml.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VelmeMex
{
    /// <summary>
    /// テキストノード
    /// </summary>
    public class HtmlTextNode : HtmlNode
    {
        #region Text

        private string _text;
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        #endregion

        public HtmlTextNode(string text)
        {
            NodeType = NodeType.Text;
            _text = text;
        }
    }

    /// <summary>
    /// 簡易 HTML パーサ。閉じられないタグ（input, br など）は子を持たないノードになる。
    /// </summary>
    public class HtmlDocument
    {
        /// <summary>
        /// The alternatives, in order, are: a comment; a tag, where group 1 is the slash, group 2
        /// the name and group 3 the attribute text, in which quoted values may contain &gt;; a text
        /// run; or a lone &lt; that starts no tag.
        /// </summary>
        private static readonly Regex _token = new Regex(@"<!--.*?-->|<(/?)([\w!]+)((?:""[^""]*""|'[^']*'|[^'"">])*)>|[^<]+|<", RegexOptions.Singleline);
        private static readonly Regex _attribute = new Regex(@"([^\s=/]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");

        private HtmlNode _root = new HtmlNode();

        public void LoadHtml(string html)
        {
            _root = new HtmlNode();
            var stack = new List<HtmlNode>() { _root };

            foreach (Match m in _token.Matches(html))
            {
                var parent = stack[stack.Count - 1];
                // This skips comments and also declarations such as <!DOCTYPE>, which the tag
                // branch can match because the name may include !.
                if (m.Value.StartsWith("<!")) continue;
                if (!m.Groups[2].Success)
                {
                    // テキスト
                    var text = new HtmlTextNode(m.Value) { ParentNode = parent };
                    parent.ChildNodes.Add(text);
                }
                else if (m.Groups[1].Value == "/")
                {
                    // 閉じタグ：対応する開始タグまで戻る。途中の閉じられていないタグの子は親へ移す
                    var index = stack.FindLastIndex(x => string.Equals(x.TagName, m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
                    // -1 means no open element has that name and 0 would be the root; in either
                    // case the stray closing tag is ignored.
                    if (index < 1) continue;
                    // Unnesting from the top down pushes each unclosed element's children out one
                    // level at a time; for example, <p><b>x</p> leaves p with the children b and
                    // x, and b empty.
                    for (var i = stack.Count - 1; index < i; i--)
                    {
                        Unnest(stack[i]);
                    }
                    stack.RemoveRange(index, stack.Count - index);
                }
                else
                {
                    var attrs = m.Groups[3].Value.Trim();
                    var node = new HtmlNode() { TagName = m.Groups[2].Value, ParentNode = parent, NodeType = NodeType.Tag };
                    // A tag ending in / (such as <br/>) is marked SelfComplete and never pushed,
                    // so it cannot take children.
                    if (attrs.EndsWith("/"))
                    {
                        node.NodeType = NodeType.SelfComplete;
                    }
                    foreach (Match a in _attribute.Matches(attrs))
                    {
                        // The value comes from double quotes, single quotes or unquoted text, in
                        // that order; a bare attribute such as checked gets an empty string.
                        node.Attributes[a.Groups[1].Value] = a.Groups[2].Success ? a.Groups[2].Value
                            : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value;
                    }
                    parent.ChildNodes.Add(node);
                    if (node.NodeType == NodeType.Tag)
                    {
                        stack.Add(node);
                    }
                }
            }
            // Elements still open at the end are flattened the same way; index 0, the root, is
            // left as it is.
            for (var i = stack.Count - 1; 0 < i; i--)
            {
                Unnest(stack[i]);
            }
        }

        /// <summary>
        /// 閉じられなかったタグの子を、そのタグの後ろへ移す
        /// </summary>
        private static void Unnest(HtmlNode node)
        {
            var siblings = node.ParentNode.ChildNodes;
            var index = 0;
            while (siblings[index] != node) index++;
            foreach (HtmlNode child in node.ChildNodes)
            {
                child.ParentNode = node.ParentNode;
                siblings.Insert(++index, child);
            }
            node.ChildNodes = new HtmlNodeList();
        }

        public HtmlNodeList GetNodesByTagName(string tagName)
        {
            var list = new HtmlNodeList();
            Find(_root, tagName, list);
            return list;
        }

        /// <summary>
        /// Searches depth-first in document order, ignoring case; a match is listed before any
        /// matches inside it.
        /// </summary>
        private static void Find(HtmlNode node, string tagName, HtmlNodeList list)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (string.Equals(child.TagName, tagName, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(child);
                }
                Find(child, tagName, list);
            }
        }
    }
}
