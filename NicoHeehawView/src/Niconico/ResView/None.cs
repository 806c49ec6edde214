/*
 * Two display choices: None accepts every comment and draws nothing, and OneList is List switched
 * into its single-line mode.
 */
using System.Collections.Generic;

namespace NicoHeehaw.View.Niconico.ResView
{
    /// <summary>
    /// なにも表示しない
    /// </summary>
    public class None : IResView
    {
        NicoLiveModule nlm;

        public None(NicoLiveModule n)
        {
            this.nlm = n;
        }

        #region IModule メンバー

        public void Load()
        {
        }
        public void Unload()
        {
        }
        #endregion
        #region Run

        public new bool Run(Bbs.BbsResItem res)
        {
            // Always true, with nothing added to the view.
            return true;
        }

        #endregion
    }

    /// <summary>
    /// 最新の1行のみ表示する
    /// </summary>
    public class OneList : List
    {
        public OneList(NicoLiveModule n)
            : base(n)
        {
            // Set in the constructor, before any Run call, so List.Run always picks LineOne.
            this.ModeOne = true;
        }
    }
}
