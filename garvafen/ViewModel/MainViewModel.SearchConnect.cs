/*
 * Turns text typed into the search box, an address from a command line or an address sent by the
 * aqj tool into a connection request through the native client wrapper, and hosts the message
 * handler and window helpers that go with it. CheckSearchBoxthenConnect works on snapshots of the
 * connected and discovered device lists, then on the UI thread either connects to a matching
 * discovered device, warns that it is already connected or the client limit is reached, or passes
 * the text to a background host-name lookup. HandleMessage unpacks each NotificationMessage
 * through its GCHandle and starts UI or list updates, often from a background thread that marshals
 * back through the Dispatcher. SendNotificationMessage is the matching sender: it wraps a payload
 * in a handle for the duration of a Messenger send. The remaining helpers find WPF windows by type
 * or name and act on them synchronously on the UI thread.
 */
using garvafen.Views;
using BeamOpWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace garvafen.ViewModel
{
	internal partial class MainViewModel
	{
		private static readonly object _lock = new object();

		/// <summary>
		/// Pack-style resource paths for the settings button images in the normal and update
		/// states, each with an active and a clicked image.
		/// </summary>
		private readonly static string SettingButtonActiveSource = @"/wivia R+;component/Resources/button_setting_active.png";
		private readonly static string SettingButtonClickSource = @"/wivia R+;component/Resources/button_setting_click.png";
		private readonly static string SettingButtonUpdateActiveSource = @"/wivia R+;component/Resources/button_setting_update_active.png";
		private readonly static string SettingButtonUpdateClickSource = @"/wivia R+;component/Resources/button_setting_update_click.png";

		private static bool _isOffScreen = false;

		/// <summary>
		/// The search text is checked first as a strict dotted IPv4 address and otherwise as a
		/// device name; the aqj flag is passed on only on the IP path that ends in a host lookup.
		/// </summary>
		private void CheckSearchBoxthenConnect(string filter, bool fromaqj = false)
		{
			CommandlineListener.OutputMessage("CheckSearchBoxthenConnect");
			// While the background blur is on and the main UI is visible, the call does nothing
			// and nothing is queued.
			if (BkgBlurEffectValue && IsMainUIVisible)
				return;

			// Snapshots taken on the calling thread; the queued lambda below works on these
			// arrays, so changes to the live collections after this point are not seen, except
			// where a fresh snapshot is taken before the limit check.
			ClientControl[] connectedList_array = ConnectedDeviceUserControl.ToArray();
			ClientControl[] DiscoveryList_array = DiscoveryUserControl.ToArray();
			List<string> connectlist = Model.AppSettings.Instance.ConnectList;
			// BeginInvoke returns at once; the whole decision runs later on the UI thread at
			// Background priority.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => {
				CommandlineListener.OutputMessage("System.Windows.Application.Current.Dispatcher.BeginInvoke");
				if (!BkgBlurEffectValue)
					BkgBlurEffectValue = true;

				string validatedIP = string.Empty;
				bool isMatchv4 = System.Text.RegularExpressions.Regex.IsMatch(filter, "^((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)$");
				System.Net.IPAddress ip;
				// The single & evaluates both sides, so TryParse fills ip even when the pattern
				// fails; validatedIP is set only when both succeed.
				if (System.Net.IPAddress.TryParse(filter, out ip) & isMatchv4)
					validatedIP = ip.ToString();

				if (string.IsNullOrEmpty(validatedIP))
				{
					CommandlineListener.OutputMessage("Invalid IP Phase");

					// the search content is not ip
					// is already connected?, if connected, return
					if (connectedList_array.Count() > 0)
					{
						// Name match against already connected controls ignores case, so typing
						// "Room1" stops at "ROOM1" with the warning.
						var connectListCheck = connectedList_array.Where(i => string.Equals(i.Devicename.Text.ToLower(), filter.ToLower())).FirstOrDefault();
						if (connectListCheck != null)
						{
							ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
							CommandlineListener.OutputMessage("ALREADY_CONNECTED_ERROR");
							return;
						}
					}

					// Deferred query: it is enumerated again at each ToList and ToArray below.
					var found_name_contains = DiscoveryList_array.Where(i => i.DeviceName.ToLower().Contains(filter.ToLower()));

					var found_ip = DiscoveryList_array.Where(i => i.IpAddrv4.Contains(filter));
					var match_ip = found_ip.ToList();
					if (match_ip.Count() >= 1)
					{
						ClientControl[] match_ip_array = match_ip.ToArray();
						foreach (ClientControl cc in match_ip_array)
						{
							if (connectlist.Exists(x => x == cc.MacAddr))
							{
								ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
								CommandlineListener.OutputMessage("ALREADY_CONNECTED_ERROR");
								return;
							}
						}
					}

					var found_name = found_name_contains.ToList();
					// Partial name hits only pass through this loop; a connection starts only for
					// a device whose name equals the filter ignoring case.
					if (found_name.Count() >= 1)
					{
						ClientControl[] found_name_array = found_name_contains.ToArray();
						foreach (ClientControl cc in found_name_array)
						{
							if (filter.Equals(cc.DeviceName, StringComparison.InvariantCultureIgnoreCase))
							{
								NoFoundDevice = false;
								if (connectlist.Exists(x => x == cc.MacAddr))
								{
									ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
									CommandlineListener.OutputMessage("ALREADY_CONNECTED_ERROR");
									return;
								}

								if (!BkgBlurEffectValue)
									BkgBlurEffectValue = true;

								// With duplicate names, the first discovered control with that
								// name is used.
								var discoveredDevice = DiscoveryList_array.FirstOrDefault(x => string.Equals(x.DeviceName, cc.DeviceName, StringComparison.OrdinalIgnoreCase));
								if (discoveredDevice != null)
								{
									// The enum value is converted to a byte and compared with the
									// snapshot count; at equality the request is refused and the
									// blur is cleared.
									if (connectedList_array.Count() == Convert.ToByte(Model.MaxClient.OneToMany))
									{
										ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "CheckSearchBoxthenConnect"));
										CommandlineListener.OutputMessage("ONE2MANY_MAXIMUM_ERROR");
										if (BkgBlurEffectValue)
											BkgBlurEffectValue = false;
										return;
									}

									// An empty display name falls back to the session user name
									// from WTS, the same rule used on the IP paths and in
									// CmdLineConnect.
									string nickName = Properties.Settings.Default.displayedname;
									if (string.IsNullOrEmpty(nickName))
									{
										nickName = Model.GetAccountFullName.GetUserNameFromWTS();
										CommandlineListener.OutputMessage("GetUserNameFromWTS");
									}

									// Each search path calls ManagedLogOp with 3 before
									// ManagedConnect.
									mybeamopclient.ManagedLogOp(3);
									CommandlineListener.OutputMessage("ManagedLogOp");
									mybeamopclient.ManagedConnect(discoveredDevice.IpAddrv4, Model.DiscoveryServiceModel.defaultPort, nickName, discoveredDevice.ClientControlUID);
									CommandlineListener.OutputMessage("ManagedConnect");
									// Other listeners receive the device UID under
									// "UpdateManualDeviceConnecting" so they can show the
									// connecting state.
									SendNotificationMessage(discoveredDevice.ClientControlUID, "UpdateManualDeviceConnecting", Model.NotificationMessage.eMsgType.eString);
									CommandlineListener.OutputMessage("NotificationMessage");
									CommandlineListener.OutputMessage("Dispose");
									return;
								}
								else
								{
									// The loop continues with the next exact match; if none
									// connects, control reaches the host lookup below.
									NoFoundDevice = true;
								}
							}
						}
					}

					// No discovered device matched exactly, so a thread-pool task resolves the
					// text as a host name and connects from there.
					Task t = new Task(() => FindHostNameAndConnect(filter));
					t.Start();
				}
				else
				{
					// the search content is ip
					CommandlineListener.OutputMessage("Valid IP Phase");

					// RepeatedDevice maps a typed IP to a device UID; a hit is handled by UID
					// instead of by address.
					string repeated_uid = string.Empty;
					if (Model.MyBeamOpClient.RepeatedDevice != null && 
						Model.MyBeamOpClient.RepeatedDevice.TryGetValue(validatedIP, out repeated_uid))
					{
						var connectedRepeatedDevice = connectedList_array.Where(i => i.ClientControlUID == repeated_uid).FirstOrDefault();
						if (connectedRepeatedDevice != null)
						{
							ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
							// When the mapped device is already connected, the warning is shown
							// and the wrapper is told to remove the entry, with the IP for every
							// argument except the third.
							mybeamopclient.ManagedRemoveDevice(validatedIP, validatedIP, "", validatedIP);
							return;
						}

						// A mapped device that is still only discovered is connected through its
						// own IpAddrv4, which may differ from the typed address.
						var repeatedDevice = DiscoveryList_array.Where(i => i.ClientControlUID == repeated_uid).FirstOrDefault();
						if (repeatedDevice != null)
						{
							string nickName = Properties.Settings.Default.displayedname;
							if (string.IsNullOrEmpty(nickName))
							{
								nickName = Model.GetAccountFullName.GetUserNameFromWTS();
							}

							mybeamopclient.ManagedLogOp(3);
							mybeamopclient.ManagedConnect(repeatedDevice.IpAddrv4, Model.DiscoveryServiceModel.defaultPort, nickName, repeatedDevice.ClientControlUID);
							CommandlineListener.OutputMessage("UpdateManualDeviceConnecting");
							SendNotificationMessage(repeatedDevice.ClientControlUID, "UpdateManualDeviceConnecting", Model.NotificationMessage.eMsgType.eString);
							return;
						}
					}

					// Exact address equality here, unlike the substring match on the name path.
					var found_ip = DiscoveryList_array.Where(i => i.IpAddrv4 == validatedIP);
					var found_List = found_ip.ToList();
					// Only exactly one match continues; zero or several matches go to the host
					// lookup with the aqj flag.
					if (found_List.Count() == 1)
					{
						// The byte length of 4 confirms again that the parsed address is IPv4.
						if (isMatchv4 && ip.GetAddressBytes().Length == 4 && found_List[0].IpAddrv4.Contains(validatedIP))
						{
							NoFoundDevice = false;
							var connectedDevice = connectedList_array.FirstOrDefault(x => x.IpAddrv4 == found_List[0].IpAddrv4);
							// A connected entry with the same address blocks the request unless
							// its status is "Standby" or "Offline", in which case a new connect is
							// attempted.
							if (connectedDevice != null && (connectedDevice.ClientStatus != "Standby" && connectedDevice.ClientStatus != "Offline"))
							{
								ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
								CommandlineListener.OutputMessage("Already Connected");
								return;
							}
							else
							{
								if (!BkgBlurEffectValue)
									BkgBlurEffectValue = true;

								var discoveredDevice = DiscoveryList_array.FirstOrDefault(x => x.IpAddrv4 == validatedIP);
								if (discoveredDevice != null)
								{
									// Fresh snapshot so the client limit is checked against the
									// current connected count, not the one captured before
									// dispatch.
									ClientControl[] array_Connected = ConnectedDeviceUserControl.ToArray();
									if (array_Connected.Count() == Convert.ToByte(Model.MaxClient.OneToMany))
									{
										ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "CheckSearchBoxthenConnect"));
										CommandlineListener.OutputMessage("Reach to Maximum Connected Device");
										if (BkgBlurEffectValue)
											BkgBlurEffectValue = false;
										return;
									}

									string nickName = Properties.Settings.Default.displayedname;
									if (string.IsNullOrEmpty(nickName))
									{
										nickName = Model.GetAccountFullName.GetUserNameFromWTS();
									}

									CommandlineListener.OutputMessage("ManagedLogOp");
									mybeamopclient.ManagedLogOp(3);
									CommandlineListener.OutputMessage("ManagedConnect");
									mybeamopclient.ManagedConnect(discoveredDevice.IpAddrv4, Model.DiscoveryServiceModel.defaultPort, nickName, discoveredDevice.ClientControlUID);
									SendNotificationMessage(discoveredDevice.ClientControlUID, "UpdateManualDeviceConnecting", Model.NotificationMessage.eMsgType.eString);
									CommandlineListener.OutputMessage("NotificationMessage");
									CommandlineListener.OutputMessage("Dispose");
									return;
								}
								else
								{
									if (connectedList_array.Count() == Convert.ToByte(Model.MaxClient.OneToMany))
									{
										ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "CheckSearchBoxthenConnect"));
										CommandlineListener.OutputMessage("One to Many to Maximum");
										if (BkgBlurEffectValue)
											BkgBlurEffectValue = false;
										return;
									}
									CommandlineListener.OutputMessage("CreateManualDevice");
									// A manual device is created from the typed address, used as
									// all three arguments.
									CreateManualDevice(filter, filter, filter);
								}
							}
						}
					}
					else
					{
						CommandlineListener.OutputMessage("FindHostNameAndConnect1");
						// The validated address and the aqj flag go to the host lookup on a
						// thread-pool task.
						Task t = new Task(() => FindHostNameAndConnect(validatedIP, fromaqj));
						CommandlineListener.OutputMessage("FindHostNameAndConnect2");
						t.Start();
					}
				}
			}));
		}

		/// <summary>
		/// Connects directly to the given address for command-line use, using the address itself as
		/// the UID and skipping every list and limit check.
		/// </summary>
		private void CmdLineConnect(string strIp)
		{
			CommandlineListener.OutputMessage("CmdLineConnect: " + strIp);
			string username = Properties.Settings.Default.displayedname;
			string uid = strIp;
			// Invoke blocks the caller until adapter setup and the connect request have run on the
			// UI thread.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Model.DesktopDuplicateCapture cap = new Model.DesktopDuplicateCapture();
				GetAdapterResult adapterResult = default(GetAdapterResult);
				// On failure the failure is logged and the code goes on with the zero-filled
				// default result.
				if (cap.GetProperAdapter(0, out adapterResult) == false)
					mybeamopclient.ManagedLog(5, "Failed to GetDefaultAdapter");
				mybeamopclient.ManagedSetAdapterInfo(adapterResult.adapterId.LowPart, (int)(adapterResult.adapterId.HighPart), adapterResult.vendorId, adapterResult.deviceId);
				CommandlineListener.OutputMessage("Started connect");
				// Adapter info and system id are passed to the wrapper before ManagedConnect.
				mybeamopclient.ManagedSetSystemId(adapterResult.system_id);
				mybeamopclient.ManagedConnect(strIp, Model.DiscoveryServiceModel.defaultPort, string.IsNullOrEmpty(username) ? Model.GetAccountFullName.GetUserNameFromWTS() : username, uid);
			}));
		}

		/// <summary>
		/// Turns discovery off for five seconds and back on, with Refreshing true for the whole
		/// span; callers that await it resume after the delay.
		/// </summary>
		private async Task RefreshDiscovery()
		{
			Refreshing = true;
			Model.DiscoveryServiceModel.EnableDiscovery = false;
			await Task.Delay(5000);
			Model.DiscoveryServiceModel.EnableDiscovery = true;
			Refreshing = false;
		}

		/// <summary>
		/// Joins the named group "Number" of every match; the pattern must define that group, or
		/// each match adds an empty string.
		/// </summary>
		private string GetRegexMatchedString(string RegexPattern, string SourceString, bool PosOnly = false)
		{
			string ret = String.Empty; // Result variable
			// A leading minus is kept unless PosOnly is set: with pattern "(?<Number>\d+)" and
			// source "-12a3", ret starts as "-", the text becomes "12a3", and the matches add "12"
			// and "3" for "-123".
			if (!PosOnly)
				if (SourceString.StartsWith("-"))
					ret += "-";

			// Every minus sign is removed before matching, so minus signs inside the text never
			// reach the result.
			SourceString = SourceString.Replace("-", String.Empty);

			System.Text.RegularExpressions.Regex objRegExp = new System.Text.RegularExpressions.Regex(RegexPattern);
			for (System.Text.RegularExpressions.Match objMatch = objRegExp.Match(SourceString); objMatch.Success; objMatch = objMatch.NextMatch())
			{
				// Process next Match
				ret += objMatch.Groups["Number"].Value;
			}
			return ret;
		}

		/// <summary>
		/// Only shows the clear button for non-empty text; an empty filter changes nothing here.
		/// </summary>
		private void OnRequestFilterTextChanged()
		{
			if (TextFilter == "")
			{
			}
			else if (!string.IsNullOrEmpty(TextFilter))
			{
				ClearSearchTextVisible = true;
			}
		}

		/// <summary>
		/// Finds the settings window by its Name "SettingWinView" and switches it to its upgrade
		/// state, synchronously on the UI thread; with no such window nothing happens.
		/// </summary>
		private void ChangeStateSettingWindow()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Window settingWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window.Name.Equals("SettingWinView"));
				if (settingWindow != null)
				{
					((SettingWindow)settingWindow).TriggerUpgradeState();
				}
			}));
		}

		/// <summary>
		/// Restores, shows and activates the main window; in command-line mode it is left alone.
		/// </summary>
		private void BringMainWindowBacktoFront()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				if (IsCommandlineMode)
					return;
				MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
				if (!mainWindow.IsVisible)
				{
					mainWindow.Show();
				}

				if (mainWindow.WindowState == WindowState.Minimized)
				{
					mainWindow.WindowState = WindowState.Normal;
				}

				mainWindow.Activate();
				// Setting Topmost and clearing it at once raises the window above others without
				// leaving it always on top.
				mainWindow.Topmost = true;  // important
				mainWindow.Topmost = false; // important
				mainWindow.Focus();         // important
			}));
		}

		/// <summary>
		/// Applies the taskbar flag to the first open MainWindow, synchronously on the UI thread.
		/// </summary>
		private void SetShowInTaskbar(bool showInTaskbar)
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
				mainWindow.ShowInTaskbar = showInTaskbar;
			}));
		}

		/// <summary>
		/// Closes the first open WindowCaptureView, if any.
		/// </summary>
		private void CloseWindowCaptureWindow()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Window captureWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is WindowCaptureView);
				if (captureWindow != null)
				{
					captureWindow.Close();
				}
			}));
		}

		/// <summary>
		/// Invoke is synchronous, so bRet is set before it is returned: true only when a
		/// LoginCodeDialog exists and is visible.
		/// </summary>
		private bool CheckLoginCodeWindowExist()
		{
			bool bRet = false;
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Window loginCodeDialog = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is LoginCodeDialog);
				if (loginCodeDialog == null || !loginCodeDialog.IsVisible)
				{
					bRet = false;
				}
				else if (loginCodeDialog.IsVisible)
				{
					bRet = true;
				}
			}));
			return bRet;
		}

		/// <summary>
		/// Pulls the main window back inside the desktop when its left or top edge lies off-screen,
		/// converting between device pixels and WPF units with the DPI factors.
		/// </summary>
		private void MoveToView()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
			{
				MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

				if (mainWindow != null)
				{
					PresentationSource presentationSource = PresentationSource.FromVisual(mainWindow);
					if (presentationSource != null)
					{
						double dpiWidthFactor = presentationSource.CompositionTarget.TransformToDevice.M11;
						double dpiHeightFactor = presentationSource.CompositionTarget.TransformToDevice.M22;
						// rect holds the screen origin scaled by the factors, and dividing by them
						// again below gives back pt.X and pt.Y as the candidate position.
						var pt = mainWindow.PointToScreen(new Point(0, 0));
						var rect = new Rect(new Point(pt.X * dpiWidthFactor, pt.Y * dpiHeightFactor),
											new Size(mainWindow.Width * dpiWidthFactor, mainWindow.Height * dpiHeightFactor));

						// GetWindowRect on the desktop window gives its bounds in device pixels;
						// dividing by the factor gives WPF units, so at factor 1.5 a right edge of
						// 2880 becomes 1920.
						Model.User32.RECT forDesktop = default(Model.User32.RECT);
						Model.User32.GetWindowRect(Model.User32.GetDesktopWindow(), ref forDesktop);

						// Continuing that example with width 800, the highest allowed Left is
						// 1120; an out-of-range Left becomes pt.X limited to the range 0 to 1120.
						if (mainWindow.Left < 0 ||
							mainWindow.Left > (forDesktop.right / dpiWidthFactor) - mainWindow.Width)
						{
							// trim window inside desktop
							mainWindow.Left = Math.Max(0, Math.Min(
									(forDesktop.right / dpiWidthFactor) - mainWindow.Width,
									(rect.Left / dpiWidthFactor)
								));
						}

						if (mainWindow.Top < 0 ||
							mainWindow.Top > (forDesktop.bottom / dpiHeightFactor) - mainWindow.Height)
						{
							// trim window inside desktop
							mainWindow.Top = Math.Max(0, Math.Min(
									(forDesktop.bottom / dpiHeightFactor) - mainWindow.Height,
									(rect.Top / dpiHeightFactor)
								));
						}
					}
				}
			}));
		}

		/// <summary>
		/// MsgContent carries a GCHandle whose Target type depends on MsgName; each case casts to
		/// the type its sender used.
		/// </summary>
		private void HandleMessage(Model.NotificationMessage msgobj)
		{
			var pGCHandle = (GCHandle)msgobj.MsgContent;
			switch (msgobj.MsgName)
			{
				case "WarningBehavior":
					// Warnings are dropped in command-line mode while the main UI is hidden.
					if (IsCommandlineMode && !IsMainUIVisible)
						break;

					Tuple<Model.WarningMsgWinType, string> pTuple = (Tuple<Model.WarningMsgWinType, string>)pGCHandle.Target;
					ShowWarningWindow(pTuple.Item1, pTuple.Item2);
					break;
				case "StartSourceEngine":
					break;
				case "PauseSourceEngine":
					break;
				// The address goes through the same search-and-connect path, but only while the
				// blur is off.
				case "AQJIPAddr":  // virtual ipAddress from aqj tool
					string srcStr = (string)pGCHandle.Target;
					if (!BkgBlurEffectValue)
						CheckSearchBoxthenConnect(srcStr, /*fromaqj=*/true);
					break;
				case "UpdateAvailable":
					bool isAvailable = (bool)pGCHandle.Target;
					// Only true is stored, so a later false message does not clear an update
					// already shown.
					if (isAvailable)
					{
						IsUpdateAvailAble = isAvailable;
					}
					break;
				// The list is read on a background thread; a view is added only when none exists
				// for it and the main UI is visible.
				case "UpdateDeviceInfo":
					List<string> deviceinfo = pGCHandle.Target as List<string>;
					Thread thd = new Thread(new ThreadStart(() => {
						// The item at index 8, present only when the list has more than eight
						// items, is added to ConnectList on the UI thread; the search path
						// compares ConnectList with MacAddr.
						if (findClientControlView(deviceinfo) == null)
						{
							if (IsMainUIVisible)
							{
								addClientControlView(deviceinfo);
							}
						}

						// since the device is connected, add to AppSettings.Instance
						if (deviceinfo.Count > 8)
							Application.Current.Dispatcher.Invoke(() => Model.AppSettings.Instance.ConnectList.Add(deviceinfo[8]));
					}));
					thd.IsBackground = true;
					thd.Start();
					break;
				case "BlurEffect":
					if (IsCommandlineMode && !IsMainUIVisible)
						break;

					bool bEnable = (bool)pGCHandle.Target;
					// The blur flag is set on a thread-pool task, so the handler returns before it
					// changes.
					Task.Factory.StartNew(() => {
						BkgBlurEffectValue = bEnable;
					});
					break;
				case "OnPauseButtonPressed":
					// A shared screen is paused once the main window is minimised (OnWM_SIZE_CHANGE).
					MinimizaMainWindow();
					break;
				// Sorting is deferred to the timer; without a timer the message is ignored.
				case "SortDeviceList":
					if (_timer != null)
						_timer.Start();
					break;
				// Adds the address to ConnectList on the UI thread through a background thread, so
				// the handler does not block.
				case "ConnectListAddOne":
					{
						string macaddr = (string)pGCHandle.Target;
						Thread thd2 = new Thread(new ThreadStart(() => {
							Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
								Model.AppSettings.Instance.ConnectList.Add(macaddr);
							}));
						}));
						thd2.IsBackground = true;
						thd2.Start();
					}
					break;
				case "ConnectListRemoveOne":
					{
						// Payload order is address, IP, then the abnormal-disconnect flag as a
						// string.
						List<string> strList = pGCHandle.Target as List<string>;
						string macaddr = strList[0];
						string ipaddr = strList[1];
						string abnormalDisconnect = strList[2];
						Thread thd3 = new Thread(new ThreadStart(() => {
							if (IsMainUIVisible)
							{
								Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
									var control = ConnectedDeviceUserControl.Where(i => i.MacAddr == macaddr).FirstOrDefault();
									if (control != null)
									{
										// The device moves back to the discovery list, rebuilt
										// from its DiscoveryServiceInfo, before its connected
										// control is removed.
										addClientControlView(control.DiscoveryServiceInfo);
										removeClientControlView(control);
									}
								}));
							}

							// ConnectList keeps the entry unless the flag is exactly "0".
							if (abnormalDisconnect == "0")
								Model.AppSettings.Instance.ConnectList.Remove(macaddr);
						}));
						thd3.IsBackground = true;
						thd3.Start();
					}
					break;
				// Removes the discovery control with that UID on the UI thread; an unknown UID
				// changes nothing.
				case "RemoveDeviceByUID":
					string uid = (string)pGCHandle.Target;
					Thread thd4 = new Thread(new ThreadStart(() => {
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
							var control = DiscoveryUserControl.Where(i => i.ClientControlUID == uid).FirstOrDefault();
							if (control != null)
							{
								removeClientControlView(control);
							}
						}));
					}));
					thd4.IsBackground = true;
					thd4.Start();
					break;
				// Any open capture window is closed before the chosen window is checked.
				case "UpdateCaptWinInfo":
					CloseWindowCaptureWindow();

					Tuple<UInt32, IntPtr> windowInfo_tuple = (Tuple<UInt32, IntPtr>)pGCHandle.Target;
					IntPtr windowHWND = windowInfo_tuple.Item2;
					// The desktop handle passes the check and is forwarded; any other handle must
					// name an existing window or a warning is shown and nothing is sent.
					if (windowHWND == Model.User32.GetDesktopWindow())     // Desktop, this value should not be used.
					{
					}
					else if (!Model.User32.IsWindow(windowHWND))    //check valid window
					{
						ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("OPEN_WINDOW_CONTENT_SHARING_FAILED", "HandleMessage"));
						break;
					}

					SendNotificationMessage(windowInfo_tuple, "UpdateCaptWinInfoToClientControl", Model.NotificationMessage.eMsgType.eTuple);
					break;
				default: break;
			}
		}

		// sender to send NotificationMessage
		private void SendNotificationMessage(object target, string msgName, Model.NotificationMessage.eMsgType msgType = Model.NotificationMessage.eMsgType.eObject)
		{
			// All failures are logged at info level and swallowed, so callers never see an
			// exception from a send.
			try
			{
				if (target == null)
				{
					mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, string.Format("SendNotificationMessage [" + msgName + "] failed: target is null."));
					return;
				}
				// The handle exists only for the duration of the using block; receivers read
				// Target while Send runs, and the provider is disposed right after it returns.
				using (Model.GCHandleProvider provider = new Model.GCHandleProvider(target))
				{
					Model.NotificationMessage msg = new Model.NotificationMessage
					{
						MsgName = msgName,
						MsgType = msgType,
						MsgContent = provider.Pointer,
					};

					GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msg);
				}
			}
			catch (InvalidOperationException e)
			{
				mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, string.Format("SendNotificationMessage [" + msgName + "] InvalidOperationException:" + e.Message + "\r\n" + e.StackTrace));
			}
			catch (ArgumentException e)
			{
				mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, string.Format("SendNotificationMessage [" + msgName + "] ArgumentException:" + e.Message + "\r\n" + e.StackTrace));
			}
			catch (Exception e)
			{
				mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, string.Format("SendNotificationMessage [" + msgName + "] exception:" + e.Message + "\r\n" + e.StackTrace));
			}
		}

		/// <summary>
		/// Looks up a string resource; a missing key or a non-string value is logged at level 4 and
		/// yields an empty string.
		/// </summary>
		private string TryParseResource(string resourceName, string sClass)
		{
			string strRet = string.Empty;
			try
			{
				strRet = (string)Application.Current.FindResource(resourceName);
			}
			catch (Exception e)
			{
				mybeamopclient.ManagedLog(4, "[" + sClass + "][TryParseResource]" + e.Message + "\r\n" + e.StackTrace);
			}
			return strRet;
		}

		/// <summary>
		/// Same lookup for any reference type; a missing key or a resource of another type returns
		/// null, with only the missing key being logged.
		/// </summary>
		private T TryParseResourceObj<T>(object ObjName, string sClass) where T : class
		{
			try
			{
				object obj = Application.Current.FindResource(ObjName);
				T t = obj as T;
				if (t != null)
				{
					return t;
				}
			}
			catch (Exception e)
			{
				mybeamopclient.ManagedLog(4, "[" + sClass + "][TryParseResource]" + e.Message + "\r\n" + e.StackTrace);
			}
			return default(T);
		}
	}
}
