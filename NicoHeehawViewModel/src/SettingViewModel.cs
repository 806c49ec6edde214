/*
 * Backs the settings dialog: it fills Tmp from SettingManager's settings through DeepClone and
 * lets the dialog edit Tmp. OK copies a fixed list of fields from Tmp into
 * SettingManager.NicoHeehaw one by one, raises OnSettingUpdate once, and then closes the view.
 * Cancel closes the view without copying anything. A separate command resets Tmp's channel filter
 * to the default and is enabled only while the filter differs from it.
 */
using System;
using System.Windows.Input;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Manager.Setting;

namespace NicoHeehaw.ViewModel
{
  /// <summary>
  /// 設定ダイアログ用のViewModel
  /// </summary>
  public class SettingViewModel : Framework.ViewModel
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
    /// Backing delegate for Loaded; it is null until a handler subscribes, which is why OnLoaded
    /// checks for null first.
    /// </summary>
    private event EventHandler _loaded;

    #endregion

    #region メンバ変数

    /// <summary>
    /// Working settings the dialog binds to; only the fields listed in ExcuteOKCommand are ever
    /// copied from here into SettingManager.
    /// </summary>
    NicoHeehawSet _tmp;

    /// <summary>
    /// Each command is created on the first read of its property and then cached, so bindings share
    /// one instance.
    /// </summary>
    ICommand _cancelcommand;
    ICommand _okcommand;

    ICommand _main_filterdefcommand;
    #endregion

    #region プロパティ

    /// <summary>
    /// 関連付けられたView
    /// </summary>
    IView.ISettingView View
    {
      get;
      set;
    }

    public NicoHeehawSet Tmp
    {
      get { return _tmp; }
      set 
      {
        // Reference comparison: only assigning a different object notifies; changes to Tmp's own
        // members do not go through this setter.
        if (_tmp == value)
          return;
        _tmp = value;
        OnPropertyChanged("Tmp");
      }
    }

    public ICommand CancelCommand
    {
      get
      {
        if (_cancelcommand == null)
        {
          _cancelcommand = new RelayCommand(
            ExcuteCancelCommand,
            CanExcuteCancelCommand);
        }
        return _cancelcommand;
      }
    }

    public ICommand OKCommand
    {
      get
      {
        if (_okcommand == null)
        {
          _okcommand = new RelayCommand(
            ExcuteOKCommand,
            CanExcuteOKCommand);
        }
        return _okcommand;
      }
    }

    public ICommand Main_FilterDefCommand
    {
      get
      {
        if (_main_filterdefcommand == null)
        {
          _main_filterdefcommand = new RelayCommand(
             ExcuteMain_FilterDefCommand,
             CanExcuteMain_FilterDefCommand);
        }
        return _main_filterdefcommand;
      }
    }
    #endregion

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="view"></param>
    public SettingViewModel(IView.ISettingView view)
    {
      // Viewの登録
      View = view;

      // Tmp is filled once, when the view model is created; afterwards the dialog's edits go into
      // Tmp until OK or Cancel.
      Tmp = SettingManager.NicoHeehaw.DeepClone();
    }

    #region ボタンコマンド

    #region 取消ボタン

    private bool CanExcuteCancelCommand(object param)
    {
      return true;
    }

    /// <summary>
    /// Closes without copying any field from Tmp into SettingManager and without raising
    /// OnSettingUpdate.
    /// </summary>
    private void ExcuteCancelCommand(object param)
    {
      // キャンセルボタン押下時は単純に終了する
      View.Close();
    }
    #endregion

    #region OKボタン

    private bool CanExcuteOKCommand(object param)
    {
      return true;
    }

