/*
 * Provides versioned defaults for settings objects and keeps a URL history. SettingBase runs the
 * same sequence after plain construction and after deserialization: first SetBefore, then each
 * SetNNN whose VersionNNN flag is false, in ascending order, then SetAfter. Because the flags are
 * data members, a stored object records which steps it has already received, and a new step with
 * its own flag reaches existing files as that step's defaults alone. History uses SetAfter to
 * create its dictionary and offers adding, lookup, filtered listing and expiry of entries. Cookies
 * adds a dictionary and no steps.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NicoHeehaw.Framework.Manager.Setting
{
    [DataContract]
    public class SettingBase : NicoHeehaw.Framework.ViewModel, IDeserializationCallback
    {
        [DataMember]
        public bool Version000 { get; set; }
        [DataMember]
        public bool Version050 { get; set; }
        [DataMember]
        public bool Version060 { get; set; }
        [DataMember]
        public bool Version070 { get; set; }
        [DataMember]
        public bool Version080 { get; set; }
        [DataMember]
        public bool Version090 { get; set; }
        [DataMember]
        public bool Version092 { get; set; }

        /// <summary>
        /// The derived overrides run here, before any derived constructor body, so they cannot
        /// depend on state that a subclass constructor sets.
        /// </summary>
        public SettingBase()
        {
            DeserializeEvent();
        }
        /// <summary>
        /// Covers serializers that skip the constructor: flags absent from the stored data read as
        /// false, so their steps run now.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object obj)
        {
            DeserializeEvent();
        }
        private void DeserializeEvent()
        {
            SetBefore();

            // Each flag is set before its step runs, and the steps always run in this fixed order,
            // so a later step can rely on members an earlier step created in the same pass.
            if (!Version000) { Version000 = true; Set000(); }
            if (!Version050) { Version050 = true; Set050(); }
            if (!Version060) { Version060 = true; Set060(); }
            if (!Version070) { Version070 = true; Set070(); }
            if (!Version080) { Version080 = true; Set080(); }
            if (!Version090) { Version090 = true; Set090(); }
            if (!Version092) { Version092 = true; Set092(); }

            SetAfter();
        }
        protected virtual void SetBefore() { }
        protected virtual void SetAfter() { }
        protected virtual void Set000() { }
        protected virtual void Set050() { }
        protected virtual void Set060() { }
        protected virtual void Set070() { }
        protected virtual void Set080() { }
        protected virtual void Set090() { }
        protected virtual void Set092() { }
    }

    [DataContract]
    public class Cookies : SettingBase
    {
        /// <summary>
        /// No step creates Items, so it stays null until it is assigned or loaded.
        /// </summary>
        [DataMember]
        public Dictionary<string, List<System.Net.Cookie>> Items { get; set; }
    }

    [DataContract]
    public class History : SettingBase
    {
        /// <summary>
        /// Keyed by URL, so a URL has at most one entry, and that entry is either normal or NG,
        /// never both.
        /// </summary>
        [DataMember]
        private Dictionary<string, HistoryItem> HistoryItems { get; set; }

        protected override void SetAfter()
        {
            if (HistoryItems == null)
            {
                HistoryItems = new Dictionary<string, HistoryItem>();
            }
        }

        public void Add(string url, string title, System.DateTime deleteTime)
        {
            Add(url, title, deleteTime, false);
        }
        public bool Contains(string url)
        {
            return Contains(url, false);
        }

        public void NGAdd(string url, string title, System.DateTime deleteTime)
        {
            Add(url, title, deleteTime, true);
        }
        public bool NGContains(string url)
        {
            return Contains(url, true);
        }

        private void Add(string url, string title, System.DateTime deleteTime, bool ngFlg)
        {
            if (!HistoryItems.ContainsKey(url))
            {
                // No is one more than the largest existing No. With an empty dictionary,
                // LastOrDefault yields 0, so the first entry gets 1; with Nos 1, 2 and 5, the new
                // entry gets 6.
                HistoryItems[url] = new HistoryItem
                {
                    No = HistoryItems.Values.Select(x => x.No).OrderBy(x => x).LastOrDefault() + 1,
                    Url = url,
                    Title = title,
                    DeleteTime = deleteTime,
                    NGFlg = ngFlg,
                };
            }
            else
            {
                // Re-adding a known URL keeps its No but overwrites the title, deletion time and
                // flag, so NGAdd on a normal entry turns it into an NG entry.
                HistoryItem item = HistoryItems[url];
                item.Title = title;
                item.DeleteTime = deleteTime;
                item.NGFlg = ngFlg;
            }
        }
        private bool Contains(string url, bool ngFlg)
        {
            if (!HistoryItems.ContainsKey(url))
            {
                return false;
            }

            // A URL stored with the other flag counts as absent: after NGAdd, Contains returns
            // false and NGContains returns true.
            return HistoryItems[url].NGFlg == ngFlg;
        }

        public List<HistoryItem> GetLivedoorYYBoardList()
        {
            // The lower-cased substring test is only a cheap prefilter; the parsers' IsEnabled
            // decides, and an entry is kept if either the Livedoor or the YY parser accepts it.
            return HistoryItems.Values.Where(x => x.Url.ToLower().Contains("livedoor") || x.Url.ToLower().Contains("yy")).Where(x =>
            {
                if (x.Url.HasNone()) { return false; }
                var urlparse1 = new Bbs.Livedoor.LivedoorUrlParse(x.Url, false);
                var urlparse2 = new Bbs.YY.YYUrlParse(x.Url, false);
                return urlparse1.IsEnabled || urlparse2.IsEnabled;
            }).ToList();
        }
        public List<HistoryItem> GetTwitterList()
        {
            // Only URLs beginning with # are passed to the Twitter parser.
            return HistoryItems.Values.Where(x => x.Url.ToLower().StartsWith("#")).Where(x =>
            {
                if (x.Url.HasNone()) { return false; }
                return new Bbs.Twitter.TwitterUrlParse(x.Url, true).IsEnabled;
            }).ToList();
        }

        public void RirekiClear()
        {
            var newModel = new Dictionary<string, HistoryItem>();
            foreach (var item in this.HistoryItems)
            {
                // Keeps entries whose DeleteTime is still in the future, whether NG or not;
                // entries whose DeleteTime has passed are dropped.
                if (DateTime.Now < item.Value.DeleteTime)
                {
                    newModel.Add(item.Key, item.Value);
                }
            }

            this.HistoryItems = newModel;
        }
    }

    /// <summary>
    /// History.Add does not set Type or ModeType, so new entries keep those enums' default values.
    /// </summary>
    public class HistoryItem
    {
        public int No { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public Bbs.BbsType Type { get; set; }
        public Bbs.BbsModeType ModeType { get; set; }
        public DateTime DeleteTime { get; set; }

        public bool NGFlg { get; set; }
    }
}
