// Stand-in for DirectShowLib (DirectShow COM binding). No DirectShow exists here: it offers one
// plain video input device, "Stand-in Camera" (a capture and a preview pin, no still pin), whose
// renderer hands out a generated RGB frame as a DIB; the graph connects and disconnects pins.
// Only the types and members the Acquisition Agent calls are declared. Its objects are COM
// objects to the runtime, as DirectShow's are, so that Marshal.ReleaseComObject takes them (see
// ComObject).
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum PinDirection { Input, Output }
    public enum FilterState { Stopped, Paused, Running }
    public enum EventCode { Complete = 0x01, DeviceLost = 0x1F }
    public enum OABool { False = 0, True = -1 }

    [Flags]
    public enum WindowStyle { Child = 0x40000000, ClipChildren = 0x02000000, ClipSiblings = 0x04000000 }

    public enum VideoProcAmpProperty { Brightness, Contrast, Hue, Saturation, Sharpness, Gamma, ColorEnable, WhiteBalance, BacklightCompensation, Gain }

    [Flags]
    public enum VideoProcAmpFlags { None = 0, Auto = 1, Manual = 2 }

    [Flags]
    public enum VideoControlFlags { None = 0, FlipHorizontal = 1, FlipVertical = 2, ExternalTriggerEnable = 4, Trigger = 8 }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Still = new Guid("fb6c428a-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        public string name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public bool fixedSizeSamples;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left, top, right, bottom;
    }

    /// <summary>The BITMAPINFOHEADER of DirectShowLib (named apart from the agent's own one).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DsBitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public DsBitmapInfoHeader BmiHeader;
    }

    public interface IBaseFilter { int EnumPins(out IEnumPins ppEnum); }
    public interface IEnumPins { int Next(int cPins, IPin[] ppPins, IntPtr pcFetched); int Reset(); }
    public interface IPin { int ConnectedTo(out IPin ppPin); int QueryPinInfo(out PinInfo pInfo); }
    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int RemoveFilter(IBaseFilter pFilter);
        int Disconnect(IPin ppin);
    }
    public interface IGraphBuilder : IFilterGraph { int Connect(IPin ppinOut, IPin ppinIn); }
    public interface IFilterGraph2 : IGraphBuilder { }
    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int FindInterface(Guid pCategory, Guid pType, IBaseFilter pbf, Guid riid, out object ppint);
        int RenderStream(Guid pCategory, Guid pType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }
    public interface IAMVideoProcAmp
    {
        int Get(VideoProcAmpProperty property, out int lValue, out VideoProcAmpFlags flags);
        int Set(VideoProcAmpProperty property, int lValue, VideoProcAmpFlags flags);
    }
    public interface IAMCrossbar
    {
        int get_PinCounts(out int outputPinCount, out int inputPinCount);
        int Route(int outputPinIndex, int inputPinIndex);
        int get_IsRoutedTo(int outputPinIndex, out int inputPinIndex);
    }
    public interface IAMVideoCompression { }
    public interface IAMStreamConfig { int GetFormat(out AMMediaType pmt); int SetFormat(AMMediaType pmt); }
    public interface IAMVideoControl { int SetMode(IPin pPin, VideoControlFlags mode); }
    public interface IMediaSample { }
    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample pSample);
        int BufferCB(double sampleTime, IntPtr pBuffer, int bufferLen);
    }
    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetCallback(ISampleGrabberCB pCallback, int whichMethodToCallback);
    }
    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int GetState(int msTimeout, out FilterState pfs);
    }
    public interface IMediaEventEx
    {
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }
    public interface IVideoWindow
    {
        int put_Owner(IntPtr owner);
        int put_Visible(OABool visible);
        int put_WindowStyle(WindowStyle windowStyle);
        int SetWindowPosition(int left, int top, int width, int height);
    }
    public interface IBasicVideo { int GetCurrentImage(ref int pBufferSize, IntPtr pDIBImage); }
    public interface ISpecifyPropertyPages { int GetPages(out DsCAUUID pPages); }

    /// <summary>
    /// DirectShow's objects are COM objects, and the agent hands them to Marshal.ReleaseComObject,
    /// which takes only objects the runtime counts as COM objects: those of a class derived from a
    /// ComImport class. Each class below derives from it through StandInObject and gets its COM
    /// identity (a plain IUnknown) from the creation callback its static constructor registers
    /// through ComIdentity.Register; its members stay the managed ones.
    /// </summary>
    [ComImport, Guid("ca092df0-bbf5-492c-a89f-5c42ea6a4466")]
    public class ComObject
    {
    }

    /// <summary>
    /// The one class that calls ComObject's constructor. Mono prints a harmless warning once when it
    /// compiles that call ("cant resolve internal call to DirectShowLib.ComObject::.ctor").
    /// </summary>
    public abstract class StandInObject : ComObject
    {
    }

    internal static class ComIdentity
    {
        /// <summary>Called from a class's static constructor: its objects get a plain IUnknown.</summary>
        internal static void Register()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(aggregator => Marshal.GetIUnknownForObject(new Identity()));
        }

        [ComVisible(true)]
        public class Identity
        {
        }
    }

    /// <summary>Moniker of a device; binding it gives the device's capture filter.</summary>
    public class DsMoniker
    {
        private readonly string _name;
        internal DsMoniker(string name) { _name = name; }

        public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            // Returns the filter whatever riid asks for; a real device moniker returns the
            // requested interface or fails with E_NOINTERFACE.
            ppvResult = new StandInFilter(_name, (PinDirection.Output, PinCategory.Capture), (PinDirection.Output, PinCategory.Preview));
        }
    }

    public class DsDevice : IDisposable
    {
        public string Name { get; }
        public DsMoniker Mon { get; }

        private DsDevice(string name) { Name = name; Mon = new DsMoniker(name); }

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            // Lists one fixed device for the video input category and none for any other;
            // DirectShowLib enumerates the devices registered on the system in that category.
            return filterCategory == FilterCategory.VideoInputDevice ? new[] { new DsDevice("Stand-in Camera") } : new DsDevice[0];
        }

        /// <summary>
        /// Releases nothing; DirectShowLib's Dispose releases the device's moniker.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>A pin of a stand-in filter: its direction, category and the pin it is connected to.</summary>
    public class StandInPin : StandInObject, IPin
    {
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);

        static StandInPin() => ComIdentity.Register();

        internal StandInPin(StandInFilter filter, PinDirection direction, Guid category, string name)
        {
            Filter = filter;
            Direction = direction;
            Category = category;
            Name = name;
        }

        internal StandInFilter Filter { get; }
        internal PinDirection Direction { get; }
        internal Guid Category { get; }
        internal string Name { get; }
        internal StandInPin Connected { get; set; }

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Connected;
            return Connected == null ? VFW_E_NOT_CONNECTED : 0;
        }

        public int QueryPinInfo(out PinInfo pInfo)
        {
            pInfo = new PinInfo { filter = Filter, dir = Direction, name = Name };
            return 0;
        }
    }

    /// <summary>
    /// The capture filter, decoders and renderers of the stand-in: a name and pins, by default one
    /// input and one output.
    /// </summary>
    public class StandInFilter : StandInObject, IBaseFilter
    {
        static StandInFilter() => ComIdentity.Register();

        public StandInFilter(string name) : this(name, (PinDirection.Input, Guid.Empty), (PinDirection.Output, Guid.Empty)) { }

        public StandInFilter(string name, params (PinDirection Direction, Guid Category)[] pins)
        {
            Name = name;
            Pins = pins.Select((pin, i) => new StandInPin(this, pin.Direction, pin.Category, pin.Direction + " " + i)).ToArray();
        }

        public string Name { get; }
        internal StandInPin[] Pins { get; }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinEnumerator(Pins);
            return 0;
        }

        private class PinEnumerator : StandInObject, IEnumPins
        {
            static PinEnumerator() => ComIdentity.Register();

            private readonly StandInPin[] _pins;
            private int _next;

            public PinEnumerator(StandInPin[] pins) { _pins = pins; }

            /// <summary>Hands out the next pins; 1 (S_FALSE) when fewer than asked for were left.</summary>
            public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
            {
                int fetched = 0;
                for (; fetched < cPins && _next < _pins.Length; fetched++)
                {
                    ppPins[fetched] = _pins[_next++];
                }

                if (pcFetched != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcFetched, fetched);
                }

                return fetched == cPins ? 0 : 1;
            }

            public int Reset()
            {
                _next = 0;
                return 0;
            }
        }
    }

    /// <summary>The graph: connects an output pin to a free input pin, and runs, pauses and stops.</summary>
    public class FilterGraph : StandInObject, IFilterGraph2, IMediaControl, IMediaEventEx
    {
        public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        public const int VFW_E_INVALID_DIRECTION = unchecked((int)0x80040208);

        static FilterGraph() => ComIdentity.Register();

        private FilterState _state;

        /// <summary>
        /// Keeps nothing, so the graph has no filter list; DirectShow's AddFilter joins the filter
        /// to the graph, whose Run, Pause and Stop then reach it.
        /// </summary>
        public int AddFilter(IBaseFilter pFilter, string pName) => 0;

        /// <summary>Removing a filter disconnects its pins.</summary>
        public int RemoveFilter(IBaseFilter pFilter)
        {
            foreach (var pin in ((StandInFilter)pFilter).Pins.Where(pin => pin.Connected != null))
            {
                pin.Connected.Connected = null;
                pin.Connected = null;
            }

            return 0;
        }

        public int Disconnect(IPin ppin)
        {
            ((StandInPin)ppin).Connected = null;
            return 0;
        }

        /// <summary>
        /// Joins the two pins directly; DirectShow's Connect also negotiates a media type and can
        /// insert intermediate filters when the pins cannot connect directly.
        /// </summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            if (!(ppinOut is StandInPin output) || !(ppinIn is StandInPin input))
            {
                return DsError.E_POINTER;
            }

            if (output.Direction != PinDirection.Output || input.Direction != PinDirection.Input)
            {
                return VFW_E_INVALID_DIRECTION;
            }

            if (output.Connected != null || input.Connected != null)
            {
                return VFW_E_ALREADY_CONNECTED;
            }

            output.Connected = input;
            input.Connected = output;
            return 0;
        }

        /// <summary>
        /// Only the state is recorded, so no data flows; DirectShow changes each filter's state,
        /// and its GetState can report VFW_S_STATE_INTERMEDIATE.
        /// </summary>
        public int Run() { _state = FilterState.Running; return 0; }
        public int Pause() { _state = FilterState.Paused; return 0; }
        public int Stop() { _state = FilterState.Stopped; return 0; }
        public int GetState(int msTimeout, out FilterState pfs) { pfs = _state; return 0; }

        /// <summary>
        /// Always answers as if msTimeout ran out with no event, so Complete and DeviceLost never
        /// arrive; DirectShow returns queued events and E_ABORT only on timeout.
        /// </summary>
        public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
        {
            lEventCode = 0;
            lParam1 = lParam2 = IntPtr.Zero;
            return DsError.E_ABORT;
        }

        public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2) => 0;
        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData) => 0;
    }

    public class CaptureGraphBuilder2 : StandInObject, ICaptureGraphBuilder2
    {
        static CaptureGraphBuilder2() => ComIdentity.Register();

        public int SetFiltergraph(IGraphBuilder pfg) => 0;

        /// <summary>
        /// Finds nothing, so IAMStreamConfig, IAMVideoProcAmp, IAMCrossbar and IAMVideoControl are
        /// never obtained; DirectShow searches the filter and its pins for the interface.
        /// </summary>
        public int FindInterface(Guid pCategory, Guid pType, IBaseFilter pbf, Guid riid, out object ppint)
        {
            ppint = null;
            return DsError.E_NOINTERFACE;
        }

        /// <summary>
        /// Connects nothing and reports success; DirectShow's RenderStream builds and connects the
        /// chain from the source's pin of that category through to the renderer.
        /// </summary>
        public int RenderStream(Guid pCategory, Guid pType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer) => 0;
    }

    public class SampleGrabber : StandInFilter, ISampleGrabber
    {
        static SampleGrabber() => ComIdentity.Register();

        public SampleGrabber() : base("Sample Grabber") { }
        /// <summary>
        /// Media type and callback are not kept, so no sample reaches a callback;
        /// GetConnectedMediaType always fails, where DirectShow's grabber returns the connected
        /// type or VFW_E_NOT_CONNECTED.
        /// </summary>
        public int SetMediaType(AMMediaType pmt) => 0;
        public int GetConnectedMediaType(AMMediaType pmt) => DsError.E_NOINTERFACE;
        public int SetCallback(ISampleGrabberCB pCallback, int whichMethodToCallback) => 0;
    }

    public class SmartTee : StandInFilter
    {
        static SmartTee() => ComIdentity.Register();

        public SmartTee() : base("Smart Tee", (PinDirection.Input, Guid.Empty), (PinDirection.Output, PinCategory.Capture), (PinDirection.Output, PinCategory.Preview)) { }
    }

    public class AVIDec : StandInFilter
    {
        static AVIDec() => ComIdentity.Register();

        public AVIDec() : base("AVI Decompressor") { }
    }

    public class Colour : StandInFilter
    {
        static Colour() => ComIdentity.Register();

        public Colour() : base("Color Space Converter") { }
    }

    public class NullRenderer : StandInFilter
    {
        static NullRenderer() => ComIdentity.Register();

        public NullRenderer() : base("Null Renderer", (PinDirection.Input, Guid.Empty)) { }
    }

    /// <summary>Renderer whose current image is a generated 640x480 RGB24 gradient as a packed DIB.</summary>
    public class VideoMixingRenderer : StandInFilter, IVideoWindow, IBasicVideo
    {
        private const int Width = 640, Height = 480;

        static VideoMixingRenderer() => ComIdentity.Register();

        public VideoMixingRenderer() : base("Video Renderer", (PinDirection.Input, Guid.Empty)) { }

        /// <summary>
        /// Ignored: no video window is made or placed, unlike DirectShow's renderer, which parents,
        /// shows and moves its window.
        /// </summary>
        public int put_Owner(IntPtr owner) => 0;
        public int put_Visible(OABool visible) => 0;
        public int put_WindowStyle(WindowStyle windowStyle) => 0;
        public int SetWindowPosition(int left, int top, int width, int height) => 0;

        /// <summary>
        /// Gives the same generated gradient whatever the graph's state or connections;
        /// DirectShow's renderer copies the frame it is showing.
        /// </summary>
        public int GetCurrentImage(ref int pBufferSize, IntPtr pDIBImage)
        {
            int headerSize = Marshal.SizeOf(typeof(DsBitmapInfoHeader));
            int stride = Width * 3;
            int size = headerSize + stride * Height;

            if (pDIBImage == IntPtr.Zero)
            {
                pBufferSize = size;
                return 0;
            }

            if (pBufferSize < size)
            {
                return DsError.E_OUTOFMEMORY;
            }

            var header = new DsBitmapInfoHeader { Size = headerSize, Width = Width, Height = Height, Planes = 1, BitCount = 24, ImageSize = stride * Height };
            Marshal.StructureToPtr(header, pDIBImage, false);

            var pixels = new byte[stride * Height];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int i = y * stride + x * 3;
                    pixels[i] = (byte)(x * 255 / Width);
                    pixels[i + 1] = (byte)(y * 255 / Height);
                    pixels[i + 2] = 128;
                }
            }

            Marshal.Copy(pixels, 0, pDIBImage + headerSize, pixels.Length);
            return 0;
        }
    }

    public class VideoMixingRenderer9 : VideoMixingRenderer
    {
        static VideoMixingRenderer9() => ComIdentity.Register();
    }

    public class DsROTEntry : IDisposable
    {
        /// <summary>
        /// Registers nothing; DirectShowLib's DsROTEntry adds the graph to the running object table
        /// and removes it on Dispose.
        /// </summary>
        public DsROTEntry(IFilterGraph graph) { }
        public void Dispose() { }
    }

    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter vSource, Guid pinCategory, int iIndex) =>
            ((StandInFilter)vSource).Pins.Where(pin => pin.Category == pinCategory).ElementAtOrDefault(iIndex);

        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex) =>
            ((StandInFilter)vSource).Pins.Where(pin => pin.Direction == vDir).ElementAtOrDefault(iIndex);
    }

    public static class DsError
    {
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_OUTOFMEMORY = unchecked((int)0x8007000E);

        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Leaves unkPtr alone; DirectShowLib's version also releases the unkPtr reference.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }
        }
    }
}
