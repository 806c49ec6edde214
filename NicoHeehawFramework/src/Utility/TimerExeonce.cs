/*
 * Calls an action on a System.Threading.Timer every interval. An Interlocked flag skips any tick
 * that arrives while the previous call is still running, so calls never overlap. Dispose detaches
 * the timer and disposes it on a pool thread.
 */
using System;
using System.Threading;

namespace NicoHeehaw.Framework.Utility {
	public class TimerExeonce : IDisposable {
		private int _runFlg = 0;
		private Timer _timer;
		private Action _action;

		private int _interval;
		public int Interval { 
            get { return _interval; }
            set {
                _interval = value;
                // Setting the interval also fires a tick at once, because the due time is 0.
                _timer.Change(0, _interval);
            }
        }

		public TimerExeonce(Action action, int mSec) {
			_action = action;
			_runFlg = 0;
			_timer = new Timer(Tick, null, mSec, mSec);

			_interval = mSec;
		}

		private void Tick(object o) {
			// The flag changes from 0 to 1 only when no call is running. A busy tick returns
			// without waiting.
			if (Interlocked.CompareExchange(ref _runFlg, 1, 0) != 0) return;

			try {
                _action();
			}
			finally {
				_runFlg = 0;
			}
		}

		public void Dispose() {
			if (_timer != null) {
				var tmp = _timer;
				_timer = null;

				this.ThreadPool(_ => {
					tmp.Dispose();
					tmp = null;
				});
			}
		}
	}
}
