/*
 * Defines data-contract settings objects for serialization. Niconico and Rectangle derive from
 * ViewModel and raise OnPropertyChanged with the property name whenever a setter changes a value.
 * The timing and character-count settings are clamped to fixed ranges, and their Min and Max
 * properties carry no DataMember, so they are not serialized. TVInfo derives from SettingBase and
 * fills in starting values in Set000, while TVChannel and TVEPG have no members.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;
using System.Windows;

namespace NicoHeehaw.Framework.Manager.Setting
{
    [DataContract]
    public class Niconico
        : ViewModel
    {
        /// <summary>
        /// Most setters here skip the notification when the new value equals the stored one, so
        /// setting the same value again raises no PropertyChanged.
        /// </summary>
        [DataMember]
        public Rectangle Window
        {
            get { return _window; }
            set
            {
                if (_window == value) return;
                _window = value;
                OnPropertyChanged("Window");
            }
        }
        Rectangle _window;

        [DataMember]
        public bool ShowKakiko
        {
            get { return _showkakiko; }
            set
            {
                if (_showkakiko == value) return;
                _showkakiko = value;
                OnPropertyChanged("ShowKakiko");
            }
        }
        bool _showkakiko;

        [DataMember]
        public bool ShowViewFlow
        {
            get { return _showviewflow; }
            set
            {
                if (_showviewflow == value) return;
                _showviewflow = value;
                OnPropertyChanged("ShowViewFlow");
            }
        }
        bool _showviewflow;

        [DataMember]
        public bool ShowViewOneList
        {
            get { return _showviewonelist; }
            set
            {
                if (_showviewonelist == value) return;
                _showviewonelist = value;
                OnPropertyChanged("ShowViewOneList");
            }
        }
        bool _showviewonelist;

        [DataMember]
        public bool ShowViewList
        {
            get { return _showviewlist; }
            set
            {
                if (_showviewlist == value) return;
                _showviewlist = value;
                OnPropertyChanged("ShowViewList");
            }
        }
        bool _showviewlist;

        [DataMember]
        public bool ShowViewNone
        {
            get { return _showviewnone; }
            set
            {
                if (_showviewnone == value) return;
                _showviewnone = value;
                OnPropertyChanged("ShowViewNone");
            }
        }
        bool _showviewnone;

        [DataMember]
        public bool ShowRefRes
        {
            get { return _showrefres; }
            set
            {
                if (_showrefres == value) return;
                _showrefres = value;
                OnPropertyChanged("ShowRefRes");
            }
        }
        bool _showrefres;
        
        /// <summary>
        /// LiveThreadItem.LabelTitle reads this format. When it is null or empty, the label falls
        /// back to "Title(CurrentNo)"; otherwise the %t, %c, %m, %rs, %ds, %rms and %dms
        /// placeholders are replaced.
        /// </summary>
        [DataMember]
        public string TitleFmt
        {
            get { return _titlefmt; }
            set
            {
                if (_titlefmt == value) return;
                _titlefmt = value;
                OnPropertyChanged("TitleFmt");
            }
        }
        string _titlefmt;

        [DataMember]
        public string TitleFmtDefault
        {
            get { return _titlefmtdefault; }
            set
            {
                if (_titlefmtdefault == value) return;
                _titlefmtdefault = value;
                OnPropertyChanged("TitleFmtDefault");
            }
        }
        string _titlefmtdefault;

        [DataMember]
        public int Overflow_Mojisuu
        {
            get { return _overflow_mojisuu; }
            set
            {
                // Values are clamped to 5..100 instead of rejected; for example, 200 is stored as
                // 100 and 2 as 5. This setter has no equality check, so it notifies on every
                // assignment. DataContractSerializer assigns DataMember properties through their
                // setters, so loaded values are clamped too.
                _overflow_mojisuu = value < Overflow_Mojisuu_Min ? Overflow_Mojisuu_Min : Overflow_Mojisuu_Max < value ? Overflow_Mojisuu_Max : value;
                OnPropertyChanged("Overflow_Mojisuu");
            }
        }
        int _overflow_mojisuu;
        public int Overflow_Mojisuu_Min
        { get { return 5; } }
        public int Overflow_Mojisuu_Max
        { get { return 100; } }

        [DataMember]
        public int Overflow_MojiTime
        {
            get { return _overflow_mojitime; }
            set
            {
                // Clamped to 3000..300000: 1000 becomes 3000 and 500000 becomes 300000. It
                // notifies on every assignment, even when the value does not change.
                _overflow_mojitime = value < Overflow_MojiTime_Min ? Overflow_MojiTime_Min : Overflow_MojiTime_Max < value ? Overflow_MojiTime_Max : value;
                OnPropertyChanged("Overflow_MojiTime");
            }
        }
        int _overflow_mojitime;
        public int Overflow_MojiTime_Min
        { get { return 3000; } }
        public int Overflow_MojiTime_Max
        { get { return 300000; } }

        [DataMember]
        public bool Overflow_AAEnable
        {
            get { return _overflow_aaenable; }
            set
            {
                if (_overflow_aaenable == value) return;
                _overflow_aaenable = value;
                OnPropertyChanged("Overflow_AAEnable");
            }
        }
        bool _overflow_aaenable;

        [DataMember]
        public string Overflow_FontFamily
        {
            get { return _overflow_fontfamily; }
            set
            {
                if (_overflow_fontfamily == value) return;
                _overflow_fontfamily = value;
                OnPropertyChanged("Overflow_FontFamily");
            }
        }
        string _overflow_fontfamily;

        /// <summary>
        /// The float comparison skips notification only for an exactly equal value.
        /// </summary>
        [DataMember]
        public float Overflow_FontSize
        {
            get { return _overflow_fontsize; }
            set
            {
                if (_overflow_fontsize == value) return;
                _overflow_fontsize = value;
                OnPropertyChanged("Overflow_FontSize");
            }
        }
        float _overflow_fontsize;

        [DataMember]
        public bool Overflow_FontBold
        {
            get { return _overflow_fontbold; }
            set
            {
                if (_overflow_fontbold == value) return;
                _overflow_fontbold = value;
                OnPropertyChanged("Overflow_FontBold");
            }
        }
        bool _overflow_fontbold;

        [DataMember]
        public int List_MojiTime
        {
            get { return _list_mojitime; }
            set
            {
                // Uses the same 3000..300000 clamp as Overflow_MojiTime, and it also notifies on
                // every assignment.
                _list_mojitime = value < List_MojiTime_Min ? List_MojiTime_Min : List_MojiTime_Max < value ? List_MojiTime_Max : value;
                OnPropertyChanged("List_MojiTime");
            }
        }
        int _list_mojitime;
        public int List_MojiTime_Min
        { get { return 3000; } }
        public int List_MojiTime_Max
        { get { return 300000; } }

        [DataMember]
        public string List_FontFamily
        {
            get { return _list_fontfamily; }
            set
            {
                if (_list_fontfamily == value) return;
                _list_fontfamily = value;
                OnPropertyChanged("List_FontFamily");
            }
        }
        string _list_fontfamily;

        [DataMember]
        public float List_FontSize
        {
            get { return _list_fontsize; }
            set
            {
                if (_list_fontsize == value) return;
                _list_fontsize = value;
                OnPropertyChanged("List_FontSize");
            }
        }
        float _list_fontsize;

        [DataMember]
        public bool List_FontBold
        {
            get { return _list_fontbold; }
            set
            {
                if (_list_fontbold == value) return;
                _list_fontbold = value;
                OnPropertyChanged("List_FontBold");
            }
        }
        bool _list_fontbold;
    }

    [DataContract]
    public class Rectangle
        : ViewModel
    {
        public Rectangle()
        {
        }

        /// <summary>
        /// The four values go through the property setters, so each one that differs from 0 raises
        /// its own PropertyChanged during construction.
        /// </summary>
        public Rectangle(double top, double left, double width, double height)
        {
            Top = top;
            Left = left;
            Width = width;
            Height = height;
        }

        [DataMember]
        public double Top
        {
            get { return _top; }
            set
            {
                // NaN never equals itself, so assigning NaN always raises the notification.
                if (_top == value) return;
                _top = value;
                OnPropertyChanged("Top");
            }
        }
        double _top;

        [DataMember]
        public double Left
        {
            get { return _left; }
            set
            {
                if (_left == value) return;
                _left = value;
                OnPropertyChanged("Left");
            }
        }
        double _left;

        [DataMember]
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width == value) return;
                _width = value;
                OnPropertyChanged("Width");
            }
        }
        double _width;

        [DataMember]
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height == value) return;
                _height = value;
                OnPropertyChanged("Height");
            }
        }
        double _height;
    }

    [DataContract]
    public class TVChannel
    {
        public TVChannel() { }
    }

    [DataContract]
    public class TVEPG
    {
        public TVEPG() { }
    }

    [DataContract]
    public class TVInfo
        :SettingBase
    {
        /// <summary>
        /// Type, Channels and EPGs are plain auto-properties without change notification.
        /// </summary>
        [DataMember]
        public TVType Type { get; set; }

        [DataMember]
        public List<TVChannel> Channels { get; set; }

        [DataMember]
        public List<TVEPG> EPGs { get; set; }

        /// <summary>
        /// Gives the starting values: the TV王国 type plus new empty Channels and EPGs lists, so both
        /// lists are non-null after it runs.
        /// </summary>
        protected override void Set000()
        {
            this.Type = TVType.TV王国;
            this.Channels = new List<TVChannel>();
            this.EPGs = new List<TVEPG>();
        }
    }
}
