#region Imports

using System;

#endregion

namespace Bbs.Ch
{
    /// <summary>
    /// 【????】
    /// 掲示物の情報の実装
    /// </summary>
    public class ChBbsInfo : IBbsInfo
    {
        #region プロパティ

        /// <summary>
        /// URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// スレッド名
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 最大スレッド保持数
        /// </summary>
        public int ThreadMax { get; set; }

        /// <summary>
        /// 最新のスレッド番号
        /// </summary>
        public int CurrentNo { get; set; }

        /// <summary>
        /// 最終更新日時
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// 差分取得で次に読み取るバイト位置
        /// </summary>
        public long Range { get; set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChBbsInfo(IBbsUrlParse parse)
        {
            Url = parse.Url;
            Title = Cache.GetTitle(parse.Url);

            // スレッド情報
            ThreadMax = 1000;
            // CurrentNo counts posts or threads already handed out; zero means the next fetch
            // numbers from 1.
            CurrentNo = 0;

            // レス単位情報
            LastModified = DateTime.MinValue;
            // Range zero with LastModified at MinValue means the next thread fetch asks for the
            // whole file rather than a differential tail.
            Range = 0;
        }

        #endregion
    }
}
