/*
 * Handles command-line requests: it checks flag arguments such as -P, -L, -D, -H or -K and either
 * acts on them or sends them to per-command handlers, prints help, and handles a file passed at
 * startup. ParseCommandLine dispatches on the first matching flag in a fixed order, and
 * ParseCommandLineEx runs the same checks without side effects. ProcessPresentation checks its
 * flag counts, writes command-line defaults into the application Settings, then resumes, starts or
 * relayouts streams on already connected devices, or stores login details and calls CmdLineConnect
 * for a new one. Helpers at the end run background checks on worker threads and post busy-state
 * cleanup to the UI dispatcher.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using garvafen.Model;
using garvafen.Properties;
using garvafen.Views;

namespace garvafen.ViewModel
{
    internal partial class MainViewModel : ViewModelBase
    {
        #region Command exe
        /// <summary>
        /// Handles the -P command and returns false for malformed arguments. Without an IP after -P
        /// it acts on every connected device. With an IP that is already connected it acts on that
        /// device only. If the connected list is full it logs an error. Otherwise it stores -N, -C
        /// and -Q in Settings and connects. Returns true once a request is acted on or logged, even
        /// if it fails later.
        /// </summary>
        private bool ProcessPresentation(string[] para)
        {
            // Layout used for devices started in the no-IP path. It stays 0 unless -Q is given and
            // followed by an integer.
            int nLayout = 0;
            // Each flag is counted without regard to case, so "-p" and "-P" both count.
            int presentationcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-P");
            int loginnamecout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-N");
            int logincodecout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-C");
            int layoutcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-Q");

            // Each flag may appear at most once. A repeated flag rejects the whole command before
            // any setting changes.
            if (presentationcout > 1 || loginnamecout > 1 || logincodecout > 1 || layoutcout > 1)
            {
                return false;
            }
            // Number of distinct flags present. Each flag is expected to have a value after it, so
            // a full command has 2 * nMaxKeyCount tokens plus one more element.
            int nMaxKeyCount = presentationcout + loginnamecout + logincodecout + layoutcout;

            if (layoutcout == 1)
            {
                if (nMaxKeyCount * 2 + 1 == para.Count())
                {

                }
                else if (nMaxKeyCount * 2 == para.Count())
                {
                    // Reached when there is one element fewer than a full command, e.g. [x, -P,
                    // -Q, 1] (4 elements for 2 keys), which is -P with no IP.
                    string LayoutKey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-Q").FirstOrDefault();
                    if (LayoutKey != null)
                    {
                        int layoutindex = Array.FindIndex(para, t => string.Equals(t, "-Q", StringComparison.InvariantCultureIgnoreCase));
                        // A -Q in the last position has no value to parse, so nLayout stays 0.
                        if (layoutindex != (para.Count()) - 1)
                        {
                            // TryParse sets nLayout to 0 when it fails.
                            bool bsucc = int.TryParse(para[layoutindex + 1], out nLayout);
                            if (!bsucc)
                            {
                                // A non-numeric token after -Q gets a "0" inserted in front of it.
                                // The token then no longer sits right after -Q, and later lookups
                                // of the -Q value read 0.
                                List<string> list = para.ToList();
                                list.Insert(layoutindex + 1, "0");
                                para = list.ToArray();
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (presentationcout == 1)
                {

                }
                else
                {
                    // Without -Q and with a single -P, any element count is accepted. Without -P,
                    // every flag must have its value.
                    if (!(nMaxKeyCount * 2 + 1 == para.Count()))
                    {
                        return false;
                    }
                }
            }

            //set login code default
            garvafen.Properties.Settings.Default.cmdlineuserlogincode = "deadbeaf";
            // These assignments only change the in-memory Settings. The shown code saves them only
            // in the not-connected path further down.
            garvafen.Properties.Settings.Default.cmdlineautoproject = true;
            garvafen.Properties.Settings.Default.cmdlinelayout = -1;

            //default username
            garvafen.Properties.Settings.Default.cmdlineip = string.Empty;
            garvafen.Properties.Settings.Default.cmdlineusername = string.Empty;

            string ip = string.Empty;
            bool bempty = false;
            // The -P flag is found by a case-insensitive match. The token after it is taken as the
            // target IP unless it is -Q or -P is the last element.
            int presentationindex = Array.FindIndex(para, t => string.Equals(t, "-P", StringComparison.InvariantCultureIgnoreCase));
            if (presentationindex == (para.Count()) - 1)
            {
                bempty = true;
            }
            else//next one option not ip
            {
                string nextitem = para[presentationindex + 1];
                if (string.Equals(nextitem, "-Q", StringComparison.OrdinalIgnoreCase))
                {
                    bempty = true;
                }
                else
                {
                    bempty = false;
                    ip = para[presentationindex + 1];
                }
            }

            // No IP was given, so every connected device is handled.
            if (bempty)
            {
                // Snapshot of the currently connected devices taken from the client object.
                Connected cdo = MyBeamOpClient.Connected;
                if (cdo == null || cdo.ConnectedList == null || cdo.ConnectedList.Count() == 0)
                {
                    // Nothing is connected, so a message is printed and a failure result is
                    // written. The method still returns true because the command itself was well
                    // formed.
                    CommandlineListener.OutputMessage(("[ProcessPresentation] No Anyone Connected"));
                    WriteAllFinishOrErroLog(false);
                }
                else
                {
                    //toggle project
                    foreach (DeviceInfo device in cdo.ConnectedList)
                    {
                        // Locked devices are skipped, and a Locked error is logged for each one
                        // with layout -1.
                        if (!device.LOCKED) //if device not locked
                        {
                            // A paused device is resumed in its own current layout position. The
                            // true flag in the tuple marks that the current layout is kept.
                            if (device.STATE == (int)ConnectionState.ConnectedPause)
                            {
                                SendNotificationMessage(new Tuple<string, int, bool>(device.UID, device.STREAM_LAYOUT_POSITION, true), "CmdLineResumeStream", NotificationMessage.eMsgType.eTuple);
                                // The pauses space out the commands when several devices are
                                // handled one after another. Starting a stream waits twice as long
                                // as resuming one.
                                Thread.Sleep(500);//wait to send command next device
                            }
                            else if (device.STATE == (int)ConnectionState.ConnectStop)
                            {
                                // A stopped device is started with nLayout taken from -Q, or 0 if
                                // none was given.
                                SendNotificationMessage(new Tuple<string, int>(device.UID, nLayout), "CmdLineStartStream", NotificationMessage.eMsgType.eTuple);
                                Thread.Sleep(1000);//wait to send command next device
                            }
                            else if (device.STATE == (int)ConnectionState.Streaming)
                            {
                            }
                        }
                        else //device is locked
                        {
                            WriteCmdLineErrLog(device.IP, device.NAME, -1, Convert.ToInt32(ParameterErrorCode.Locked), true);
                        }
                    }
                    // Success is written once after all devices have been handled, even if some of
                    // them were locked.
                    WriteAllFinishOrErroLog(true);
                }

                return true;
            }

            //log to device with IP
            string connectip = getLoginIP(ip);
            if (!string.IsNullOrEmpty(connectip))
            {
                Connected cdo = MyBeamOpClient.Connected;
                Standby sdo = MyBeamOpClient.Standby;

                if (cdo != null && cdo.ConnectedList != null)
                {
                    // Devices are matched by exact string comparison with the resolved IP.
                    DeviceInfo di = cdo.ConnectedList.Where(i => i.IP == connectip).FirstOrDefault();
                    //case 1: connected
                    if (di != null)
                    {
                        // All three states below read the -Q value again from para. Any value
                        // above 1 is reset to 0, so only 0 (auto layout) and 1 (full screen) are
                        // sent. Negative numbers pass through unchanged.
                        if (!di.LOCKED) //if device not locked
                        {
                            if (di.STATE == (int)ConnectionState.ConnectedPause)
                            {
                                //layout flag
                                string layoutKey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-Q").FirstOrDefault();
                                int requestedLayout = 0;
                                bool keepCurrentLayout = false;
                                // If -Q is present but is the last token, requestedLayout stays 0
                                // and keepCurrentLayout stays false.
                                if (layoutKey != null)
                                {
                                    int layoutKeyIndex = Array.FindIndex(para, t => string.Equals(t, "-Q", StringComparison.InvariantCultureIgnoreCase));
                                    if (layoutKeyIndex != (para.Count()) - 1)
                                    {
                                        int.TryParse(para[layoutKeyIndex + 1], out requestedLayout);
                                    }
                                }
                                else
                                {
                                    // Without -Q, a paused device resumes in its existing layout
                                    // position, e.g. STREAM_LAYOUT_POSITION 1 is sent back
                                    // unchanged.
                                    keepCurrentLayout = true;
                                }

                                if (requestedLayout > 1)
                                    requestedLayout = 0;

                                //if no layout flag from para
                                if (keepCurrentLayout)
                                {
                                    requestedLayout = di.STREAM_LAYOUT_POSITION;
                                }

                                SendNotificationMessage(new Tuple<string, int, bool>(di.UID, requestedLayout, keepCurrentLayout), "CmdLineResumeStream", NotificationMessage.eMsgType.eTuple);
                            }
                            else if (di.STATE == (int)ConnectionState.ConnectStop)
                            {
                                string layoutKey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-Q").FirstOrDefault();
                                int requestedLayout = 0;
                                if (layoutKey != null)
                                {
                                    int layoutKeyIndex = Array.FindIndex(para, t => string.Equals(t, "-Q", StringComparison.InvariantCultureIgnoreCase));
                                    if (layoutKeyIndex != (para.Count()) - 1)
                                    {
                                        int.TryParse(para[layoutKeyIndex + 1], out requestedLayout);
                                    }

                                    if (requestedLayout > 1)
                                        requestedLayout = 0;
                                }

                                // A stopped device is started with the requested layout, or 0 when
                                // -Q is absent.
                                SendNotificationMessage(new Tuple<string, int>(di.UID, requestedLayout), "CmdLineStartStream", NotificationMessage.eMsgType.eTuple);
                            }
                            else if (di.STATE == (int)ConnectionState.Streaming)
                            {
                                string layoutKey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-Q").FirstOrDefault();
                                int requestedLayout = 0;
                                if (layoutKey != null)
                                {
                                    int layoutKeyIndex = Array.FindIndex(para, t => string.Equals(t, "-Q", StringComparison.InvariantCultureIgnoreCase));
                                    if (layoutKeyIndex != (para.Count()) - 1)
                                    {
                                        int.TryParse(para[layoutKeyIndex + 1], out requestedLayout);
                                    }

                                    if (requestedLayout > 1)
                                        requestedLayout = 0;
                                }

                                //toggle project
                                SendNotificationMessage(new Tuple<string, int>(di.UID, requestedLayout), "CmdLineSetStreamLayout", NotificationMessage.eMsgType.eTuple);
                            }
                        }
                        else //device is locked
                        {
                            WriteCmdLineErrLog(di.IP, di.NAME, -1, Convert.ToInt32(ParameterErrorCode.Locked), true);
                        }

                        // Once a matching connected device is found, the method returns here
                        // whatever its state, so login settings are never touched for it.
                        return true;
                    }

                    //case 2: reach the maximum number of connected devices
                    if (cdo.ConnectedList.Count() == Convert.ToByte(MaxClient.OneToMany))
                    {
                        System.Console.WriteLine(TryParseResource("ONE2MANY_MAXIMUM_ERROR", "ProcessPresentation") ?? "");

                        if (sdo != null)
                        {
                            // The standby list is searched only so the error log can include the
                            // device name. Without a match the name is logged as empty.
                            DeviceInfo standbyDevice = sdo.StandbyList.Where(i => i.IP == connectip).FirstOrDefault();
                            if (standbyDevice != null)
                            {
                                WriteCmdLineErrLog(connectip, standbyDevice.NAME, -1, Convert.ToInt32(ParameterErrorCode.CurrentlyConnectedToMaximumDevices), true);
                                return true;
                            }
                        }

                        WriteCmdLineErrLog(connectip, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.CurrentlyConnectedToMaximumDevices), true);

                        return true;
                    }
                }

                //case 3: not connected
                string username = string.Empty;
                string logincode = string.Empty;
                int layout = 0;
                //default username
                string loginname = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-N").FirstOrDefault();
                if (loginname != null)
                {
                    int nameIndex = Array.FindIndex(para, t => string.Equals(t, "-N", StringComparison.InvariantCultureIgnoreCase));
                    if (nameIndex == (para.Count()) - 1)
                    {
                        return false;
                    }
                    username = para[nameIndex + 1];
                    if (!string.IsNullOrEmpty(username))
                    {
                        // User names longer than 20 characters are cut to the first 20.
                        if (username.Length > 20)
                        {
                            username = username.Substring(0, 20);
                        }
                        // An empty name leaves cmdlineusername at the empty default set above.
                        garvafen.Properties.Settings.Default.cmdlineusername = username;
                        garvafen.Properties.Settings.Default.Save();
                    }
                }

                //login code
                string logincodetext = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-C").FirstOrDefault();
                if (logincodetext != null)
                {
                    int codeIndex = Array.FindIndex(para, t => string.Equals(t, "-C", StringComparison.InvariantCultureIgnoreCase));
                    if (codeIndex == (para.Count()) - 1)
                    {
                        return false;
                    }
                    logincode = para[codeIndex + 1];
                    // An empty code leaves the default code assigned earlier.
                    if (!string.IsNullOrEmpty(logincode))
                    {
                        garvafen.Properties.Settings.Default.cmdlineuserlogincode = logincode;
                        garvafen.Properties.Settings.Default.Save();
                    }
                }

                //layout
                string layouttext = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-Q").FirstOrDefault();
                if (layouttext != null)
                {
                    int layoutIndex = Array.FindIndex(para, t => string.Equals(t, "-Q", StringComparison.InvariantCultureIgnoreCase));
                    if (layoutIndex != (para.Count()) - 1)
                    {
                        // Here the layout is not clamped. A non-numeric value is stored as 0, and
                        // without -Q the earlier default of -1 stays.
                        int.TryParse(para[layoutIndex + 1], out layout);
                        garvafen.Properties.Settings.Default.cmdlinelayout = layout;
                        garvafen.Properties.Settings.Default.Save();
                    }
                }

                // Auto-project and the target IP are saved before CmdLineConnect is called, which
                // puts every Settings change made in this method into the saved settings.
                garvafen.Properties.Settings.Default.cmdlineautoproject = true;
                garvafen.Properties.Settings.Default.cmdlineip = connectip;
                garvafen.Properties.Settings.Default.Save();
                CmdLineConnect(connectip);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Prints usage text for every supported flag. Optional IP arguments are shown in brackets.
        /// </summary>
        private void ShowCommandLineHelp(string appName)
        {
            // AttachConsole(-1) attaches to the console of the parent process, e.g. the shell that
            // started the app. If that fails, a new console window is allocated.
            if (!Kernel32.AttachConsole(-1))
            {
                Kernel32.AllocConsole();
            }
            // Console.Out is pointed at standard output with AutoFlush, so each line appears in
            // the attached console right away.
            Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

            Console.WriteLine("");
            Console.WriteLine("HELP:          \"" + appName + "\" -?");
            Console.WriteLine("login:         \"" + appName + "\" -L <IP ADDRESS> -N <USER NAME> -C <LOGIN CODE>");
            Console.WriteLine("presentation:  \"" + appName + "\" -P <IP ADDRESS> -Q <0=AUTO-LAYOUT, 1=FULL-SCREEN> -N <USER NAME> -C <LOGIN CODE>");
            Console.WriteLine("mute/unmute:   \"" + appName + "\" -A <IP ADDRESS> -T <0=OFF, 1=ON>");
            Console.WriteLine("pause:         \"" + appName + "\" -F [<IP ADDRESS>]");
            Console.WriteLine("stop:          \"" + appName + "\" -X [<IP ADDRESS>]");
            Console.WriteLine("disconnect:    \"" + appName + "\" -D [<IP ADDRESS>]");
            Console.WriteLine("exit:          \"" + appName + "\" -K");
            Console.WriteLine("query state:   \"" + appName + "\" -S <IP ADDRESS>");
            Console.WriteLine("Show GUI:      \"" + appName + "\" -G");
            Console.WriteLine("minimize app:  \"" + appName + "\" -M");
            Console.WriteLine("Hide GUI:      \"" + appName + "\" -H");
        }
        /// <summary>
        /// Runs on its own thread and waits 500 ms before writing the success result, so the window
        /// change made by the caller happens first.
        /// </summary>
        private void ThreadWriteFinishFile()
        {
            Thread.Sleep(500);
            WriteAllFinishOrErroLog(true);
        }
        /// <summary>
        /// Runs one command. Flags are checked in a fixed order and the first match decides: -H,
        /// -G, -K, -M, -?, then -P, -L, -D, -A, -F, -X, -S. The chosen handler still gets the whole
        /// array. Returns false when nothing matches or the arguments are malformed. bPreview only
        /// changes -K, which then logs and does nothing.
        /// </summary>
        private bool ParseCommandLine(string[] para, bool bPreview = false)
        {
            string hidekey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-H").FirstOrDefault();
            if (hidekey != null)//hide window
            {
                // Window flags must stand alone: exactly two elements, the flag plus one other.
                if (para.Count() != 2)
                    return false;

                IsMainUIVisible = false;

                // Taskbar visibility is changed together with the UI visibility.
                SetShowInTaskbar(false);

                Thread thread = new Thread(new ThreadStart(ThreadWriteFinishFile));
                thread.Start();
                return true;
            }

            string guikey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-G").FirstOrDefault();
            if (guikey != null)//show window
            {
                if (para.Count() != 2)
                    return false;

                IsMainUIVisible = true;

                // The window is restored before it is shown in the taskbar again.
                RestoreMainWindow();

                SetShowInTaskbar(true);

                Thread thread = new Thread(new ThreadStart(ThreadWriteFinishFile));
                thread.Start();
                return true;
            }

            string exitkey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-K").FirstOrDefault();
            if (exitkey != null)//exit app
            {
                if (para.Count() != 2)
                    return false;

                // In preview mode the exit request is acknowledged without stopping the process.
                if (bPreview)
                {
                    CommandlineListener.OutputMessage("[ParseCommandLine] IGNORE cmd kill");
                    return true;
                }

                // The IPC server is stopped before the process exits.
                if (IsIPCServerOn)
                {
                    IPCServer.StopServer();
                }

                CommandlineListener.OutputMessage("[ParseCommandLine] Environment Exit with 0");
                Environment.Exit(0);
                return true;
            }

            string Minikey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-M").FirstOrDefault();
            if (Minikey != null)//minimize window
            {
                if (para.Count() != 2)
                    return false;

                MinimizaMainWindow();
                SetShowInTaskbar(true);
                Thread thread = new Thread(new ThreadStart(ThreadWriteFinishFile));
                thread.Start();
                return true;
            }

            string helpcommand = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-?").FirstOrDefault();
            // -? is only valid by itself, so any command that contains it fails here.
            if (helpcommand != null)//help is only alone
            {
                return false;
            }

            int presentationcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-P");
            // Only a single -P is sent to ProcessPresentation. With more than one -P, the later
            // flags are checked instead.
            if (presentationcout == 1)
            {
                return ProcessPresentation(para);
            }

            int logincount = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-L");
            if (logincount > 1)
            {
                return false;
            }
            else if (logincount == 1)
            {
                return ProcessLogin(para);
            }

            int disconnectcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-D");
            if (disconnectcout > 1)
            {
                return false;
            }
            else if (disconnectcout == 1)
            {
                return ProcessDisconnect(para);
            }

            int MuteExcount = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-A");
            if (MuteExcount > 1)
            {
                return false;
            }
            else if (MuteExcount == 1)
            {
                // The result of ProcessMuteEx is not used, so -A always reports success once
                // dispatched.
                ProcessMuteEx(para);
                return true;
            }

            int pausecout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-F");
            if (pausecout > 1)
            {
                return false;
            }
            else if (pausecout == 1)
            {
                return ProcessPause(para);
            }

            int stopcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-X");
            if (stopcout > 1)
            {
                return false;
            }
            else if (stopcout == 1)
            {
                return ProcessStop(para);
            }

            int querystatecout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-S");
            if (querystatecout > 1)
            {
                return false;
            }
            else if (querystatecout == 1)
            {
                return ProcessQueryState(para);
            }

            return false;//No option
        }

        /// <summary>
        /// Checks the same arguments as ParseCommandLine without doing anything. Returns true
        /// exactly when a supported command is found, using the same flag order. Unlike the
        /// dispatcher, a repeated -P is rejected outright. The handlers' own checks are not
        /// repeated here, so a true result does not promise that the command will run.
        /// </summary>
        private bool ParseCommandLineEx(string[] para)
        {
            string hidekey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-H").FirstOrDefault();
            if (hidekey != null)
            {
                if (para.Count() != 2)
                    return false;

                //hide window
                return true;
            }

            string guikey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-G").FirstOrDefault();
            if (guikey != null)
            {
                if (para.Count() != 2)
                    return false;

                //show window
                return true;
            }

            string exitkey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-K").FirstOrDefault();
            if (exitkey != null)
            {
                if (para.Count() != 2)
                    return false;

                //exit app
                return true;
            }

            string Minikey = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-M").FirstOrDefault();
            if (Minikey != null)
            {
                if (para.Count() != 2)
                    return false;

                //Mini window
                return true;
            }

            string helpcommand = para.Where(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-?").FirstOrDefault();
            if (helpcommand != null)//help is only alone
            {
                return false;
            }

            int presentationcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-P");
            if (presentationcout > 1)
            {
                return false;
            }
            else if (presentationcout == 1)
            {
                return true;//support
            }

            int logincount = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-L");
            if (logincount > 1)
            {
                return false;
            }
            else if (logincount == 1)
            {
                return true;//support
            }

            int disconnectcount = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-D");
            if (disconnectcount > 1)
            {
                return false;
            }
            else if (disconnectcount == 1)
            {
                return true;//support
            }

            int MuteExcount = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-A");
            if (MuteExcount > 1)
            {
                return false;
            }
            else if (MuteExcount == 1)
            {
                return true;//support
            }

            int pausecout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-F");
            if (pausecout > 1)
            {
                return false;
            }
            else if (pausecout == 1)
            {
                return true;//support
            }

            int stopcout = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-X");
            if (stopcout > 1)
            {
                return false;
            }
            else if (stopcout == 1)
            {
                return true;//support
            }

            int querystatecount = para.Count(i => i.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "-S");
            if (querystatecount > 1)
            {
                return false;
            }
            else if (querystatecount == 1)
            {
                return true;//support
            }

            return false;//No option
        }
        #endregion

        #region Public function
        /// <summary>
        /// Decides whether the main UI starts visible by looking at the process arguments. Element
        /// 0 is the executable, so length 1 means no arguments.
        /// </summary>
        private void AppStartupMainAQJ()
        {
            //Process AQJ from command args
            string[] args = Environment.GetCommandLineArgs();
            if (args.GetLength(0) >= 2)
            {
                // A first argument ending in .WQJ, in any case, is treated as a file to open. The
                // UI is shown only if the file passes isFileAQJValid. Otherwise visibility is left
                // unchanged.
                if (args[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".WQJ"))
                {
                    string filestr = args[1];
                    if (isFileAQJValid(filestr))
                    {
                        string iptodevice = AQJManager.getAQJIP(filestr);
                        // An empty IP or a format error from AQJManager shows an error window
                        // instead of connecting.
                        if (String.IsNullOrEmpty(iptodevice) || AQJManager.AQJResult == AQJManager.AqjResult.eFormatError)
                        {
                            IsMainUIVisible = true;
                            ShowWarningWindow(WarningMsgWinType.Error, TryParseResource("AQJ_FORMAT_ERROR", "AppStartupMainAQJ"));
                        }
                        else
                        {
                            IsMainUIVisible = true;
                            // The connect is skipped while the background blur is on, which
                            // ForceDisableBusyAnimation later clears.
                            if (!BkgBlurEffectValue)
                            {
                                CheckSearchBoxthenConnect(iptodevice, true);
                            }
                        }
                    }
                }
                else
                {
                    // Any other first argument is treated as a command-line start, so the UI stays
                    // hidden.
                    IsMainUIVisible = false;
                }
            }
            else if (args.GetLength(0) == 1)
            {
                IsMainUIVisible = true;
            }
        }
        /// <summary>
        /// Registers the window behind _sponge for display on/off notifications
        /// (GUID_CONSOLE_DISPLAY_STATE). Flag 0 means the notifications arrive as window messages.
        /// The returned handle is kept in _hMonitorOn. Nothing happens if _sponge is null.
        /// </summary>
        private void registerMonitorNotification()
        {
            if (_sponge != null)
            {
                _hMonitorOn = User32.RegisterPowerSettingNotification(_sponge.Handle, ref Kernel32.GUID_CONSOLE_DISPLAY_STATE, 0);
            }
        }
        /// <summary>
        /// Runs the update check on a background thread so the caller does not block.
        /// IsUpdateAvailAble is assigned from that thread when the check finishes, and a background
        /// thread does not keep the process alive.
        /// </summary>
        private void CheckOTA()
        {
            Thread thread = new Thread(() =>
            {
                IsUpdateAvailAble = OTAManager.IsOTAAvailable();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Clears a stuck busy state. It does nothing if the app is not busy, a warning window is
        /// open, or the login-code window is showing, since those are expected to hold the busy
        /// state.
        /// </summary>
        private void CheckBusyTimeout()
        {
            if (!IsBusy || IsWindowOpen("WarningWin") || IsWindowOpen("WarningWinWithCancel"))
                return;

            if (CheckLoginCodeWindowExist())
                return;

            //Use another thread to check it
            Thread thread = new Thread(async () =>
            {
                //Do our check
                await ForceDisableBusyAnimation();
            });
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// Updates the device-list UID for the IP in the background. The caller returns without
        /// waiting for it.
        /// </summary>
        private void UpdateClientUID(string ip, string uid)
        {
            Thread thread = new Thread(async () =>
            {
                await UpdateUIDfromDeviceList(ip, uid);
            });
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// Removes the manually added device for the IP in the background, and the caller does not
        /// wait.
        /// </summary>
        private void RemoveManualDevice(string ip)
        {
            Thread thread = new Thread(async () =>
            {
                await RemoveManualDeviceList(ip);
            });
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region Private function
        /// <summary>
        /// Posts the cleanup to the UI dispatcher and completes when the dispatcher has run it.
        /// Controls stuck in Connecting get a ForceStopConnect message, and those stuck in
        /// Disconnecting get ForceStopDisConnect. The blur is cleared in the finally block even if
        /// this fails.
        /// </summary>
        private async Task ForceDisableBusyAnimation()
        {
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // _lock guards the control collections. Copying them into arrays first lets
                    // the message handlers change the collections without breaking these loops.
                    lock (_lock)
                    {
                        ClientControl[] discoveryControls = DiscoveryUserControl.ToArray();
                        ClientControl[] connectedControls = ConnectedDeviceUserControl.ToArray();

                        foreach (ClientControl ds in discoveryControls)
                        {
                            // States are compared as exact, case-sensitive strings.
                            string state = ds.ClientStatus;
                            if (state == "Connecting")
                            {
                                SendNotificationMessage(ds.IpAddrv4, "ForceStopConnect", NotificationMessage.eMsgType.eString);
                            }
                        }

                        foreach (ClientControl ds in connectedControls)
                        {
                            string state = ds.ClientStatus;
                            if (state == "Disconnecting")
                            {
                                SendNotificationMessage(ds.IpAddrv4, "ForceStopDisConnect", NotificationMessage.eMsgType.eString);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so a failure here never reaches the caller.
                    logInfo("[ForceDisableBusyAnimation] Exception Err:" + ex.Message);
                }
                finally
                {
                    // Clearing the blur lets blocked actions run again, such as the connect in
                    // AppStartupMainAQJ.
                    BkgBlurEffectValue = false;
                }
            }));
        }
        #endregion
    }
}
