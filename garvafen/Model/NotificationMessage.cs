/*
 * A message sent through the Messenger: its name, the kind of its content, and the content as
 * the pointer of a GCHandle (GCHandleProvider), which receivers turn back with (GCHandle)MsgContent
 * while the message is being delivered.
 */
using System;

namespace garvafen.Model
{
    public class NotificationMessage
    {
        public enum eMsgType
        {
            eString,
            eTuple,
            eInt,
            eInt64,
            eBoolean,
            eObject
        }

        public string MsgName { get; set; }
        public eMsgType MsgType { get; set; }
        public IntPtr MsgContent { get; set; }
    }
}
