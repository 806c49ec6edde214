namespace NicoHeehaw.ViewModel.IView
{
  /// <summary>
  /// メイン画面用のIViewインターフェース
  /// </summary>
  public interface IMainView
  {
    /// <summary>
    /// ニコ生を表示する
    /// </summary>
    /// <param name="url">表示するニコ生のURL</param>
    /// <param name="title">表示するニコ生のタイトル</param>
    void ShowNiconico(string url, string title);

    /// <summary>
    /// 設定ダイアログを表示する
    /// </summary>
    void ShowSetting();

    /// <summary>
    /// ダイアログを表示する
    /// </summary>
    /// <param name="message">表示する文</param>
    void ShowDialog(string message);
  }
}
