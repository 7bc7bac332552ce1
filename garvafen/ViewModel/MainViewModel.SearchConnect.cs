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

		private readonly static string SettingButtonActiveSource = @"/wivia R+;component/Resources/button_setting_active.png";
		private readonly static string SettingButtonClickSource = @"/wivia R+;component/Resources/button_setting_click.png";
		private readonly static string SettingButtonUpdateActiveSource = @"/wivia R+;component/Resources/button_setting_update_active.png";
		private readonly static string SettingButtonUpdateClickSource = @"/wivia R+;component/Resources/button_setting_update_click.png";

		private static bool _isOffScreen = false;

		private void CheckSearchBoxthenConnect(string filter, bool fromaqj = false)
		{
			CommandlineListener.OutputMessage("CheckSearchBoxthenConnect");
			if (BkgBlurEffectValue && IsMainUIVisible)
				return;

			ClientControl[] connectedList_array = ConnectedDeviceUserControl.ToArray();
			ClientControl[] DiscoveryList_array = DiscoveryUserControl.ToArray();
			List<string> connectlist = Model.AppSettings.Instance.ConnectList;
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => {
				CommandlineListener.OutputMessage("System.Windows.Application.Current.Dispatcher.BeginInvoke");
				if (BkgBlurEffectValue == false)
					BkgBlurEffectValue = true;

				string validatedIP = string.Empty;
				bool isMatchv4 = System.Text.RegularExpressions.Regex.IsMatch(filter, "^((2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.){3}(2[0-4]\\d|25[0-5]|[01]?\\d\\d?)$");
				System.Net.IPAddress ip;
				if (System.Net.IPAddress.TryParse(filter, out ip) & isMatchv4)
					validatedIP = ip.ToString();

				if (string.IsNullOrEmpty(validatedIP))
				{
					CommandlineListener.OutputMessage("Invalid IP Phase");

					// the search content is not ip
					// is already connected?, if connected, return
					if (connectedList_array.Count() > 0)
					{
						var connectListCheck = connectedList_array.Where(i => string.Equals(i.Devicename.Text.ToLower(), filter.ToLower())).FirstOrDefault();
						if (connectListCheck != null)
						{
							bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
							CommandlineListener.OutputMessage("ALREADY_CONNECTED_ERROR");
							return;
						}
					}

					var found_name_contains = DiscoveryList_array.Where((System.Func<ClientControl, bool>)((i) => { return i.DeviceName.ToLower().Contains(filter.ToLower()); }));

					var found_ip = DiscoveryList_array.Where((System.Func<ClientControl, bool>)((i) => { return i.IpAddrv4.Contains(filter); }));
					var match_ip = found_ip.ToList();
					if (match_ip.Count() >= 1)
					{
						ClientControl[] match_ip_array = match_ip.ToArray();
						foreach (ClientControl cc in match_ip_array)
						{
							if (connectlist.Exists(x => x == cc.MacAddr))
							{
								bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
								CommandlineListener.OutputMessage("ALREADY_CONNECTED_ERROR");
								return;
							}
						}
					}

					var found_name = found_name_contains.ToList();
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
									bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
									CommandlineListener.OutputMessage("ALREADY_CONNECTED_ERROR");
									return;
								}

								if (BkgBlurEffectValue == false)
									BkgBlurEffectValue = true;

								var AbstractClients = DiscoveryList_array.FirstOrDefault(x => string.Equals(x.DeviceName, cc.DeviceName, StringComparison.OrdinalIgnoreCase));
								if (AbstractClients != null)
								{
									if (connectedList_array.Count() == 8)
									{
										bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "CheckSearchBoxthenConnect"));
										CommandlineListener.OutputMessage("ONE2MANY_MAXIMUM_ERROR");
										if (BkgBlurEffectValue == true)
											BkgBlurEffectValue = false;
										return;
									}

									string nickName = Properties.Settings.Default.displayedname;
									if (string.IsNullOrEmpty(nickName))
									{
										nickName = Model.GetAccountFullName.GetUserNameFromWTS();
										CommandlineListener.OutputMessage("GetUserNameFromWTS");
									}

									mybeamopclient.ManagedLogOp(3);
									CommandlineListener.OutputMessage("ManagedLogOp");
									mybeamopclient.ManagedConnect(AbstractClients.IpAddrv4, Model.DiscoveryServiceModel.defaultPort, nickName, AbstractClients.ClientControlUID);
									CommandlineListener.OutputMessage("ManagedConnect");
									SendNotificationMessage(AbstractClients.ClientControlUID, "UpdateManualDeviceConnecting", Model.NotificationMessage.eMsgType.eString);
									CommandlineListener.OutputMessage("NotificationMessage");
									CommandlineListener.OutputMessage("Dispose");
									return;
								}
								else
								{
									NoFoundDevice = true;
								}
							}
						}
					}

					Task t = new Task(() => FindHostNameAndConnect(filter));
					t.Start();
				}
				else
				{
					// the search content is ip
					CommandlineListener.OutputMessage("Valid IP Phase");

					string repeated_uid = string.Empty;
					if (Model.MyBeamOpClient.RepeatedDevice != null && 
						Model.MyBeamOpClient.RepeatedDevice.TryGetValue(validatedIP, out repeated_uid))
					{
						var AbstractClients_connectedRepeated = connectedList_array.Where(i => i.ClientControlUID == repeated_uid).FirstOrDefault();
						if (AbstractClients_connectedRepeated != null)
						{
							bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
							mybeamopclient.ManagedRemoveDevice(validatedIP, validatedIP, "", validatedIP);
							return;
						}

						var AbstractClients_Repeated = DiscoveryList_array.Where(i => i.ClientControlUID == repeated_uid).FirstOrDefault();
						if (AbstractClients_Repeated != null)
						{
							string nickName = Properties.Settings.Default.displayedname;
							if (string.IsNullOrEmpty(nickName))
							{
								nickName = Model.GetAccountFullName.GetUserNameFromWTS();
							}

							mybeamopclient.ManagedLogOp(3);
							mybeamopclient.ManagedConnect(AbstractClients_Repeated.IpAddrv4, Model.DiscoveryServiceModel.defaultPort, nickName, AbstractClients_Repeated.ClientControlUID);
							CommandlineListener.OutputMessage("UpdateManualDeviceConnecting");
							SendNotificationMessage(AbstractClients_Repeated.ClientControlUID, "UpdateManualDeviceConnecting", Model.NotificationMessage.eMsgType.eString);
							return;
						}
					}

					var found_ip = DiscoveryList_array.Where((System.Func<ClientControl, bool>)((i) => { return i.IpAddrv4 == validatedIP; }));
					var found_List = found_ip.ToList();
					if (found_List.Count() == 1)
					{
						if (isMatchv4 && ip.GetAddressBytes().Length == 4 && found_List[0].IpAddrv4.Contains(validatedIP))
						{
							NoFoundDevice = false;
							var AbstractClients_connected = connectedList_array.FirstOrDefault(x => x.IpAddrv4 == found_List[0].IpAddrv4);
							if (AbstractClients_connected != null && (AbstractClients_connected.ClientStatus != "Standby" && AbstractClients_connected.ClientStatus != "Offline"))
							{
								bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CheckSearchBoxthenConnect"));
								CommandlineListener.OutputMessage("Already Connected");
								return;
							}
							else
							{
								if (BkgBlurEffectValue == false)
									BkgBlurEffectValue = true;

								var AbstractClients = DiscoveryList_array.FirstOrDefault(x => x.IpAddrv4 == validatedIP);
								if (AbstractClients != null)
								{
									ClientControl[] array_Connected = ConnectedDeviceUserControl.ToArray();
									if (array_Connected.Count() == 8)
									{
										bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "CheckSearchBoxthenConnect"));
										CommandlineListener.OutputMessage("Reach to Maximum Connected Device");
										if (BkgBlurEffectValue == true)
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
									mybeamopclient.ManagedConnect(AbstractClients.IpAddrv4, Model.DiscoveryServiceModel.defaultPort, nickName, AbstractClients.ClientControlUID);
									SendNotificationMessage(AbstractClients.ClientControlUID, "UpdateManualDeviceConnecting", Model.NotificationMessage.eMsgType.eString);
									CommandlineListener.OutputMessage("NotificationMessage");
									CommandlineListener.OutputMessage("Dispose");
									return;
								}
								else
								{
									if (connectedList_array.Count() == 8)
									{
										bool? result = ShowWarningWindow(Model.WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "CheckSearchBoxthenConnect"));
										CommandlineListener.OutputMessage("One to Many to Maximum");
										if (BkgBlurEffectValue == true)
											BkgBlurEffectValue = false;
										return;
									}
									CommandlineListener.OutputMessage("CreateManualDevice");
									CreateManualDevice(filter, filter, filter);
								}
							}
						}
					}
					else
					{
						CommandlineListener.OutputMessage("FindHostNameAndConnect1");
						Task t = new Task(() => FindHostNameAndConnect(validatedIP, fromaqj));
						CommandlineListener.OutputMessage("FindHostNameAndConnect2");
						t.Start();
					}
				}
			}));
		}

		private void CmdLineConnect(string strIp)
		{
			CommandlineListener.OutputMessage("CmdLineConnect: " + strIp);
			string username = Properties.Settings.Default.displayedname;
			string uid = strIp;
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Model.DesktopDuplicateCapture cap = new Model.DesktopDuplicateCapture();
				GetAdapterResult adapterResult = default(GetAdapterResult);
				if (cap.GetProperAdapter(0, out adapterResult) == false)
					mybeamopclient.ManagedLog(5, "Failed to GetDefaultAdapter");
				mybeamopclient.ManagedSetAdapterInfo(adapterResult.adapterId.LowPart, (int)(adapterResult.adapterId.HighPart), adapterResult.vendorId, adapterResult.deviceId);
				CommandlineListener.OutputMessage("Started connect");
				mybeamopclient.ManagedSetSystemId(adapterResult.system_id);
				mybeamopclient.ManagedConnect(strIp, Model.DiscoveryServiceModel.defaultPort, string.IsNullOrEmpty(username) ? Model.GetAccountFullName.GetUserNameFromWTS() : username, uid);
			}));
		}

		private async Task RefreshDiscovery()
		{
			Refreshing = true;
			Model.DiscoveryServiceModel.EnableDiscovery = false;
			await Task.Delay(5000);
			Model.DiscoveryServiceModel.EnableDiscovery = true;
			Refreshing = false;
		}

		private string GetRegexMatchedString(string RegexPattern, string SourceString, bool PosOnly = false)
		{
			string ret = String.Empty; // Result variable
			if (!PosOnly)
				if (SourceString.StartsWith("-"))
					ret += "-";

			SourceString = SourceString.Replace("-", String.Empty);

			System.Text.RegularExpressions.Regex objRegExp = new System.Text.RegularExpressions.Regex(RegexPattern);
			for (System.Text.RegularExpressions.Match objMatch = objRegExp.Match(SourceString); objMatch.Success; objMatch = objMatch.NextMatch())
			{
				// Process next Match
				ret += objMatch.Groups["Number"].Value;
			}
			return ret;
		}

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

		private void ChangeStateSettingWindow()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Window p_OBJ = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window.Name.Equals("SettingWinView"));
				if (p_OBJ != null)
				{
					((SettingWindow)p_OBJ).TriggerUpgradeState();
				}
			}));
		}

		private void BringMainWindowBacktoFront()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				if (IsCommandlineMode == true)
					return;
				MainWindow p_OBJ = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
				if (!p_OBJ.IsVisible)
				{
					p_OBJ.Show();
				}

				if (p_OBJ.WindowState == WindowState.Minimized)
				{
					p_OBJ.WindowState = WindowState.Normal;
				}

				p_OBJ.Activate();
				p_OBJ.Topmost = true;  // important
				p_OBJ.Topmost = false; // important
				p_OBJ.Focus();         // important
			}));
		}

		private void HidenTaskBar(bool isHide)
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				MainWindow p_OBJ = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
				p_OBJ.ShowInTaskbar = isHide;
			}));
		}

		private void CloseWindowCaptureWindow()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Window p_OBJ = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is WindowCaptureView);
				if (p_OBJ != null)
				{
					p_OBJ.Close();
				}
			}));
		}

		private bool CheckLoginCodeWindowExist()
		{
			bool bRet = false;
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
				Window p_OBJ = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is LoginCodeDialog);
				if (p_OBJ == null || p_OBJ.IsVisible == false)
				{
					bRet = false;
				}
				else if (p_OBJ.IsVisible == true)
				{
					bRet = true;
				}
			}));
			return bRet;
		}

		private void MoveToView()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
			{
				MainWindow p_OBJ = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

				if (p_OBJ != null)
				{
					PresentationSource p_win_new = PresentationSource.FromVisual(p_OBJ);
					if (p_win_new != null)
					{
						double dpiWidthFactor = p_win_new.CompositionTarget.TransformToDevice.M11;
						double dpiHeightFactor = p_win_new.CompositionTarget.TransformToDevice.M22;
						var pt = p_OBJ.PointToScreen(new Point(0, 0));
						var rect = new Rect(new Point(pt.X * dpiWidthFactor, pt.Y * dpiHeightFactor),
											new Size(p_OBJ.Width * dpiWidthFactor, p_OBJ.Height * dpiHeightFactor));

						Model.User32.RECT forDesktop = default(Model.User32.RECT);
						Model.User32.GetWindowRect(Model.User32.GetDesktopWindow(), ref forDesktop);

						if (p_OBJ.Left < 0 ||
							p_OBJ.Left > (forDesktop.right / dpiWidthFactor) - p_OBJ.Width)
						{
							// trim window inside desktop
							p_OBJ.Left = Math.Max(0, Math.Min(
									(forDesktop.right / dpiWidthFactor) - p_OBJ.Width,
									(rect.Left / dpiWidthFactor)
								));
						}

						if (p_OBJ.Top < 0 ||
							p_OBJ.Top > (forDesktop.bottom / dpiHeightFactor) - p_OBJ.Height)
						{
							// trim window inside desktop
							p_OBJ.Top = Math.Max(0, Math.Min(
									(forDesktop.bottom / dpiHeightFactor) - p_OBJ.Height,
									(rect.Top / dpiHeightFactor)
								));
						}
					}
				}
			}));
		}

		private void HandleMessage(Model.NotificationMessage msgobj)
		{
			var pGCHandle = (GCHandle)msgobj.MsgContent;
			switch (msgobj.MsgName)
			{
				case "WarningBehavior":
					if (IsCommandlineMode == true && IsMainUIVisible == false)
						break;

					Tuple<Model.WarningMsgWinType, string> pTuple = (Tuple<Model.WarningMsgWinType, string>)pGCHandle.Target;
					ShowWarningWindow(pTuple.Item1, pTuple.Item2);
					break;
				case "StartSourceEngine":
					break;
				case "PauseSourceEngine":
					break;
				case "AQJIPAddr":  // virtual ipAddress from aqj tool
					string srcStr = (string)pGCHandle.Target;
					if (!BkgBlurEffectValue)
						CheckSearchBoxthenConnect(srcStr, /*fromaqj=*/true);
					break;
				case "UpdateAvailable":
					bool isAvailable = (bool)pGCHandle.Target;
					if (isAvailable)
					{
						IsUpdateAvailAble = isAvailable;
					}
					break;
				case "UpdateDeviceInfo":
					List<string> deviceinfo = pGCHandle.Target as List<string>;
					Thread thd = new Thread(new ThreadStart(() => {
						if (findClientControlView(deviceinfo) == null)
						{
							if (IsMainUIVisible == true)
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
					if (IsCommandlineMode == true && IsMainUIVisible == false)
						break;

					bool bEnable = (bool)pGCHandle.Target;
					Task.Factory.StartNew(() => {
						BkgBlurEffectValue = bEnable;
					});
					break;
				case "OnPauseButtonPressed":
					// A shared screen is paused once the main window is minimised (OnWM_SIZE_CHANGE).
					MinimizaMainWindow();
					break;
				case "SortDeviceList":
					if (_timer != null)
						_timer.Start();
					break;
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
						List<string> strList = pGCHandle.Target as List<string>;
						string macaddr = strList[0];
						string ipaddr = strList[1];
						string abnormalDisconnect = strList[2];
						Thread thd3 = new Thread(new ThreadStart(() => {
							if (IsMainUIVisible)
							{
								Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
									var GetClientControlView = ConnectedDeviceUserControl.Where(i => i.MacAddr == macaddr).FirstOrDefault();
									if (GetClientControlView != null)
									{
										addClientControlView(GetClientControlView.DiscoveryServiceInfo);
										removeClientControlView(GetClientControlView);
									}
								}));
							}

							if (abnormalDisconnect == "0")
								Model.AppSettings.Instance.ConnectList.Remove(macaddr);
						}));
						thd3.IsBackground = true;
						thd3.Start();
					}
					break;
				case "RemoveDeviceByUID":
					string uid = (string)pGCHandle.Target;
					Thread thd4 = new Thread(new ThreadStart(() => {
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => {
							var GetClientControlView = DiscoveryUserControl.Where(i => i.ClientControlUID == uid).FirstOrDefault();
							if (GetClientControlView != null)
							{
								removeClientControlView(GetClientControlView);
							}
						}));
					}));
					thd4.IsBackground = true;
					thd4.Start();
					break;
				case "UpdateCaptWinInfo":
					CloseWindowCaptureWindow();

					Tuple<UInt32, IntPtr> windowInfo_tuple = (Tuple<UInt32, IntPtr>)pGCHandle.Target;
					IntPtr windowHWND = windowInfo_tuple.Item2;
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
			try
			{
				if (target == null)
				{
					mybeamopclient.ManagedLog(7, string.Format("SendNotificationMessage [" + msgName + "] failed: target is null."));
					return;
				}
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
				mybeamopclient.ManagedLog(7, string.Format("SendNotificationMessage [" + msgName + "] InvalidOperationException:" + e.Message + "\r\n" + e.StackTrace));
			}
			catch (ArgumentException e)
			{
				mybeamopclient.ManagedLog(7, string.Format("SendNotificationMessage [" + msgName + "] ArgumentException:" + e.Message + "\r\n" + e.StackTrace));
			}
			catch (Exception e)
			{
				mybeamopclient.ManagedLog(7, string.Format("SendNotificationMessage [" + msgName + "] exception:" + e.Message + "\r\n" + e.StackTrace));
			}
		}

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
