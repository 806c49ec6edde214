using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;

using System.Threading;

using CoreTweet;
using CoreTweet.Core;
using CoreTweet.Streaming;

namespace Bbs.Twitter
{
	public class TwitterThread : IBbs
	{
		/// <summary>
		/// スレッドへのURL
		/// </summary>
		public string Url
		{
			get
			{
                return _urlParse.GetThreadUrl();
			}
		}
		/// <summary>
		/// 掲示板への URL解析完了したか
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _urlParse.IsEnabled;
			}
		}

		/// <summary>
		/// 掲示板タイプ
		/// </summary>
		public BbsType Type
		{
			get
			{
				return BbsType.Twitter;
			}
		}

		/// <summary>
		/// 取得モード
		/// </summary>
		public BbsModeType ModeType
		{
			get
			{
				return BbsModeType.Thread;
			}
		}

		public bool IsKakikomi
		{
			get
			{
				return _urlParse.IsEnabled;
			}
		}
		/// <summary>
		/// Running post number shared by the stream thread; it is only changed while _streamList is
		/// locked.
		/// </summary>
		private int _streamCnt = 0;

		/// <summary>
		/// URL解析結果
		/// </summary>
		private TwitterUrlParse _urlParse;
		private IBbsInfo _info;

		/// <summary>
		/// 切れたストリームをつなぎ直すまでの秒数
		/// </summary>
		private const int RestartSec = 10;

		private System.Threading.Thread _streamThread = null;
		private IEnumerable<StreamingMessage> _stream = null;
		private List<IBbsItem> _streamList = null;

        public TwitterThread(string url) 
		{
			_urlParse = new TwitterUrlParse(url, true);
			_streamList = new List<IBbsItem>();
			_streamCnt = 0;
		}
		public void Dispose()
		{
			stopTwitterStream();
		}
		/// <summary>
		/// 掲示板情報取得
		/// </summary>
		/// <returns></returns>
		public IBbsInfo GetInfo()
		{
			if (_info == null) {
				_info = new TwitterBbsInfo(_urlParse);
			}
			return _info;
		}

		/// <summary>
		/// スレッドを一括取得する
		/// </summary>
		/// <returns></returns>
		public List<IBbsItem> GetList()
		{
			IBbsInfo info = GetInfo();
			info.CurrentNo = 0;

			return GetNewList();
		}

		/// <summary>
		/// 差分のみ取得する
		/// </summary>
		/// <returns></returns>
		public List<IBbsItem> GetNewList()
		{
			// Starts the stream the first time; each call then returns and clears whatever the
			// stream thread has queued since the last call.
			startTwitterStream(Url);

			List<IBbsItem> res = new List<IBbsItem>();
			lock (_streamList) {
				res.AddRange(_streamList);
				_streamList.Clear();
			}

			return res;
		}

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="name"></param>
		/// <param name="mail"></param>
		/// <param name="text"></param>
		public void Kakikomi(string name, string mail, string text)
		{
			var tokens = TwitterRoot.getTokens();
			tokens.Statuses.Update(
				new { status = this.Url + " " + text }
			);
		}

		private void startTwitterStream(string url)
		{
			// A null _stream means no stream is running, so only one reader thread exists at a
			// time; the lock keeps the caller and the restarting reader thread from both starting one.
			lock (_streamList)
			{
				if (_stream == null)
				{
					var tokens = TwitterRoot.getTokens();
					_stream = tokens.Streaming.StartStream(
						StreamingType.User,
						new StreamingParameters(track => url)
				   );
					_streamThread = new System.Threading.Thread(threadTwitterStream);
					_streamThread.Start();
				}
			}
		}

		private void stopTwitterStream()
		{
			if (_streamThread != null)
			{
				_streamThread.Abort();
				_streamThread = null;
			}
		}

		private void threadTwitterStream()
		{
			try
			{
				foreach (var msg in _stream)
				{
					if (msg is CoreTweet.Streaming.StatusMessage)
					{
						CoreTweet.Status status = (msg as CoreTweet.Streaming.StatusMessage).Status;

						// フィルタリング条件に引っかかったらskip
						if (isFilter(status.Text))
						{
							continue;
						}

						lock (_streamList)
						{
							// Retweets and posts starting with "【AD】" are dropped before
							// numbering, so numbers have no gaps.
							BbsResItem item = new BbsResItem()
							{
								Url = _urlParse.GetThreadUrl(),
								No = _streamCnt += 1,
								Name = status.User.ScreenName,
								Mail = "",
								Date = status.CreatedAt.ToString(),
								Text = status.Text,
								ID = status.User.Id.ToString(),
							};
							_streamList.Add(item);

						}
					}
				}
			}
			catch (Exception e)
			{
				// Any stream error is shown as a post from "システム" with the exception message.
				lock (_streamList)
				{
					BbsResItem item = new BbsResItem()
					{
						Url = _urlParse.GetThreadUrl(),
						No = _streamCnt += 1,
						Name = "システム",
						Mail = "",
						Date = System.DateTime.Now.ToString(),
						Text = e.Message,
						ID = "system",
					};
					_streamList.Add(item);
				}
			}
			// After the stream ends or fails, it waits RestartSec and is then cleared and restarted
			// from this thread, which reconnects without limit.
			System.Threading.Thread.Sleep(RestartSec * 1000);
			_stream = null;
			startTwitterStream(Url);
		}

		/// <summary>
		/// 表示をしない条件
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private bool isFilter(string text)
		{
			if (text.StartsWith("RT"))
			{
				return true;
			}
			if (text.StartsWith("【AD】"))
			{
				return true;
			}
			return false;
		}
    }
}
