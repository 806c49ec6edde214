/*
 * Gathers user32 window functions declared through P/Invoke, with the constants and structs they
 * use. POINT and RECT use plain int fields to match the native layouts. Messages go through
 * SendMessage with pointer-sized wParam and lParam. GetTopParent repeats GetParent to reach the
 * outermost window.
 */
using System;
using System.Runtime.InteropServices;

namespace NicoHeehaw.Framework {
	//Win32APIを呼ぶ関数集
	
	public class Win32API {
		#region 定数の定義
		/// <summary>
		/// These are the standard Win32 values for WM_COPYDATA and the start of the WM_USER range.
		/// SW_NORMAL is the ShowWindow command 1.
		/// </summary>
		public const int WM_COPYDATA = 0x4A;
		public const int WM_USER = 0x400;
		public const int SW_NORMAL = 1;
		#endregion
		/// <summary>
		/// Passed by value to WindowFromPoint as two ints, x then y.
		/// </summary>
		public struct POINT {
			public int x;
			public int y;
			public POINT(int _x, int _y) {
				x = _x;
				y = _y;
			}
		}
		[DllImport("user32.dll")]
		public static extern IntPtr WindowFromPoint(POINT Point);

		/// <summary>
		/// The four ints follow the native RECT order; GetWindowRect fills them through ref.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct RECT {
			public int left;
			public int top;
			public int right;
			public int bottom;
		}
		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		// ウィンドウのフォアグラウンド表示取得
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		// ウィンドウの親ウィンドウハンドル取得
		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		// ウィンドウのアクティブ表示
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetActiveWindow(IntPtr hWnd);

		// ウィンドウの表示状態設定
		[DllImport("USER32.DLL", CharSet = CharSet.Auto)]
		public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

		// ウィンドウのフォアグラウンド表示
		[DllImport("USER32.DLL", CharSet = CharSet.Auto)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("USER32.dll")]public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);


		/// <summary>
		/// Follows GetParent until it returns zero, and returns the last non-zero handle. A window
		/// with no parent comes back unchanged.
		/// </summary>
		public static IntPtr GetTopParent(IntPtr hWnd) {
			var hPar = IntPtr.Zero;
			while (true) {
				hPar = Win32API.GetParent(hWnd);
				if (hPar == IntPtr.Zero) break;
				hWnd = hPar;
			}
			return hWnd;
		}
		
	}
}
