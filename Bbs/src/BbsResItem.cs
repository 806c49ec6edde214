/*
 * A bindable data holder for a single post: its number, link, body text, date, poster name, mail
 * field, ID and a free Tag object. Each property setter stores the new value and raises
 * PropertyChanged through the BbsViewModel base, but only when the value differs from the stored
 * one.
 */
using System.Web;

namespace Bbs
{
    public class BbsResItem : BbsViewModel, IBbsItem
    {
        #region No

        /// <summary>
        /// Starts at 0, so assigning 0 to a freshly made item stores nothing new and raises no
        /// event.
        /// </summary>
        int _no;
        public int No
        {
            get { return _no; }
            set
            {
                // Returning early on an equal value keeps bound views from refreshing, and
                // handlers from running, when nothing changed.
                if (_no == value) return;

                _no = value;
                // The string must match the property name exactly. A typo goes unreported, since
                // ThrowOnInvalidPropertyName is never true.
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
                // String == compares contents, so assigning an equal string from another instance
                // counts as no change; null over null is no change either.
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

        #region Date

        string _date;
        public string Date
        {
            get { return _date; }
            set
            {
                if (_date == value) return;

                _date = value;
                OnPropertyChanged("Date");
            }
        }

        #endregion

        #region Name

        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        #endregion

        #region Mail

        string _mail;
        public string Mail
        {
            get { return _mail; }
            set
            {
                if (_mail == value) return;

                _mail = value;
                OnPropertyChanged("Mail");
            }
        }

        #endregion

        #region ID

        string _id;
        public string ID
        {
            get { return _id; }
            set
            {
                if (_id == value) return;

                _id = value;
                OnPropertyChanged("ID");
            }
        }

        #endregion

        #region Tag

        /// <summary>
        /// Unlike the other properties, Tag is typed object, so its setter compares by reference.
        /// </summary>
        object _tag;
        public object Tag
        {
            get { return _tag; }
            set
            {
                // Object == is a reference comparison here: assigning a boxed 5 twice makes two
                // separate boxes, so each assignment raises PropertyChanged.
                if (_tag == value) return;

                _tag = value;
                OnPropertyChanged("Tag");
            }
        }

        #endregion
    }
}
