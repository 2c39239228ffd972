// Stand-in declarations of the DirectShow core and DVD COM interfaces, enums and structs that
// the player calls, with the Windows SDK's values. The DVD stand-in in this folder is their only
// implementation; the player reaches it through COM activation (ComBridge).
using System;
using System.Runtime.InteropServices;

namespace DirectShow
{
    /// <summary>Media event codes (evcode.h, dvdevcod.h).</summary>
    public enum EventCode
    {
        EC_COMPLETE = 0x01,
        EC_ACTIVATE = 0x13,
        EC_DVD_DOMAIN_CHANGE = 0x101,
        EC_DVD_TITLE_CHANGE = 0x102,
        EC_DVD_CHAPTER_START = 0x103,
        EC_DVD_AUDIO_STREAM_CHANGE = 0x104,
        EC_DVD_SUBPICTURE_STREAM_CHANGE = 0x105,
        EC_DVD_ANGLE_CHANGE = 0x106,
        EC_DVD_BUTTON_CHANGE = 0x107,
        EC_DVD_VALID_UOPS_CHANGE = 0x108,
        EC_DVD_STILL_ON = 0x109,
        EC_DVD_STILL_OFF = 0x10A,
        EC_DVD_CURRENT_TIME = 0x10B,
        EC_DVD_ERROR = 0x10C,
        EC_DVD_WARNING = 0x10D,
        EC_DVD_CHAPTER_AUTOSTOP = 0x10E,
        EC_DVD_NO_FP_PGC = 0x10F,
        EC_DVD_PLAYBACK_RATE_CHANGE = 0x110,
        EC_DVD_PARENTAL_LEVEL_CHANGE = 0x111,
        EC_DVD_PLAYBACK_STOPPED = 0x112,
        EC_DVD_ANGLES_AVAILABLE = 0x113,
        EC_DVD_PLAYPERIOD_AUTOSTOP = 0x114,
        EC_DVD_BUTTON_AUTO_ACTIVATED = 0x115,
        EC_DVD_CMD_START = 0x116,
        EC_DVD_CMD_END = 0x117,
        EC_DVD_DISC_EJECTED = 0x118,
        EC_DVD_DISC_INSERTED = 0x119,
        EC_DVD_CURRENT_HMSF_TIME = 0x11A,
    }

    /// <summary>POINT</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DsPoint
    {
        public int X;
        public int Y;
    }

    /// <summary>IVideoWindow</summary>
    [ComImport, Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_Owner(IntPtr owner);
        [PreserveSig] int put_WindowStyle(int style);
        [PreserveSig] int put_MessageDrain(IntPtr drain);
        [PreserveSig] int put_Visible(int visible);
        [PreserveSig] int SetWindowPosition(int left, int top, int width, int height);
        [PreserveSig] int put_FullScreenMode(int mode);
        [PreserveSig] int get_FullScreenMode(ref int mode);
    }

