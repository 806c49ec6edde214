/*
 * Holds a board's title, thread limit and current number, filling title and limit from the board's
 * settings text when the URL parsed. That text is downloaded as EUC-JP once per settings URL
 * through the cache and read as KEY=VALUE lines.
 */
#region Imports

using System;
using System.Text;
using Bbs.Net;

#endregion

namespace Bbs.Livedoor
{
    /// <summary>
    /// 【????】
    /// 掲示物の情報の実装
    /// </summary>
    public class LivedoorBbsInfo : IBbsInfo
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

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LivedoorBbsInfo(LivedoorUrlParse parse)
        {
            Url = parse.Url;
            // Starts from the cached title; Init overwrites it only when the settings text has
            // BBS_TITLE.
            Title = Cache.GetTitle(parse.Url);
            // Stays 0 when the URL did not parse or the settings lack BBS_THREAD_STOP.
            ThreadMax = 0;
            CurrentNo = 0;

            Init(parse);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init(LivedoorUrlParse parse)
        {
            // BBS情報の作成
            if (parse.IsEnabled)
            {
                // BBS情報の取得
                var infoUrl = parse.GetBoardInfoUrl();
                // Cached by type and settings URL, so later infos for the same board reuse the
                // text without downloading it again.
                var info = Cache.AutoCache<string>(GetType(), infoUrl, () =>
                    {
                        return BbsNet.GetBbs(infoUrl, Encoding.GetEncoding("EUC-JP")).ContentData;
                    });

                // BBS情報の解析
                foreach (var line in info.Split('\n'))
                {
                    if (line.NoneValue()) continue;

                    // Only text up to a second "=" is kept as the value; each non-empty line needs
                    // at least one "=".
                    var data = line.Split('=');
                    var key = data[0];
                    var value = data[1];
                    // Keys other than these two are ignored.
                    switch (key)
                    {
                        case "BBS_TITLE":
                            {
                                Title = value;
                            }
                            break;
                        case "BBS_THREAD_STOP":
                            {
                                // Convert.ToInt32 throws on a non-numeric value, which stops
                                // construction.
                                ThreadMax = Convert.ToInt32(value);
                            }
                            break;
                    }
                }
            }
        }

        #endregion
    }
}
