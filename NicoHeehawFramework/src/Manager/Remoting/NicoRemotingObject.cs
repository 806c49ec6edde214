using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Security.Principal;

namespace NicoHeehaw.Framework.Manager.Remoting
{
    /// <summary>
    /// リモートオブジェクトクライアントの取得
    /// </summary>
    public class NicoRemotingClient : IDisposable
    {
        /// <summary>
        /// Registered in the constructor and unregistered in Dispose; it is set to null on
        /// disposal, so a second Dispose does nothing.
        /// </summary>
        private System.Runtime.Remoting.Channels.Ipc.IpcClientChannel clientChannel;
        public NicoRemotingObject RemotingObject;

        public NicoRemotingClient()
        {
            // リモートオブジェクトサーバの取得
            clientChannel = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(clientChannel, true);

            try
            {
                // サーバオブジェクトの取得/起動確認
                RemotingObject = (NicoRemotingObject)Activator.GetObject(typeof(NicoRemotingObject), "ipc://nicoheehaw/message");
                RemotingObject.DataTrance(System.Environment.GetCommandLineArgs());
            }
            catch (Exception ex)
            {
                // Any failure here, including an absent server, is shown in a message box and not
                // rethrown.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public void Dispose()
        {
            if (clientChannel != null)
            {
                // リモートオブジェクトサーバの破棄
                ChannelServices.UnregisterChannel(clientChannel);
                clientChannel = null;
            }
        }
    }

    /// <summary>
    /// リモートオブジェクト
    /// </summary>
    public class NicoRemotingObject : MarshalByRefObject
    {
        #region イベントハンドラ
        public class RemotingObjectEventArg : EventArgs
        {
            public string[] CommandArgs { get; set; }
        }
        public delegate void CallEventHandler(RemotingObjectEventArg e);
        /// <summary>
        /// Raised by DataTrance in the process that holds the real object, so only handlers
        /// subscribed there see the arguments clients send.
        /// </summary>
        public event CallEventHandler OnTrance;
        #endregion

        public void DataTrance(string[] commandArgs)
        {
            // Exceptions from handlers are swallowed, so a client never sees a failure from the
            // receiving side; handlers after a throwing one in the invocation list do not run.
            try
            {
                if (OnTrance != null)
                {
                    RemotingObjectEventArg e = new RemotingObjectEventArg()
                    {
                        CommandArgs = commandArgs
                    };
                    this.OnTrance(e);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// リモートオブジェクトサーバの生成
    /// </summary>
    public class NicoRemotingServer : IDisposable
    {
        private System.Runtime.Remoting.Channels.Ipc.IpcServerChannel servChannel;
        public NicoRemotingObject RemotingObject;

        public NicoRemotingServer()
        {
            // リモートオブジェクトサーバの生成
            IDictionary channelProperties = new Hashtable();
            channelProperties["portName"] = "nicoheehaw";
            // authorizedGroup is set to the current user's account name, which limits the Windows
            // identity allowed to connect to this channel.
            channelProperties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            servChannel = new System.Runtime.Remoting.Channels.Ipc.IpcServerChannel(channelProperties, serverProvider);
            // A zero lease time gives remote objects an unlimited lease, so the published object
            // is not disconnected while the server lives; both settings apply process-wide.
            LifetimeServices.LeaseTime = new TimeSpan(0, 0, 0);
            LifetimeServices.RenewOnCallTime = new TimeSpan(0, 0, 0);
            ChannelServices.RegisterChannel(servChannel, true);

            // リモートオブジェクトのパブリッシュ（公開）
            RemotingObject = new NicoRemotingObject();
            // Publishes this existing instance rather than creating one per call, so every client
            // call reaches the object whose OnTrance handlers the host attached.
            RemotingServices.Marshal(RemotingObject, "message", typeof(NicoRemotingObject));
        }

        public void Dispose()
        {
            if (servChannel != null)
            {
                // リモートオブジェクトサーバの破棄
                ChannelServices.UnregisterChannel(servChannel);
                servChannel = null;
            }
        }
    }
}
