/*
 * Drives the main window: it holds the window geometry, title, direct-address text, a rotating tip
 * and the tab list, and exposes four lazily built commands for the view to bind to. Every address,
 * whether typed into the direct box or passed to the public UrlOpen, is classified by BbsManager.
 * A board address opens or reuses a board tab. A thread address asks the view to show the live
 * stream and also opens the matching board tab. Anything else is reported through the view's
 * dialog. The view is supplied once in the constructor, and all user-facing output goes through
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Bbs;

using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Manager.Setting;

namespace NicoHeehaw.ViewModel
{
  /// <summary>
  /// メイン画面用のViewModel
  /// </summary>
  public class MainViewModel : Framework.ViewModel
  {
    #region イベント

    /// <summary>
    /// 初期化時のイベント
    /// </summary>
    public event EventHandler Loaded
    {
      // Public wrapper over the private event; raised only through OnLoaded.
      add
      {
        _loaded += value;
      }
      remove
      {
        _loaded -= value;
      }
    }
    /// <summary>
    /// Backing delegate for Loaded; it stays null until a handler subscribes, which is why OnLoaded
    /// checks for null before invoking it.
    /// </summary>
    private event EventHandler _loaded;

    /// <summary>
    /// 終了時のイベント
    /// </summary>
    public event EventHandler Closed
    {
      add
      {
        _closed += value;
      }
      remove
      {
        _closed -= value;
      }
    }
    /// <summary>
    /// Backing delegate for Closed; OnClosed invokes it with the sender and arguments it was
    /// handed, unchanged, and does nothing when no handler is attached.
    /// </summary>
    private event EventHandler _closed;

    #endregion

    #region メンバ変数

    /// <summary>
    /// Backing fields for the bound properties below; each setter compares against its field first,
    /// so assigning an unchanged value raises no PropertyChanged notification.
    /// </summary>
    private double _top;
    private double _left;
    private double _width;
    private double _height;
    private string _title;
    private string _directurl;
    private string _hint;
    private ObservableCollection<Main.TabPart> _tabitems;

    /// <summary>
    /// Each command is created on the first read of its property and then cached, so every binding
    /// receives the same instance.
    /// </summary>
    ICommand _refreshcommand;
    ICommand _directcommand;
    ICommand _settingcommand;
    ICommand _hintcommand;

    #endregion

    #region プロパティ

    /// <summary>
    /// 関連付けられたView
    /// </summary>
    IView.IMainView View
    {
      // Set once in the constructor; the setting, dialog and niconico calls all go through it, so
      // with a null view they throw NullReferenceException.
      get;
      set;
    }

    /// <summary>
    /// ヒントで使用する乱数
    /// </summary>
    Random r = new Random();

    /// <summary>
    /// 選択されたタブ
    /// </summary>
    Main.TabPart CurrentTab
    {
      // Scans in collection order and returns the first tab whose Selected flag is true; when no
      // tab is selected it throws, so RefreshCommand then fails instead of doing nothing.
      get
      {
        // 選択されたタブを返す
        foreach (var i in TabItems)
        {
          if (i.Selected)
            return i;
        }
        // 何もなければ例外発生
        throw new Exception();
      }
    }

    /// <summary>
    /// 画面の上端
    /// </summary>
    public double Top
    {
      get { return _top; }
      set
      {
        if (_top == value)
          return;
        _top = value;
        OnPropertyChanged("Top");
      }
    }
    /// <summary>
    /// 画面の左端
    /// </summary>
    public double Left
    {
      get { return _left; }
      set
      {
        if (_left == value)
          return;
        _left = value;
        OnPropertyChanged("Left");
      }
    }
    /// <summary>
    /// 画面の幅
    /// </summary>
    public double Width
    {
      get { return _width; }
      set 
      {
        if (_width == value)
          return;
        _width = value;
        OnPropertyChanged("Width");
      }
    }
    /// <summary>
    /// 画面の高さ
    /// </summary>
    public double Height
    {
      get { return _height; }
      set 
      {
        if (_height == value)
          return;
        _height = value;
        OnPropertyChanged("Height");
      }
    }
    /// <summary>
    /// 画面のタイトル
    /// </summary>
    public string Title
    {
      get { return _title; }
      set 
      {
        if (_title == value)
          return;
        _title = value;
        OnPropertyChanged("Title");
      }
    }

    /// <summary>
    /// 画面のURL直接入力欄の文字列
    /// </summary>
    public string DirectUrl
    {
      get { return _directurl; }
      set 
      {
        if (_directurl == value)
          return;
        _directurl = value;
        OnPropertyChanged("DirectUrl");
      }
    }

    /// <summary>
    /// 画面のヒント表示欄の文字列
    /// </summary>
    public string Hint
    {
      get { return _hint; }
      set 
      {
        if (_hint == value)
          return;
        _hint = value;
        OnPropertyChanged("Hint");
      }
    }

    /// <summary>
    /// タブに表示する項目
    /// </summary>
    public ObservableCollection<Main.TabPart> TabItems
    {
      get { return _tabitems; }
      set
      {
        // Reference comparison: assigning a new collection notifies, while adds and removes on the
        // current collection are reported by ObservableCollection's own CollectionChanged event.
        if (_tabitems == value)
          return;
        _tabitems = value;
        OnPropertyChanged("TabItems");
      }
    }

    public ICommand RefreshCommand
    {
      get
      {
        if (_refreshcommand == null)
        {
          _refreshcommand = new RelayCommand(
            ExcuteRefreshCommand,
            CanExcuteRefreshCommand);
        }
        return _refreshcommand;
      }
    }

    public ICommand DirectCommand
    {
      get
      {
        if (_directcommand == null)
        {
          _directcommand = new RelayCommand(
            ExcuteDirectCommand,
            CanExcuteDirectCommand);
        }
        return _directcommand;
      }
    }

    public ICommand SettingCommand
    {
      get
      {
        if (_settingcommand == null)
        {
          _settingcommand = new RelayCommand(
            ExcuteSettingCommand,
            CanExcuteSettingCommand);
        }
        return _settingcommand;
      }
    }

    public ICommand HintCommand
    {
      get
      {
        if (_hintcommand == null)
        {
          _hintcommand = new RelayCommand(
            ExcuteHintCommand,
            CanExcuteHintCommand);
        }
        return _hintcommand;
      }
    }
    
    #endregion

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="main"></param>
    public MainViewModel(IView.IMainView main)
    {
      // Viewの登録
      View = main;
      // ヒントの設定
      Hint = GetHint();

      // それぞれのパートを設定する
      TabItems = new ObservableCollection<Main.TabPart>();
      // 1チャンネル
      TabItems.Add(new Main.OpenChTabPart() { TopViewModel = this });
      // スレッドコレクション
      TabItems.Add(new Main.ScTabPart() { TopViewModel = this });
      // ライブドア
      TabItems.Add(new Main.LivedoorTabPart() { TopViewModel = this });
      // Twitter
      TabItems.Add(new Main.TwitterTabPart() { TopViewModel = this });

    }

    #region ボタンコマンド

    #region ｒｅｆｒｅｓｈボタン

    /// <summary>
    /// Refresh is always enabled; CurrentTab decides at execution time which tab reloads.
    /// </summary>
    private bool CanExcuteRefreshCommand(object param)
    {
      return true;
    }

    private void ExcuteRefreshCommand(object param)
    {
      // 現在のタブの更新を呼ぶ
      CurrentTab.Refresh();
    }
    #endregion

    #region URL直接入力ボタン

    /// <summary>
    /// Enablement depends only on the text in DirectUrl; UrlOpen still repeats its own
    /// null-or-empty check before classifying the address.
    /// </summary>
    private bool CanExcuteDirectCommand(object param)
    {
      // 文字列がからでなければ実行可能
      return DirectUrl.HasValue();
    }

    /// <summary>
    /// The direct box supplies no title, so an empty string is passed; it reaches the view only
    /// when the address is classified as a thread.
    /// </summary>
    private void ExcuteDirectCommand(object param)
    {
      // このクラスのURLオープンメソッドを呼出す
      UrlOpen(DirectUrl, "");
    }
    #endregion

    #region 設定ボタン

    private bool CanExcuteSettingCommand(object param)
    {
      return true;
    }

    private void ExcuteSettingCommand(object param)
    {
      // 設定ダイアログを表示する
      View.ShowSetting();
    }
    #endregion

    #region ヒントボタン

    private bool CanExcuteHintCommand(object param)
    {
      return true;
    }

    /// <summary>
    /// Each press draws independently, so the same tip can appear twice in a row; GetHint does not
    /// remember the previous pick.
    /// </summary>
    private void ExcuteHintCommand(object param)
    {
      // ヒントを設定する
      Hint = GetHint();
    }
    #endregion
    #endregion


    /// <summary>
    /// 各画面からの要求で、画面を開く
    /// </summary>
    /// <param name="url">開く対象</param>
    /// <param name="title">画面のタイトル</param>
    public void UrlOpen(string url, string title)
    {
      // URLが無効の場合中断
      if (url == null || url == "")
        return;
      // The bbs object is used only to classify the address and is disposed on every path;
      // for unsupported input it is null and there is nothing to dispose.
      using (IBbs bbs = BbsManager.Create(url))
      {
        // 指定されたURLがサポートしていない形式の場合
        if (bbs == null)
        {
          // ダイアログを表示
          showDialog("'{0}'\n対象のURLはサポート外です".Fmt(url));
          return;
        }

        switch (bbs.ModeType)
        {
            // したらばの場合はニコ生では表示できないのでスレッド画面を開く
          case BbsModeType.Board:
            // A board address goes straight to showThread, which reuses any existing tab with the
            // same address rather than adding another.
            showThread(url);
            break;
            // ニコ生の場合
          case BbsModeType.Thread:
            // ニコ生を開く
            showNiconico(url, title);
            // 該当の生放送に対応するしたらばを開いておく
            var boardUrl = BbsManager.ThreadToBoardUrl(url);
            // The board address is derived from the thread address, so one request leaves both the
            // live view and the board tab open; the view is asked first, then the tab list is
            // updated.
            showThread(boardUrl);
            break;
          // Any mode other than Board or Thread is reported with the same message as an address
          // that no handler recognised.
          default:
            // サポート外ならばエラー表示
            showDialog("'{0}'\n対象のURLはサポート外です".Fmt(url));
            break;
        }
      }
    }

    /// <summary>
    /// ニコ生を表示する
    /// </summary>
    /// <param name="url">ニコ生のURL</param>
    /// <param name="title">タイトル(無い場合は省略可)</param>
    void showNiconico(string url, string title)
    {
      // ニコ生を開く
      View.ShowNiconico(url, title);
    }

    /// <summary>
    /// したらばを表示する
    /// </summary>
    /// <param name="url">したらばのURL</param>
    void showThread(string url)
    {
      // タブ一覧から渡されたURLのタブを探す
      Main.BoardTabPart b = null;
      // The loop does not stop at a match, so if several board tabs share the address, the last
      // one in the collection is the one refreshed.
      foreach (var item in TabItems)
      {
        var t = item as Main.BoardTabPart;
        // スレッド一覧タブの場合にかつURLが等しい場合
        if (t != null && t.Url == url)
          b = t;
      }
      // 見つからない場合は新規に作成する
      if (b == null)
      {
        // A new board tab gets the same back-reference as the four fixed tabs and is appended at
        // the end of the collection, after them.
        b = new Main.BoardTabPart()
        {
          TopViewModel = this
        };
        TabItems.Add(b);
      }
      
      // 表示内容を更新する
      b.Refresh(url);
    }

    /// <summary>
    /// ダイアログを表示する
    /// </summary>
    /// <param name="message">表示する内容</param>
    void showDialog(string message)
    {
      View.ShowDialog(message);
    }

    /// <summary>
    /// ヒントを生成する
    /// </summary>
    /// <returns></returns>
    string GetHint()
    {
      // The tip list is rebuilt on every call; its count drives both the random index and the
      // total shown in the text.
      List<string> h = new List<string>();
      h.Add("したらばを使用する時は直接URLを指定してください");
      h.Add("Shift+Enterで書き込みが行えます");
      h.Add("ニコニコ画面を右クリックドラッグでドッキング対象を選択可能");

      // Random.Next() never returns a negative number, so the remainder falls in 0..Count-1; for
      // example, 7 % 3 = 1 picks the second tip and displays it as 2 of 3. The Random field is
      // initialised before the constructor body runs, so the constructor's first call can already
      // use it.
      int selected = r.Next() % h.Count;
      return "ヒント({0}/{1})：{2}".Fmt(selected + 1, h.Count, h[selected]);
    }

    #region イベントハンドラ
    /// <summary>
    /// 初期化完了時のイベントハンドラ
    /// </summary>
    public void OnLoaded(object sender, EventArgs e)
    {
      // イベント処理を通知
      if (_loaded != null)
        _loaded(sender, e);
    }

    /// <summary>
    /// 終了時のイベントハンドラ
    /// </summary>
    public void OnClosed(object sender, EventArgs e)
    {
      // 終了を通知
       if (_closed != null)
        _closed(sender, e);
        
    }
    #endregion
  }
}
