/*
 * Drives one live-thread watcher. It registers its thread URL with LiveManager, gets fetched
 * thread lists back through Tick and new posts through NewRes, and re-raises both as events.
 * statusTick runs on the TimerExeonce created in Load and counts down inside the current status.
 * When the countdown runs out it calls that status's callback, which asks a LiveThreadChange
 * subclass for replacement URLs and hands them to LiveManager. Tick starts the next-thread search
 * when nothing comes back or the thread is full; settings permitting, that search moves on to the
 * busiest thread after 59 attempts, and each path returns to periodic refresh.
 */
using System;
using System.Collections.Generic;
using Bbs;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Utility;
using NicoHeehaw.View.Live.SubModule;

namespace NicoHeehaw.View.Live {
	public class LiveModule : ILiveModule {
		/// <summary>
		/// イベントハンドラが宣言されている場合に、TickHanderイベントを発生させる
		/// </summary>
		public event TickEvent TickHander;
		/// <summary>
		/// イベントハンドラが宣言されている場合に、NewResHanderイベントを発生させる
		/// </summary>
		public event NewResEvent NewResHander;
		/// <summary>
		/// 文字列のイベントハンドラ
		/// </summary>
		public event MessageEvent MessageHander;
		/// <summary>
		/// ステータスが変化する周期
		/// </summary>
		private TimerExeonce _statusTimer;
		/// <summary>
		/// Starts as None, so the constructor's first SetStatus always takes effect; statusTick
		/// does nothing while it is None.
		/// </summary>
		private LiveStatusType _liveStatus;
		/// <summary>
		/// ステータスのカウントダウン
		/// </summary>
		private Int32 _liveStatusSec;

		/// <summary>
		/// ステータスのカウントダウンデフォルト値
		/// </summary>
		private Int32 _liveStatusDefSec;
		/// <summary>
		/// ステータスが変化したときに呼ばれるコールバック
		/// </summary>
		private Action<Int32> _liveStatusFunc;
		/// <summary>
		/// How many times the current status's callback has fired; reset to 0 on every status
		/// change and passed to the callback, so ruiji sees 1 on its first run.
		/// </summary>
		private Int32 _liveStatusCnt;

		private static Int32 StatusTimerMSec => Extensions.秒(1);
		private static Int32 StatusRefresh => Extensions.分(10);
		private static Int32 StatusRuiji => Extensions.秒(10);
		private static Int32 StatusIkioi => Extensions.ミリ秒(1);
		/// <summary>
		/// Counts consecutive ruiji calls that found at least one candidate; any empty search sets
		/// it back to 0.
		/// </summary>
		private Int32 ruijiCnt;
		/// <summary>
		/// Set once the "moved" message has gone out in the current search, so that message is
		/// raised only once; cleared on the search's first call.
		/// </summary>
		private Boolean ruijiFlg;
		/// <summary>
		/// URL and title snapshot taken on the first ruiji call; later searches keep using it even
		/// after Tick replaces Url and Title.
		/// </summary>
		private String ruijiUrl;
		private String ruijiTitle;

		/// <summary>
		/// ライブの状態
		/// </summary>
		public enum LiveStatusType {
			None,
			リフレッシュ,
			類似スレに移動,
			勢いスレに移動,
		}

		/// <summary>
		/// TickHanderプロパティ
		/// </summary>
		/// <param name="threads">スレッド情報のリスト</param>
		public delegate void TickEvent(List<LiveThreadItem> threads);
		/// <summary>
		/// NewResHanderプロパティ
		/// </summary>
		/// <param name="liveThreadItem">ライブスレッドの新規レス</param>
		/// <param name="newRes">新規追加レス</param>
		public delegate void NewResEvent(LiveThreadItem liveThreadItem, List<BbsResItem> newRes);
		/// <summary>
		/// MessageHanderプロパティ
		/// </summary>
		/// <param name="str">メッセージ</param>
		public delegate void MessageEvent(String str);


