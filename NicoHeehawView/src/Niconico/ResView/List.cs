/*
 * Shows comments as a list, trying BottomImage first and otherwise one of two line views chosen by
 * ModeOne, which is false here and set true by OneList.
 */
using System.Collections.Generic;

namespace NicoHeehaw.View.Niconico.ResView
{
    /// <summary>
    /// リスト形式の表示を行うクラスです
    /// </summary>
    public class List : IResView
    {
        public List(NicoLiveModule n)
        {
            this.BottomImage = new BottomImage(n);
            this.LineMulti = new LineMulti(n);
            this.LineOne = new LineOne(n);
        }

        #region IModule メンバー

        public void Load()
        {
            this.BottomImage.Load();
            this.LineMulti.Load();
            this.LineOne.Load();
        }
        public void Unload()
        {
            this.BottomImage.Unload();
            this.LineMulti.Unload();
            this.LineOne.Unload();
        }

        #endregion

        #region Run

        public new bool Run(Bbs.BbsResItem res)
        {
            // Image links take priority; text goes to LineOne or LineMulti, never both.
            return this.BottomImage.Run(res) || (ModeOne ? this.LineOne.Run(res) : this.LineMulti.Run(res));
        }
        protected bool ModeOne = false;
        BottomImage BottomImage;
        LineMulti LineMulti;
        LineOne LineOne;

        #endregion
    }
}
