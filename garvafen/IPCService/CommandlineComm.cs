/*
 * Passes command-line text between processes over .NET Remoting on loopback TCP. An instance built
 * with the "Server" type calls StartServer, which has InitServer register a server channel on port
 * 5566 and a singleton RemoteObject, then starts a thread that polls the static
 * RemoteObject.MsgQueue and hands each message to the ACD delegate. An instance built with the
 * "Client" type calls InitClient, which registers a channel on port 8084 and maps RemoteObject to
 * the server's URI, after which SendMessage forwards strings to the server. The service-type
 * string decides which methods act and which channel CloseIPCChannel releases.
 */
using RemoteIPCObject;
using garvafen.ViewModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Threading;



namespace IPCService
{
    /// <summary>
    /// Built with the parameterless constructor, strServiceType stays null, so InitClient,
    /// InitServer and StopServer all return early and CloseIPCChannel takes its client branch.
    /// </summary>
    public class CommandlineComm
    {
        //IPC服务类型Server/Client
        private string strServiceType;
        //IPC服务是否初始
        private bool IsInitial = false;
        //IPC服务端口Channel
        private TcpServerChannel ServerChannel;
        //Client Channel
        private TcpChannel ClientChannel;
        //实现IPC通道远程通信的ChannelName和方法名字
        public static class Globals
        {
            public static string IPC_PORT_NAME = "ServerChannel";
            public static string IPC_SERVICE_CLIENT = "Client";
            public static string IPC_SERVICE_SERVER = "Server";
            public static string IPC_REMOTE_METHOD = "RemoteObject.rem";
            public static int IPC_CLIENT_PORT = 8084;
            public static int IPC_SERVER_PORT = 5566;
        }
        // The loop for resvice message
        private Thread ReceiveLoop;
        /// <summary>
        /// Set to true before the receive thread starts; clearing it ends the loop after the
        /// current sleep of at most 500 ms.
        /// </summary>
        private bool ServerServiceAlive = false;
        // Remote object
        private RemoteObject objRemoteObject;
        private garvafen.ViewModel.LogUtils log;
        //Delegate Function For Deal With Command
        public AddCommandDelegate ACD;

        /// <summary>
        /// Receives each dequeued message string unchanged.
        /// </summary>
        public delegate void AddCommandDelegate(string strParams);

        /// <summary>
        /// 构造Function
        /// </summary>
        public CommandlineComm()
        {
            log = new LogUtils();
        }

        /// <summary>
        /// 构造Function
        /// </summary>
        /// <param name="ServiceType">IPC服务类型</param>	
        public CommandlineComm(string ServiceType)
        {
            strServiceType = ServiceType;
            log = new LogUtils();
        }

        /// <summary>
        /// 析构Function，关闭IPC连接。
        /// </summary>
        ~CommandlineComm()
        {
            // StopServer returns at once for a client or an uninitialized server, so for those
            // only CloseIPCChannel does work here.
            StopServer();
            CloseIPCChannel();
        }

