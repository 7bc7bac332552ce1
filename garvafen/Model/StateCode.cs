/*
 * The states of a receiver as the command line reports and waits for them, with the values of
 * the SDK's ManagedDeviceState that the device lists carry in STATE.
 */
using BeamOp;

namespace garvafen.Model
{
    public enum StateCode : byte
    {
        Standby = (byte)ManagedDeviceState.eManagedDeviceStateStandby,
        ScreenMirror = (byte)ManagedDeviceState.eManagedDeviceStateStopped,
        MainStream = (byte)ManagedDeviceState.eManagedDeviceStatePlaying,
        PreviewStream = (byte)ManagedDeviceState.eManagedDeviceStatePaused
    }
}
