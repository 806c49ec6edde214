/*
 * Defines the exceptions the board classes throw and the arguments for a posting confirmation.
 * BbsException is the base type. BbsAboneException is thrown when a server overload page arrives.
 * BbsKakikoException carries a posting restriction with its wait time. BbsNotModifiedException
 * carries no extra data.
 */
using System;

namespace Bbs
{
	/// <summary>
	/// 独自定義例外クラス
	/// </summary>
	public class BbsException : Exception
	{
        public BbsException()
        {
        }
		public BbsException(string message)
			: base(message)
		{
		}
	}

    public class BbsAboneException : BbsException
    {
        public BbsAboneException()
        {
        }
    }

	

	public class BbsKakikoConfirmEventArgs : EventArgs
	{
		public bool Handled
		{
			get;
			set;
		}

		public string Message
		{
			get;
			set;
		}

		public BbsKakikoConfirmEventArgs()
		{
		}
	}

	/// <summary>
	/// 2chの書き込み規制がかかった時の例外クラス
	/// </summary>
	public class BbsKakikoException : BbsException
	{
		/// <summary>
		/// Seconds to wait before posting again, parsed from the server's error text; 0 when the
		/// message gave no wait time.
		/// </summary>
		public int KakikoTime { get; internal set; }

		public BbsKakikoException(string message)
			: base(message)
		{
			KakikoTime = 0;
		}

		public BbsKakikoException(string message, int kakikoTime)
			: base(message)
		{
			KakikoTime = kakikoTime;
		}
	}

	public class BbsNotModifiedException : BbsException
	{
        public BbsNotModifiedException()
        {
        }
	}
}