    /// <summary>IGraphBuilder</summary>
    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
    }

    /// <summary>IMediaControl</summary>
    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
    }

    /// <summary>IMediaEventEx</summary>
    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventEx
    {
        [PreserveSig] int GetEvent(ref EventCode eventCode, ref int param1, ref int param2, int msTimeout);
        [PreserveSig] int FreeEventParams(EventCode eventCode, int param1, int param2);
        [PreserveSig] int SetNotifyWindow(IntPtr hwnd, int msg, IntPtr instanceData);
    }

    /// <summary>IVideoFrameStep</summary>
    [ComImport, Guid("e46a9787-2b71-444d-a4b5-1fab7b708d6a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoFrameStep
    {
        [PreserveSig] int Step(int frames, [MarshalAs(UnmanagedType.IUnknown)] object stepObject);
        [PreserveSig] int CanStep(int multiple, [MarshalAs(UnmanagedType.IUnknown)] object stepObject);
    }

    /// <summary>Class ids.</summary>
    public static class Clsid
    {
        /// <summary>CLSID_DvdGraphBuilder</summary>
        public static readonly Guid DvdGraphBuilder = new Guid("fcc152b7-f372-11d0-8e00-00c04fd7c08b");

        static Clsid()
        {
            ComBridge.Register();
        }
    }

    /// <summary>DirectX checks.</summary>
    public static class DirectX
    {
        /// <summary>True when DirectShow can be activated, here when the COM bridge is present.</summary>
        public static bool IsInstalled()
        {
            try
            {
                ComBridge.Register();
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}

namespace DirectShow
{
    /// <summary>DVD_DOMAIN</summary>
    public enum DvdDomain
    {
        AM_DVD_FIRST_PLAY_DOMAIN = 1,
        AM_DVD_VMGM_DOMAIN = 2,
        AM_DVD_VTSM_DOMAIN = 3,
        AM_DVD_TITLE_DOMAIN = 4,
        AM_DVD_STOP_DOMAIN = 5,
    }

    /// <summary>AM_DVD_GRAPH_FLAGS</summary>
    [Flags]
    public enum AMDvdGraphFlags
    {
    }

    /// <summary>DVD_CMD_FLAGS</summary>
    [Flags]
    public enum DvdCmdFlags
    {
        DVD_CMD_FLAG_None = 0,
        DVD_CMD_FLAG_Flush = 1,
        DVD_CMD_FLAG_SendEvents = 2,
        DVD_CMD_FLAG_Block = 4,
    }

    /// <summary>DVD_MENU_ID</summary>
    public enum DvdMenuId
    {
        DVD_MENU_Title = 2,
        DVD_MENU_Root = 3,
    }

    /// <summary>DVD_OPTION_FLAG</summary>
    public enum DvdOptionFlag
    {
        AM_DVD_ResetOnStop = 1,
        AM_DVD_HMSF_TimeCodeEvents = 3,
    }

    /// <summary>DVD_VIDEO_COMPRESSION</summary>
    public enum DvdVideoCompression
    {
        Other = 0,
        Mpeg1 = 1,
        Mpeg2 = 2,
    }

    /// <summary>DVD_HMSF_TIMECODE</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DvdHMSFTimeCode
    {
        public byte Hours;
        public byte Minutes;
        public byte Seconds;
        public byte Frames;
    }

    /// <summary>AM_DVD_RENDERSTATUS</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AMDvdRenderStatus
    {
        public int hrVPEStatus;
    }

    /// <summary>DVD_VideoAttributes (the fields the player shows)</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DvdVideoAttributes
    {
        public int AspectX;
        public int AspectY;
        public int FrameRate;
        public DvdVideoCompression Compression;
        public int SourceResolutionX;
        public int SourceResolutionY;
    }

    /// <summary>IDvdCmd</summary>
    [ComImport, Guid("5a4a97e4-94ee-4a55-9751-74b5643aa27d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdCmd
    {
    }

    /// <summary>Holder of the command object a DVD command gives back.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DvdCmdHolder
    {
        public IDvdCmd Cmd;
    }

    /// <summary>IDvdGraphBuilder</summary>
    [ComImport, Guid("fcc152b6-f372-11d0-8e00-00c04fd7c08b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdGraphBuilder
    {
        [PreserveSig] int GetFiltergraph([In, Out] ref IGraphBuilder graph);
        [PreserveSig] int GetDvdInterface(ref Guid riid, [In, Out, MarshalAs(UnmanagedType.IUnknown)] ref object dvdInterface);
        [PreserveSig] int RenderDvdVideoVolume([MarshalAs(UnmanagedType.LPWStr)] string path, AMDvdGraphFlags flags, ref AMDvdRenderStatus status);
    }

    /// <summary>IDvdControl2</summary>
    [ComImport, Guid("33bc7430-eec0-11d2-8201-00a0c9d74842"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdControl2
    {
        [PreserveSig] int PlayTitle(int title, DvdCmdFlags flags, DvdCmdHolder cmd);
        [PreserveSig] int PlayChapter(int chapter, DvdCmdFlags flags, DvdCmdHolder cmd);
        [PreserveSig] int PlayNextChapter(DvdCmdFlags flags, DvdCmdHolder cmd);
        [PreserveSig] int PlayPrevChapter(DvdCmdFlags flags, DvdCmdHolder cmd);
        [PreserveSig] int PlayForwards(double speed, DvdCmdFlags flags, DvdCmdHolder cmd);
        [PreserveSig] int ShowMenu(DvdMenuId menu, DvdCmdFlags flags, DvdCmdHolder cmd);
        [PreserveSig] int StillOff();
        [PreserveSig] int SelectAtPosition(DsPoint point);
        [PreserveSig] int ActivateAtPosition(DsPoint point);
        [PreserveSig] int SetOption(DvdOptionFlag option, [MarshalAs(UnmanagedType.Bool)] bool value);
    }

    /// <summary>IDvdInfo2</summary>
    [ComImport, Guid("34151510-eec0-11d2-8201-00a0c9d74842"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvdInfo2
    {
        /// <summary>
        /// This is likewise a subset of IDvdInfo2 in another order; the real interface begins with
        /// GetCurrentDomain.
        /// </summary>
        [PreserveSig] int GetAllSPRMs([Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 24)] short[] registers);
        [PreserveSig] int GetAllGPRMs([Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] short[] registers);
        [PreserveSig] int GetAudioLanguage(int stream, ref int language);
        [PreserveSig] int GetSubpictureLanguage(int stream, ref int language);
        [PreserveSig] int GetTotalTitleTime(ref DvdHMSFTimeCode totalTime, ref int timeCodeFlags);
        [PreserveSig] int GetNumberOfChapters(int title, ref int chapters);
        [PreserveSig] int GetCurrentVideoAttributes(ref DvdVideoAttributes attributes);
        [PreserveSig] int GetButtonAtPosition(DsPoint point, ref int button);
        [PreserveSig] int GetCmdFromEvent(int cmdId, [In, Out] ref IDvdCmd cmd);
    }
}
