/*
 * Handles command-line requests to report one device's state, pause streaming, disconnect devices
 * and log in to a device, using the connected and standby device lists from the BeamOp client.
 * Results reach the caller as files in appDataFolder: a per-IP .state file, an all.finish or
 * all.error file followed by all.over, and entries written through WriteCmdLineErrLog. Host
 * arguments for pause, disconnect and login go through getLoginIP, which returns an IPv4 string or
 * an empty string, and each action does its device work only when that string is non-empty. Pause
 * and disconnect send commands to devices and then call waitStateChanged and
 * waitAllDevicesStateChanged with the state each device should reach; only the pause handler holds
 * _lock while doing so.
 */
using garvafen.Model;
using BeamOpWrapper;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NotificationMessage = garvafen.Model.NotificationMessage;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace garvafen.ViewModel
{
    internal partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds one status line for strIP and writes it to a .state file. The connected list is
        /// checked first and the standby list is the fallback. When neither list knows the IP, the
        /// line carries the eFAIL byte as STATE. Each path, including the exception path, returns
        /// true, so callers cannot tell success from failure by the result.
        /// </summary>
        private bool ProcessQueryStateEx(string strIP)
        {
            try
            {
                const string strFormat = "State: IP={0}, NAME={2}, SOUND={3}, STATE={1}";
                const string strFormat1 = "State: IP={0}, STATE={1}";
                const string strFormat2 = "State: IP={0}, NAME={3}, SOUND={4}, STATE={1}, LAYOUT={2}";
                var strData = string.Empty;

                if (_connectedList == null)
                {
                    //devices are standby.
                    strData = string.Empty;
                }
                // The standby list below is read whether or not any device is connected.
                {
                    // The null-conditional makes cii null when _connectedList is null, so a
                    // missing connected list falls through to the standby lookup below.
                    var cii = _connectedList?.ConnectedList.Where(i => i.IP == strIP).FirstOrDefault();
                    if (cii != null)
                    {
                        var cState = ConvertState(cii.STATE);
                        var sdMuted = cii.MUTED ? "MUTED" : "UNMUTED";
                        // Screen-mirror entries have no layout position, so they use the format
                        // without LAYOUT.
                        if (cii.STATE == Convert.ToByte(StateCode.ScreenMirror))
                        {
                            strData = string.Format(strFormat, cii.IP, cState, cii.NAME, sdMuted);
                            WriteCmdLineErrLog(cii.IP, cii.NAME, -1, Convert.ToInt32(ParameterErrorCode.NOERROR), false);
                        }
                        else if (cii.STATE == Convert.ToByte(StateCode.PreviewStream)
                            || cii.STATE == Convert.ToByte(StateCode.MainStream))
                        {
                            // Only preview and main stream entries report a layout, converted from
                            // STREAM_LAYOUT_POSITION.
                            var iLayout = ConvertLayoutPosition(cii.STREAM_LAYOUT_POSITION);
                            strData = string.Format(strFormat2, cii.IP, cState, iLayout, cii.NAME, sdMuted);
                            WriteCmdLineErrLog(cii.IP, cii.NAME, -1, Convert.ToInt32(ParameterErrorCode.NOERROR), false);
                        }

                        // strData stays empty when the connected device is in any state other than
                        // the three handled above. Control then continues to the standby lookup
                        // instead of returning.
                        if (!string.IsNullOrEmpty(strData))
                        {
                            // The path is built by plain concatenation, so appDataFolder must
                            // already end with a directory separator. Passing false to
                            // StreamWriter overwrites any earlier .state file for this IP.
                            var strFile = appDataFolder + strIP + ".state";
                            CommandlineListener.OutputMessage("[ProcessQueryState] Start: " + strFile);
                            StreamWriter swNew = null;
                            try
                            {
                                using (swNew = new StreamWriter(strFile, false))
                                {
                                    swNew.WriteLine(strData);
                                    CommandlineListener.OutputMessage("[ProcessQueryState] Write: " + strData);
                                }
                            }
                            catch (Exception ex)
                            {
                                CommandlineListener.OutputMessage("[ProcessQueryState] SecurityException:" + ex.Message);
                            }
                            finally
                            {
                                if (swNew != null)
                                {
                                    swNew.Close();
                                    CommandlineListener.OutputMessage("[ProcessQueryState] Close: " + strFile);
                                }
                            }
                            // The state file is closed before WriteCmdLineFinishLog runs, so the
                            // finish log is always produced after the state file write has been
                            // attempted.
                            Thread.Sleep(50);
                            WriteCmdLineFinishLog(strIP);
                            return true;
                        }
                    }

                    if (_standbyList == null)
                    {
                        // With no standby list, the line holds only IP and STATE, and the error
                        // log is written with an empty name and NOERROR.
                        strData = string.Format(strFormat1, strIP, (byte)BeamOp.ManagedDeviceState.eFAIL);
                        WriteCmdLineErrLog(strIP, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.NOERROR), false);
                    }
                    else
                    {
                        // Standby entries are always written with the three-field format, whatever
                        // their STATE, because they carry no layout.
                        var sii = _standbyList.StandbyList.Where(i => i.IP == strIP).FirstOrDefault();
                        if (sii != null)
                        {
                            var ip = sii.IP;
                            var sState = ConvertState(sii.STATE);
                            var bMuted = sii.MUTED ? "MUTED" : "UNMUTED";
                            strData = string.Format(strFormat, ip, sState, sii.NAME, bMuted);
                            WriteCmdLineErrLog(sii.IP, sii.NAME, -1, Convert.ToInt32(ParameterErrorCode.NOERROR), false);
                        }
                        else
                        {
                            strData = string.Format(strFormat1, strIP, (byte)BeamOp.ManagedDeviceState.eFAIL);
                            WriteCmdLineErrLog(strIP, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.NOERROR), false);
                        }
                    }

                    // Both branches above set strData, so this block always runs on this path.
                    if (!string.IsNullOrEmpty(strData))
                    {
                        var strFile = appDataFolder + strIP + ".state";
                        CommandlineListener.OutputMessage("[ProcessQueryState] Start: " + strFile);
                        StreamWriter swNew = null;
                        try
                        {
                            using (swNew = new StreamWriter(strFile, false))
                            {
                                swNew.WriteLine(strData);
                                CommandlineListener.OutputMessage("[ProcessQueryState] Write: " + strData);
                            }
                        }
                        catch (Exception ex)
                        {
                            CommandlineListener.OutputMessage("[ProcessQueryState] SecurityException:" + ex.Message);
                        }
                        finally
                        {
                            if (swNew != null)
                            {
                                swNew.Close();
                                CommandlineListener.OutputMessage("[ProcessQueryState] Close: " + strFile);
                            }
                        }
                        Thread.Sleep(50);
                        WriteCmdLineFinishLog(strIP);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                var strException = string.Format("[ProcessQueryState] Exception:{0}", ex.Message);
                CommandlineListener.OutputMessage(strException);
            }
            // Reached only after an exception was caught and logged.
            return true;
        }

        /// <summary>
        /// Pauses main-stream devices. A trailing "-F" pauses every connected device; "-F host"
        /// pauses the device that host resolves to. It returns false when there are more than three
        /// tokens, when the host does not resolve, or when an exception occurs.
        /// </summary>
        private bool ProcessPause(string[] para)
        {
            var bResult = false;
            try
            {
                // The whole operation, including the state waits, runs under _lock.
                lock (_lock)
                {
                    if (para.Count() <= 3)
                    {
                        var nIndex = Array.FindIndex(para, t => string.Equals(t, "-F", StringComparison.InvariantCultureIgnoreCase));
                        if (nIndex == para.Count() - 1)
                        {
                            bResult = true;
                            var connected = MyBeamOpClient.Connected;
                            if (connected != null)
                            {
                                foreach (var connectedInfo in connected.ConnectedList)
                                {
                                    // Only main-stream entries are paused; devices in preview or
                                    // other states are skipped without an error.
                                    if (connectedInfo.STATE != Convert.ToByte(StateCode.MainStream))
                                    {
                                        continue;
                                    }
                                    if (!connectedInfo.LOCKED)
                                    {
                                        // The device is addressed by UID through a notification
                                        // message. The wait that follows expects it to move to the
                                        // preview state.
                                        SendNotificationMessage(connectedInfo.UID, "CmdLinePauseStream", NotificationMessage.eMsgType.eString);
                                        //GY-655 - START - APPLY Cmdling State Monitoring
                                        //If Paused aactive connection should be changed to prevew format state(6)
                                        waitStateChanged(connectedInfo.IP, connectedInfo.NAME, Convert.ToByte(StateCode.PreviewStream));
                                        //GY-655 - END
                                    }
                                    else
                                    {
                                        // A locked main-stream device is not paused and gets a
                                        // Locked error carrying its layout position.
                                        WriteCmdLineErrLog(connectedInfo.IP, connectedInfo.NAME, ConvertLayoutPosition(connectedInfo.STREAM_LAYOUT_POSITION), Convert.ToInt32(ParameterErrorCode.Locked), true);
                                    }
                                }
                                //GY-655 - START - APPLY Cmdling State Monitoring
                                //If Paused aactive connection should be changed to prevew format state(6)
                                waitAllDevicesStateChanged(Convert.ToByte(StateCode.PreviewStream));
                                //GY-655 - END
                            }
                            else if (connected == null)
                            {
                                // With no connected list, the command still waits for all devices
                                // to reach the preview state.
                                waitAllDevicesStateChanged(Convert.ToByte(StateCode.PreviewStream));
                            }
                        }
                        else
                        {
                            // The token after "-F" may be a dotted IPv4 address or a host name;
                            // getLoginIP reduces either form to an IPv4 string.
                            var strIP = para[nIndex + 1];
                            var connectIp = getLoginIP(strIP);
                            if (!string.IsNullOrEmpty(connectIp))
                            {
                                bResult = true;
                                var connected = MyBeamOpClient.Connected;
                                if (connected != null)
                                {
                                    // An existing but empty connected list produces the same
                                    // NotConnectedToSpecifiedDevice error as a missing list.
                                    var count = connected.ConnectedList.Count();
                                    if (count != 0)
                                    {
                                        foreach (var connectedInfo in connected.ConnectedList)
                                        {
                                            // The loop stops at the first entry with the target IP
                                            // that is either streaming or locked in preview. A
                                            // matching device in unlocked preview or any other
                                            // state is passed over, and no error is logged for it.
                                            if (connectedInfo.IP == connectIp && connectedInfo.STATE == Convert.ToByte(StateCode.MainStream))
                                            {
                                                if (!connectedInfo.LOCKED)
                                                {
                                                    SendNotificationMessage(connectedInfo.UID, "CmdLinePauseStream", NotificationMessage.eMsgType.eString);
                                                    //GY-655 - START - APPLY Cmdling State Monitoring
                                                    //If Paused aactive connection should be changed to prevew format state(6)
                                                    waitStateChanged(connectedInfo.IP, connectedInfo.NAME, Convert.ToByte(StateCode.PreviewStream));
                                                    //GY-655 - END
                                                }
                                                else
                                                {
                                                    WriteCmdLineErrLog(connectedInfo.IP, connectedInfo.NAME, ConvertLayoutPosition(connectedInfo.STREAM_LAYOUT_POSITION), Convert.ToInt32(ParameterErrorCode.Locked), true);
                                                }
                                                break;
                                            }
                                            else if (connectedInfo.IP == connectIp && connectedInfo.STATE == Convert.ToByte(StateCode.PreviewStream) && connectedInfo.LOCKED)
                                            {
                                                // A locked device already in preview is reported as
                                                // Locked and is not paused.
                                                WriteCmdLineErrLog(connectedInfo.IP, connectedInfo.NAME, ConvertLayoutPosition(connectedInfo.STREAM_LAYOUT_POSITION), Convert.ToInt32(ParameterErrorCode.Locked), true);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        WriteCmdLineErrLog(connectIp, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.NotConnectedToSpecifiedDevice), true);
                                    }
                                }
                                else
                                {
                                    WriteCmdLineErrLog(connectIp, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.NotConnectedToSpecifiedDevice), true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var strException = string.Format("ProcessPause Exception: {0}", ex.Message);
                CommandlineListener.OutputMessage(strException);
            }
            return bResult;
        }
        /// <summary>
        /// Disconnects devices. A trailing "-D" disconnects every connected device; "-D host"
        /// disconnects only the resolved device. Unlike ProcessPause, it takes no lock and returns
        /// true for the targeted form even when the host does not resolve.
        /// </summary>
        private bool ProcessDisconnect(string[] para)
        {
            var bResult = false;
            try
            {
                if (para.Count() <= 3)
                {
                    var nIndex = Array.FindIndex(para, t => string.Equals(t, "-D", StringComparison.InvariantCultureIgnoreCase));
                    // The same position test as ProcessPause: "-D" as the last token selects the
                    // all-devices form.
                    if (nIndex == para.Count() - 1)
                    {
                        bResult = true;
                        var connected = MyBeamOpClient.Connected;
                        if (connected != null && connected.ConnectedList.Count() > 0)
                        {
                            foreach (var connectedInfo in connected.ConnectedList)
                            {
                                // This is a numeric comparison of state bytes, so every StateCode
                                // at or above ScreenMirror counts as disconnectable. That depends
                                // on the enum's ordering.
                                if (connectedInfo.STATE >= Convert.ToByte(StateCode.ScreenMirror))
                                {
                                    // Each device is disconnected by UID, and the loop then waits
                                    // for that device to reach standby before moving to the next.
                                    mybeamopclient.ManagedDisconnect(connectedInfo.UID,0);
                                    waitStateChanged(connectedInfo.IP, connectedInfo.NAME, Convert.ToByte(StateCode.Standby));
                                }
                            }
                            waitAllDevicesStateChanged(Convert.ToByte(StateCode.Standby));
                        }
                        else if (connected == null)
                        {
                            // A missing list and an empty list both lead straight to the wait for
                            // all devices to reach standby.
                            waitAllDevicesStateChanged(Convert.ToByte(StateCode.Standby));
                        }
                        else if (connected.ConnectedList.Count() == 0)
                        {
                            waitAllDevicesStateChanged(Convert.ToByte(StateCode.Standby));
                        }
                    }
                    else
                    {
                        // The result is set before resolution, so an unresolvable host still
                        // yields true.
                        bResult = true;
                        string strIP = para[nIndex + 1];
                        var ip = getLoginIP(strIP);
                        if (!string.IsNullOrEmpty(ip))
                        {
                            var connected = MyBeamOpClient.Connected;
                            if (connected != null && connected.ConnectedList.Count() > 0)
                            {
                                // Find returns the first entry with the IP, or null. An unknown
                                // IP, or a device below ScreenMirror, ends the command without any
                                // error log.
                                var connectedInfo = connected.ConnectedList.Find(i => i.IP == ip);
                                if (connectedInfo != null)
                                {
                                    if (connectedInfo.STATE >= Convert.ToByte(StateCode.ScreenMirror))
                                    {
                                        mybeamopclient.ManagedDisconnect(connectedInfo.UID,0);
                                        waitStateChanged(connectedInfo.IP, connectedInfo.NAME, Convert.ToByte(StateCode.Standby));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var strException = string.Format("[ProcessDisconnect] Exception: {0}", ex.Message);
                CommandlineListener.OutputMessage(strException);
            }
            return bResult;
        }

        /// <summary>
        /// Writes an empty outcome file, all.finish on success or all.error otherwise, and after
        /// 200 ms writes all.over. A failed outcome write is only logged; all.over is still
        /// written.
        /// </summary>
        private void WriteAllFinishOrErroLog(bool bIsSuccess)
        {
            // Both files go in the same folder and overwrite earlier copies, so they reflect only
            // the last outcome.
            var strFileErr = appDataFolder + (bIsSuccess ? "all.finish" : "all.error");
            CommandlineListener.OutputMessage("[WriteAllFinishOrErroLog] Start: " + strFileErr);
            StreamWriter swQCL = null;
            try
            {
                using (swQCL = new StreamWriter(strFileErr, false))
                {
                    swQCL.WriteLine(string.Empty);
                    CommandlineListener.OutputMessage("[WriteAllFinishOrErroLog] Write");
                }
            }
            catch (Exception ex)
            {
                CommandlineListener.OutputMessage("[WriteAllFinishOrErroLog] Exception Err:" + ex.Message);
            }
            finally
            {
                if (swQCL != null)
                {
                    swQCL.Close();
                    CommandlineListener.OutputMessage("[WriteAllFinishOrErroLog] Close: " + strFileErr);
                }
            }
            // The pause comes between the two files, so all.over is created at least 200 ms after
            // the outcome file.
            Thread.Sleep(200);
            WriteAllOverLog();
        }

        /// <summary>
        /// Writes an empty all.over file, overwriting any earlier one. Failures are logged and not
        /// rethrown.
        /// </summary>
        private void WriteAllOverLog()
        {
            var strFileErr = appDataFolder + "all.over";
            CommandlineListener.OutputMessage("[WriteAllOverLog] Start: " + strFileErr);
            StreamWriter swQCL = null;
            try
            {
                using (swQCL = new StreamWriter(strFileErr, false))
                {
                    swQCL.WriteLine(string.Empty);
                    CommandlineListener.OutputMessage("[WriteAllOverLog] Write");
                }
            }
            catch (Exception ex)
            {
                CommandlineListener.OutputMessage("[WriteAllOverLog] Exception Err:" + ex.Message);
            }
            finally
            {
                if (swQCL != null)
                {
                    swQCL.Close();
                    CommandlineListener.OutputMessage("[WriteAllOverLog] Close: " + strFileErr);
                }
            }
        }

        private string getLoginIP(string host)
        {
            //check whether it's IPAddress
            var isIPAddress = Regex.IsMatch(host, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
            //chec whether is is (mDNS) Host Name
            var isMDNSAddress = Regex.IsMatch(host, @"^([a-z0-9](?:[a-z0-9-]*[a-z0-9]))", RegexOptions.IgnoreCase);

            string tmpIP = string.Empty;

            //it is ip address or hostname then check
            if (isIPAddress | isMDNSAddress)
            {
                string tmpHostName = string.Empty;

                // The address test is checked first, so a valid dotted quad is never sent to DNS
                // even though it also matches the host-name pattern.
                if (isIPAddress)
                {
                    IPAddress oIp;
                    // The result comes from IPAddress.ToString, so the returned text is the parsed
                    // form rather than the raw input.
                    if (IPAddress.TryParse(host, out oIp))
                        tmpIP = oIp.ToString();
                    else
                    {
                        tmpIP = string.Empty;
                    }
                }
                else if (isMDNSAddress)
                {
                    // Names are resolved in the .local domain. The suffix is appended only when it
                    // is absent, compared case-insensitively, so "printer" and "printer.LOCAL"
                    // both resolve without doubling it.
                    if (host.EndsWith(".local", StringComparison.OrdinalIgnoreCase))
                        tmpHostName = host;
                    else
                        tmpHostName = host + ".local";

                    try
                    {
                        // The first IPv4 address wins. A host that resolves only to IPv6
                        // addresses, or a failed lookup, leaves the result empty.
                        IPHostEntry hostEntry = Dns.GetHostEntry(tmpHostName);
                        foreach (var addr in hostEntry.AddressList)
                            if (addr.AddressFamily == AddressFamily.InterNetwork)
                            {
                                tmpIP = addr.ToString();
                                break;
                            }
                    }
                    catch (Exception)
                    {
                        tmpIP = string.Empty;
                    }
                }
            }

            if (string.IsNullOrEmpty(tmpIP))
            {
                tmpIP = string.Empty;
            }

            return tmpIP;
        }
        /// <summary>
        /// Parses "-L host [-N name] [-C code]", stores the values in application settings and
        /// starts a connection. It returns false for malformed arguments or an unresolvable host.
        /// It returns true once the request is handled, including when the device is already
        /// connected or the connection limit is reached.
        /// </summary>
        private bool ProcessLogin(string[] para)
        {
            #region Check Parameters                
            //quit directly if paramter (scriptName) is unaccetable
            var loginKeyCount = 0;
            var nameKeyCount = 0;
            var codeKeyCount = 0;
            //it contains -l,-n
            loginKeyCount = para.Count(i => i.ToUpper(CultureInfo.InvariantCulture) == "-L");
            nameKeyCount = para.Count(i => i.ToUpper(CultureInfo.InvariantCulture) == "-N");
            codeKeyCount = para.Count(i => i.ToUpper(CultureInfo.InvariantCulture) == "-C");
            // Each key may appear at most once; matching ignores case.
            if (loginKeyCount > 1 || nameKeyCount > 1 || codeKeyCount > 1) return false;
            var total = loginKeyCount + nameKeyCount + codeKeyCount;
            // Every key needs exactly one value plus one leading token. For {"x", "-L", "host",
            // "-N", "Bob"} the total is 2, and 2 * 2 + 1 equals 5 tokens, so the check passes.
            if (total * 2 + 1 != para.Count()) return false;
            #endregion
            //set default setting first [GY-435]
            Properties.Settings.Default.cmdlineuserlogincode = "deadbeaf";
            Properties.Settings.Default.cmdlineautoproject = false;
            Properties.Settings.Default.cmdlinelayout = -1;
            Properties.Settings.Default.cmdlineip = string.Empty;
            Properties.Settings.Default.cmdlineusername = string.Empty;
            var nIndex = Array.FindIndex(para, t => string.Equals(t, "-L", StringComparison.InvariantCultureIgnoreCase));
            // A trailing "-L" with no value is rejected before indexing past the array.
            if (nIndex == para.Count() - 1) return false;
            string strHost = para[nIndex + 1];
            var ip = getLoginIP(strHost);

            var username = string.Empty;
            var loginCode = string.Empty;
            if (!string.IsNullOrEmpty(ip))
            {
                var connected = MyBeamOpClient.Connected;
                var standby = MyBeamOpClient.Standby;
                if (connected != null)
                {
                    //find device whether is connected
                    var connectingInfo = connected.ConnectedList.Where(i => i.IP == ip).FirstOrDefault();
                    // Logging in to a device that is already in the connected list is reported as
                    // an error, not treated as a failed command.
                    if (connectingInfo != null)
                    {
                        WriteCmdLineErrLog(ip, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.YouAreAlreadyConnectedToTheSpecifiedDevice), true);
                        return true;
                    }

                    //find space is enough whether
                    if (connected.ConnectedList.Count() == Convert.ToByte(MaxClient.OneToMany))
                    {
                        // When the connected count equals the one-to-many limit, a message is
                        // printed to the console and the request ends with a
                        // CurrentlyConnectedToMaximumDevices error. The device name is filled in
                        // when the target is in the standby list.
                        Console.WriteLine(TryParseResource("ONE2MANY_MAXIMUM_ERROR", "ProcessLogin"));
  
                        if (standby != null)
                        {
                            var standbyDevice = standby.StandbyList.Where(i => i.IP == ip).FirstOrDefault();
                            if (standbyDevice != null)
                            {
                                WriteCmdLineErrLog(ip, standbyDevice.NAME, -1, Convert.ToInt32(ParameterErrorCode.CurrentlyConnectedToMaximumDevices), true);
                                return true;
                            }
                        }
                        WriteCmdLineErrLog(ip, string.Empty, -1, Convert.ToInt32(ParameterErrorCode.CurrentlyConnectedToMaximumDevices), true);
                        return true;
                    }
                }

                // The name is optional; a trailing "-N" without a value makes the whole command
                // fail.
                var nameKey = para.Where(i => i.ToUpper(CultureInfo.InvariantCulture) == "-N").FirstOrDefault();
                if (nameKey != null)
                {
                    nIndex = Array.FindIndex(para, t => string.Equals(t, "-N", StringComparison.InvariantCultureIgnoreCase));
                    if (nIndex == para.Count() - 1)
                    {
                        return false;
                    }
                    username = para[nIndex + 1];
                    if (!string.IsNullOrEmpty(username))
                    {
                        //GY-427 - Admin names too long
                        //the name is limited to 20 characters
                        if (username.Length > 20)
                        {
                            // Names longer than 20 characters are cut to their first 20, so
                            // "ABCDEFGHIJKLMNOPQRSTUVWXYZ" is stored as "ABCDEFGHIJKLMNOPQRST".
                            username = username.Substring(0, 20);
                        }
                        // Each Save persists all current settings, including the defaults reset
                        // above.
                        Properties.Settings.Default.cmdlineusername = username;
                        Properties.Settings.Default.Save();
                    }
                }

                var codeKey = para.Where(i => i.ToUpper(CultureInfo.InvariantCulture) == "-C").FirstOrDefault();
                if (codeKey != null)
                {
                    var codeIndex = Array.FindIndex(para, t => string.Equals(t, "-C", StringComparison.InvariantCultureIgnoreCase));
                    if (codeIndex == para.Count() - 1)
                        return false;
                    // The code is stored as given, with no format check. An empty value keeps the
                    // default set above.
                    loginCode = para[codeIndex + 1];

                    if (!string.IsNullOrEmpty(loginCode))
                    {
                        //GY-435 - OS should accept any random license code format - For this, treat OS like accepting random text - remove any additional constraints
                        Properties.Settings.Default.cmdlineuserlogincode = loginCode;
                        Properties.Settings.Default.Save();
                    }
                }

                // The resolved IPv4 string is stored, not the host text the user typed.
                Properties.Settings.Default.cmdlineip = ip;
                Properties.Settings.Default.Save();
                // All settings for this login have been saved before CmdLineConnect is called.
                CmdLineConnect(ip);
                return true;
            }
            // Reached only when getLoginIP returned an empty string; by then the reset defaults
            // are in memory but have not been saved.
            return false;
        }
    }
}