        /// <summary>
        /// 初始化并创建IPC 连接客户端通道
        /// </summary>
        /// <returns>Succeeded or Not</returns>	
        public bool InitClient()
        {
            log.InfoLog("InitClient");

            //只有客户端类别才能执行此动作.
            if (strServiceType != Globals.IPC_SERVICE_CLIENT)
            {
                log.WarningLog("Initial Client Failed: The IPC Type is not Client...");
                return false;
            }

            try
            {
                //建立客户端信道
                IDictionary clientProps = new Hashtable();
                // Giving a port makes this TcpChannel listen as well as send, bound only to the
                // loopback interface.
                clientProps["port"] = Globals.IPC_CLIENT_PORT;
                clientProps["bindTo"] = "127.0.0.1";
                ClientChannel = new TcpChannel(clientProps, null, null); //不注册信道会因为没有信道提供者而出错
                ChannelServices.RegisterChannel(ClientChannel, false);

                string strUri = string.Format("tcp://localhost:{0}/{1}", Globals.IPC_SERVER_PORT, Globals.IPC_REMOTE_METHOD); //注意tcp://localhost:5566/RemoteObject.rem
                WellKnownClientTypeEntry clientTypeEntry = new WellKnownClientTypeEntry(typeof(RemoteObject), strUri);
                // After this registration, new RemoteObject() in this AppDomain yields a proxy to
                // the server's singleton rather than a local object.
                RemotingConfiguration.RegisterWellKnownClientType(clientTypeEntry); //注意不要加RemotingConfiguration.ApplicationName，这样导致正常的调用无法连接公共的服务端。

                //指定服务端的主机URL及端口
                string strUrl = null;
                // A non-null sink only shows the channel accepts the tcp URI; an unreachable
                // server surfaces later, in SendMessage's RemotingException handler.
                IMessageSink msgSink = ClientChannel.CreateMessageSink(strUri, null, out strUrl); //指定服务端的公共URI(象服务名称)

                //判断客户端是否被创建成功.
                if (msgSink != null)
                    objRemoteObject = new RemoteObject();
                else
                {
                    log.WarningLog("The type of the message sink is null");
                    return false;
                }
                    
            }
            catch (SocketException e)
            {
                // Each failure path unregisters the client channel so the port binding is released
                // before returning false.
                log.ErrorLog(string.Format("[InitClient] SException: {0}", e.Message));
                CloseIPCChannel();
                return false;
            }
            catch (ArgumentNullException e)
            {
                log.ErrorLog(string.Format("[InitClient] ANException: {0}", e.Message));
                CloseIPCChannel();
                return false;
            }
            catch(RemotingException e)
            {
                log.ErrorLog(string.Format("[InitClient] RException: {0}", e.Message));
                CloseIPCChannel();
                return false;
            }
            catch (Exception e)
            {
                string message = string.Format("[InitClient] Exception: {0}", e.Message);
                log.ErrorLog(message);
                CloseIPCChannel();
                return false;
            }
            // The client path never sets IsInitial; that flag is used only by the server methods.
            return true;
        }

        /// <summary>
        /// 初始化并创建IPC 连接服务端通道
        /// </summary>
        /// <returns>Succeeded or Not</returns>	
        public bool InitServer()
        {
            log.InfoLog("InitServer");
            
            //只有服务端类别才能执行此动作.
            if (strServiceType != Globals.IPC_SERVICE_SERVER)
            {
                log.WarningLog("Initial Server Failed: The IPC Type is not Server...");
                return false;
            }

            // new a Channel for receive the message              
            try
            {
                IDictionary serverProps = new Hashtable();
                serverProps["port"] = Globals.IPC_SERVER_PORT;
                serverProps["bindTo"] = "127.0.0.1";
                ServerChannel = new TcpServerChannel(serverProps, null);

                ChannelServices.RegisterChannel(ServerChannel, false); //忽略安全考虑，把bool值改成false

                // Singleton mode routes every client's call to one RemoteObject instance; the
                // messages it receives are read back through the static MsgQueue in
                // ReceviceMessage.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject), Globals.IPC_REMOTE_METHOD, WellKnownObjectMode.Singleton);

                log.InfoLog(string.Format("Channel Name: {0}", ServerChannel.ChannelName));
                log.InfoLog(string.Format("Channel Priority: {0}", ServerChannel.ChannelPriority));

                ChannelDataStore channelData = (ChannelDataStore)ServerChannel.ChannelData;

                foreach (String uri in channelData.ChannelUris)
                {
                    log.InfoLog(uri);
                }
            }
            catch (ArgumentNullException e)
            {
                log.ErrorLog(string.Format("[InitServer] ANException: {0}", e.Message));
                CloseIPCChannel();
                return false;
            }
            catch (RemotingException e)
            {
                log.ErrorLog(string.Format("[InitServer] RException: {0}", e.Message));
                CloseIPCChannel();
                return false;
            }
            catch (Exception e)
            {
                string message = string.Format("[InitServer] Exception: {0}", e.Message);
                log.ErrorLog(message);
                CloseIPCChannel();
                return false;
            }

            Console.WriteLine("IPC Server is Listening...");
            // Set only after registration succeeds; StartServer reads it to decide whether to
            // initialize again.
            IsInitial = true;

            return true;
        }