		/// <summary>
		/// イベントハンドラが宣言されている場合に、TickHanderイベントを発生させる
		/// </summary>
		/// <param name="threads">スレッドのリスト</param>
		public void OnTick(List<LiveThreadItem> threads) => TickHander?.Invoke(threads);
		/// <summary>
		/// イベントハンドラが宣言されている場合に、NewResHanderイベントを発生させる
		/// </summary>
		/// <param name="liveThreadItem">スレッドの情報</param>
		/// <param name="newRes">増えたデータ</param>
		public void OnNewRes(LiveThreadItem liveThreadItem,List<BbsResItem> newRes) => NewResHander?.Invoke(liveThreadItem, newRes);
		/// <summary>
		/// イベントハンドラが宣言されている場合に、MessageHanderイベントを発生させる
		/// </summary>
		/// <param name="str">発生させるメッセージ</param>
		public void OnMessage(String str) => MessageHander?.Invoke(str);

		/// <summary>
		/// 現在見に行ってるスレのタイトル
		/// </summary>
		public String Title { get; private set; }
		public String Url { get; private set; }
		/// <summary>
		/// Status and callback count as text, for example Live(リフレッシュ,3).
		/// </summary>
		public String Debug => ($"Live({_liveStatus},{_liveStatusCnt})");

		/// <summary>
		/// ライブの準備
		/// </summary>
		/// <param name="title">LiveModuleの引数で指定したtitleを代入する</param>
		/// <param name="url">LiveModuleの引数で指定したurlを代入する</param>
		public LiveModule(String url, String title) {
			this.Url = url;
			this.Title = title;
			// Only prepares the refresh countdown; nothing runs until Load creates the timer.
			SetStatus(LiveStatusType.リフレッシュ);
		}
		/// <summary>
		/// 監視待ち受けタイマー、スレの情報取得
		/// </summary>
		public void Load() {
			_statusTimer = new TimerExeonce(statusTick, StatusTimerMSec);
			LiveManager.Add(this, new List<String> { Url });
		}
		/// <summary>
		/// タイマー解除
		/// </summary>
		public void Unload() {
			// The null check lets Unload run before Load, or twice.
			if (_statusTimer != null) {
				_statusTimer.Dispose();
				_statusTimer = null;
			}
			LiveManager.Remove(this);
		}
		/// <summary>
		/// Liveスレのレスがおくられた時の処理
		/// </summary>
		/// <param name="item">スレッドの情報</param>
		/// <param name="resItems">増えたデータ</param>
		public void NewRes(LiveThreadItem item, List<BbsResItem> resItems) {
			// Keeps an existing title and fills it from the thread only when HasNone reports it
			// unset.
			if (Title.HasNone()) {
				Title = item.Title;
			}
			OnNewRes(item, resItems);
		}
		/// <summary>
		/// ライブスレが取得されたときの処理
		/// </summary>
		/// <param name="items">スレッドのリスト</param>
		public void Tick(List<LiveThreadItem> items) {
			// The first item becomes the watched thread, so later refreshes and searches start
			// from it.
			if (0 < items.Count) {
				Title = items[0].Title;
				Url = items[0].Url;
			}
			// Both cases request the next-thread search; SetStatus ignores the request while
			// already searching, so repeated ticks do not restart the countdown or the attempt
			// count.
			if (items.Count == 0) {//類似スレ見つからないとき
				SetStatus(LiveStatusType.類似スレに移動);
			} else if (items[0].ThreadMax <= items[0].CurrentNo) {//次スレがあるとき
				SetStatus(LiveStatusType.類似スレに移動);
			}
			OnTick(items);
		}
		/// <summary>
		/// ステータスを設定する
		/// </summary>
		/// <param name="status">設定するステータス</param>
		private void SetStatus(LiveStatusType status) {
			// Settings can turn a request into a refresh: with RuijiIdou off, the next-thread
			// search becomes a refresh, and with RuijiIdou on but IkioiIdou off, the
			// busiest-thread move does too.
			if (status == LiveStatusType.類似スレに移動 && !SettingManager.NicoHeehaw.RuijiIdou) {
				status = LiveStatusType.リフレッシュ;
			} else if (status == LiveStatusType.勢いスレに移動 && SettingManager.NicoHeehaw.RuijiIdou && !SettingManager.NicoHeehaw.IkioiIdou) {
				status = LiveStatusType.リフレッシュ;
			}
			// Setting the same status again returns here and leaves the countdown and count
			// untouched.
			if (_liveStatus == status) return;
			_liveStatus = status;
			switch (status) {
			case LiveStatusType.リフレッシュ:
				// The refresh callback first fires after a full StatusRefresh and then once every
				// StatusRefresh.
				_liveStatusSec = _liveStatusDefSec = StatusRefresh;
				_liveStatusFunc = refresh;
				_liveStatusCnt = 0;
				break;
			case LiveStatusType.類似スレに移動:
				// Zero makes the next statusTick run out at once and call ruiji with count 1;
				// after that the search repeats every StatusRuiji.
				_liveStatusSec = 0;//1秒以下で切り上げる
				_liveStatusDefSec = StatusRuiji;
				_liveStatusFunc = ruiji;
				_liveStatusCnt = 0;
				break;
			case LiveStatusType.勢いスレに移動:
				_liveStatusSec = 0;//1秒以下で切り上げる
				_liveStatusDefSec = StatusIkioi;
				_liveStatusFunc = ikioi;
				_liveStatusCnt = 0;
				break;
			default:
				// Reached only for None.
				throw new Exception();
			}
		}

