/*
 * Runs one action on the thread pool with cooperative cancellation. The action receives this
 * instance and is expected to poll IsAborting. Abort moves Run to Aborting. When the action
 * returns, Aborting becomes Aborted and Run becomes None. AbortAndWait spins until the action has
 * ended.
 */
using System;
using System.Threading;

namespace NicoHeehaw.Framework.Utility {
	public class ThreadPoolEx {
		private enum ThreadStatus {
			None, Run, Aborting, Aborted
		}
		private volatile ThreadStatus status = ThreadStatus.None;
		public bool IsAborting { get { return status == ThreadStatus.Aborting; } }
		public void Execute(Action<ThreadPoolEx> action) {
			// Run is set before queueing, so an abort asked before the pool thread starts is kept.
			status = ThreadStatus.Run;
			ThreadPool.QueueUserWorkItem(_ => {
				try {
					action(this);
				}
				finally {
					// The lock orders this update with Abort, so an abort is either seen here or
					// not made at all.
					lock(this) {
						if(status == ThreadStatus.Aborting) status = ThreadStatus.Aborted;
						if(status == ThreadStatus.Run) status = ThreadStatus.None;
					}
				}
			});
		}
		public void AbortAndWait() {
			switch(status) {
				case ThreadStatus.Run:
				case ThreadStatus.Aborting:
					Abort();
					while(status == ThreadStatus.Aborting) Thread.Sleep(0);
					status = ThreadStatus.None;
					break;
			}
		}
		public void Abort() {
			lock(this) {
				if(status == ThreadStatus.Run)
					status = ThreadStatus.Aborting;
			}
		}
	}
}