    /// <summary>
    /// Copies field by field onto the existing SettingManager.NicoHeehaw rather than replacing it,
    /// so code holding that object keeps the same instance; a setting not listed here is not saved
    /// by OK.
    /// </summary>
    private void ExcuteOKCommand(object param)
    {
      // まずは一時用の値をコピーする
      SettingManager.NicoHeehaw.ProxyHost = Tmp.ProxyHost;
      SettingManager.NicoHeehaw.ProxyPort = Tmp.ProxyPort;
      SettingManager.NicoHeehaw.LiveReloadTime = Tmp.LiveReloadTime;
      SettingManager.NicoHeehaw.LiveMinThreadTime = Tmp.LiveMinThreadTime;
      SettingManager.NicoHeehaw.LiveMaxThreadTime = Tmp.LiveMaxThreadTime;
      SettingManager.NicoHeehaw.AdThreadIgnore = Tmp.AdThreadIgnore;
      SettingManager.NicoHeehaw.RuijiIdou = Tmp.RuijiIdou;
      SettingManager.NicoHeehaw.IkioiIdou = Tmp.IkioiIdou;
      SettingManager.NicoHeehaw.LiveThreadMax = Tmp.LiveThreadMax;
      SettingManager.NicoHeehaw.ImageTime = Tmp.ImageTime;
      SettingManager.NicoHeehaw.ImageEnable = Tmp.ImageEnable;
      SettingManager.NicoHeehaw.ImageCacheTime = Tmp.ImageCacheTime;

      // Of Main, only ChFilter is copied.
      SettingManager.NicoHeehaw.Main.ChFilter = Tmp.Main.ChFilter;

      // Niconico values are assigned onto the existing Niconico object, member by member, rather
      // than replacing the object.
      SettingManager.NicoHeehaw.Niconico.TitleFmt = Tmp.Niconico.TitleFmt;
      SettingManager.NicoHeehaw.Niconico.Overflow_Mojisuu = Tmp.Niconico.Overflow_Mojisuu;
      SettingManager.NicoHeehaw.Niconico.Overflow_MojiTime = Tmp.Niconico.Overflow_MojiTime;
      SettingManager.NicoHeehaw.Niconico.Overflow_AAEnable = Tmp.Niconico.Overflow_AAEnable;
      SettingManager.NicoHeehaw.Niconico.Overflow_FontFamily = Tmp.Niconico.Overflow_FontFamily;
      SettingManager.NicoHeehaw.Niconico.Overflow_FontSize = Tmp.Niconico.Overflow_FontSize;
      SettingManager.NicoHeehaw.Niconico.Overflow_FontBold = Tmp.Niconico.Overflow_FontBold;
      
      // List settings are the last group; after them OnSettingUpdate is raised once, so listeners
      // are notified only after every listed field has been assigned, and the view closes last.
      SettingManager.NicoHeehaw.Niconico.List_MojiTime = Tmp.Niconico.List_MojiTime;
      SettingManager.NicoHeehaw.Niconico.List_FontFamily = Tmp.Niconico.List_FontFamily;
      SettingManager.NicoHeehaw.Niconico.List_FontSize = Tmp.Niconico.List_FontSize;
      SettingManager.NicoHeehaw.Niconico.List_FontBold = Tmp.Niconico.List_FontBold;

      // 各値が更新されたことを通知する
      SettingManager.OnSettingUpdate(null, null);
      // 設定が終わったのでダイアログを閉じる
      View.Close();
    }
    #endregion

    #region 標準設定に戻すボタン
    // 標準設定に戻すボタンのコマンド
    private bool CanExcuteMain_FilterDefCommand(object param)
    {
      // Enabled only while Tmp's filter differs from the default under !=; once the reset below
      // has run, the two compare equal and the command is disabled.
      return Tmp.Main.ChFilter != SettingManager.NicoHeehaw.Main.ChFilterDefault;
    }
    private void ExcuteMain_FilterDefCommand(object param)
    {
      // Writes only to Tmp; the default reaches SettingManager only if OK is then pressed.
      Tmp.Main.ChFilter = SettingManager.NicoHeehaw.Main.ChFilterDefault;
    }
    #endregion

    #endregion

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
    #endregion
  }
}
