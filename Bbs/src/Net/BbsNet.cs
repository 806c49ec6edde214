/*
 * Wraps HttpWebRequest for board traffic: fetching whole or partial dat files and posting forms.
 * Every request goes through CreateRequest so the configured proxy applies, and every body is read
 * fully into memory before it is decoded with the caller's encoding. GetChThread turns each HTTP
 * outcome into a BbsResponse or a Bbs exception: 304 becomes BbsNotModifiedException, a mismatched
 * or unsatisfiable range becomes ContentLength -1, and other failures become BbsException. Post
 * carries cookies from call to call through Cache, keyed by host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Bbs.Net
{
    /// <summary>
    /// 通信結果
    /// </summary>
    public class BbsResponse
    {
        /// <summary>
        /// 受信データ（文字列）
        /// </summary>
        public string ContentData { get; set; }

        /// <summary>
        /// 最終更新日時
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// 受信したバイト数。差分取得が合わなかった時は -1
        /// </summary>
        public long ContentLength { get; set; }
    }

    /// <summary>
    /// 掲示板との HTTP 通信
    /// </summary>
    public static class BbsNet
    {
        /// <summary>
        /// 全体を取得する
        /// </summary>
        public static BbsResponse GetBbs(string url, Encoding enc)
        {
            // With range 0, neither the Range nor the If-Modified-Since header is sent, so this is
            // always a plain full download.
            return GetChThread(url, enc, DateTime.MinValue, 0);
        }

        /// <summary>
        /// dat の差分取得。range が 0 の時は全体を取得する。
        /// 差分は１バイト手前から要求し、その１バイトが改行でなければ（dat が置き換わった）-1 を返す。
        /// </summary>
        public static BbsResponse GetChThread(string url, Encoding enc, DateTime lastModified, long range)
        {
            var req = CreateRequest(url);
            if (0 < range)
            {
                // The request starts one byte before the length already held; for example, range
                // 1000 requests bytes=999-. If the dat has only grown, the first byte returned is
                // the held last newline, which the check below tests.
                req.AddRange(range - 1);
                req.IfModifiedSince = lastModified;
            }

            try
            {
                using (var res = (HttpWebResponse)req.GetResponse())
                {
                    var data = ReadAll(res);
                    var result = new BbsResponse() { LastModified = res.LastModified };
                    // 部分取得の時は、続きでなければ -1（部分取得でない応答は人大杉などのページとしてそのまま返す）
                    if (0 < range && res.StatusCode == HttpStatusCode.PartialContent)
                    {
                        // A 206 reply whose first byte is not '\n' means the earlier bytes
                        // changed, so the result signals a full reload with -1 and keeps the
                        // caller's lastModified.
                        if (data.Length == 0 || data[0] != '\n')
                        {
                            return new BbsResponse() { ContentData = "", LastModified = lastModified, ContentLength = -1 };
                        }
                        // Dropping the overlap byte makes ContentLength count only new bytes; for
                        // example, a 51-byte reply gives ContentLength 50.
                        data = data.Skip(1).ToArray();
                    }
                    result.ContentData = enc.GetString(data);
                    result.ContentLength = data.Length;
                    return result;
                }
            }
            catch (WebException ex)
            {
                // HttpWebRequest reports 304 and 416 as a WebException. ex.Response is null when
                // no response arrived, such as on a connection failure, and that case falls
                // through to BbsException.
                var res = ex.Response as HttpWebResponse;
                if (res != null && res.StatusCode == HttpStatusCode.NotModified)
                {
                    throw new BbsNotModifiedException();
                }
                if (res != null && res.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    return new BbsResponse() { ContentData = "", LastModified = lastModified, ContentLength = -1 };
                }
                throw new BbsException(ex.Message);
            }
        }

        /// <summary>
        /// 書き込み。postTable の値はそのまま送る（呼び元でエンコード済み）。
        /// ホストのクッキーを添えて送り、受け取ったクッキーを保存する。
        /// </summary>
        public static string Post(string url, string referer, Dictionary<string, string> postTable, CookieCollection cookies, Encoding enc)
        {
            var req = CreateRequest(url);
            var host = req.RequestUri.Host;
            req.Method = "POST";
            req.Referer = referer;
            req.ContentType = "application/x-www-form-urlencoded";
            // Each call gets a fresh container, filled first with the cookies saved for the host
            // and then with the caller's, and Set-Cookie values from the response are collected
            // into it as well.
            req.CookieContainer = new CookieContainer();
            var saved = Cache.GetCookies(host);
            if (saved != null)
            {
                req.CookieContainer.Add(req.RequestUri, saved);
            }
            if (cookies != null)
            {
                req.CookieContainer.Add(req.RequestUri, cookies);
            }

            // Encoding.ASCII turns any non-ASCII character into '?', so keys and values must
            // already be URL-encoded; nothing is encoded here.
            var body = Encoding.ASCII.GetBytes(string.Join("&", postTable.Select(x => x.Key + "=" + x.Value)));
            req.ContentLength = body.Length;

            try
            {
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (var res = (HttpWebResponse)req.GetResponse())
                {
                    var html = enc.GetString(ReadAll(res));
                    // Saves every cookie now held for the URI, old and new, so the next Post to
                    // this host sends them; this runs only after a successful response.
                    Cache.SetCookies(host, req.CookieContainer.GetCookies(req.RequestUri));
                    return html;
                }
            }
            catch (WebException ex)
            {
                throw new BbsException(ex.Message);
            }
        }

        static HttpWebRequest CreateRequest(string url)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            // UserAgent is set only together with the proxy; without a proxy host the request goes
            // direct with the default agent.
            if (Const.ProxyHost.HasValue())
            {
                req.Proxy = new WebProxy(Const.ProxyHost, Const.ProxyPort);
                req.UserAgent = Const.ProxyUserAgent;
            }
            return req;
        }

        static byte[] ReadAll(HttpWebResponse res)
        {
            using (var stream = res.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
