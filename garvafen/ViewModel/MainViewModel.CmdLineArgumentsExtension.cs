/*
 * Handles the application's command-line mode inside the main view model. It decides from the
 * argument array whether a command-line mode applies, queues arguments on CLListener, and parses
 * them with help text shown on failure. Window messages are turned into notifications: WM_COPYDATA
 * carries either a single address or a comma-separated argument list, and size and display-power
 * changes are forwarded too. The mute, stop and state-query commands act on devices from
 * MyBeamOpClient's Connected and Standby lists; mute and stop run under _lock. Results reach
 * outside callers as ".error" and ".finish" files named after the device address in appDataFolder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using garvafen.Model;
using BeamOp;
using BeamOpWrapper;


namespace garvafen.ViewModel
{
    internal partial class MainViewModel
    {
        // Determine the commandline mode or UI mode
        private bool IsCommandLineMode( string[] para )
        {
            // With only one element there is nothing after the first entry, so this is UI mode.
            if ( para.Count() == 1 )
                return false;

            // A second element ending in ".WQJ" (any case) means UI mode. This is checked before
            // the flags, so "x.wqj -H" still returns false.
            if ( para[1].ToUpper( CultureInfo.InvariantCulture ).EndsWith( ".WQJ" ) )
                return false;

            // Each flag must match a whole argument, compared after invariant upper-casing, so
            // "-h" matches but "-hide" does not. Any one of the twelve flags anywhere in the
            // array, including index 0, selects command-line mode. Because every check returns
            // true on a hit, their order does not change the result.
            string hideParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-H" ).FirstOrDefault();
            if ( hideParam != null )
            {
                return true;
            }

            string guiParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-G" ).FirstOrDefault();
            if ( guiParam != null )
            {
                return true;
            }

            string killParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-K" ).FirstOrDefault();
            if ( killParam != null )
            {
                return true;
            }

            string mParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-M" ).FirstOrDefault();
            if ( mParam != null )
            {
                return true;
            }

            string quesMark = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-?" ).FirstOrDefault();
            if ( quesMark != null )
            {
                return true;
            }

            string presentationParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-P" ).FirstOrDefault();
            if ( presentationParam != null )
            {
                return true;
            }

            string LParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-L" ).FirstOrDefault();
            if ( LParam != null )
            {
                return true;
            }

            string DParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-D" ).FirstOrDefault();
            if ( DParam != null )
            {
                return true;
            }

            string AParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-A" ).FirstOrDefault();
            if ( AParam != null )
            {
                return true;
            }

            string FParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-F" ).FirstOrDefault();
            if ( FParam != null )
            {
                return true;
            }

            string XParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-X" ).FirstOrDefault();
            if ( XParam != null )
            {
                return true;
            }

            string SParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-S" ).FirstOrDefault();
            if ( SParam != null )
            {
                return true;
            }
            // No recognised flag, for example a lone unrecognised argument, falls back to UI mode.
            return false;
        }
        private void AddCommand()
        {
            // Blocks the calling thread for 1.5 seconds before the arguments are read.
            Thread.Sleep( 1500 );
            var arguments = System.Environment.GetCommandLineArgs();
            // Element 0 of GetCommandLineArgs is the program path, so a count of 1 means no user
            // arguments. These branches only write log lines; every case reaches
            // CLListener.AddCommand below.
            if ( System.Linq.Enumerable.Count( arguments ) == 1 ) // GUI Mode
            {
                logInfo( "AddCommand: GUI Mode" );
            }
            else if ( System.Linq.Enumerable.Count( arguments ) == 2 )
            {
                if ( arguments[1].ToUpper( CultureInfo.InvariantCulture ) == "-K" )
                {
                    logInfo( "AddCommand: Commandline mode but -K Case" );
                }
                else if ( arguments[1].ToUpper( CultureInfo.InvariantCulture ).EndsWith( ".WQJ" ) )
                {
                    logInfo( "AddCommand: WQJ Case" );
                }
            }
            // The whole array, program path included, is queued unchanged.
            CLListener.AddCommand( arguments );
        }
        private bool IsKillCommnad( string[] arguments )
        {
            // Reads element 1 before checking the count, so callers must pass at least two
            // elements. The result is true only for exactly [path, -K], with -K in any case.
            if ( arguments[1].ToUpper( CultureInfo.InvariantCulture ) != "-K" )
            {
                return false;
            }

            if ( System.Linq.Enumerable.Count( arguments ) != 2 )
                return false;
            else
                return true;
        }
        private void ShowVersion()
        {
            string strVersion = string.Empty;
            string strProcName = string.Empty;
            try
            {
                strVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Keeps the text before the first dot, e.g. "tool.exe" gives "tool" and
                // "my.tool.exe" gives "my".
                strProcName = AppDomain.CurrentDomain.FriendlyName.Split( '.' )[0];
            }
            catch ( Exception )
            {
                // If the version lookup throws, strProcName stays empty; if only the name split
                // throws, the version text is still replaced.
                strVersion = "Could not Get Version Number";
            }

            // Without a client nothing is logged.
            if ( mybeamopclient != null )
            {
                string strMsg = string.Format( ">>>>>>>>>> {0} v{1} <<<<<<<<<<", strProcName, strVersion );
                mybeamopclient.ManagedLog( (int)LOG_LEVEL.LOG_INFO, strMsg );
            }
        }
        private void logInfo( string strMsg )
        {
            mybeamopclient.ManagedLog( (int)LOG_LEVEL.LOG_INFO, strMsg );
        }
        private bool ParseCommandLineEx( string[] para, bool bPreview = false )
        {
            CommandlineListener.OutputMessage( "Start Process..." );
            string minimizeKey = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-M" ).FirstOrDefault();
            string exitKey = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-K" ).FirstOrDefault();

            string guiKey = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-G" ).FirstOrDefault();
            string hideKey = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-H" ).FirstOrDefault();
            // -M, -K, -G or -H selects this branch, which leaves IsMainUIVisible unchanged on
            // success and only makes the window visible so that help can be shown on failure.
            if ( minimizeKey != null || exitKey != null || guiKey != null || hideKey != null )
            {
                bool bRet = ParseCommandLine( para, false );
                if ( !bRet )
                {
                    IsMainUIVisible = true;
                    string fileNameWithExtension = Process.GetCurrentProcess().MainModule.FileName;
                    string fileName = Path.GetFileName( fileNameWithExtension );

                    ShowCommandLineHelp( fileName );
                }
            }
            else
            {
                // Every other command hides the UI before parsing, and a failed parse shows help
                // without showing the window.
                IsMainUIVisible = false;
                bool bRet = ParseCommandLine( para, false );
                if ( !bRet )
                {
                    string fileNameWithExtension = Process.GetCurrentProcess().MainModule.FileName;
                    string fileName = Path.GetFileName( fileNameWithExtension );

                    ShowCommandLineHelp( fileName );
                }
            }
            // Always true; a parse failure only leads to the help text.
            return true;
        }
        void SystemEvents_SessionSwitch( object sender, Microsoft.Win32.SessionSwitchEventArgs e )
        {
            // Only logoff has an effect, and it runs the same path as closing the window.
            if ( e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLock )
            {
                //I left my desk
                if ( this.mybeamopclient != null )
                {
                }
            }
            else if ( e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock )
            {
                //I returned to my desk
                if ( this.mybeamopclient != null )
                {
                }
            }
            else if ( e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogoff )
            {
                //I log off
                WindowClosing_Execute();
            }
        }
        void OnDiscoveryUserControl_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            switch ( e.Action )
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }
        private void ProcessMessage( System.Windows.Forms.Message message )
        {
            if ( message.Msg == Kernel32.WM_COPYDATA )
            {
                // For WM_COPYDATA, LParam points to a COPYDATASTRUCT. Its lpData is read as
                // null-terminated UTF-16 text, so senders must send Unicode strings.
                Kernel32.CopyDataStruct cpyData = (Kernel32.CopyDataStruct)Marshal.PtrToStructure( message.LParam, typeof( Kernel32.CopyDataStruct ) );

                string str = Marshal.PtrToStringUni( cpyData.lpData );

                // The comma split picks the case: one token is an address and several tokens are
                // an argument list. For example "a,-X" becomes ["a","-X"] and is queued as a
                // command, while an empty string gives [""] and is notified as an empty address.
                string[] arg = str.Split( ',' );
                if ( Enumerable.Count( arg ) == 1 )
                {
                    // The loopback address returns here, before the window is brought to the
                    // front.
                    if ( arg[0] == "127.0.0.1" ) return;
                    IsMainUIVisible = true;
                    this.SendNotificationMessage( arg[0], "AQJIPAddr", NotificationMessage.eMsgType.eString );
                }
                else if ( Enumerable.Count( arg ) > 1 )
                {
                    // The join is only for the log text; CLListener receives the split array
                    // unchanged.
                    string newCommand = String.Join( " ", arg );
                    string strMessage = string.Format( "[ProcessMessage] AddCommand a New Command {0}", newCommand );
                    CommandlineListener.OutputMessage( strMessage );
                    CLListener.AddCommand( arg );
                }

                // Reached by both WM_COPYDATA branches unless the loopback return was taken.
                this.BringMainWindowBacktoFront();
            }

            if ( message.Msg == Kernel32.WM_SIZE )
            {
                // For WM_SIZE, WParam holds the resize type (such as minimized or maximized) and
                // is forwarded as an int; the new size in LParam is not passed on.
                this.SendNotificationMessage( message.WParam.ToInt32(), "OnWM_SIZE_CHANGE", NotificationMessage.eMsgType.eInt );
            }

            if ( message.Msg == Kernel32.WM_POWERBROADCAST )
            {
                if ( message.WParam.ToInt32() == Kernel32.PBT_POWERSETTINGCHANGE )
                {
                    Kernel32.POWERBROADCAST_SETTING ps = (Kernel32.POWERBROADCAST_SETTING)Marshal.PtrToStructure( message.LParam, typeof( Kernel32.POWERBROADCAST_SETTING ) );
                    // For this power setting Windows reports Data 0 for display off, 1 for on and
                    // 2 for dimmed.
                    if ( ps.PowerSetting == Kernel32.GUID_CONSOLE_DISPLAY_STATE )
                    {
                        if ( ps.Data == 0 )
                        {
                            // _isOffScreen records that the display went off. Only an
                            // off-to-non-zero transition sends a restart, so repeated "on"
                            // messages send one request, and a dimmed report counts as on.
                            if ( !_isOffScreen )
                            {
                                _isOffScreen = true;
                            }
                        }
                        else
                        {
                            if ( _isOffScreen )
                            {
                                // The flag is cleared even without a client, in which case no
                                // restart is requested for that transition.
                                _isOffScreen = false;

                                if ( this.mybeamopclient != null )
                                {
                                    this.SendNotificationMessage( true, "RestartSourceEngine", NotificationMessage.eMsgType.eBoolean );
                                }
                            }
                        }
                    }
                }
            }
        }
        private void ResetDeviceNameForegroundColor()
        {
            // Thread takes a void delegate, so the async lambda returns at its first incomplete
            // await and the thread ends there. The rest of ResetClientControlForegroundColor
            // continues on the thread pool, and the caller does not wait for it.
            Thread thread = new Thread( async () =>
            {
                await ResetClientControlForegroundColor();

            } );
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }
        private void MasterStopSourceEngine()
        {
            try
            {
                if ( mybeamopclient != null )
                {
                    int sts = mybeamopclient.ManagedCloseSource();
                    // A non-zero status from ManagedCloseSource is a failure and is logged with
                    // its code; any exception is ignored.
                    if ( sts != 0 )
                    {
                        mybeamopclient.ManagedLog( (int)LOG_LEVEL.LOG_ERROR, string.Format( "Close Source Failed {0}", sts ) );
                    }
                }
            }
            catch ( Exception )
            {
            }
        }
        private bool isFileAQJValid( string filePath )
        {
            return true;
        }

        private bool ProcessMute( string[] para )
        {
            bool bValid = false;


            try
            {
                // _lock serialises this method with ProcessStop and ProcessMuteEx. C# locks are
                // re-entrant, so ProcessMuteEx can call this method while already holding _lock,
                // and the early returns inside release it.
                lock ( _lock )
                {
                    // Fewer than three elements is rejected.
                    if ( Enumerable.Count( para ) < 3 )
                    {
                        return false;
                    }

                    // The three-element form is -A plus an address with no -T. Once the address
                    // resolves, "-T","0" is appended, e.g. [c, -A, addr] becomes [c, -A, addr, -T,
                    // 0], which then enters the five-element block below. An unresolved address
                    // returns false here, unlike the later block.
                    if ( Enumerable.Count( para ) == 3 )
                    {
                        int AIndex = Array.FindIndex( para, ( t => string.Equals( t, "-A", StringComparison.InvariantCultureIgnoreCase ) ) );
                        if ( AIndex == Enumerable.Count( para ) - 1 )
                        {
                            return false;
                        }
                        string ipAddr = para[AIndex + 1];

                        string sOutGetIp = getLoginIP( ipAddr );
                        if ( !string.IsNullOrEmpty( sOutGetIp ) )
                        {
                            List<string> list = Enumerable.ToList( para );
                            list.Insert( Enumerable.Count( para ), "-T" );
                            list.Insert( Enumerable.Count( para ) + 1, "0" );
                            para = list.ToArray();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // Four or five elements continue; six or more skip everything and return
                    // false.
                    if ( Enumerable.Count( para ) == 5 || Enumerable.Count( para ) == 4 )
                    {

                        int AIndex = Array.FindIndex( para, ( t => string.Equals( t, "-A", StringComparison.InvariantCultureIgnoreCase ) ) );
                        int setMute = -1;
                        string TParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-T" ).FirstOrDefault();
                        if ( TParam != null )
                        {
                            int TIndex = Array.FindIndex( para, ( t => string.Equals( t, "-T", StringComparison.InvariantCultureIgnoreCase ) ) );
                            // A trailing -T with no value means 0.
                            if ( TIndex == Enumerable.Count( para ) - 1 )
                            {
                                setMute = 0;
                            }
                            else
                            {
                                bool conv = Int32.TryParse( para[TIndex + 1], out int val1 );
                                if ( conv )
                                {
                                    setMute = Convert.ToInt32( para[TIndex + 1] );
                                }
                                else
                                {
                                    // A non-numeric value after -T gets "0" inserted before it,
                                    // e.g. [-A, addr, -T, x] becomes [-A, addr, -T, 0, x], and
                                    // setMute is 0.
                                    List<string> list = Enumerable.ToList( para );
                                    list.Insert( TIndex + 1, "0" );
                                    para = list.ToArray();
                                    setMute = Convert.ToInt32( para[TIndex + 1] );
                                }
                            }
                            // Only 0 and 1 pass through; for example 7 or -3 become 0.
                            if ( ( setMute > 1 ) || ( setMute < 0 ) )
                                setMute = 0;
                        }

                        if ( AIndex == Enumerable.Count( para ) - 1 )
                        {
                            return false;
                        }
                        // Without -T, setMute keeps -1 and the command is rejected.
                        if ( setMute == -1 ) return false;

                        string ipAddr = para[AIndex + 1];
                        // From here the result is true even if the address does not resolve or no
                        // device matches.
                        bValid = true;

                        string sOutGetIp = getLoginIP( ipAddr );
                        if ( string.IsNullOrEmpty( sOutGetIp ) ) return bValid;

                        Connected cObj = MyBeamOpClient.Connected;
                        if ( cObj != null )
                        {
                            foreach ( var item in cObj.ConnectedList )
                            {
                                // Only devices with the resolved address and a state of at least
                                // connected are acted on. Each unlocked match gets a (UID, mute
                                // value) notification followed by a 200 ms pause. The first locked
                                // match writes a Locked error plus the finish file and ends the
                                // loop.
                                if ( item.IP == sOutGetIp && item.STATE >= (byte)BeamOp.ManagedDeviceState.eCONNECTED )
                                {
                                    if ( !item.LOCKED )
                                    {
                                        this.SendNotificationMessage( new Tuple<string, int>( item.UID, setMute ), "CmdLineMuteStream", NotificationMessage.eMsgType.eTuple );
                                        Thread.Sleep( 200 );

                                    }
                                    else
                                    {

                                        WriteCmdLineErrLog( item.IP, item.NAME, ConvertLayoutPosition( item.STREAM_LAYOUT_POSITION ), Convert.ToInt32( ParameterErrorCode.Locked ), true );
                                        break;

                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch ( Exception ex )
            {
                // Any exception makes the command invalid.
                bValid = false;
            }

            return bValid;
        }
        private bool ProcessStop( string[] para )
        {
            bool bValid = false;

            try
            {
                lock ( _lock )
                {
                    // Two forms are accepted: -X last stops every streaming device, and -X
                    // followed by an address stops one device.
                    if ( Enumerable.Count( para ) > 3 ) return false;

                    int stopIndex = Array.FindIndex( para, ( t => string.Equals( t, "-X", StringComparison.InvariantCultureIgnoreCase ) ) );
                    // -X as the last element selects the all-devices path.
                    if ( stopIndex == Enumerable.Count( para ) - 1 )
                    {
                        bValid = true;

                        Connected cObj = MyBeamOpClient.Connected;
                        if ( cObj != null )
                        {
                            foreach ( var item in cObj.ConnectedList )
                            {
                                // Every unlocked device in sender state or above is stopped, and
                                // waitStateChanged waits for it to return to connected before the
                                // next one, so stops run one after another. Locked devices get a
                                // Locked error plus finish file, and the loop continues.
                                if ( item.STATE >= (byte)BeamOp.ManagedDeviceState.eSENDER )
                                {
                                    if ( !item.LOCKED )
                                    {
                                        this.SendNotificationMessage( item.UID, "CmdLineStopStream", NotificationMessage.eMsgType.eString );
                                        waitStateChanged( item.IP, item.NAME, (byte)BeamOp.ManagedDeviceState.eCONNECTED );
                                    }
                                    else
                                    {
                                        WriteCmdLineErrLog( item.IP, item.NAME, ConvertLayoutPosition( item.STREAM_LAYOUT_POSITION ), Convert.ToInt32( ParameterErrorCode.Locked ), true );
                                    }
                                }
                            }
                            // After the loop, or when there is no connected object, this waits for
                            // all devices to reach the connected state.
                            waitAllDevicesStateChanged( (byte)BeamOp.ManagedDeviceState.eCONNECTED );
                        }
                        else if ( cObj == null )
                        {
                            waitAllDevicesStateChanged( (byte)BeamOp.ManagedDeviceState.eCONNECTED );
                        }
                    }
                    else
                    {
                        string ipAddr = para[stopIndex + 1];
                        bValid = true;
                        string sOutGetIp = getLoginIP( ipAddr );
                        // An unresolved address writes no files but the result is still true.
                        if ( !string.IsNullOrEmpty( sOutGetIp ) )
                        {
                            Connected cObj = MyBeamOpClient.Connected;
                            if ( cObj != null )
                            {
                                int cnt = cObj.ConnectedList.Count;
                                if ( cnt == 0 )
                                {
                                    // An empty list reports NotConnectedToSpecifiedDevice with
                                    // layout -1 and no name, which selects TEMPLATE1.
                                    WriteCmdLineErrLog( sOutGetIp, string.Empty, -1, Convert.ToInt32( ParameterErrorCode.NotConnectedToSpecifiedDevice ), true );
                                }
                                else
                                {
                                    foreach ( var item in cObj.ConnectedList )
                                    {
                                        // Only the first device with this address in sender state
                                        // or above is handled, because of the break. If the device
                                        // is found but not streaming, nothing is written.
                                        if ( item.IP == sOutGetIp && item.STATE >= (byte)BeamOp.ManagedDeviceState.eSENDER )
                                        {
                                            if ( !item.LOCKED )
                                            {
                                                this.SendNotificationMessage( item.UID, "CmdLineStopStream", NotificationMessage.eMsgType.eString );
                                                waitStateChanged( item.IP, item.NAME, (byte)BeamOp.ManagedDeviceState.eCONNECTED );

                                            }
                                            else
                                            {

                                                // The finish file is still written here through the
                                                // default isWriteCmdLineFinishLog of true.
                                                WriteCmdLineErrLog( item.IP, item.NAME, ConvertLayoutPosition( item.STREAM_LAYOUT_POSITION ), Convert.ToInt32( ParameterErrorCode.Locked ) );

                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                WriteCmdLineErrLog( sOutGetIp, string.Empty, -1, Convert.ToInt32( ParameterErrorCode.NotConnectedToSpecifiedDevice ), true );
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                bValid = false;
            }

            return bValid;
        }
        private byte ConvertState( byte state )
        {
            byte cState;
            // Maps each listed BeamOp state to the same-named value of the unqualified
            // ManagedDeviceState. Any unlisted value, eCONNECTED included, maps to eFAIL.
            switch ( state )
            {
                case (byte)BeamOp.ManagedDeviceState.eSEARCHING_FOR_VISIBLE_DEVICES:
                    cState = (byte)ManagedDeviceState.eSEARCHING_FOR_VISIBLE_DEVICES;
                    break;
                case (byte)BeamOp.ManagedDeviceState.eNOT_CONNECTED_FROM_MASTER:
                    cState = (byte)ManagedDeviceState.eNOT_CONNECTED_FROM_MASTER;
                    break;
                case (byte)BeamOp.ManagedDeviceState.eAUTHENTICATING_WITH_CLIENT:
                    cState = (byte)ManagedDeviceState.eAUTHENTICATING_WITH_CLIENT;
                    break;
                case (byte)BeamOp.ManagedDeviceState.eCONNECTED_FROM_MASTER:
                    cState = (byte)ManagedDeviceState.eCONNECTED_FROM_MASTER;
                    break;
                case (byte)BeamOp.ManagedDeviceState.eSENDER:
                    cState = (byte)ManagedDeviceState.eSENDER;
                    break;
                case (byte)BeamOp.ManagedDeviceState.ePAUSED:
                    cState = (byte)ManagedDeviceState.ePAUSED;
                    break;
                default:
                    cState = (byte)ManagedDeviceState.eFAIL;
                    break;
            }
            return cState;
        }
        private int ConvertLayoutPosition( int pos )
        {
            int cPos;
            // RIGHT gives 1; LEFT and the other listed positions give 0; an unknown value gives
            // -1, which WriteCmdLineErrLog treats as "no layout".
            switch ( (BeamOp.ManagedStreamLayoutPosition)pos )
            {
                case BeamOp.ManagedStreamLayoutPosition.LEFT:
                    cPos = 0;
                    break;
                case BeamOp.ManagedStreamLayoutPosition.RIGHT:
                    cPos = 1;
                    break;
                case BeamOp.ManagedStreamLayoutPosition.FULL:
                case BeamOp.ManagedStreamLayoutPosition.TOP_LEFT:
                case BeamOp.ManagedStreamLayoutPosition.TOP_RIGHT:
                case BeamOp.ManagedStreamLayoutPosition.BOTTOM_LEFT:
                case BeamOp.ManagedStreamLayoutPosition.BOTTOM_RIGHT:
                case BeamOp.ManagedStreamLayoutPosition.CENTER:
                    cPos = 0;
                    break;
                default:
                    cPos = -1;
                    break;
            }
            return cPos;
        }
        private void WriteCmdLineErrLog( string ip, string name, int layout, int err, bool isWriteCmdLineFinishLog = true )
        {
            //client state error: $DeviceIp,$Error_Code
            //start error: $DeviceIp,$DeviceName,$Error_Code
            //layout error: $DeviceIp,$DeviceName,$Layout_Position,$ErrorCode


            const string TEMPLATE1 = "State: IP={0}, ERROR={1}";
            // Placeholders follow the argument order of the Format calls below, not the text
            // order. For example, TEMPLATE3 with ip "D", layout 1, err 5 and name "N" gives
            // "State: IP=D, NAME=N, LAYOUT=1, ERROR=5".
            const string TEMPLATE2 = "State: IP={0}, NAME={2}, ERROR={1}";
            const string TEMPLATE3 = "State: IP={0}, NAME={3}, LAYOUT={1}, ERROR={2}";

            string strMsg = string.Empty;

            CommandlineListener.OutputMessage( "[WriteCmdLineErrLog] Start" );
            // Layout -1 with an empty name uses TEMPLATE1, and layout -1 with a name uses
            // TEMPLATE2. Any other layout uses TEMPLATE3 even with an empty name, which leaves
            // "NAME=" blank.
            if ( layout == -1 )
            {
                if ( string.IsNullOrEmpty( name ) )
                {
                    strMsg = string.Format( TEMPLATE1, ip, err );
                }
                else
                {
                    strMsg = string.Format( TEMPLATE2, ip, err, name );
                }

            }
            else
            {
                strMsg = string.Format( TEMPLATE3, ip, layout, err, name );
            }

            // The address becomes part of a file name, so it is checked first. On rejection
            // neither the .error nor the .finish file is written.
            if ( !IsPlainFileNamePart( ip ) )
            {
                CommandlineListener.OutputMessage( "[WriteCmdLineErrLog] Invalid address: " + ip );
                return;
            }

            // Built by plain concatenation, so appDataFolder must end with a separator. The file
            // is overwritten (append false) with the single message line.
            string filePath = appDataFolder + ip + ".error";
            CommandlineListener.OutputMessage( "[WriteCmdLineErrLog] Start: " + filePath );
            StreamWriter writer = null;
            try
            {
                using ( writer = new StreamWriter( filePath, false ) )
                {
                    writer.WriteLine( strMsg );
                    CommandlineListener.OutputMessage( "[WriteCmdLineErrLog] Write: " + strMsg );
                }
            }
            catch ( Exception ex )
            {
                CommandlineListener.OutputMessage( "[WriteCmdLineErrLog] Exception Err:" + ex.Message );
            }
            finally
            {
                // writer is non-null only if the constructor succeeded. A second Close on the
                // StreamWriter already disposed by using has no effect.
                if ( writer != null )
                {
                    writer.Close();
                    CommandlineListener.OutputMessage( "[WriteCmdLineErrLog] Close: " + filePath );
                }
            }

            // The finish file is written even if the error write failed, and it appears at least
            // 200 ms after the .error file.
            if ( isWriteCmdLineFinishLog )
            {
                Thread.Sleep( 200 );
                WriteCmdLineFinishLog( ip );
            }
        }
        private static bool IsPlainFileNamePart( string name )
        {
            // Rejects null, empty, and any text containing the directory separators ('\\' and '/'
            // on Windows). When the volume separator is ':', the third entry becomes '\\', so
            // colons are allowed; "a/b" is rejected.
            return !string.IsNullOrEmpty( name )
                && name.IndexOfAny( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar == ':' ? '\\' : Path.VolumeSeparatorChar } ) < 0;
        }
        private void WriteCmdLineFinishLog( string ip )
        {
            if ( !IsPlainFileNamePart( ip ) )
            {
                CommandlineListener.OutputMessage( "[WriteCmdLineFinishLog] Invalid address: " + ip );
                return;
            }

            // The marker file holds one empty line and overwrites any earlier one.
            string filePath = appDataFolder + ip + ".finish";
            CommandlineListener.OutputMessage( "[WriteCmdLineFinishLog] Start: " + filePath );
            StreamWriter writer = null;
            try
            {
                using ( writer = new StreamWriter( filePath, false ) )
                {
                    writer.WriteLine( string.Empty );
                    CommandlineListener.OutputMessage( "[WriteCmdLineFinishLog] Write" );
                }
            }
            catch ( Exception ex )
            {
                CommandlineListener.OutputMessage( "[WriteCmdLineFinishLog] Exception Err:" + ex.Message );
            }
            finally
            {
                if ( writer != null )
                {
                    writer.Close();
                    CommandlineListener.OutputMessage( "[WriteCmdLineFinishLog] Close: " + filePath );
                }
            }
        }
        private bool ProcessMuteEx( string[] para )
        {
            bool bValid = false;

            try
            {
                lock ( _lock )
                {
                    // The two-element form with -A last gets "-T","0" appended, e.g. [x, -A]
                    // becomes [x, -A, -T, 0], which then takes the four-element path.
                    if ( Enumerable.Count( para ) == 2 )
                    {
                        int AIndex = Array.FindIndex( para, ( t => string.Equals( t, "-A", StringComparison.InvariantCultureIgnoreCase ) ) );
                        if ( AIndex == Enumerable.Count( para ) - 1 )
                        {
                            List<string> list = Enumerable.ToList( para );
                            list.Insert( Enumerable.Count( para ), "-T" );
                            list.Insert( Enumerable.Count( para ) + 1, "0" );
                            para = list.ToArray();
                        }
                    }

                    // In the four-element form, both -A and -T must be present.
                    if ( Enumerable.Count( para ) == 4 )
                    {
                        int AIndex = Array.FindIndex( para, ( t => string.Equals( t, "-A", StringComparison.InvariantCultureIgnoreCase ) ) );
                        string TParam = para.Where( i => i.ToUpper( CultureInfo.InvariantCulture ) == "-T" ).FirstOrDefault();

                        List<string> IPList= new List<string>();

                        if ( TParam != null && AIndex != -1 )
                        {
                            string ipAddr = para[AIndex + 1];

                            // The element after -A is the -T token itself only when no address was
                            // given, e.g. [x, -A, -T, 1]; that means "all connected devices".
                            if ( ipAddr == TParam )
                            {
                                Connected cObj = MyBeamOpClient.Connected;
                                if ( cObj != null )
                                {
                                    // For each connected device, a five-element command is built
                                    // with the device IP inserted after -A, e.g. [x, -A, ip, -T,
                                    // 1], and wrapped in a thread running ProcessMute. These
                                    // threads are stored in ThreadList, which is cleared first,
                                    // and are not started in this loop; there is a 100 ms pause
                                    // per device.
                                    ThreadList.Clear();
                                    foreach ( var item in cObj.ConnectedList )
                                    {
                                        string ipAddrNew = item.IP;
                                        List<string> list = new List<string>( para );
                                        list.Insert( AIndex + 1, ipAddrNew );
                                        string[] strNewCmd = list.Select( i => i.ToString() ).ToArray();
                                        IPList.Add( ipAddrNew );
                                       Thread thread = new Thread( () => ProcessMute( strNewCmd ) );
                                        ThreadList.Add( thread );
                                        Thread.Sleep( 100 );
                                    }

                                    // The checker thread starts at once with the list of addresses
                                    // gathered above.
                                    Thread Threadcheck = new Thread( () => waitDevicesMuteStateChanged(IPList) );
                                    Threadcheck.Start();
                                }
                                else
                                {
                                    // With no connected object, the overall finish or error log is
                                    // written directly.
                                    WriteAllFinishOrErroLog( true );
                                }

                                return true;
                            }
                            else
                            {
                                // A real address after -A in the four-element form is rejected.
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
                        // Any count other than four goes straight to ProcessMute, which re-enters
                        // _lock on the same thread.
                        return ProcessMute( para );
                    }
                }
            }
            catch ( Exception ex )
            {
            }

            // Exceptions are swallowed and the result is false.
            return bValid;
        }
        private bool ProcessQueryState( string[] para )
        {
            // Starts as true, so counts other than 2 or 3 return true without doing anything. This
            // method does not take _lock.
            bool bValid = true;
            try
            {
                #region para count  is 3 , can find Ip 
                if ( Enumerable.Count( para ) == 3 )
                {
                    int queryIndex = Array.FindIndex( para, ( t => string.Equals( t, "-S", StringComparison.InvariantCultureIgnoreCase ) ) );
                    if ( queryIndex == Enumerable.Count( para ) - 1 )
                    {
                        // -S with nothing after it is rejected.
                        return false;
                    }
                    string ipAddr = para[queryIndex + 1];

                    // An unresolved address does nothing and still returns true.
                    string sOutGetIp = getLoginIP( ipAddr );
                    if ( !string.IsNullOrEmpty( sOutGetIp ) )
                    {
                        // Both lists are refreshed into the fields immediately before the
                        // per-address query.
                        _connectedList = MyBeamOpClient.Connected;
                        _standbyList = MyBeamOpClient.Standby;

                        ProcessQueryStateEx( sOutGetIp );
                    }
                }

                #endregion

                #region everyone 

                else if ( Enumerable.Count( para ) == 2 )
                {
                    _connectedList = MyBeamOpClient.Connected;
                    _standbyList = MyBeamOpClient.Standby;

                    if ( _connectedList != null )
                    {
                        // Results for connected devices are discarded. The return value comes only
                        // from the last standby query, and stays true if the standby list is
                        // empty.
                        foreach ( var item in _connectedList.ConnectedList )
                        {
                            string AddrIP = item.IP;
                            ProcessQueryStateEx( AddrIP );
                        }
                    }
                    if ( _standbyList != null )
                    {
                        foreach ( var members in _standbyList.StandbyList )
                        {
                            string AddrIP = members.IP;
                            bValid = ProcessQueryStateEx( AddrIP );
                        }
                    }

                    // Only the all-devices path writes this overall log after every query; the
                    // single-address path does not.
                    WriteAllFinishOrErroLog( true );
                }
                #endregion
            }

            catch ( Exception ex )
            {
                string stMessage = string.Format("[ProcessQueryState] Exception:{0}", ex.Message);
                CommandlineListener.OutputMessage(stMessage);
                // An exception writes the failure variant, but the return value keeps whatever
                // bValid held.
                WriteAllFinishOrErroLog( false );
            }

            return bValid;
        }
    }
}
