/*
 * A list of HtmlNode with add, insert, count and index access, enumerated by a hand-written
 * enumerator.
 */
using System.Collections.Generic;
using System.Collections;

namespace VelmeMex
{
    /// <summary>
    /// Non-generic IEnumerable, so foreach yields object; writing "foreach (HtmlNode n in list)"
    /// adds the cast.
    /// </summary>
    public class HtmlNodeList : IEnumerable
    {
        private List<HtmlNode> _nodeList;

        #region Count

        public int Count
        {
            get { return _nodeList.Count; }
        }

        #endregion

        #region indexer
        
        public HtmlNode this[int index]
        {
            // An out-of-range index throws ArgumentOutOfRangeException from List.
            get { return _nodeList[index]; }
        }
        
        #endregion

        #region function

        public HtmlNodeList()
        {
            _nodeList = new List<HtmlNode>();
        }

        public void Add(HtmlNode htmlNode)
        {
            _nodeList.Add(htmlNode);
        }

        public void Insert(int index, HtmlNode htmlNode)
        {
            _nodeList.Insert(index, htmlNode);
        }

        #endregion

        #region Interface

        public IEnumerator GetEnumerator()
        {
            return new HtmlNodeEnumerator(_nodeList);
        }

        #endregion

        #region Enumerator

        public class HtmlNodeEnumerator : IEnumerator 
        {
            /// <summary>
            /// Holds the same list instance, not a copy, so nodes added during enumeration are seen
            /// by it.
            /// </summary>
            private List<HtmlNode> _nodeList;
            private int _pointer = -1;

            public object Current
			{
				get { return _nodeList[_pointer]; }
			}

            public HtmlNodeEnumerator(List<HtmlNode> nodeList)
            {
                _nodeList = nodeList;
            }

            /// <summary>
            /// Starting from -1, the first call moves to 0. After the end, each call keeps
            /// increasing _pointer and keeps returning false.
            /// </summary>
            public bool MoveNext()
			{
				_pointer++;
				return (_pointer <= _nodeList.Count - 1);
			}

            public void Reset()
            {
                _pointer = -1;
            }
        }

        #endregion
    }
}
