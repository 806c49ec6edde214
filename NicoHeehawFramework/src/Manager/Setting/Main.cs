/*
 * Holds the main-window settings as a data-contract type that raises PropertyChanged through the
 * ViewModel base class. Each setter returns early when the new value equals the current one, so
 * notification fires only on a real change. The instance lives inside NicoHeehawSet, which creates
 * it in Set000 with its first defaults and rewrites ChFilterDefault on every load; this class has
 * no version steps of its own.
 */
using System.Runtime.Serialization;

namespace NicoHeehaw.Framework.Manager.Setting
{
    [DataContract]
    public class Main : NicoHeehaw.Framework.ViewModel
    {
        #region Window
        private Rectangle _window;
        [DataMember]
        public Rectangle Window
        {
            get { return (_window); }
            set
            {
                if (_window == value) return;
                _window = value;
                OnPropertyChanged("Window");
            }
        }
        #endregion
        #region DirectUrl
        private string _directurl;
        [DataMember]
        public string DirectUrl
        {
            get { return (_directurl); }
            set
            {
                if (_directurl == value) return;
                _directurl = value;
                OnPropertyChanged("DirectUrl");
            }
        }
        #endregion
        #region ChFilter
        private string _chfilter;
        [DataMember]
        public string ChFilter
        {
            get { return (_chfilter); }
            set
            {
                if (_chfilter == value) return;
                _chfilter = value;
                OnPropertyChanged("ChFilter");
            }
        }
        #endregion
        #region ChFilterDefault
        /// <summary>
        /// NicoHeehawSet.SetAfter overwrites this each time the settings are built or loaded, so a
        /// stored value does not survive.
        /// </summary>
        private string _chfilterdefault;
        [DataMember]
        public string ChFilterDefault
        {
            get { return (_chfilterdefault); }
            set
            {
                if (_chfilterdefault == value) return;
                _chfilterdefault = value;
                OnPropertyChanged("ChFilterDefault");
            }
        }
        #endregion
    }
}
