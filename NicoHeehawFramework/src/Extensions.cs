/*
 * Static extension helpers used across the framework, grouped by concern. The string helpers cover
 * case-insensitive regex, width conversion, null and empty checks, formatting and trimming, number
 * extraction and MD5. The WPF helpers cover dispatching, canvas placement, hit tests, colour
 * blending and chained animations that remove the element when they end. Integer helpers convert
 * time units to milliseconds for ToDuration. A reflection-based deep clone and accessors for
 * collection SyncRoot objects complete the set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Threading;

namespace NicoHeehaw.Framework {
    public static class Extensions {
        /// <summary>
        /// One shared generator, used only by GetRandomColor.
        /// </summary>
        private static Random r = new Random();
        public static Match RegMatch(this string str, string format) {
            // A new Regex is built on every call, so the three regex helpers always match without
            // regard to case.
            var reg = new Regex(format, RegexOptions.IgnoreCase);
            return reg.Match(str);
        }
        public static MatchCollection RegMatches(this string str, string format) {
            var reg = new Regex(format, RegexOptions.IgnoreCase);
            return reg.Matches(str);
        }
        public static string RegReplace(this string str ,string search ,string replace) {
            var reg = new Regex(search, RegexOptions.IgnoreCase);
            return reg.Replace(str, replace);
        }

        public static string To半角(this string str) {
			return Microsoft.VisualBasic.Strings.StrConv(str, Microsoft.VisualBasic.VbStrConv.Narrow, 0);
        }
        public static string To全角(this string str) {
			return Microsoft.VisualBasic.Strings.StrConv(str, Microsoft.VisualBasic.VbStrConv.Wide, 0);
        }
        public static bool HasValue(this string str) {
            return !string.IsNullOrEmpty(str);
        }
        public static bool HasNone(this string str) {
            return string.IsNullOrEmpty(str);
        }
        public static bool NoneValue(this string str) {
            return string.IsNullOrEmpty(str);
        }
        /// <summary>
        /// The receiver is the format string, so any literal braces in it must be doubled.
        /// </summary>
        public static string Fmt(this string str ,params object[] param) {
            return string.Format(str ,param);
        }
        public static string TrimSpace(this string str) {
            return str.Trim(' ');
        }
        public static string TrimEnter(this string str) {
            return str.Trim('\r','\n');
        }
        /// <summary>
        /// Every run of digits becomes one number, in order. For example, "&gt;&gt;12-15" gives
        /// [12, 15]. A run too long for int fails TryParse and is skipped.
        /// </summary>
        public static List<int> ToRefRes(this string str) {
            var result = new List<int>();
            var m = str.RegMatches("[0-9]+");
            foreach (Match item in m) {
				var resNo = 0;
				if (int.TryParse(item.Value, out resNo)) {
					result.Add(resNo);
				}
            }
            return result;
        }
		public static string MD5(this string source) {
			// The hash is taken over Shift_JIS bytes, so for non-ASCII text it matches a hash of
			// that encoding, not of UTF-8.
			var byteSource = ( Encoding.GetEncoding("sjis").GetBytes(source));

			var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			var hash = md5.ComputeHash(byteSource);

			var sb = new StringBuilder();

			// "x2" writes each byte as two lowercase hex digits, so the 16-byte hash becomes 32
			// characters.
			for (var i = 0; i < hash.Length; i++)
				sb.Append(hash[i].ToString("x2"));

			return sb.ToString();

		}
    
        /// <summary>
        /// BeginInvoke queues the action on the window's UI thread and returns at once.
        /// DispatchSync uses Invoke, which blocks until the action has run.
        /// </summary>
        public static void DispatchASync(this Window wnd, Action action) {
            wnd.Dispatcher.BeginInvoke(action);
        }

        public static void DispatchSync(this Window wnd, Action action) {
            wnd.Dispatcher.Invoke(action , null);
        }

        /// <summary>
        /// The receiver is not used; the callback is queued with a null state.
        /// </summary>
        public static void ThreadPool(this object obj, WaitCallback cb) {
            System.Threading.ThreadPool.QueueUserWorkItem(cb);
        }

		public static void Left(this Rectangle rect,double left){
			Canvas.SetLeft(rect, left);
		}
		public static void Top(this Rectangle rect, double top) {
			Canvas.SetTop(rect, top);
		}
		/// <summary>
		/// All four edges count as inside.
		/// </summary>
		public static bool InPoint(this Rect rect, Point point) {
			return rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
		}
		public static bool OutPoint(this Rect rect, Point point) {
			return !InPoint(rect, point);
		}
		/// <summary>
		/// Each channel is interpolated linearly in scRGB floats. For example, ScR 0 to 1 at
		/// persent 50 gives 0.5. Values outside 0–100 extrapolate past the endpoints.
		/// </summary>
		public static Color PersentColor(Color from, Color to, Int32 persent) {
			return new Color() { 
				ScA = (to.ScA - from.ScA) * persent / 100.0f + from.ScA,
				ScR = (to.ScR - from.ScR) * persent / 100.0f + from.ScR,
				ScG = (to.ScG - from.ScG) * persent / 100.0f + from.ScG,
				ScB = (to.ScB - from.ScB) * persent / 100.0f + from.ScB
			};
		}
		/// <summary>
		/// FromRgb leaves alpha at 255, so the result is always opaque.
		/// </summary>
		public static Color GetRandomColor() {
			byte[] b = new byte[3];
			r.NextBytes(b);
			return Color.FromRgb(b[0], b[1], b[2]);
		}

		/// <summary>
		/// Does nothing unless the parent is a Panel.
		/// </summary>
		public static void Remove(this FrameworkElement element) {
			if (element.Parent is Panel) {
				(element.Parent as Panel).Children.Remove(element);
			}
		}
		public static void Add(this Panel panel, FrameworkElement element) {
			panel.Children.Add(element);
		}
		/// <summary>
		/// In objs, each DependencyProperty becomes the target for the animations after it. For
		/// example, (OpacityProperty, a1, WidthProperty, a2) runs a1 on Opacity, then a2 on Width
		/// when a1 completes, then removes the element. At least one animation is needed, because
		/// dpnds[0] is read.
		/// </summary>
		public static void AnimationAndDelete(this FrameworkElement element, DependencyProperty dp, params object[] objs) {
			var anims = new List<AnimationTimeline>();
			var dpnds = new List<DependencyProperty>();

			var tmp = dp;
			for (int i = 0; i < objs.Length; i++) {

				var obj = objs[i];
				if (obj is AnimationTimeline) {
					anims.Add(obj as AnimationTimeline);
					dpnds.Add(tmp);
				}
				else if (obj is DependencyProperty) {
					tmp = obj as DependencyProperty;
				}
			}

			for (int i = 0; i < anims.Count; i++) {

				// The index is copied inside each pass, so each handler starts its own next
				// animation.
				int nextIdx = i + 1;

				if (i == anims.Count - 1) {
					anims[i].Completed += (_, __) => element.Remove();
				}
				else {
					anims[i].Completed += (_, __) => {
						element.BeginAnimation(dpnds[nextIdx], anims[nextIdx]);
					};
				}
			}

			element.BeginAnimation(dpnds[0] ,anims[0]);
		}
		/// <summary>
		/// These convert to milliseconds for ToDuration. For example, 2.秒() gives 2000 and 3.分()
		/// gives 180000.
		/// </summary>
		public static int ミリ秒(this int msec){
			return msec;
		}
		public static int 秒(this int sec) {
			return sec * 1000;
		}
		public static int 分(this int min) {
			return min * 1000 * 60;
		}
		public static Duration ToDuration(this int msec) {
			return new Duration(TimeSpan.FromMilliseconds(msec));
		}
		public static int Max(int left, int right) {
			if (left < right) return right;
			return left;
		}
		public static int Min(int left, int right) {
			if (left > right) return right;
			return left;
		}
		/// <summary>
		/// Cloning uses the static type T, not the runtime type of target.
		/// </summary>
		public static T DeepClone<T>(this T target) {
			return (T)target.DeepClone(typeof(T));
		}
		/// <summary>
		/// The copy is built with a parameterless constructor, then each field is copied.
		/// Value-type and string fields are copied as they are. Class-typed fields are cloned
		/// recursively by their declared type. Any other field type, such as an interface, throws.
		/// </summary>
		public static object DeepClone(this object target,Type t) {
			var newObj = Activator.CreateInstance(t);
			var fields = t.GetFields(System.Reflection.BindingFlags.Instance |
									 System.Reflection.BindingFlags.NonPublic |
									 System.Reflection.BindingFlags.Public);
			foreach (var field in fields) {
				var fieldType = field.FieldType;
				if (fieldType.IsValueType || fieldType == typeof(string)) {
					var value = field.GetValue(target);
					field.SetValue(newObj, value);
				}
				else if (fieldType.IsClass) {
					var value = field.GetValue(target);
					var newValue = value == null ? null : value.DeepClone(fieldType);
					field.SetValue(newObj, newValue);
				}
				else {
					throw new Exception();
				}

			}
			return newObj;
		}
		/// <summary>
		/// These return the collection's ICollection.SyncRoot, for callers to lock on.
		/// </summary>
		public static object SyncRoot<T>(this Queue<T> obj) {
			return (obj as ICollection).SyncRoot;
		}
		public static object SyncRoot<T>(this List<T> obj) {
			return (obj as ICollection).SyncRoot;
		}
		public static object SyncRoot<T,T2>(this Dictionary<T,T2> obj) {
			return (obj as ICollection).SyncRoot;
		}
    }
}
