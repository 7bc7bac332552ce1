/*
 * STAND-IN for the vendor SDK's types (namespaces BeamOp and BeamOpWrapper): the real native
 * client library and the receivers behind it can't be had here. Only the names the program uses.
 * ManagedDeviceState and ManagedStreamLayoutPosition carry each of the names the program's files
 * give them, with values that keep the files' comparisons true:
 * standby 0 < connected 3 (eCONNECTED, Stopped, LOGIN) < projecting 4 (eSENDER, Playing) < paused 5;
 * layout: wide/left 0, tall/right 1, full screen 2.
 */
using System;

namespace BeamOp
{
    public struct ManagedContentID
    {
        public uint cid;
        public uint sid;
    }

    public enum ManagedResults
    {
        BEAMOP_SUCCESS = 0,
        BEAMOP_FAILURE = -1
    }

    public enum ManagedDeviceState : byte
    {
        eSEARCHING_FOR_VISIBLE_DEVICES = 0,
        eNOT_CONNECTED_FROM_MASTER = 1,
        eAUTHENTICATING_WITH_CLIENT = 2,
        eCONNECTED_FROM_MASTER = 3,
        eCONNECTED = 3,
        eSENDER = 4,
        ePAUSED = 5,
        eFAIL = 6,

        eManagedDeviceStateStandby = 0,
        eManagedDeviceStateStopped = 3,
        eManagedDeviceStatePlaying = 4,
        eManagedDeviceStatePaused = 5,

        BEAMOP_DE_AUTH = 2,
        BEAMOP_DE_LOGIN = 3,
        BEAMOP_DE_SEND = 4,
        BEAMOP_DE_ERROR = 6,
        BEAMOP_DE_RECV = 7,
        BEAMOP_DE_IN_USE = 8
    }

    public enum ManagedStreamLayoutPosition : byte
    {
        LEFT = 0,
        RIGHT = 1,
        FULL = 2,
        TOP_LEFT = 3,
        TOP_RIGHT = 4,
        BOTTOM_LEFT = 5,
        BOTTOM_RIGHT = 6,
        CENTER = 8,

        BEAMOP_POSITION_WIDE = 0,
        BEAMOP_POSITION_TALL = 1,
        BEAMOP_POSITION_FULL = 2,
        BEAMOP_POSITION_WIDE_LEFT = 3,
        BEAMOP_POSITION_WIDE_RIGHT = 4,
        BEAMOP_POSITION_TALL_LEFT = 5,
        BEAMOP_POSITION_TALL_RIGHT = 6,
        BEAMOP_POSITION_MINIMIZED = 7
    }

    public enum ManagedPresentationPositon : byte
    {
        BEAMOP_POSITION_WIDE = 0,
        BEAMOP_POSITION_TALL = 1,
        BEAMOP_POSITION_FULL = 2,
        BEAMOP_POSITION_MINIMIZED = 7
    }

    public enum ManagedStreamLayout : byte
    {
        BEAMOP_LAYOUT_WIDE = 0,
        BEAMOP_LAYOUT_TALL = 1
    }

    public enum ManagedStreamDirection
    {
        BEAMOP_STREAM_DIRECTION_SEND = 0,
        BEAMOP_STREAM_DIRECTION_RECV = 1
    }

    public enum ManagedStreamSourceType
    {
        BEAMOP_SOURCE_SCREEN = 0,
        BEAMOP_SOURCE_WINDOW = 1
    }

    public enum ManagedOperations { BEAMOP_OP_NONE = 0 }

    public enum ManagedReasons { BEAMOP_REASON_NONE = 0 }

    public enum ManagedResolution { BEAMOP_RESOLUTION_1080P = 0 }

    public enum ManagedServerCapabilities { BEAMOP_CAP_NONE = 0 }

    public enum ManagedPinCodeType
    {
        BEAMOP_PINCODE_TYPE_STREAMING = 0,
        BEAMOP_PINCODE_TYPE_LOGIN = 1
    }

    public struct ManagedPinCodeConfig
    {
        public ManagedPinCodeType pinCodeType;
    }

    public struct ManagedStreamLayoutRect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    public enum ManagedVideoCodec { BEAMOP_VIDEO_H264 = 0 }

    public enum ManagedAudioCodec { BEAMOP_AUDIO_NONE = 0 }

    public enum ManagedCipherEnum { BEAMOP_CIPHER_DEFAULT = 0 }

    public struct ManagedVideoProfile
    {
        public ManagedVideoCodec format;
        public int fps;
        public int width;
        public int height;
        public ManagedCipherEnum cipher_type;
    }

    public struct ManagedAudioProfile
    {
        public ManagedAudioCodec format;
    }

    public struct ManagedStreamProperties_t
    {
        public bool isScreenStream;
        public ManagedStreamDirection direction;
        public ManagedVideoProfile video_profile;
        public ManagedAudioProfile audio_profile;
    }
}

namespace BeamOpWrapper
{
    public enum LOG_LEVEL
    {
        LOG_ERROR = 3,
        LOG_INFO = 7
    }

    public enum MAX_NUM_OF_STREAMING
    {
        MAX_NUM_OF_STREAMING = 4
    }

    public struct AdapterLuid
    {
        public uint LowPart;
        public int HighPart;
    }

    public struct GetAdapterResult
    {
        public AdapterLuid adapterId;
        public uint vendorId;
        public uint deviceId;
        public ulong system_id;
    }
}

/// <summary>
/// Size and position of a window that can be captured; the SDK fills it (global namespace, as the
/// program's files use it with and without importing BeamOp).
/// </summary>
public class WindowCaptureProperty
{
    public IntPtr hwnd;
    public int widthInPixels;
    public int heightInPixels;
}
