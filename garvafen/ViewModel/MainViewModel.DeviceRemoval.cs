/*
 * Adds two fire-and-forget entry points to the main view model. They start asynchronous device
 * removal, by MAC and IP address or by UID, without making the caller wait.
 */
using garvafen.Model;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;

namespace garvafen.ViewModel
{
    partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Being async void, the caller cannot await completion, and an exception from the awaited
        /// call is raised on the captured synchronization context.
        /// </summary>
        internal async void RemoveForInterval(string macaddr, string ipaddr, int abnormalDisconnect)
        {
            await MoveClientControlToBottom(macaddr, ipaddr, abnormalDisconnect);
        }
        internal async void RemoveForInvalidUid(string uid)
        {
            await RemoveDeviceByUID(uid);
        }
    }
}