        /// <summary>
        /// 启动IPC通道，开始接收IPC远程信息
        /// </summary>
        public bool StartServer()
        {
            log.InfoLog("Start IPC Server");
            // Start the IPC Serive and create the receive thread
            if (!IsInitial)
            {
                // When IsInitial is already true this block is skipped and true is returned, so
                // repeated calls start no second receive thread.
                if (InitServer())
                {
                    ServerServiceAlive = true;

                    // A Thread is a foreground thread by default, so this loop keeps the process
                    // alive until StopServer ends it.
                    ReceiveLoop = new Thread(ReceviceMessage);
                    ReceiveLoop.Start();
                }
                else
                {
                    log.InfoLog("IPC Server Initial Failed\n");
                    return false;
                }

            }

            Console.WriteLine("IPC Server has Initializated");
            log.InfoLog("IPC Server has Initializated");
            return true;
        }

        /// <summary>
        /// 停止IPC通道，关闭接收IPC远程信息
        /// </summary>  
        public void StopServer()
        {
            log.InfoLog("StopServer");
            if(strServiceType != Globals.IPC_SERVICE_SERVER)
            {
                log.WarningLog("The IPC Type is Client... ");
                return;
            }
            // Stop the IPC Serive
            if (!IsInitial)
            {
                log.WarningLog("IPC Server didn't Start Up...\n");
                return;
            }

            // The flag must be cleared before Join, or Join would wait on a loop that never exits;
            // the channel itself stays registered until CloseIPCChannel runs.
            ServerServiceAlive = false;
            ReceiveLoop.Join();

            IsInitial = false;

            log.InfoLog("Stop IPC Server");
            Console.WriteLine("IPC Server is Stop...");
        }

        /// <summary>
        /// 关闭IPC通道，释放IPC通道生成的资源
        /// </summary>  
        private void CloseIPCChannel()
        {
            log.InfoLog("CloseIPCChannel");
            // Any type other than "Server", including null, is treated as a client here.
            if (strServiceType != Globals.IPC_SERVICE_SERVER)
            {
                log.WarningLog("Release the Cliet Channel Object\n");
                // Release Client Channel
                if (ClientChannel != null)
                {
                    ChannelServices.UnregisterChannel(ClientChannel);

                    ClientChannel = null;
                }
            }
            else
            {
                log.WarningLog("Release the Server Channel Object\n");
                // Release Server Channel			
                if (ServerChannel != null)
                {
                    // Listening is stopped before the channel is unregistered, which frees port
                    // 5566.
                    ServerChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(ServerChannel);
                    ServerChannel = null;
                }
            }
        }

        /// <summary>
        /// IPC客户端发送消息
        /// </summary>  
        public void SendMessage(string strMsg)
        {
            log.InfoLog(string.Format("SendMessage {0}", strMsg));
            // Send Message
            if(strServiceType != Globals.IPC_SERVICE_CLIENT)
            {
                log.WarningLog("The IPC Type is Server...\n");
                return;
            }
            try
            {
                // If InitClient never succeeded, objRemoteObject is null and the resulting
                // exception is caught below and logged as a connection failure.
                objRemoteObject.SendMessage(strMsg);
            }
            catch (RemotingException)
            {
                log.WarningLog("Could not connect IPC Server");
            }
            catch (Exception e)
            {
                string message = string.Format("Could not connect IPC Server {0}", e.Message);
                log.WarningLog(message);
            }
        }

        /// <summary>
        /// 调用回调函数来处理接收到的消息
        /// </summary> 
        private void ReceviceMessage()
        {
            log.InfoLog("ReceviceMessage");
            string logbuff = string.Empty;
            // At most one message is dequeued per cycle; three queued messages take about 1.5
            // seconds to drain.
            while (ServerServiceAlive)
            {
                ConcurrentQueue<String> tempMsgQueue = RemoteObject.MsgQueue;
                if (tempMsgQueue != null)
                {
                    if (tempMsgQueue.Count > 0)
                    {
                        string strMsg = string.Empty;
                        // A message taken while ACD is null is dequeued and then discarded, not
                        // requeued.
                        if (tempMsgQueue.TryDequeue(out strMsg))
                        {
                            if (ACD != null)
                            {
                                logbuff = string.Empty;
                                //ACD is a delegeate function which Used to deal with the command
                                //strMsg is paramter from Compont which run the exe
                                ACD(strMsg);

                                logbuff = string.Format("IPC Recevice message is:{0}", strMsg);

                                log.InfoLog(logbuff);
                            }
                        }
                    }
                }
                Thread.Sleep(500);
            }
        }
    }
}
