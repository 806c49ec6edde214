namespace NicoHeehaw.ViewModel.IView
{
  /// <summary>
  /// 設定ダイアログ用のViewインターフェース
  /// </summary>
  public interface ISettingView
  {
    /// <summary>
    /// Closes the settings dialog; used by both OK and Cancel.
    /// </summary>
    void Close();
  }
}
