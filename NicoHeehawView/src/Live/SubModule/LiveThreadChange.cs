/*
 * Base class for thread-change searches. Subclasses hide Start with new instead of overriding it,
 * so calling Start through a LiveThreadChange reference runs this version and throws.
 */
using System;
using System.Collections.Generic;

namespace NicoHeehaw.View.Live.SubModule {
	/// <summary>
	/// 次スレ移動用
	/// </summary>
	internal class LiveThreadChange {
		public List<String> Start(String url, String title) {
			throw new Exception();
		}
	}
}
