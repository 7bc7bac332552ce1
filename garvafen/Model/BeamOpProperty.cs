/*
 * Carries one change notification about a device or its stream. PropertyName identifies the
 * change, and only the fields that matter for that change are filled: identity fields such as
 * ClientID, MacAddress, IpAddress, Port and ClientUID, result and reason codes, stream layout
 * values, raw bytes or JSON text. Equality looks only at PropertyName and the boolean
 * PropertyValue.
 */
using BeamOp;
using System;

namespace garvafen.Model
{
    /// <summary>
    /// 元件屬性變動的紀錄類別。
    /// </summary>
    public class BeamOpProperty
    {
        /// <summary>
        /// Decides which of the fields below carry meaningful values for this notification.
        /// </summary>
        public string PropertyName { get; set; }
        public uint ClientID { get; set; }

        public string DeviceName { get; set; }

        public ManagedContentID ContentID { get; set; }

        public string MacAddress { get; set; }

        public string IpAddress { get; set; }

        public ushort Port { get; set; }

        /// <summary>
        /// 變更後後的屬性值。
        /// </summary>
        public bool PropertyValue { get; set; }

        public ManagedResults ReturnResult { get; set; }

        public ManagedPresentationPositon ReturnPosition { get; set; }

        public ManagedOperations ReturnStreamOperation { get; set; }

        public ManagedReasons ReturnReasons { get; set; }

        public ManagedResolution ReturnResolution { get; set; }

        public uint ReturnNumofView { get; set; }

        public string ModelName { get; set; }

        public string ProtoVer { get; set; }
        public string ClientUID { get; set; }
        public int ErrorCode { get; set; }
        public int Reason { get; set; }
        public ManagedPinCodeConfig PinCodeConfig { get; set; }
        public ManagedDeviceState oldState { get; set; }
        public ManagedDeviceState newState { get; set; }
        public ManagedStreamLayoutPosition layoutPos { get; set; }
        public ManagedStreamLayoutRect layoutRect { get; set; }
        public uint StreamID { get; set; }
        public string Vendor { get; set; }
        public ManagedStreamDirection streamDir { get; set; }
        public Byte[] rvBuffer { get; set; }
        public string standbyJsonString { get; set; }
        public string connectedJsonString { get; set; }
        public string bookmarkJsonString { get; set; }
        public string ReplaceString { get; set; }
        public uint PropertyValueUint { get; set; }
        public int CaptureFps { get; set; }
        public int EncodingFps { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null both for null and for any other type, so either case
            // compares unequal.
            var bp = obj as BeamOpProperty;
            if (bp == null) return false;
            // All other fields are ignored, so two notifications with the same name and value but
            // different ClientID compare equal.
            return PropertyName == bp.PropertyName && PropertyValue == bp.PropertyValue;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            return (PropertyName?.GetHashCode() ?? 0) ^ PropertyValue.GetHashCode();
        }
    }
}
