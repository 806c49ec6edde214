/*
 * Runs the application's background managers: BbsManager forwards board and thread URL handling to
 * BbsUtility, ImageManager downloads images into a folder of hashed file names and prunes that
 * folder on Quit, KakikoManager posts replies and remembers what it posted, LiveManager polls
 * watched threads on a timer, and ResItemManager keeps recently fetched replies per thread URL.
 * Each manager exposes static Start and Quit, and LiveManager and ResItemManager create their
 * timers in Start and dispose them in Quit. Data moves from LiveManager.Add or Remove, which
 * rebuild the set of LiveThreadItem objects, to the timer callback. That callback reads one due
 * thread per tick, hands its new replies to the registered ILiveModule objects and then stores
 * them in ResItemManager.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Threading;
using Bbs;

namespace NicoHeehaw.Framework.Manager
{
    /// <summary>
    /// Every member passes its argument straight to BbsUtility and returns its result unchanged;
    /// Start and Quit have empty bodies.
    /// </summary>
    public static class BbsManager
    {

        public static void Start()
        {

        }

        public static void Quit()
        {

        }

        /// <summary>
        /// URLを指定してBbsオブジェクトを生成します。
        /// </summary>
        /// <param name="url">
        /// 板一覧、板、スレッドのURL
        /// </param>
        /// <returns>
        /// Bbsオブジェクト
        /// 非対応のURLの場合
        /// nullを返します。
        /// </returns>
        public static IBbs Create(string url)
        {
            return BbsUtility.Create(url);
        }

        /// <summary>
        /// スレッドのURLから板のURLに変換します。
        /// </summary>
        public static string ThreadToBoardUrl(string url)
        {
            return BbsUtility.ThreadToBoardUrl(url);
        }

        /// <summary>
        /// URLから板のURLかどうか確認
        /// </summary>
        public static bool IsBoradUrl(string url)
        {
            return BbsUtility.IsBoradUrl(url);
        }

        /// <summary>
        /// URLからスレッドのURLかどうか確認
        /// </summary>
        public static bool IsThreadUrl(string url)
        {
            return BbsUtility.IsThreadUrl(url);
        }
    }

    /// <summary>
    /// ＊＊＊　補足　＊＊＊
    /// ・画像キャッシュについて
    /// 　・終了時に、最終更新日を参照し設定された期間より
    /// 　　過去のファイルを削除してアプリケーションを終了する。
    /// </summary>
    public class ImageManager
    {
        /// <summary>
        /// 起動時イベント
        /// </summary>
        public static void Start()
        {
        }
        
        /// <summary>
        /// 終了時イベント
        /// </summary>
        public static void Quit()
        {
            cleanImageFolder();
        }
        
        /// <summary>
        /// 画像を指定されたURLから取得します。
        /// </summary>
        /// <param name="url">
        /// 画像のURL
        /// </param>
        /// <returns>
        /// キャッシュされた画像のパス
        /// 画像フォルダに保存されたURLのハッシュ値のファイル名で返却されます。
        /// 取得に失敗した場合はnullを返します。
        /// </returns>
        public static string Get(string url)
        {
            try
            {
                // The cache gets the key pair ("ImageManager", url) and a factory that downloads
                // the image to its hashed path and returns that path. Any exception raised in the
                // factory or the cache, such as a malformed URL rejected by new Uri or a failed
                // download, is caught below and becomes null.
                return Cache.AutoCache<string>("ImageManager", url, () =>
                {
                    var localPath = createLocalPath(url);
                    if (localPath == null) return null;

                    // The same URL always maps to the same local path, so a second download of one
                    // URL overwrites the earlier file instead of adding another.
                    using (var wc = new WebClient())
                    { wc.DownloadFile(url, localPath); }
                    return localPath;
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the target file as folder\MD5(url)+extension. For example, a URL whose path ends
        /// in /img/a.png and that has the query ?s=1 gives the extension ".png" and the name
        /// "&lt;md5 of the whole URL&gt;.png". A path with no extension gives a bare hash name.
        /// </summary>
        private static string createLocalPath(string url)
        {
            // The extension is taken from the URL's path, so a query string after it is left out.
            var ext = Path.GetExtension(new Uri(url).AbsolutePath);
            // The hash covers the whole URL, query included, so two URLs that differ only in their
            // query string get separate files.
            var hash = url.MD5();
            var folder = getImageFolder();
            if (ext.HasValue())
                return Extensions.Fmt("{0}\\{1}{2}", folder, hash, ext);
            else
                return Extensions.Fmt("{0}\\{1}", folder, hash);
        }

        /// <summary>
        /// A non-positive ImageCacheTime turns pruning off. Otherwise every top-level file in the
        /// image folder whose last write time is more than ImageCacheTime days in the past is
        /// deleted. Subfolders are not visited.
        /// </summary>
        private static void cleanImageFolder()
        {
            if (0 < SettingManager.NicoHeehaw.ImageCacheTime)
            {
                var folder = getImageFolder();
                foreach (var file in Directory.GetFiles(folder))
                {
                    // Example: with ImageCacheTime 7, a file last written 8 days ago falls before
                    // the cutoff and is deleted, while one written 6 days ago is kept.
                    var cutoff = DateTime.Now.AddDays(-SettingManager.NicoHeehaw.ImageCacheTime);
                    if (File.GetLastWriteTime(file) < cutoff)
                    {
                        // A file that cannot be deleted, for example because it is still open, is
                        // skipped silently and is checked again on the next Quit.
                        try { File.Delete(file); }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// The folder is resolved relative to the folder of this assembly (NicoHeehawFramework.dll)
        /// and created on demand, so every caller can assume it exists.
        /// </summary>
        private static string getImageFolder()
        {
            var dir = Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Path.Combine returns the second argument unchanged when it is an absolute path, so
            // an absolute ImageFolderPath setting bypasses the assembly folder.
            var imageFolder = Path.Combine(
                dir, SettingManager.NicoHeehaw.ImageFolderPath);
            if (Directory.Exists(imageFolder) == false)
            {
                Directory.CreateDirectory(imageFolder);
            }
            return imageFolder;
        }
    }

    public static class KakikoManager
    {
        public static void Start()
        {

        }

        public static void Quit()
        {

        }

        /// <summary>
        /// A fresh Bbs object is created for each post and disposed by the using block. It throws
        /// when the URL is unsupported (Create returned null) or when the board does not allow
        /// posting.
        /// </summary>
        public static void Kakiko(string url, string name, string mail, string text)
        {
            using (var bbs = BbsManager.Create(url))
            {
                if (bbs == null) throw new Exception("Bbsの生成に失敗しました。");
                if (bbs.IsKakikomi == false) throw new Exception("Bbsの書き込み処理が許可されていません。");
                bbs.Kakikomi(name, mail, text);
            }

            // The post is recorded only after Kakikomi returned without throwing, keyed as URL
            // plus text, so that ContainsText can later recognise the reply when it shows up in a
            // thread.
            Kakikos.Add(url + text);
        }

        public static bool ContainsText(BbsResItem item)
        {
            // A match needs item.Url to equal the URL that Kakiko was called with and the text to
            // be identical, because the key is the plain concatenation of the two.
            return Kakikos.Contains(item.Url+item.Text);
        }

        static List<string> Kakikos = new List<string>();
    }

    /// <summary>
    /// Keeps a map from each ILiveModule to the thread URLs it watches, plus one shared
    /// LiveThreadItem per distinct URL. Add and Remove rebuild that thread list, and the timer
    /// callback polls one thread per tick. Both paths run under lockObj.
    /// </summary>
    public static class LiveManager
    {
        /// <summary>
        /// This value serves as both the timer interval and the amount subtracted from each
        /// countdown per tick. ReloadSec and _reloadDownCount use the same units, which LabelTitle
        /// divides by 1000 for its %rs and %ds fields.
        /// </summary>
        private static int TimerTickTime
        { get { return Extensions.秒(1); } }

        private static int ReloadTime
        { get { return SettingManager.NicoHeehaw.LiveReloadTime; } }

        /// <summary>
        /// Read from the settings once, when the class is initialised; after that, tick resets it
        /// from ReloadTime every time it reaches zero.
        /// </summary>
        private static int _reloadDownCount = ReloadTime;

        private static object lockObj = new object();

        private static NicoHeehaw.Framework.Utility.TimerExeonce _timer = null;
        /// <summary>
        /// Each value is the caller's own list object, not a copy, as stored by Add.
        /// </summary>
        private static Dictionary<ILiveModule, List<string>> _modules = new Dictionary<ILiveModule, List<string>>();
        private static List<LiveThreadItem> _threads = new List<LiveThreadItem>();

        /// <summary>
        /// 起動時イベント
        /// </summary>
        public static void Start()
        {
            // The timer calls tick with TimerTickTime as its interval. Until Start runs, Add and
            // Remove still build threads, but nothing polls them.
            _timer = new Utility.TimerExeonce(tick, TimerTickTime);
        }

        /// <summary>
        /// 終了時イベント
        /// </summary>
        public static void Quit()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// 監視スレッドのURLリストを追加
        /// </summary>
        public static void Add(ILiveModule liveModule, List<string> urls)
        {
            lock (lockObj)
            {
                List<string> old;
                // TryGetValue leaves old null for a new module, which the catch block below uses
                // to tell a replaced registration from a new one.
                if (_modules.TryGetValue(liveModule, out old))
                {
                    // The caller's list is stored by reference. Later changes to it alter which
                    // threads the module gets in OnTick and OnNewRes, but threads are only created
                    // or disposed when Add or Remove runs.
                    _modules[liveModule] = urls;
                }
                else
                {
                    _modules.Add(liveModule, urls);
                }

                try
                {
                    UpdateThreads();
                }
                catch
                {
                    // 対応しないURLがあれば、登録を元に戻してから知らせる
                    if (old != null) _modules[liveModule] = old; else _modules.Remove(liveModule);
                    // At this point UpdateThreads has disposed the items it just created and left
                    // _threads unchanged, so restoring the map returns to the earlier state.
                    // Existing threads that UpdateThreads reached before the failure keep their
                    // TimeReset.
                    throw;
                }
            }
        }

        /// <summary>
        /// 監視スレッドのURLリストを削除
        /// </summary>
        public static void Remove(ILiveModule liveModule)
        {
            lock (lockObj)
            {
                // Removing a module that is not registered still rebuilds the thread list, which
                // resets the countdown of every remaining thread.
                if (_modules.ContainsKey(liveModule))
                {
                    _modules.Remove(liveModule);
                }

                UpdateThreads();
            }
        }

        /// <summary>
        /// Called from tick under lockObj. Each module whose URL list contains the thread's URL
        /// receives the new replies; other modules are skipped.
        /// </summary>
        public static void OnNewRes(LiveThreadItem item, List<BbsResItem> resItems)
        {
            foreach (var kvp in _modules)
            {
                var liveModule = kvp.Key;
                var urls = kvp.Value;

                if (urls.Contains(item.Url))
                {
                    liveModule.NewRes(item, resItems);
                }
            }
        }

        /// <summary>
        /// Every registered module gets a Tick call, with an empty list when none of its URLs has a
        /// live thread. Because tick returns early, this is not reached when there are no threads.
        /// </summary>
        public static void OnTick()
        {
            foreach (var kvp in _modules)
            {
                var liveModule = kvp.Key;
                var urls = kvp.Value;
                var items = new List<LiveThreadItem>();

                foreach (var item in _threads)
                {
                    if (urls.Contains(item.Url))
                    {
                        items.Add(item);
                    }
                }

                liveModule.Tick(items);
            }
        }

        /// <summary>
        /// 監視スレッドの更新を行います。
        /// </summary>
        private static void UpdateThreads()
        {
            // 監視スレッドにURLを追加する。
            var urls = _modules.SelectMany(x => x.Value).Distinct().ToList();
            // Rebuilds _threads from the distinct union of all modules' URLs. A URL watched by two
            // modules still gets only one LiveThreadItem.
            var live = new List<LiveThreadItem>();
            var liveUrls = new List<string>();

            foreach (var url in urls)
            {
                var item = _threads.Where(x => x.Url == url).FirstOrDefault();
                if (item != null)
                {
                    // A reused thread has its countdown reset to ReloadDefault, so each Add or
                    // Remove delays the next read of every thread that is already watched.
                    item.TimeReset();
                    live.Add(item);
                    liveUrls.Add(item.Url);
                }
                else
                {
                    // The constructor throws on an unsupported URL, which aborts the whole update
                    // inside Add or Remove; the items made so far in this update are closed first.
                    try
                    {
                        live.Add(new LiveThreadItem(url));
                    }
                    catch
                    {
                        // Only the items created in this call are disposed, because
                        // live.Except(_threads) excludes the reused ones. _threads has not been
                        // replaced yet, so it still holds the previous set.
                        live.Except(_threads).ToList().ForEach(x => x.Dispose());
                        throw;
                    }
                    liveUrls.Add(url);
                }
            }

            // URLがない監視スレッドを終了（外したりしたものを除去）
            var removes = _threads.Where(x => liveUrls.Contains(x.Url) == false).ToList();
            // Threads whose URL no module watches any more are disposed before _threads is
            // replaced by the new list.
            removes.ForEach(x => x.Dispose());

            // 監視スレッド更新
            _threads = live;
        }

        /// <summary>
        /// Runs once per timer interval under lockObj. It counts down every thread, reads at most
        /// one due thread, changes that thread's interval depending on whether the read returned
        /// new replies, and then notifies all modules.
        /// </summary>
        private static void tick()
        {
            lock (lockObj)
            {
                // 監視モードが一つも起動していない場合
                // もしくは監視スレッドがない場合、終了する。
                if (_modules.Count == 0 || _threads.Count == 0) return;

                // 監視スレッドの監視時間を減らす。
                foreach (var item in _threads)
                {
                    // ReloadSec keeps falling below zero while a thread waits, so the most overdue
                    // thread has the most negative value.
                    item.ReloadSec -= TimerTickTime;
                }

                // 次の監視対象を選定。
                bool thread2chReadFlg = false;
                // Ticks alternate between two kinds of thread: only when this countdown reaches
                // zero does a tick consider ftp2ch threads, and all other ticks consider only the
                // rest. Example: with a tick of 1000 and ReloadTime 5000, the countdown goes 4000,
                // 3000, 2000, 1000, 0, so every fifth tick may read an ftp2ch thread and the other
                // four may read other types.
                _reloadDownCount -= TimerTickTime;
                if (_reloadDownCount <= 0)
                {
                    thread2chReadFlg = true;
                    _reloadDownCount = ReloadTime;
                }
                // Candidates must not be full (CurrentNo below ThreadMax), must match this tick's
                // kind and must be due (ReloadSec at or below zero). The smallest ReloadSec wins.
                // If no thread qualifies, nothing is read this tick.
                var readItem = _threads.Where(x => x.CurrentNo < x.ThreadMax)
                                       .Where(x => x.Is2ch == thread2chReadFlg)
                                       .Where(x => x.ReloadSec <= 0)
                                       .OrderBy(x => x.ReloadSec)
                                       .FirstOrDefault();
                if (readItem != null)
                {
                    int newCount = 0;

                    try
                    {
                        // The replies go to the modules first and are then stored under info.Url.
                        // Exceptions other than the two caught below leave tick, and with them the
                        // lock, without calling OnTick.
                        var info = readItem.GetInfo();
                        var newItem = readItem.GetNewList().Cast<BbsResItem>().ToList();
                        newCount = newItem.Count;
                        OnNewRes(readItem, newItem);
                        ResItemManager.Add(info.Url, newItem);
                    }
                    catch (BbsNotModifiedException)
                    {
                    }
                    catch (BbsAboneException)
                    {
                        // The thread is disposed and dropped from _threads but stays in the
                        // modules' URL lists. The next UpdateThreads call creates it again.
                        readItem.Dispose();
                        _threads.Remove(readItem);
                    }

                    // New replies shorten the interval and none lengthens it. The Contains check
                    // skips a thread that was just removed, because its disposed Bbs cannot be
                    // used.
                    if (newCount != 0)
                    {
                        readItem.TimeShorten();
                    }
                    else if (_threads.Contains(readItem))
                    {
                        readItem.TimeLengthen();
                    }
                }

                OnTick();
            }
        }
    }

    /// <summary>
    /// Wraps one IBbs for a watched thread and holds its adaptive poll interval. DefalutSec is the
    /// current interval, clamped between the minimum and maximum settings, and ReloadSec is the
    /// countdown that LiveManager lowers every tick.
    /// </summary>
    public class LiveThreadItem
        : IDisposable
    {
        private int _defaultSec = 0;

        /// <summary>
        /// ReloadDefault and ReloadMin both read LiveMinThreadTime, so a new or reset non-Net
        /// thread starts at the shortest allowed interval.
        /// </summary>
        private int ReloadDefault
        { get { return SettingManager.NicoHeehaw.LiveMinThreadTime; } }
        private int ReloadMin
        { get { return SettingManager.NicoHeehaw.LiveMinThreadTime; } }
        private int ReloadMax
        { get { return SettingManager.NicoHeehaw.LiveMaxThreadTime; } }

        public int ReloadSec { get; set; }

        public int DefalutSec
        {
            get { return _defaultSec; }
            // Every assignment is clamped, so DefalutSec always stays between LiveMinThreadTime
            // and LiveMaxThreadTime, including the literal 1 assigned for Net threads.
            private set
            {
                _defaultSec = value;
                if (_defaultSec < ReloadMin) _defaultSec = ReloadMin;
                if (ReloadMax < _defaultSec) _defaultSec = ReloadMax;
            }
        }

        /// <summary>
        /// Url, Title, CurrentNo and ThreadMax each call Bbs.GetInfo() on every read. All of them
        /// need Bbs, so they cannot be used after Dispose sets it to null.
        /// </summary>
        public string Url
        { get { return this.Bbs.GetInfo().Url; } }

        public string Title
        { get { return this.Bbs.GetInfo().Title; } }

        public int CurrentNo
        { get { return this.Bbs.GetInfo().CurrentNo; } }

        public int ThreadMax
        { get { return this.Bbs.GetInfo().ThreadMax; } }

        public bool Is2ch
        { get { return this.Bbs.Type == BbsType.ftp2ch; } }

        /// <summary>
        /// Without TitleFmt the label is "Title(CurrentNo)". With it, %t, %c and %m become title,
        /// current number and maximum, and %rs, %ds, %rms and %dms show the countdown and interval.
        /// Example: with the format "%t [%c/%m] %rs", title "abc", CurrentNo 120, ThreadMax 1000
        /// and ReloadSec 4500, the result is "abc [120/1000] 4". A thread with an empty title shows
        /// "－".
        /// </summary>
        public string LabelTitle
        {
            get
            {
                var info = this.Bbs.GetInfo();
                if (info.Title.HasNone()) return "－";

                if (SettingManager.NicoHeehaw.Niconico.TitleFmt.HasNone())
                {
                    return Extensions.Fmt("{0}({1})", info.Title, info.CurrentNo);
                }
                else
                {
                    string fmt = SettingManager.NicoHeehaw.Niconico.TitleFmt;
                    fmt = fmt.Replace("%t", info.Title);
                    fmt = fmt.Replace("%c", info.CurrentNo.ToString());
                    fmt = fmt.Replace("%m", info.ThreadMax.ToString());

                    if (this.Bbs.Type == BbsType.Net)
                    {
                        fmt = fmt.Replace("%rs", "-");
                        fmt = fmt.Replace("%ds", "-");
                        fmt = fmt.Replace("%rms", "-");
                        fmt = fmt.Replace("%dms", "-");
                    }
                    else
                    {
                        // An overdue thread has a negative ReloadSec, which is shown as 0. The
                        // *1000 fields use integer division, so 4500 shows as 4.
                        fmt = fmt.Replace("%rs", Extensions.Max(ReloadSec / 1000, 0).ToString());
                        fmt = fmt.Replace("%ds", Extensions.Max(DefalutSec / 1000, 0).ToString());
                        fmt = fmt.Replace("%rms", Extensions.Max(ReloadSec, 0).ToString());
                        fmt = fmt.Replace("%dms", Extensions.Max(DefalutSec, 0).ToString());
                    }
                    return fmt;
                }
            }
        }

        private IBbs Bbs { get; set; }

        /// <summary>
        /// Throws when BbsManager cannot create a Bbs for the URL, and UpdateThreads relies on
        /// that. Every thread starts with ReloadSec 0, so it is due on the first eligible tick.
        /// </summary>
        public LiveThreadItem(string url)
        {
            this.Bbs = BbsManager.Create(url);
            if (this.Bbs == null)
            {
                throw new Exception("指定されたURLはサポートされていません。");
            }

            if (this.Bbs.Type == BbsType.Net)
            {
                ReloadSec = 0;
                // The setter clamps this 1 up to LiveMinThreadTime whenever that setting is above
                // 1.
                DefalutSec = 1;
            }
            else
            {
                ReloadSec = 0;
                DefalutSec = ReloadDefault;
            }

            // Adds an entry to the history with the current Url and Title and a time three days
            // from now.
            SettingManager.History.Add(this.Url, this.Title, DateTime.Now.AddDays(3));
        }

        public void Dispose()
        {
            if (this.Bbs != null)
            {
                this.Bbs.Dispose();
                this.Bbs = null;
            }
        }

        /// <summary>
        /// Non-Net example: DefalutSec 10000 becomes 9000 (then clamped to the minimum) and the
        /// countdown restarts at that value. Net threads instead get ReloadSec 1, which makes them
        /// due again after one tick.
        /// </summary>
        public void TimeShorten()
        {
            if (this.Bbs.Type == BbsType.Net)
            {
                DefalutSec = 1;
                ReloadSec = 1;
            }
            else
            {
                DefalutSec = (int)(DefalutSec * 0.9);
                ReloadSec = DefalutSec;
            }
        }

        public void TimeLengthen()
        {
            if (this.Bbs.Type == BbsType.Net)
            {
                DefalutSec = 1;
                ReloadSec = 1;
            }
            else
            {
                // Non-Net example: DefalutSec 10000 becomes 11000, clamped to LiveMaxThreadTime,
                // and ReloadSec restarts from it. The cast truncates, so small values may stay the
                // same; for instance 5 times 1.1 gives 5.
                DefalutSec = (int)(DefalutSec * 1.1);
                ReloadSec = DefalutSec;
            }
        }

        public void TimeReset()
        {
            // Sets both the interval and the countdown back to ReloadDefault, which is
            // LiveMinThreadTime, no matter what the thread's type is.
            ReloadSec = DefalutSec = ReloadDefault;
        }

        public IBbsInfo GetInfo()
        {
            return this.Bbs.GetInfo();
        }

        public List<IBbsItem> GetNewList()
        {
            return this.Bbs.GetNewList();
        }
    }
    
    /// <summary>
    /// Start and Quit have empty bodies.
    /// </summary>
    public static class NetManager
    {
        public static void Start()
        { }

        public static void Quit()
        { }
    }

    /// <summary>
    /// Caches the replies read by LiveManager, keyed by thread URL. An entry that gets no Add for
    /// 60 minutes is dropped by the hourly Tick, and Get does not count as access.
    /// </summary>
    public class ResItemManager
    {
        private class Item
        {
            public string Url { get; set; }
            public List<BbsResItem> Items { get; set; }
            public DateTime Access { get; set; }
        }

        private static object _lockObj = new object();
        private static List<Item> _resItems = new List<Item>();
        private static Utility.TimerExeonce _timer = null;
        
        public static void Start()
        {
            // Tick runs on the interval 60.分(). All list access in Add, Get and Tick goes through
            // _lockObj.
            _timer = new Utility.TimerExeonce(Tick, 60.分());
        }

        public static void Quit()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
        
        /// <summary>
        /// The first Add for a URL stores newItems itself. Later Adds append to that same list, so
        /// the caller's original list keeps growing, and that includes the one LiveManager passed
        /// to its modules.
        /// </summary>
        public static void Add(string url, List<BbsResItem> newItems)
        {
            lock (_lockObj)
            {
                var item = _resItems.Where(x => x.Url == url).FirstOrDefault();
                if (item == null)
                {
                    item = new Item();
                    item.Url = url;
                    item.Items = newItems;
                    item.Access = DateTime.Now;
                    _resItems.Add(item);
                }
                else
                {
                    item.Items.AddRange(newItems);
                    item.Access = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Returns the first reply with that number, or null when the URL is unknown or the number
        /// is missing. Adding the same reply twice would keep both copies.
        /// </summary>
        public static BbsResItem Get(string url, int no)
        {
            lock (_lockObj)
            {
                var item = _resItems.Where(x => x.Url == url).FirstOrDefault();
                if (item != null)
                {
                    return item.Items.Where(x => x.No == no).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list in stored order, not in the order of nos. An unknown URL gives an
        /// empty list, not null.
        /// </summary>
        public static List<BbsResItem> Get(string url, List<int> nos)
        {
            lock (_lockObj)
            {
                var item = _resItems.Where(x => x.Url == url).FirstOrDefault();
                if (item != null)
                {
                    return item.Items.Where(x => nos.Contains(x.No)).ToList();
                }
            }

            return new List<BbsResItem>();
        }

        private static void Tick()
        {
            lock (_lockObj)
            {
                var newList = new List<Item>();
                foreach (var item in _resItems)
                {
                    // An entry survives only if its last Add was less than 60 minutes ago; for
                    // example, one last added 61 minutes ago is dropped.
                    if (DateTime.Now < item.Access.AddMinutes(60))
                    {
                        newList.Add(item);
                    }
                }

                _resItems = newList;

                // A full garbage collection is forced after dropped entries release their reply
                // lists.
                System.GC.Collect();
            }
        }
    }
}
