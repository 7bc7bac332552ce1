using garvafen.ViewModel;
using IPCService;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace garvafen.Tests
{
    public class CommandLineIpcTests
    {
        /// <summary>A second start: a client in its own application domain, as in another process.</summary>
        private static void SendFromSecondStart()
        {
            CommandlineComm client = new CommandlineComm(CommandlineComm.Globals.IPC_SERVICE_CLIENT);
            if (client.InitClient())
            {
                client.SendMessage(AppDomain.CurrentDomain.GetData("message") as string);
            }
        }

        private static string LogsFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs\\";
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void CommandReachesListenerAndTimeoutWritesErrorFile()
        {
            string ip = "127.0.0.3";
            string folder = LogsFolder();
            List<string[]> received = new List<string[]>();
            CommandlineListener listener = new CommandlineListener();
            listener.PCLD = (tokens, preview) => { lock (received) received.Add(tokens); return true; };
            CommandlineComm server = new CommandlineComm(CommandlineComm.Globals.IPC_SERVICE_SERVER);
            server.ACD = listener.AddCommandEx;
            Assert.True(server.StartServer());

            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(CommandLineIpcTests).Assembly.Location) };
            AppDomain second = AppDomain.CreateDomain("second start", null, setup);
            second.SetData("message", "wivia R+.exe,-S," + ip);
            second.DoCallBack(SendFromSecondStart);
            AppDomain.Unload(second);

            Assert.True(Wait.For(() => { lock (received) return received.Count == 1; }, 10000));
            Assert.Equal(new[] { "wivia R+.exe", "-S", ip }, received[0]);
            Assert.True(Wait.For(() => File.Exists(folder + ip + ".finish"), 20000));
            Assert.Equal("State: IP=" + ip + ", ERROR=-6", File.ReadAllText(folder + ip + ".error").Trim());
            server.StopServer();
        }

        [Fact]
        public void LoginIsAwaitedForTheAddressAfterItsFlagNotForANameHoldingIt()
        {
            string ip = "127.0.0.4";
            string folder = LogsFolder();
            File.Delete(folder + ip + ".error");
            File.Delete(folder + ip + ".finish");
            CommandlineListener listener = new CommandlineListener();
            listener.PCLD = (tokens, preview) => true;

            listener.AddCommandEx("wivia R+.exe,-N,Anne-Lise,-L," + ip);

            Assert.True(Wait.For(() => File.Exists(folder + ip + ".finish"), 15000));
            Assert.Equal("State: IP=" + ip + ", ERROR=-6", File.ReadAllText(folder + ip + ".error").Trim());
        }

        [Fact]
        public void DebugLogHoldsEachLineWhileTheProgramRuns()
        {
            string folder = LogsFolder();
            CommandlineListener.OutputMessage("listener's own debugger made before the marker");
            File.WriteAllText(folder + "Commandline.debug", "");
            try
            {
                new CommandlineDebugger().Output("first line");
                using (FileStream log = new FileStream(folder + "Commandline.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    Assert.Equal("first line", new StreamReader(log).ReadToEnd().Trim());
                }
            }
            finally
            {
                File.Delete(folder + "Commandline.debug");
            }
        }
    }

    /// <summary>Its own class, so that it runs beside the test above (each waits for a listener timeout).</summary>
    public class CommandLineGlobalTimeoutTests
    {
        [Fact]
        public void GlobalCommandWithoutAnswerWritesAllErrorAndAllOver()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs\\";
            Directory.CreateDirectory(folder);
            File.Delete(folder + "all.error");
            File.Delete(folder + "all.over");
            List<string[]> received = new List<string[]>();
            CommandlineListener listener = new CommandlineListener();
            listener.PCLD = (tokens, preview) => { lock (received) received.Add(tokens); return true; };

            listener.AddCommandEx("wivia R+.exe,-X");

            Assert.True(Wait.For(() => File.Exists(folder + "all.over"), 25000));
            Assert.True(File.Exists(folder + "all.error"));
            Assert.False(File.Exists(folder + "all.finish"));
            lock (received) Assert.Equal(new[] { "wivia R+.exe", "-X" }, Assert.Single(received));
        }
    }
}
