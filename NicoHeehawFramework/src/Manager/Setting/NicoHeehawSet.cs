/*
 * Defines the root configuration object: proxy, live-refresh timing, image, posting and Twitter
 * settings, plus the nested Main and Niconico objects. It inherits SettingBase's versioned
 * defaults, so each SetNNN override runs once per stored file, only while its version flag is
 * still false. For example, a stored file with Version000 through Version070 true gets only Set080
 * onward, and its earlier values survive. SetAfter then runs on every build or load to restore
 * values that must not be missing. Most setters skip unchanged values, while the timing,
 * thread-count and image-time setters clamp to their _Min/_Max range and raise PropertyChanged on
 * every assignment.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace NicoHeehaw.Framework.Manager.Setting
{
    /// <summary>
    /// Config設定
    /// </summary>
    [DataContract]
    public class NicoHeehawSet : SettingBase
    {
        #region XmlResetFlg
        private bool _xmlreseted;
        /// <summary>
        /// XmlResetFlg
        /// </summary>
        [DataMember]
        public bool XmlReseted
        {
            get { return (_xmlreseted); }
            set
            {
                if (_xmlreseted == value) return;
                _xmlreseted = value;
                OnPropertyChanged("XmlReseted");
            }
        }
        #endregion

        #region Main
        private Main _main;
        /// <summary>
        /// Main設定
        /// </summary>
        [DataMember]
        public Main Main
        {
            get { return (_main); }
            set
            {
                // This compares references, so assigning a different Main instance with equal
                // contents still raises PropertyChanged.
                if (_main == value) return;
                _main = value;
                OnPropertyChanged("Main");
            }
        }
        #endregion
        #region Niconico
        private Niconico _niconico;
        /// <summary>
        /// Niconico設定
        /// </summary>
        [DataMember]
        public Niconico Niconico
        {
            get { return (_niconico); }
            set
            {
                if (_niconico == value) return;
                _niconico = value;
                OnPropertyChanged("Niconico");
            }
        }
        #endregion

        #region ProxyHost
        private string _proxyhost;
        /// <summary>
        /// ProxyHost
        /// </summary>
        [DataMember]
        public string ProxyHost
        {
            get { return (_proxyhost); }
            set
            {
                if (_proxyhost == value) return;
                _proxyhost = value;
                OnPropertyChanged("ProxyHost");
            }
        }
        #endregion
        #region ProxyPort
        private int _proxyport;
        /// <summary>
        /// ProxyPort
        /// </summary>
        [DataMember]
        public int ProxyPort
        {
            get { return (_proxyport); }
            set
            {
                if (_proxyport == value) return;
                _proxyport = value;
                OnPropertyChanged("ProxyPort");
            }
        }
        #endregion
        #region LiveReloadTime
        private int _livereloadtime;
        /// <summary>
        /// LiveReloadTime
        /// </summary>
        [DataMember]
        public int LiveReloadTime
        {
            get { return (_livereloadtime); }
            set
            {
                // Clamps instead of rejecting: 2000 becomes 4000, 50000 becomes 30000, and 10000
                // stays. There is no equality check, so PropertyChanged fires on every assignment,
                // and a stored value that is read back through this setter is clamped as well.
                _livereloadtime = value < LiveReloadTime_Min ? LiveReloadTime_Min :
                    LiveReloadTime_Max < value ? LiveReloadTime_Max : value;
                OnPropertyChanged("LiveReloadTime");
            }
        }
        /// <summary>
        /// The bounds are read-only properties without DataMember, so a stored file cannot change
        /// them.
        /// </summary>
        public int LiveReloadTime_Min { get { return 4000; } }
        public int LiveReloadTime_Max { get { return 30000; } }
        #endregion

        #region LiveMinThreadTime
        private int _liveminthreadtime;
        /// <summary>
        /// LiveMinThreadTime
        /// </summary>
        [DataMember]
        public int LiveMinThreadTime
        {
            get { return (_liveminthreadtime); }
            set
            {
                // Uses the same clamp with a range of 4000 to 30000. LiveMaxThreadTime's range
                // starts where this one ends, so after clamping the minimum can never exceed the
                // maximum: both meet at 30000 at most.
                _liveminthreadtime = value < LiveMinThreadTime_Min ? LiveMinThreadTime_Min :
                    LiveMinThreadTime_Max < value ? LiveMinThreadTime_Max : value;
                OnPropertyChanged("LiveMinThreadTime");
            }
        }
        public int LiveMinThreadTime_Min { get { return 4000; } }
        public int LiveMinThreadTime_Max { get { return 30000; } }
        #endregion

        #region LiveMaxThreadTime
        private int _livemaxthreadtime;
        /// <summary>
        /// LiveMaxThreadTime
        /// </summary>
        [DataMember]
        public int LiveMaxThreadTime
        {
            get { return (_livemaxthreadtime); }
            set
            {
                // Clamped to 30000 to 60000; see LiveMinThreadTime for why the two ranges meet at
                // 30000.
                _livemaxthreadtime = value < LiveMaxThreadTime_Min ? LiveMaxThreadTime_Min :
                    LiveMaxThreadTime_Max < value ? LiveMaxThreadTime_Max : value;
                OnPropertyChanged("LiveMaxThreadTime");
            }
        }
        public int LiveMaxThreadTime_Min { get { return 30000; } }
        public int LiveMaxThreadTime_Max { get { return 60000; } }
        #endregion

        #region LiveThreadMax
        private int _livethreadmax;
        /// <summary>
        /// LiveThreadMax
        /// </summary>
        [DataMember]
        public int LiveThreadMax
        {
            get { return (_livethreadmax); }
            set
            {
                // Clamped to 1 to 10; the 5 assigned in Set080 is inside the range and stays 5.
                _livethreadmax = value < LiveThreadMax_Min ? LiveThreadMax_Min :
                    LiveThreadMax_Max < value ? LiveThreadMax_Max : value;
                OnPropertyChanged("LiveThreadMax");
            }
        }
        public int LiveThreadMax_Min { get { return 1; } }
        public int LiveThreadMax_Max { get { return 10; } }
        #endregion

        #region ImageTime
        private int _imagetime;
        /// <summary>
        /// ImageTime
        /// </summary>
        [DataMember]
        public int ImageTime
        {
            get { return (_imagetime); }
            set
            {
                // Clamped to 3000 to 60000. ImageCacheTime below has no clamp and accepts any int,
                // including the 0 set in Set090.
                _imagetime = value < ImageTime_Min ? ImageTime_Min :
                    ImageTime_Max < value ? ImageTime_Max : value;
                OnPropertyChanged("ImageTime");
            }
        }
        public int ImageTime_Min { get { return 3000; } }
        public int ImageTime_Max { get { return 60000; } }
        #endregion
        #region ImageEnable
        private bool _imageenable;
        /// <summary>
        /// ImageEnable
        /// </summary>
        [DataMember]
        public bool ImageEnable
        {
            get { return (_imageenable); }
            set
            {
                if (_imageenable == value) return;
                _imageenable = value;
                OnPropertyChanged("ImageEnable");
            }
        }
        #endregion
        #region ImageCacheTime
        private int _imagecachetime;
        /// <summary>
        /// ImageCacheTime
        /// </summary>
        [DataMember]
        public int ImageCacheTime
        {
            get { return (_imagecachetime); }
            set
            {
                if (_imagecachetime == value) return;
                _imagecachetime = value;
                OnPropertyChanged("ImageCacheTime");
            }
        }
        #endregion
        #region ImageFolderPath
        private string _imagefolderpath;
        /// <summary>
        /// ImageFolderPath
        /// </summary>
        [DataMember]
        public string ImageFolderPath
        {
            get { return (_imagefolderpath); }
            set
            {
                if (_imagefolderpath == value) return;
                _imagefolderpath = value;
                OnPropertyChanged("ImageFolderPath");
            }
        }
        #endregion

        #region KakikoMail
        private string _kakikomail;
        /// <summary>
        /// KakikoMail
        /// </summary>
        [DataMember]
        public string KakikoMail
        {
            get { return (_kakikomail); }
            set
            {
                if (_kakikomail == value) return;
                _kakikomail = value;
                OnPropertyChanged("KakikoMail");
            }
        }
        #endregion
        #region KakikoName
        private string _kakikoname;
        /// <summary>
        /// KakikoName
        /// </summary>
        [DataMember]
        public string KakikoName
        {
            get { return (_kakikoname); }
            set
            {
                if (_kakikoname == value) return;
                _kakikoname = value;
                OnPropertyChanged("KakikoName");
            }
        }
        #endregion

        #region AdThreadIgnore
        private bool _adthreadignore;
        /// <summary>
        /// AdThreadIgnore
        /// </summary>
        [DataMember]
        public bool AdThreadIgnore
        {
            get { return (_adthreadignore); }
            set
            {
                if (_adthreadignore == value) return;
                _adthreadignore = value;
                OnPropertyChanged("AdThreadIgnore");
            }
        }
        #endregion
        #region RuijiIdou
        private bool _ruijiidou;
        /// <summary>
        /// RuijiIdou
        /// </summary>
        [DataMember]
        public bool RuijiIdou
        {
            get { return (_ruijiidou); }
            set
            {
                if (_ruijiidou == value) return;
                _ruijiidou = value;
                OnPropertyChanged("RuijiIdou");
            }
        }
        #endregion
        #region IkioiIdou
        private bool _ikioiidou;
        /// <summary>
        /// IkioiIdou
        /// </summary>
        [DataMember]
        public bool IkioiIdou
        {
            get { return (_ikioiidou); }
            set
            {
                if (_ikioiidou == value) return;
                _ikioiidou = value;
                OnPropertyChanged("IkioiIdou");
            }
        }
        #endregion

        // Twitter(Beta)
        #region TwitterAccessToken
        private string _twitterAccessToken;
        /// <summary>
        /// TwitterAccessToken
        /// </summary>
        [DataMember]
        public string TwitterAccessToken
        {
            get { return (_twitterAccessToken); }
            set
            {
                if (_twitterAccessToken == value) return;
                _twitterAccessToken = value;
                OnPropertyChanged("TwitterAccessToken");
            }
        }
        #endregion
        #region TwitterAccessSecret
        private string _twitterAccessSecret;
        /// <summary>
        /// TwitterAccessSecret
        /// </summary>
        [DataMember]
        public string TwitterAccessSecret
        {
            get { return (_twitterAccessSecret); }
            set
            {
                if (_twitterAccessSecret == value) return;
                _twitterAccessSecret = value;
                OnPropertyChanged("TwitterAccessSecret");
            }
        }
        #endregion

        protected override void SetBefore()
        {
        }
        /// <summary>
        /// Creates Main and Niconico; Set050 to Set080 dereference Niconico, so this must stay
        /// first.
        /// </summary>
        protected override void Set000()
        {
            // Main and Niconico are created only in this step; when Version000 is already true,
            // the stored file must supply them.
            this.Main = new Main();
            this.Main.Window = new Rectangle(100, 100, 600, 600);
            this.Main.DirectUrl = @"";
            this.Main.ChFilter = "番組ch BS実況 ニュース実況";

            this.Niconico = new Niconico();
            this.Niconico.Window = new Rectangle(100, 100, 600, 200);
        }
        protected override void Set050()
        {
            // 各機能
            ProxyHost = "";
            // ProxyPort has no range check, so 0 is stored unchanged.
            ProxyPort = 0;
            // Niconico
            this.Niconico.Overflow_Mojisuu = 30;
            this.Niconico.Overflow_AAEnable = true;
        }
        protected override void Set060()
        {
            // Set060, Set070 and SetAfter can each leave XmlReseted false; nothing in this class
            // sets it true.
            this.XmlReseted = false;
            // 各機能
            this.LiveReloadTime = 3.秒();
            this.LiveMinThreadTime = 3.秒();
            this.LiveMaxThreadTime = 300.秒();
            // Niconico
            this.Niconico.Overflow_MojiTime = 10.秒();
            this.Niconico.ShowKakiko = true;
            this.Niconico.ShowViewFlow = true;
            this.Niconico.ShowViewOneList = false;
            this.Niconico.ShowViewList = false;
        }
        protected override void Set070()
        {
            this.XmlReseted = false;
            // 各機能
            this.AdThreadIgnore = true;
            // Niconico
            this.Niconico.TitleFmt = "%t(%c) %rs/%ds秒";
            this.Niconico.ShowRefRes = true;
            this.Niconico.Overflow_FontFamily = "ＭＳ Ｐゴシック";
            this.Niconico.Overflow_FontSize = 40;
            this.Niconico.Overflow_FontBold = true;
            this.Niconico.List_MojiTime = 30.秒();
            this.Niconico.List_FontFamily = "ＭＳ Ｐゴシック";
            this.Niconico.List_FontSize = 40;
            this.Niconico.List_FontBold = true;
        }
        protected override void Set080()
        {
            // Niconico
            this.Niconico.ShowViewNone = false;
            // 各機能
            this.RuijiIdou = true;
            this.IkioiIdou = false;
            this.LiveThreadMax = 5;
        }
        /// <summary>
        /// ImageTime goes through its clamp, while ImageCacheTime, ImageFolderPath and the posting
        /// name and mail are stored exactly as given.
        /// </summary>
        protected override void Set090()
        {
            this.ImageEnable = true;
            this.ImageTime = 10.秒();
            this.ImageCacheTime = 0;
            this.ImageFolderPath = "Image";
            this.KakikoName = "";
            this.KakikoMail = "sage";
        }
        /// <summary>
        /// Runs once for files whose Version092 is false and leaves both Twitter credentials null
        /// until something else assigns them.
        /// </summary>
        protected override void Set092()
        {
            // Twitter(Beta)
            this.TwitterAccessToken = null;
            this.TwitterAccessSecret = null;
        }
        protected override void SetAfter()
        {
            // A file with those versions marked done but Main or Niconico missing skips their
            // defaults here and is marked for reset by the null checks below.
            if (ImageFolderPath.NoneValue()) { ImageFolderPath = "Image"; }
            // Written on every load regardless of version flags, so whenever Main exists a stored
            // ChFilterDefault is replaced by this literal. The literal has one more
            // space-separated entry than the ChFilter default from Set000.
            if (this.Main != null) this.Main.ChFilterDefault = "番組ch BS実況 ニュース実況 なんでも";
            if (this.Niconico != null) this.Niconico.TitleFmtDefault = "%t(%c) %rs/%ds秒";

            // If a stored file has all four view-mode flags false, ShowViewFlow is switched back
            // on, so at least one view mode is enabled after loading.
            if (this.Niconico != null && !(this.Niconico.ShowViewFlow || this.Niconico.ShowViewOneList || this.Niconico.ShowViewList || this.Niconico.ShowViewNone))
            {
                this.Niconico.ShowViewFlow = true;
            }
            // XmlReseted ends up false whenever either nested object is missing; otherwise it
            // keeps whatever the file or the version steps left in it.
            if (this.Main == null)
            {
                this.XmlReseted = false;
            }
            if (this.Niconico == null)
            {
                this.XmlReseted = false;
            }
        }
    }
}
