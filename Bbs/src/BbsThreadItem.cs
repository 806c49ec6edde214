/*
 * A bindable data holder for one thread in a listing: its number, link, title text, post count,
 * rate value and a free Tag object, each raising PropertyChanged through BbsViewModel only when
 * the value actually changes.
 */
namespace Bbs
{
    public class BbsThreadItem : BbsViewModel, IBbsItem
    {
        #region No

        int _no;
        public int No
        {
            get { return _no; }
            set
            {
                if (_no == value) return;

                _no = value;
                OnPropertyChanged("No");
            }
        }

        #endregion

        #region Url

        string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                if (_url == value) return;

                _url = value;
                OnPropertyChanged("Url");
            }
        }

        #endregion

        #region Text

        string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value) return;

                _text = value;
                OnPropertyChanged("Text");
            }
        }

        #endregion

        #region Count

        /// <summary>
        /// Count and Ikioi are plain ints that are stored as given; no range check is made, so
        /// negative values are accepted.
        /// </summary>
        int _count;
        public int Count
        {
            get { return _count; }
            set
            {
                if (_count == value) return;

                _count = value;
                OnPropertyChanged("Count");
            }
        }

        #endregion

        #region Ikioi

        /// <summary>
        /// ParseIkioi in Extensions yields an int posts-per-day figure of this type.
        /// </summary>
        int _ikioi;
        public int Ikioi
        {
            get { return _ikioi; }
            set
            {
                if (_ikioi == value) return;

                _ikioi = value;
                OnPropertyChanged("Ikioi");
            }
        }

        #endregion

        #region Tag

        object _tag;
        public object Tag
        {
            get { return _tag; }
            set
            {
                // Reference comparison: a new boxed value always counts as a change, even when it
                // is equal.
                if (_tag == value) return;

                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        #endregion
    }
}
