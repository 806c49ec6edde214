/*
 * String helpers for regex matching, formatting and cleaning up post HTML, plus a posts-per-day
 * calculation. BbsUtility tries each site's thread and board types in a fixed order on a URL, and
 * the first one that reports IsEnabled wins.
 */
using System;
using System.Text.RegularExpressions;

namespace Bbs
{
    static class Extensions
    {
        public static Match Match(this string str, string format)
        {
            var r1 = new Regex(format, RegexOptions.IgnoreCase);
            return r1.Match(str);
        }

        /// <summary>
        /// Tries the patterns in array order and returns the first successful match. It returns
        /// null, not a failed Match, when none match, so callers must check for null before reading
        /// Success.
        /// </summary>
        public static Match Match(this string str, string[] formats)
        {
            for (int i = 0; i < formats.Length; i++)
            {
                var r1 = new Regex(formats[i], RegexOptions.IgnoreCase);
                var m = r1.Match(str);
                if (m.Success)
                {
                    return m;
                }
            }

            return null;
        }

        public static string ReplaceReg(this string str, string search, string replace)
        {
            var r1 = new Regex(search, RegexOptions.IgnoreCase);
            return r1.Replace(str, replace);
        }

        public static bool HasValue(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }

        public static bool NoneValue(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static string Fmt(this string str, params object[] param)
        {
            return string.Format(str, param);
        }

        public static string ParseTextCh(this string text)
        {
            // Drops the first and last character: " abc " becomes "abc". Text shorter than two
            // characters makes Substring throw.
            text = text.Substring(1, text.Length - 2);
            text = ReplaceReg(text, "<a href=\".*?\" target=\"_blank\">(.*?)</a>", "$1");
            // The spaced form is replaced first, so " <br> " becomes one CRLF and its surrounding
            // spaces are not left behind; a bare "<br>" is handled next.
            text = text.Replace(" <br> ", Const.Enter);
            text = text.Replace("<br>", Const.Enter);

            // Decoding comes last, so an entity-encoded "&lt;br&gt;" in the post stays literal
            // text and is not turned into a line break.
            text = HtmlDecode(text);

            return text;
        }

        public static string ParseTextLivedoor(this string text)
        {
            // Same as ParseTextCh, except that nothing is trimmed from the ends and no spaced "
            // <br> " form is handled.
            text = ReplaceReg(text, "<a href=\".*?\" target=\"_blank\">(.*?)</a>", "$1");
            text = text.Replace("<br>", Const.Enter);

            text = HtmlDecode(text);
            return text;
        }

        public static int ParseIkioi(this int count, string threadId)
        {
            var now = DateTime.UtcNow;
            var epoc = Convert.ToDateTime("1970/1/1");
            var span = now - epoc;

            // threadId is read as a count of seconds since 1970. Text that is not a number makes
            // Convert throw FormatException.
            var start = Convert.ToDouble(threadId);
            var ageSeconds = span.TotalSeconds - start;

            // Clamping the age keeps brand-new threads from dividing by a tiny or negative age.
            if (ageSeconds < Const.勢い調整)
            {
                ageSeconds = Const.勢い調整;
            }

            // Posts per day: count 100 at age 3600 s gives 100/3600*86400 = 2400. A thread 10 s
            // old is treated as 60 s old, so 5 posts give 5/60*86400 = 7200. The division is done
            // in double because ageSeconds is a double.
            return (int)((count / ageSeconds) * (24 * 60 * 60));
        }

        public static string HtmlDecode(this string text)
        {
            return System.Web.HttpUtility.HtmlDecode(text);
        }
    }
    

    public class BbsUtility
    {
        /// <summary>
        /// Thread types are checked before all board types, so a URL that both a thread type and a
        /// board type accept is opened as a thread. Twitter is tried only as a thread.
        /// </summary>
        public static IBbs Create(string url)
        {
            var ochThread = new OpenCh.OpenChThread(url);
            if (ochThread.IsEnabled)
            {
                return ochThread;
            }

            var scThread = new Sc.ScThread(url);
            if (scThread.IsEnabled)
            {
                return scThread;
            }

            var livedoorThread = new Livedoor.LivedoorThread(url);
            if (livedoorThread.IsEnabled)
            {
                return livedoorThread;
            }

            var yyThread = new YY.YYThread(url);
            if (yyThread.IsEnabled)
            {
                return yyThread;
            }

            var twitterThread = new Twitter.TwitterThread(url);
            if (twitterThread.IsEnabled)
            {
                return twitterThread;
            }

            var ochBoard = new OpenCh.OpenChBoard(url);
            if (ochBoard.IsEnabled)
            {
                return ochBoard;
            }

            var scBoard = new Sc.ScBoard(url);
            if (scBoard.IsEnabled)
            {
                return scBoard;
            }

            var livedoorBoard = new Livedoor.LivedoorBoard(url);
            if (livedoorBoard.IsEnabled)
            {
                return livedoorBoard;
            }

            var yyBoard = new YY.YYBoard(url);
            if (yyBoard.IsEnabled)
            {
                return yyBoard;
            }

            // No type accepted the URL.
            return null;
        }

        public static string ThreadToBoardUrl(string url)
        {
            // Uses the same parsers with the same second argument, true, as IsThreadUrl, but
            // leaves out Twitter, so a Twitter URL gives null here.
            var ochParse = new OpenCh.OpenChUrlParse(url, true);
            if (ochParse.IsEnabled)
            {
                return ochParse.GetBoradUrl();
            }

            var scParse = new Sc.ScUrlParse(url, true);
            if (scParse.IsEnabled)
            {
                return scParse.GetBoradUrl();
            }

            var livedoorParse = new Livedoor.LivedoorUrlParse(url, true);
            if (livedoorParse.IsEnabled)
            {
                return livedoorParse.GetBoradUrl();
            }

            var yyParse = new YY.YYUrlParse(url, true);
            if (yyParse.IsEnabled)
            {
                return yyParse.GetBoradUrl();
            }

            return null;
        }

        public static bool IsBoradUrl(string url)
        {
            var ochParse = new OpenCh.OpenChUrlParse(url, false);
            if (ochParse.IsEnabled)
            {
                return true;
            }

            var scParse = new Sc.ScUrlParse(url, false);
            if (scParse.IsEnabled)
            {
                return true;
            }

            var livedoorParse = new Livedoor.LivedoorUrlParse(url, false);
            if (livedoorParse.IsEnabled)
            {
                return true;
            }

            var yyParse = new YY.YYUrlParse(url, false);
            if (yyParse.IsEnabled)
            {
                return true;
            }

            // The order only affects which parser runs first; the result is true if any parser
            // accepts the URL.
            var twitterParse = new Twitter.TwitterUrlParse(url, false);
            if (twitterParse.IsEnabled)
            {
                return true;
            }

            return false;
        }

        public static bool IsThreadUrl(string url)
        {
            var ochParse = new OpenCh.OpenChUrlParse(url, true);
            if (ochParse.IsEnabled)
            {
                return true;
            }

            var scParse = new Sc.ScUrlParse(url, true);
            if (scParse.IsEnabled)
            {
                return true;
            }

            var livedoorParse = new Livedoor.LivedoorUrlParse(url, true);
            if (livedoorParse.IsEnabled)
            {
                return true;
            }

            var yyParse = new YY.YYUrlParse(url, true);
            if (yyParse.IsEnabled)
            {
                return true;
            }

            var twitterParse = new Twitter.TwitterUrlParse(url, true);
            if (twitterParse.IsEnabled)
            {
                return true;
            }

            return false;
        }
    }
}
