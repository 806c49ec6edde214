/*
 * Declares the single call a niconico view must provide: StartFlowText.
 */
namespace NicoHeehaw.ViewModel.IView
{
  /// <summary>
  /// ニコ生用のIViewインターフェース
  /// </summary>
  public interface INiconicoView
  {
    void StartFlowText(string text);
  }
}
