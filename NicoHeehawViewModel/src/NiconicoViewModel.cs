/*
 * Backs a niconico live window: it holds the window geometry, a settings object taken from
 * SettingManager, the title and subtitle, the posting box state and four display-mode flags. The
 * view's lifecycle and mouse events enter through the public On* methods and are passed unchanged
 * to whoever subscribed to the matching public event. The class listens to its own
 * PropertyChanged, so switching IsKakikomiShow resizes and shows or collapses the posting box
 * without the view doing so itself.
 */
using System;
using System.Windows;

using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Manager.Setting;

namespace NicoHeehaw.ViewModel
{
  /// <summary>
  /// ニコ生用のViewModel
  /// </summary>
  public class NiconicoViewModel : Framework.ViewModel
  {
    #region イベント
    /// <summary>
    /// 初期化時のイベント
    /// </summary>
    public event EventHandler Loaded
    {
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
    /// checks for null first.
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
    private event EventHandler _closed;

    /// <summary>
    /// サイズ変更時のイベント
    /// </summary>
    public event EventHandler SizeChanged
    {
      add
      {
        _sizechanged += value;
      }
      remove
      {
        _sizechanged -= value;
      }
    }
    /// <summary>
    /// Raised only by OnSizeChanged, which forwards the caller's sender and arguments as given, so
    /// subscribers should not assume the sender is this view model.
    /// </summary>
    private event EventHandler _sizechanged;

    /// <summary>
    /// マウス左クリック押下時イベント
    /// </summary>
    public event EventHandler MouseDown
    {
      add
      {
        _mousedown += value;
      }
      remove
      {
        _mousedown -= value;
      }
    }
    /// <summary>
    /// The mouse events are typed as plain EventArgs, so position or button data is only available
    /// if the caller passed a richer type and the subscriber casts it.
    /// </summary>
    private event EventHandler _mousedown;

    /// <summary>
    /// マウス左クリック解除時イベント
    /// </summary>
    public event EventHandler MouseUp
    {
      add
      {
        _mouseup += value;
      }
      remove
      {
        _mouseup -= value;
      }
    }
    private event EventHandler _mouseup;

    /// <summary>
    /// マウス移動時イベント
    /// </summary>
    public event EventHandler MouseMove
    {
      add
      {
        _mousemove += value;
      }
      remove
      {
        _mousemove -= value;
      }
    }
    private event EventHandler _mousemove;

    /// <summary>
    /// マウスダブルクリック時イベント
    /// </summary>
    public event EventHandler MouseDoubleClick
    {
      add
      {
        _mousedoubleclick += value;
      }
      remove
      {
        _mousedoubleclick -= value;
      }
    }
    private event EventHandler _mousedoubleclick;
    #endregion

    #region メンバ変数

    /// <summary>
    /// Backing fields for the bound properties; each setter returns early when the value is
    /// unchanged, so no duplicate notifications are raised.
    /// </summary>
    private double _top;
    private double _left;
    private double _width;
    private double _height;

    /// <summary>
    /// Holds whatever DeepClone returned in the constructor; nothing in this class writes it back
    /// to SettingManager.
    /// </summary>
    private Niconico _clonesetting;
    private string _title;

    private string _subtitle;

    /// <summary>
    /// The show flag is the only input; the visibility and height below are set by
    /// NiconicoViewModel_PropertyChanged whenever the flag changes, overwriting any value assigned
    /// to them directly.
    /// </summary>
    private bool _iskakikomishow;
    /// <summary>
    /// Until IsKakikomiShow first becomes true, these keep their defaults: Visibility.Visible, the
    /// enum's zero value, and a height of 0. Setting the flag to false at the start changes
    /// nothing, so the handler does not run.
    /// </summary>
    private Visibility _kakikomivisibility;
    private double _kakikomiheight;

    private string _kakikomimail;
    private string _kakikominame;

    /// <summary>
    /// The four display flags are independent booleans; nothing in this class keeps them mutually
    /// exclusive.
    /// </summary>
    private bool _isviewflow;
    private bool _isviewonelist;
    private bool _isviewlist;
    private bool _isviewnone;
    #endregion

    #region プロパティ

    /// <summary>
    /// 関連付けられたView
    /// </summary>
    IView.INiconicoView View
    {
      get;
      set;
    }

    /// <summary>
    /// 現在ウィンドウの上端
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
    /// 現在ウィンドウの左端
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
    /// 現在ウィンドウの幅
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
    /// 現在ウィンドウの高さ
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

    public Niconico CloneSetting
    {
      get { return _clonesetting; }
      set 
      {
        // Reference comparison: assigning the same settings object is ignored, while a different
        // object notifies even if its contents match.
        if (_clonesetting == value)
          return;
        _clonesetting = value;
        OnPropertyChanged("CloneSetting");
      }
    }
    
    /// <summary>
    /// ウィンドウのタイトル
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
    /// ウィンドウの下に表示されるテキスト
    /// </summary>
    public string SubTitle
    {
      get { return _subtitle; }
      set
      {
        if (_subtitle == value)
          return;
        _subtitle = value;
        OnPropertyChanged("SubTitle");
      }
    }
    /// <summary>
    /// 書き込み欄を表示するかどうか
    /// </summary>
    public bool IsKakikomiShow
    {
      get { return _iskakikomishow; }
      set
      {
        if (_iskakikomishow == value)
          return;
        _iskakikomishow = value;
        OnPropertyChanged("IsKakikomiShow");
      }
    }
    /// <summary>
    /// 書き込み欄の表示状態
    /// </summary>
    public Visibility KakikomiVisibility
    {
      get { return _kakikomivisibility; }
      set 
      {
        if (_kakikomivisibility == value)
          return;
        _kakikomivisibility = value;
        OnPropertyChanged("KakikomiVisibility");
      }
    }
    /// <summary>
    /// 書き込み欄の高さ
    /// </summary>
    public double KakikomiHeight
    {
      get { return _kakikomiheight; }
      set 
      {
        if (_kakikomiheight == value)
          return;
        _kakikomiheight = value;
        OnPropertyChanged("KakikomiHeight");
      }
    }
    /// <summary>
    /// 書き込み欄のメール欄
    /// </summary>
    public string KakikomiMail
    {
      get { return _kakikomimail; }
      set
      {
        if (_kakikomimail == value)
          return;
        _kakikomimail = value;
        OnPropertyChanged("KakikomiMail");
      }
    }
    /// <summary>
    /// 書き込み欄の名前欄
    /// </summary>
    public string KakikomiName
    {
      get { return _kakikominame; }
      set
      {
        if (_kakikominame == value)
          return;
        _kakikominame = value;
        OnPropertyChanged("KakikomiName");
      }
    }

    /// <summary>
    /// 流れるコメントを表示するかどうか
    /// </summary>
    public bool IsViewFlow
    {
      get { return _isviewflow; }
      set
      { 
        if (_isviewflow == value)
          return;
        _isviewflow = value;
        OnPropertyChanged("IsViewFlow");
      }
    }
    /// <summary>
    /// １行リストを表示するかどうか
    /// </summary>
    public bool IsViewOneList
    {
      get { return _isviewonelist; }
      set
      {
        if (_isviewonelist == value)
          return;
        _isviewonelist = value;
        OnPropertyChanged("IsViewOneList");
      }
    }
    /// <summary>
    /// 全コメント一覧を表示するかどうか
    /// </summary>
    public bool IsViewList
    {
      get { return _isviewlist; }
      set
      {
        if (_isviewlist == value)
          return;
        _isviewlist = value;
        OnPropertyChanged("IsViewList");
      }
    }

    /// <summary>
    /// 何も表示しないかどうか
    /// </summary>
    public bool IsViewNone
    {
      get { return _isviewnone; }
      set
      {
        if (_isviewnone == value)
          return;
        _isviewnone = value;
        OnPropertyChanged("IsViewNone");
      }
    }

    #endregion

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="view">関連付けられたView</param>
    public NiconicoViewModel(IView.INiconicoView view)
    {
      View = view;
      // Assigned before the handler below is subscribed, so this first notification never reaches
      // NiconicoViewModel_PropertyChanged.
      CloneSetting = SettingManager.NicoHeehaw.Niconico.DeepClone();
      // Listening to its own notifications keeps the posting-box layout in step with
      // IsKakikomiShow however that property is set, whether by binding or by code.
      PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(NiconicoViewModel_PropertyChanged);
    }

    void NiconicoViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only IsKakikomiShow is handled; the two assignments below raise further notifications that
      // re-enter this handler but fall through because their names differ.
      if (e.PropertyName == "IsKakikomiShow")
      {
        if (IsKakikomiShow)
        {
          // Open state: a fixed height of 30 together with Visible; the setters skip notification
          // if the values already match.
          KakikomiHeight = 30;
          KakikomiVisibility = Visibility.Visible;
        }
        else
        {
          // Closed state: both height 0 and Collapsed, so the box takes no layout space.
          KakikomiHeight = 0;
          KakikomiVisibility = Visibility.Collapsed;
        }
      }
    }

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
      // イベント処理を通知
      if (_closed != null)
        _closed(sender, e);
    }