		/// <summary>
		/// ステータスのタイマー
		/// </summary>
		private void statusTick() {
			if (_liveStatus == LiveStatusType.None) return;
			// When the remainder drops to zero or below, the count rises, the callback runs, and
			// the countdown restarts from the default. If the callback changed the status, the
			// restart uses the new status's default, so the new callback waits one full period
			// instead of firing on the next tick.
			_liveStatusSec -= StatusTimerMSec;
			if (_liveStatusSec <= 0) {
				_liveStatusCnt++;
				if (_liveStatusFunc != null) _liveStatusFunc(_liveStatusCnt);
				_liveStatusSec = _liveStatusDefSec;
			}
		}

		/// <summary>
		/// スレッドのリフレッシュ
		/// </summary>
		/// <param name="cnt">処理された回数</param>
		public void refresh(Int32 cnt) {
			// Replaces the watched set with whatever LiveThreadChangeDT finds from the current Url
			// and Title; the list can be empty.
			LiveManager.Add(this, new LiveThreadChangeDT().Start(Url, Title));
		}

		/// <summary>
		/// 類似スレ移動
		/// </summary>
		/// <param name="cnt">処理された回数</param>
		private void ruiji(Int32 cnt) {
			switch (cnt) {
			case 1:
				ruijiCnt = 0;
				ruijiFlg = false;
				ruijiUrl = Url;
				ruijiTitle = Title;
				OnMessage("次スレ移動開始");
				break;
			// The 60th call comes after 59 searches that never reached five consecutive hits, and
			// it hands over to the busiest-thread move without searching.
			case 60:
				SetStatus(LiveStatusType.勢いスレに移動);
				return;
			}

			var ls = new LiveThreadChangeDT().Start(ruijiUrl, ruijiTitle);
			// The count is read before the list is handed to LiveManager.
			int cnt2 = ls.Count;
			LiveManager.Add(this, ls);
			if (cnt2 == 0) {
				ruijiCnt = 0;
				return;
			}
			ruijiCnt++;
			if (!ruijiFlg) {
				OnMessage("次スレに移動しました");
				ruijiFlg = true;
			}
			// For example, hits on calls 3 to 7 bring ruijiCnt to 5 on call 7 and end the search
			// in refresh; a miss on call 5 starts the run again from 0.
			if (ruijiCnt == 5) {
				SetStatus(LiveStatusType.リフレッシュ);
				return;
			}
		}
		/// <summary>
		/// 勢いスレ移動
		/// </summary>
		/// <param name="cnt">処理された回数</param>
		private void ikioi(Int32 cnt) {
			// Searches from the current Url and Title, not from the ruiji snapshot.
			LiveManager.Add(this, new LiveThreadChangeIkioi().Start(Url, Title));
			// Back to refresh once moved; every Add resets the thread's interval in LiveManager.
			SetStatus(LiveStatusType.リフレッシュ);
		}
	}
}
