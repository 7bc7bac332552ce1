/*
 * The states of a connected receiver that the command line's presentation toggle tells apart:
 * connected and not streaming, streaming, and paused; the values are the SDK's ManagedDeviceState
 * ones carried in STATE.
 */
using BeamOp;

namespace garvafen.Model
{
    public enum ConnectionState : byte
    {
        ConnectStop = (byte)ManagedDeviceState.eManagedDeviceStateStopped,
        Streaming = (byte)ManagedDeviceState.eManagedDeviceStatePlaying,
        ConnectedPause = (byte)ManagedDeviceState.eManagedDeviceStatePaused
    }
}