    /// <summary>
    /// サイズ変更時のイベントハンドラ
    /// </summary>
    public void OnSizeChanged(object sender, EventArgs e)
    {
      // イベント処理を通知
      if (_sizechanged != null)
        _sizechanged(sender, e);
    }

    /// <summary>
    /// マウス左クリック押下時のイベントハンドラ
    /// </summary>
    public void OnMouseDown(object sender, EventArgs e)
    {
      // イベント処理を通知
      if (_mousedown != null)
        _mousedown(sender, e);
    }

    /// <summary>
    /// マウス左クリック解除時のイベント
    /// </summary>
    public void OnMouseUp(object sender, EventArgs e)
    {
      // イベント処理を通知
      if (_mouseup != null)
        _mouseup(sender, e);
    }

    /// <summary>
    /// マウス移動時のイベントハンドラ
    /// </summary>
    public void OnMouseMove(object sender, EventArgs e)
    {
      // イベント処理を通知
      if (_mousemove != null)
        _mousemove(sender, e);
    }
    
    /// <summary>
    /// マウスダブルクリック時のイベントハンドラ
    /// </summary>
    public void OnMouseDoubleClick(object sender, EventArgs e)
    {
      // イベント処理を通知
      if (_mousedoubleclick != null)
        _mousedoubleclick(sender, e);
    }
  }
}
