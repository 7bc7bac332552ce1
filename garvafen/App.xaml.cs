using garvafen.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Security.Policy;
using System.Diagnostics;
using System.Security;
using System.Windows.Media.Media3D;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.ComponentModel.Design;
using static garvafen.Model.Kernel32;


namespace garvafen
{
    public partial class App : Application
    {
        private bool _contentLoaded;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);


            LoadLanguage();
        }

        private void LoadLanguage()
        {
            const string strPre = "StringResources.";
            string strCultureName;
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo UICI = System.Globalization.CultureInfo.CurrentUICulture;

            ResourceDictionary rd = null;
            try
            {
                strCultureName = cultureInfo.Name;
                var UINAME = UICI.Name;
                if (strCultureName != UINAME)
                {
                    strCultureName = UINAME;
                }
                if (strCultureName == "ja-JP")
                {
                    strCultureName = "jp-JP";
                }
                // 如果没有value的话，就会错误，所以要catch.
                rd = Application.LoadComponent(new Uri(@"Cultures\" + strPre + strCultureName + ".xaml", UriKind.Relative)) as ResourceDictionary;

            }
            catch
            {
            }

            if (rd != null)
            {
                this.Resources.MergedDictionaries.Add(rd);
            }

        }


        void SendWMData(string paradata, bool IsCmdLine)
        {
            Process process = Process.GetCurrentProcess();
            Process[] instances = Process.GetProcessesByName(process.ProcessName);
            if (instances.Length == 0)
            {
                return;
            }

            if (!IsCmdLine)
            {
                CopyDataStruct cds = new CopyDataStruct();
                try
                {
                    if (instances.Length >= 1)
                    {
                        foreach (System.Diagnostics.Process proc in instances)
                        {
                            if (proc.Id == process.Id)
                            {
                                continue;
                            }
                            int pid = proc.Id;
                            var hwnds = GetWindowHwndFromPid(pid);
                            foreach (var one in hwnds)
                            {
                                if (User32.GetWindow(one, (uint)User32.GetWindow_Cmd.GW_OWNER) != IntPtr.Zero)
                                {
                                    continue;
                                }
                                cds.cbData = (paradata.Length + 1) * 2;
                                cds.lpData = LocalAlloc(0x40, cds.cbData);       //本地申请内存--0x40(内存初始化为0)

                                Marshal.Copy(paradata.ToCharArray(), 0, cds.lpData, paradata.Length);

                                int iCliSource = 1;
                                cds.dwData = (IntPtr)iCliSource;

                                User32.SendMessage(one, (uint)User32.WindowsMessages.WM_COPYDATA, 0, ref cds);
                                cds.Dispose();
                            }

                        }

                    }
                }
                finally
                {
                    cds.Dispose();
                }
            }
            return;
        }
            
        /// <summary>
        /// Sends the address from a .WQJ file, or the loopback address, to an instance that is already running
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AppStartupMainAQJ(object sender, StartupEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.GetLength(0) < 2)
            {
                Process proc = Process.GetCurrentProcess();
                Process otherInstance = Process.GetProcesses()
                            .Where(process => process.Id != proc.Id
                            && process.ProcessName.Equals(proc.ProcessName, StringComparison.Ordinal))
                            .FirstOrDefault();
                if (otherInstance != null)
                {
                    var hwnds = GetWindowHwndFromPid(otherInstance.Id);
                    foreach (var one in hwnds)
                    {
                        CopyDataStruct cds = new CopyDataStruct();
                        String paradata = "127.0.0.1";
                        cds.cbData = (paradata.Length + 1) * 2;
                        cds.lpData = LocalAlloc(0x40, cds.cbData);       //本地申请内存--0x40(内存初始化为0)

                        Marshal.Copy(paradata.ToCharArray(), 0, cds.lpData, paradata.Length);

                        int iCliSource = 1;
                        cds.dwData = (IntPtr)iCliSource;
                        User32.SendMessage(one, (uint)User32.WindowsMessages.WM_COPYDATA, 0, ref cds);
                        cds.Dispose();
                    }
                }
                return;
            }


            for (int i = 0; i < 1; i++)
            {
                switch (i)
                {
                    case 0:
                        if (args[1].ToUpper().EndsWith(".WQJ"))
                        {
                            string strPath_AQJ = args[1];

                            if (this.isFileAQJValid(strPath_AQJ))
                            {
                                string IP = AQJManager.getAQJIP(strPath_AQJ);
                                //判断读取的IP是否机器真实IP
                                if (string.IsNullOrEmpty(IP) || AQJManager.AQJResult == AQJManager.AqjResult.eFormatError)
                                {
                                    IP = string.Empty;
                                }

                                SendWMData(IP, false);
                                return;
                            }
                        }
                        break;
                    default:
                        break;
                }

            }
        }

        bool isFileAQJValid(string filePath)
        {
            return true;
        }

        List<IntPtr> GetWindowHwndFromPid(int pid)
        {
            var handles = User32.GetChildWindows(IntPtr.Zero);
            var retList = new List<IntPtr>();
            foreach (var handle in handles)
            {
                uint TempPid = 0;
                User32.GetWindowThreadProcessId(handle, out TempPid);
                if (TempPid == pid)
                {
                    retList.Add(handle);
                }
            }
            return retList;
        }


        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            #pragma warning disable 436

            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            this.Startup += new global::System.Windows.StartupEventHandler(AppStartupMainAQJ);

            #pragma warning restore 436

            this.StartupUri = new System.Uri("Views/MainWindow.xaml", System.UriKind.Relative);
            #pragma warning disable 436

            System.Uri resourceLocater = new System.Uri("/wivia R+;component/app.xaml", System.UriKind.Relative);



            System.Windows.Application.LoadComponent(this, resourceLocater);
            #pragma warning restore 436
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }

}
