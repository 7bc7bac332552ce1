/*
 * Messages that other processes send through a remoting proxy go into one static queue and are
 * echoed back to their senders.
 */
using System;
using System.Runtime.Remoting;

namespace RemoteIPCObject
{
    public class RemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// Static, so every instance shares one queue; it exists before the first message
        /// arrives, so messages sent at the same time all land in it.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentQueue<string> MsgQueue { get; set; } = new System.Collections.Concurrent.ConcurrentQueue<string>();
        
        public string SendMessage(string message)
        {
            if (MsgQueue == null)
            {
                MsgQueue = new System.Collections.Concurrent.ConcurrentQueue<string>();
            }
            MsgQueue.Enqueue(message);
            return message;
        }
    }
}
