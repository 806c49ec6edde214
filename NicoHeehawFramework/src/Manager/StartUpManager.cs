/*
 * Settles whether this process acts as remoting server or client. Start tries to create a server.
 * If that constructor throws, it creates a client instead. IsServer and IsClient report which
 * object exists. Quit disposes whichever exists and clears it.
 */
using System.Runtime.Remoting;
using System.Net.Sockets;
using NicoHeehaw.Framework.Manager.Remoting;

namespace NicoHeehaw.Framework.Manager {
	public static class StartUpManager {
		public static bool IsServer { get { return Server != null; } }
		public static bool IsClient { get { return Client != null; } }
		public static NicoRemotingServer Server { get; set; }
		public static NicoRemotingClient Client { get; set; }
		public static void Start() {
			try {
				Server = new NicoRemotingServer();
			}
			catch {
				Client = new NicoRemotingClient();
			}
		}
		public static void Quit() {
			if (Server != null) {
				Server.Dispose();
				Server = null;
			}
			if (Client != null) {
				Client.Dispose();
				Client = null;
			}
		}
	}
}
