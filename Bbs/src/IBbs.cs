/*
 * Defines the common shape of a board or thread source: identity and capability flags, one info
 * object, full and incremental item lists, and posting. LivedoorThread shows how the parts fit:
 * GetInfo keeps the read position in CurrentNo, GetList restarts from the beginning, and
 * GetNewList continues after the last item read.
 */
using System;
using System.Collections.Generic;

namespace Bbs
{
    /// <summary>
    /// 掲示板の種類
    /// </summary>
    public enum BbsType
    {
        Ch,
        YY,
        Livedoor,
        Twitter,
        ftp2ch,
        Net
    }

    /// <summary>
    /// 取得モード（板一覧かスレッドか）
    /// </summary>
    public enum BbsModeType
    {
        Board,
        Thread
    }

    /// <summary>
    /// 板またはスレッドの取得と書き込み
    /// </summary>
    public interface IBbs : IDisposable
    {
        string Url { get; }
        bool IsEnabled { get; }
        BbsType Type { get; }
        BbsModeType ModeType { get; }
        bool IsKakikomi { get; }

        IBbsInfo GetInfo();
        List<IBbsItem> GetList();
        List<IBbsItem> GetNewList();
        void Kakikomi(string name, string mail, string text);
    }

    /// <summary>
    /// 板またはスレッドの情報
    /// </summary>
    public interface IBbsInfo
    {
        string Url { get; }
        string Title { get; }
        int ThreadMax { get; }
        /// <summary>
        /// This is settable so a reader can move its resume point; LivedoorThread writes the last
        /// response number here, and GetList resets it to 0.
        /// </summary>
        int CurrentNo { get; set; }
    }

    /// <summary>
    /// 一覧の１行（スレッドまたはレス）
    /// </summary>
    public interface IBbsItem
    {
        string Url { get; }
        string Text { get; }
    }

    /// <summary>
    /// URL解析結果
    /// </summary>
    public interface IBbsUrlParse
    {
        string Url { get; }
    }
}
