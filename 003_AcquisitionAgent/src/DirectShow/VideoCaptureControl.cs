/*
 * Hosts a DirectShow camera preview inside a WinForms control and delivers still frames as
 * ImageSharp images. Setup has two phases: InitializeCaptureFilters binds the named device and
 * creates the filter graph, the builder and the device's optional configuration interfaces, then
 * InitializeGraph wires the preview renderer and, when the device has a still pin, a
 * sample-grabber branch. Run, Pause and InitiateStillCapture need both phases to have succeeded.
 * All COM references live in the one _graphFields value, split between members FreeGraph tears
 * down and members FreeCaptureFilters releases. Still frames reach StillFrameCaptured either from
 * the grabber callback or from the renderer's current image, and graph notifications arrive
 * through WndProc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Acquisition_Agent.DirectShow;
using Acquisition_Agent.Win32;
using DirectShowLib;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.ColorSpaces;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using Image = SixLabors.ImageSharp.Image;

namespace Acquisition_Agent.DirectShow
{
    /// <summary>
    /// Summary description for VideoCaptureControl.
    /// </summary>
    public class VideoCaptureControl : UserControl
    {
        #region Event Handlers

        /// <summary>
        /// Raised by OnGraphStateChanged after GraphState has been assigned, so handlers that read
        /// GraphState see the new value.
        /// </summary>
        public event EventHandler GraphStateChanged;
        /// <summary>
        /// Raised from WndProc when the graph's event queue holds a device-lost event whose second
        /// parameter is zero. The control does not free its graph itself, so handlers decide
        /// whether to tear down or reinitialize.
        /// </summary>
        public event EventHandler DeviceLost;
        /// <summary>
        /// Carries a newly created image. From the still-pin path it arrives on the control's
        /// thread through BeginInvoke; from the renderer fallback it arrives on the thread that
        /// called InitiateStillCapture. The control keeps no reference to the image and does not
        /// dispose it.
        /// </summary>
        public event EventHandler<SixLabors.ImageSharp.Image> StillFrameCaptured;
        /// <summary>
        /// Most public operations catch their own exceptions and report them here instead of
        /// throwing, then return false or simply return, so subscribing is the only way to see why
        /// a call did nothing.
        /// </summary>
        public event EventHandler<Exception> Error;

        #endregion

        #region Members

        /// <summary>
        /// Created once in the constructor and reused by every graph; InitializeGraph writes new
        /// frame dimensions into it each time it builds a still branch.
        /// </summary>
        private readonly SampleGrabberCB _sampleGrabberCb;
        /// <summary>
        /// A mutable struct kept in a field, so statements like _graphFields.FilterGraph = x change
        /// the stored value in place; copying it to a local or exposing it through a property would
        /// make such assignments act on a copy.
        /// </summary>
        private GraphFields _graphFields;

        #endregion

        /// <summary>
        /// Assigned only at the end of a successful InitializeCaptureFilters; a failed call leaves
        /// the earlier name in place even though the filters behind it have been released.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeviceName { get; private set; }

        /// <summary>
        /// Changed only through OnGraphStateChanged. Most operations compare it with NoGraph to
        /// decide whether a graph must be torn down first or whether there is anything to act on.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DsGraphState GraphState { get; private set; }

        /// <summary>
        /// True only when the capture filter's GetPages succeeds and reports at least one page;
        /// recomputed on each InitializeCaptureFilters call and checked by
        /// ShowVideoCaptureFilterPropertyPages before it does anything.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasVideoCaptureFilterPropPages { get; private set; }

        /// <summary>
        /// Set when GetPages succeeds on the capture stream configuration, whatever the page count;
        /// gates ShowCapturePinPropertyPages.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasVideoCapturePinPropPages { get; private set; }

        /// <summary>
        /// Set when GetPages succeeds on the preview stream configuration; gates
        /// ShowPreviewPinPropertyPages.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasVideoPreviewPinPropPages { get; private set; }

        /// <summary>
        /// Set when GetPages succeeds on the crossbar; gates ShowCrossbarPropertyPages.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasCrossbarPropPages { get; private set; }

        /// <summary>
        /// Add DirectShow graph to ROT so it can be examined using GraphEdit.
        /// </summary>
        public bool AddToROT { get; set; }

        /// <summary>
        /// Allows output video size to be larger than video resolution.
        /// </summary>
        public bool AllowVideoUpSizing { get; set; }

        /// <summary>
        /// If true, uses the VMR-9 for the video renderer.
        /// </summary>
        public bool UseVmr9 { get; set; }

        /// <summary>
        /// On some hardware, the still pin will hang; bypass that pin and capture the still frame from the renderer instead.
        /// </summary>
        public bool IgnoreStillPin { get; set; }

        /// <summary>
        /// Renders the preview from the capture pin through a Smart Tee.
        /// </summary>
        public bool UseCapturePinForPreview { get; set; }

        /// <summary>
        /// Flat list of pairs: each even position holds an output pin index and the following odd
        /// position holds the input pin routed to it, e.g. {0, 2, 1, 5}. FreeCaptureFilters does
        /// not clear it, so the recorded routes are applied by the next InitializeCaptureFilters
        /// call whichever device that call opens.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private int[] CrossbarRoutes { get; set; }

        /// <summary>
        /// Snapshot compared with VideoProcAmpProperties.Empty to choose between recording and
        /// applying settings; like CrossbarRoutes it outlives FreeCaptureFilters and is reapplied
        /// on the next InitializeCaptureFilters.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private VideoProcAmpProperties VideoProcAmpProperties { get; set; }

        /// <summary>
        /// Empty means take the device's current format. InitializeCaptureFilters fills it in or
        /// tries to impose it, ShowCapturePinPropertyPages reads it back from the chosen format,
        /// and ResizeVideoWindow uses it for the window's aspect ratio.
        /// </summary>
        public System.Drawing.Size VideoSize { get; set; }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Private message number handed to SetNotifyWindow in InitializeGraph and matched in
        /// WndProc; FreeGraph passes the same number when it unregisters the window.
        /// </summary>
        const int WmGraphNotify = 0x8000 + 1;           // wm_graphNotify
        /// <summary>
        /// Success HRESULT used for comparisons; any other return value, including other
        /// non-negative codes, counts as failure wherever a call is compared with it.
        /// </summary>
        const int NoError = 0;
        /// <summary>
        /// Milliseconds that InitiateStillCapture lets GetState wait for the pause to finish before
        /// it gives up on the renderer fallback.
        /// </summary>
        const int StillCapturePauseTimeout = 2500;

        /// <summary>
        /// Shows a modal property sheet and returns only after the user closes it. Each Show method
        /// passes one object by reference together with the page CLSIDs that GetPages produced for
        /// it, a position of 32,32 in the owner window and a locale of 0.
        /// </summary>
        [DllImport("olepro32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int OleCreatePropertyFrame(IntPtr hwndOwner,
                                               int x, int y, string lpszCaption, int objects,
                                               [In, MarshalAs(UnmanagedType.Interface)] ref object ppunk,
                                               int cpages, IntPtr ppageClsID, int lcid,
                                               int dwreserved, IntPtr pvreserved);

        /// <summary>
        /// Leaves the control with no graph; the caller must still run InitializeCaptureFilters and
        /// then InitializeGraph before preview appears.
        /// </summary>
        public VideoCaptureControl()
        {
            // required by designer
            InitializeComponent();
            // The callback keeps this control so BufferCB can marshal captured frames back through
            // BeginInvoke.
            _sampleGrabberCb = new SampleGrabberCB(this);
        }

        /// <summary>
        /// Gets the array of video capture device friendly names.
        /// </summary>
        /// <returns></returns>
        public static string[] GetCaptureDeviceNames()
        {
            // Lists the devices in the order DirectShow enumerates them; with no devices the
            // result is an empty array.
            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            string[] deviceNames = new string[devices.Length];

            for (int i = 0; i < devices.Length; i++)
            {
                // Names can repeat; InitializeCaptureFilters only ever opens the first device with
                // a given name.
                deviceNames[i] = devices[i].Name;
            }

            return deviceNames;
        }

        /// <summary>
        /// Opens the named device and prepares its configuration interfaces; returns true on
        /// success. On any failure it releases all device-level objects, raises Error and returns
        /// false. It must succeed before InitializeGraph, and it reapplies any remembered proc-amp
        /// settings, crossbar routes and VideoSize.
        /// </summary>
        public bool InitializeCaptureFilters(string friendlyName)
        {
            // free previous DirectShow-related resources if initialized
            if (GraphState != DsGraphState.NoGraph)
            {
                // A graph built on the previous filters has to be dismantled while those filters
                // still exist, so FreeGraph runs before FreeCaptureFilters.
                FreeGraph();
            }

            // Runs whether or not filters exist; FreeCaptureFilters skips null members.
            FreeCaptureFilters();

            try
            {
                // get device with the specified friendly name
                DsDevice device = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).FirstOrDefault(d => d.Name == friendlyName);

                if (device == null)
                {
                    // Thrown so the catch block below performs the cleanup and reports through
                    // Error.
                    throw new Exception(Properties.Resources.StringVideoDeviceNotFound);
                }

                Guid guid = typeof(IBaseFilter).GUID;

                object o;
                // BindToObject instantiates the capture filter behind the device moniker; the same
                // o variable is then reused as the out slot for each FindInterface call.
                device.Mon.BindToObject(null, null, ref guid, out o);

                _graphFields.VideoCaptureFilter = (IBaseFilter)o;

                // create filter graph object
                _graphFields.FilterGraph = (IFilterGraph2)new FilterGraph();

                // add graph to ROT if requested
                if (AddToROT)
                {
                    // The ROT registration is owned by _graphFields.ROTEntry and is disposed first
                    // in FreeCaptureFilters.
                    _graphFields.ROTEntry = new DsROTEntry(_graphFields.FilterGraph);
                }

                // create capture graph builder object
                _graphFields.CaptureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

                // setup the capture graph builder
                DsError.ThrowExceptionForHR(_graphFields.CaptureGraphBuilder.SetFiltergraph(_graphFields.FilterGraph));

                // add in the video capture filter
                DsError.ThrowExceptionForHR(_graphFields.FilterGraph.AddFilter(_graphFields.VideoCaptureFilter, device.Name));

                // setup video capture filter objects
                _graphFields.CaptureGraphBuilder.FindInterface
                (
                    PinCategory.Capture,
                    MediaType.Video,
                    _graphFields.VideoCaptureFilter,
                    typeof(IAMVideoProcAmp).GUID,
                    out o
                );

                // The as cast yields null when the device lacks the interface, which every
                // optional interface below treats as not supported rather than as an error.
                _graphFields.VideoProcAmp = o as IAMVideoProcAmp;

                // The first successful open records the device's settings; every later open writes
                // the recorded settings back, so changes made through the filter property pages
                // survive a rebuild.
                if (_graphFields.VideoProcAmp != null)
                {
                    // was the video proc amp properties set for this device previously?
                    if (VideoProcAmpProperties == VideoProcAmpProperties.Empty)
                    {
                        // no, record the properties
                        VideoProcAmpProperties = GetVideoProcAmpProperties();
                    }
                    else
                    {
                        // yes, set the properties
                        SetVideoProcAmpProperties(VideoProcAmpProperties);
                    }
                }

                _graphFields.CaptureGraphBuilder.FindInterface
                (
                    PinCategory.Capture,
                    MediaType.Video,
                    _graphFields.VideoCaptureFilter,
                    typeof(IAMVideoCompression).GUID,
                    out o
                );

                _graphFields.VideoCompression = o as IAMVideoCompression;

                _graphFields.CaptureGraphBuilder.FindInterface
                (
                    PinCategory.Capture,
                    MediaType.Video,
                    _graphFields.VideoCaptureFilter,
                    typeof(IAMCrossbar).GUID,
                    out o
                );

                _graphFields.Crossbar = o as IAMCrossbar;

                if (_graphFields.Crossbar != null)
                {
                    // were the crossbar routes set for this device previously?
                    if (CrossbarRoutes == null)
                    {
                        // no, records the routes
                        CrossbarRoutes = GetCrossbarRoutes();
                    }
                    else
                    {
                        // j walks the even positions (output pins) while i walks the odd ones
                        // (input pins). With {0, 2, 1, 5} the loop calls Route(0, 2) and then
                        // Route(1, 5); an odd-length array would leave its last entry unused, and
                        // any failing Route throws and aborts the whole initialization.
                        int j = 0;

                        // yes, apply the routes
                        for (int i = 1; i < CrossbarRoutes.Length; i += 2)
                        {
                            DsError.ThrowExceptionForHR
                            (
                                _graphFields.Crossbar.Route
                                (
                                    CrossbarRoutes[j],
                                    CrossbarRoutes[i]
                                )
                            );

                            j += 2;
                        }
                    }
                }

                _graphFields.CaptureGraphBuilder.FindInterface
                (
                    PinCategory.Capture,
                    MediaType.Video,
                    _graphFields.VideoCaptureFilter,
                    typeof(IAMStreamConfig).GUID,
                    out o
                );

                // Null when the device's capture pin offers no stream configuration; size
                // negotiation below is then skipped.
                _graphFields.CaptureStreamConfig = o as IAMStreamConfig;

                _graphFields.CaptureGraphBuilder.FindInterface
                (
                    PinCategory.Preview,
                    MediaType.Video,
                    _graphFields.VideoCaptureFilter,
                    typeof(IAMStreamConfig).GUID,
                    out o
                );

                _graphFields.PreviewStreamConfig = o as IAMStreamConfig;

                // Example: the device currently reports 1280x720. With VideoSize empty it becomes
                // 1280x720; with VideoSize 640x480 the header is rewritten to 640x480 and
                // SetFormat is tried, and if it fails VideoSize falls back to 1280x720.
                if (_graphFields.CaptureStreamConfig != null)
                {
                    // changed the video size if requested
                    AMMediaType amMediaType;
                    
                    if (_graphFields.CaptureStreamConfig.GetFormat(out amMediaType) == NoError)
                    {
                        try
                        {
                            VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
                            // Reads the unmanaged format block as a VideoInfoHeader so its bitmap
                            // header's width and height can be inspected and edited.
                            Marshal.PtrToStructure(amMediaType.formatPtr, videoInfoHeader);

                            // record the current video size if none was requested
                            if (VideoSize == System.Drawing.Size.Empty)
                            {
                                VideoSize = new System.Drawing.Size((int) videoInfoHeader.BmiHeader.Width, (int) videoInfoHeader.BmiHeader.Height);
                            }
                            else
                            {
                                // save the current video properties so we can restore them if setting the video size fails
                                System.Drawing.Size currentVideoSize = new System.Drawing.Size(videoInfoHeader.BmiHeader.Width, videoInfoHeader.BmiHeader.Height);

                                videoInfoHeader.BmiHeader.Width = VideoSize.Width;
                                videoInfoHeader.BmiHeader.Height = VideoSize.Height;

                                // Writes the edited header back into the same unmanaged block that
                                // amMediaType points to, so SetFormat receives the new size; false
                                // tells the marshaller not to free what the block held before.
                                Marshal.StructureToPtr(videoInfoHeader, amMediaType.formatPtr, false);

                                // Note: if you get an error here, it most likely means the graph is still running
                                if (_graphFields.CaptureStreamConfig.SetFormat(amMediaType) != NoError)
                                {
                                    // Keeps VideoSize matching the format the device actually
                                    // kept, so ResizeVideoWindow computes the right aspect ratio.
                                    VideoSize = currentVideoSize;
                                }
                            }
                        }
                        finally
                        {
                            // GetFormat allocates the media type for the caller; releasing it in
                            // finally covers both the success and the exception path.
                            DsUtils.FreeAMMediaType(amMediaType);
                        }
                    }
                }

                // configure the preview stream configuration object
                if (_graphFields.PreviewStreamConfig != null)
                {
                    // change the video size if requested
                    AMMediaType amMediaType;
                    
                    if (_graphFields.PreviewStreamConfig.GetFormat(out amMediaType) == NoError)
                    {
                        try
                        {
                            VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
                            Marshal.PtrToStructure(amMediaType.formatPtr, videoInfoHeader);

                            // Applies the size already settled by the capture pin block; the
                            // preview SetFormat result is not checked, so on failure the preview
                            // simply keeps the device's size.
                            if (VideoSize != System.Drawing.Size.Empty)
                            {
                                videoInfoHeader.BmiHeader.Width = VideoSize.Width;
                                videoInfoHeader.BmiHeader.Height = VideoSize.Height;

                                Marshal.StructureToPtr(videoInfoHeader, amMediaType.formatPtr, false);

                                // Note: if you get an error here, it most likely means the graph is still running
                                _graphFields.PreviewStreamConfig.SetFormat(amMediaType);
                            }
                        }
                        finally
                        {
                            DsUtils.FreeAMMediaType(amMediaType);
                        }
                    }
                }

                // configure video capture filter property page
                HasVideoCaptureFilterPropPages = false;
                // Each property page check asks for the pages only to learn whether they exist;
                // the Show methods call GetPages again when they actually display them.
                ISpecifyPropertyPages specifyPropertyPages = _graphFields.VideoCaptureFilter as ISpecifyPropertyPages;
                if (specifyPropertyPages != null)
                {
                    DsCAUUID pPages;
                    if (specifyPropertyPages.GetPages(out pPages) == NoError)
                    {
                        // The filter counts as having pages only when at least one page CLSID was
                        // returned, unlike the pin and crossbar checks, which accept any
                        // successful GetPages.
                        HasVideoCaptureFilterPropPages = pPages.cElems > 0;
                        // GetPages allocates the CLSID array with the COM task allocator, so it
                        // must be freed here even though only its presence was recorded.
                        Marshal.FreeCoTaskMem(pPages.pElems);
                    }
                }

                // configure video capture pin property page
                HasVideoCapturePinPropPages = false;
                specifyPropertyPages = _graphFields.CaptureStreamConfig as ISpecifyPropertyPages;
                if (specifyPropertyPages != null)
                {
                    DsCAUUID pPages;
                    if (specifyPropertyPages.GetPages(out pPages) == NoError)
                    {
                        HasVideoCapturePinPropPages = true;
                        Marshal.FreeCoTaskMem(pPages.pElems);
                    }
                }

                // configure video preview pin property page
                HasVideoPreviewPinPropPages = false;
                specifyPropertyPages = _graphFields.PreviewStreamConfig as ISpecifyPropertyPages;
                if (specifyPropertyPages != null)
                {
                    DsCAUUID pPages;
                    if (specifyPropertyPages.GetPages(out pPages) == NoError)
                    {
                        HasVideoPreviewPinPropPages = true;
                        Marshal.FreeCoTaskMem(pPages.pElems);
                    }
                }

                // configure the crossbar property pages
                HasCrossbarPropPages = false;
                specifyPropertyPages = _graphFields.Crossbar as ISpecifyPropertyPages;
                if (specifyPropertyPages != null)
                {
                    DsCAUUID pPages;
                    if (specifyPropertyPages.GetPages(out pPages) == NoError)
                    {
                        HasCrossbarPropPages = true;
                        Marshal.FreeCoTaskMem(pPages.pElems);
                    }
                }


                // saves the friendly name of the video capture device assigned to this control
                DeviceName = device.Name;
            }
            catch (Exception ex)
            {
                // Releases whatever was created before the failure; GraphState is not touched
                // because any existing graph was already freed at the top.
                FreeCaptureFilters();
                OnError(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the preview path on the filters from InitializeCaptureFilters and leaves the
        /// graph Stopped; Run must follow to show video. Reading Handle below forces the control's
        /// window to exist. On failure the graph is freed, Error is raised and false is returned,
        /// while the capture filters stay usable for another attempt.
        /// </summary>
        public bool InitializeGraph()
        {
            // free previous DirectShow-related resources if initialized
            if (GraphState != DsGraphState.NoGraph)
            {
                FreeGraph();
            }

            try
            {
                // ensure the video capture filter was successfully created
                if (_graphFields.VideoCaptureFilter == null)
                {
                    // Raised when InitializeCaptureFilters has not succeeded, since every later
                    // step depends on the capture filter and its graph.
                    throw new Exception("No Device selected! Cannot initialize graph!");
                }

                int hr = -1;

                // With UseCapturePinForPreview the capture pin feeds a Smart Tee whose preview
                // output goes to the renderer, instead of rendering the device's own preview pin.
                if (UseCapturePinForPreview)
                {
                    _graphFields.SmartTee = (IBaseFilter)new SmartTee();
                    hr = _graphFields.FilterGraph.AddFilter(_graphFields.SmartTee, "Smart Tee");
                    DsError.ThrowExceptionForHR(hr);

                    // render the capture pin on the video capture filter
                    IPin pCapturePin = DsFindPin.ByCategory(_graphFields.VideoCaptureFilter, PinCategory.Capture, 0);
                    IPin pSmartTeeCaptureIn = DsFindPin.ByDirection(_graphFields.SmartTee, PinDirection.Input, 0);
                    // Connect on the graph may insert intermediate filters of its own if the pins
                    // cannot connect directly.
                    hr = _graphFields.FilterGraph.Connect(pCapturePin, pSmartTeeCaptureIn);
                    DsError.ThrowExceptionForHR(hr);
                }

                // add preview filter
                _graphFields.AVIDecompressor = (IBaseFilter)new AVIDec();
                // Added before rendering so the non-tee RenderStream call below can route the
                // preview through it as the intermediate filter.
                hr = _graphFields.FilterGraph.AddFilter(_graphFields.AVIDecompressor, "AVI Decompressor");
                DsError.ThrowExceptionForHR(hr);

                // add Color Space Converter filter
                _graphFields.ColorSpaceConverter = (IBaseFilter)new Colour();
                _graphFields.FilterGraph.AddFilter(_graphFields.ColorSpaceConverter, "Color Space Converter");
                DsError.ThrowExceptionForHR(hr);

                // add video renderer filter
                _graphFields.VideoRenderer = UseVmr9 ? (IBaseFilter)new VideoMixingRenderer9() : (IBaseFilter)new VideoMixingRenderer();
                hr = _graphFields.FilterGraph.AddFilter(_graphFields.VideoRenderer, "Video Renderer");
                DsError.ThrowExceptionForHR(hr);

                if (UseCapturePinForPreview)
                {
                    // Index 1 selects the Smart Tee's second output pin, which is connected
                    // straight to the renderer's first input pin.
                    IPin pSmartTeePreviewOut = DsFindPin.ByDirection(_graphFields.SmartTee, PinDirection.Output, 1);
                    IPin pVideoRendererIn = DsFindPin.ByDirection(_graphFields.VideoRenderer, PinDirection.Input, 0);
                    hr = _graphFields.FilterGraph.Connect(pSmartTeePreviewOut, pVideoRendererIn);
                }
                else
                {
                    // connect pins of the video capture filter and the video renderer
                    hr = _graphFields.CaptureGraphBuilder.RenderStream
                    (
                        PinCategory.Preview,
                        MediaType.Video,
                        _graphFields.VideoCaptureFilter,
                        _graphFields.AVIDecompressor,
                        _graphFields.VideoRenderer
                    );
                }

                DsError.ThrowExceptionForHR(hr);

                // Null when the device has no still pin, in which case still capture always uses
                // the renderer fallback.
                _graphFields.VideoStillPin = DsFindPin.ByCategory(_graphFields.VideoCaptureFilter, PinCategory.Still, 0);

                // With IgnoreStillPin set, the still branch is not built even when the pin exists,
                // and InitiateStillCapture uses the renderer instead.
                if (_graphFields.VideoStillPin != null && !IgnoreStillPin)
                {
                    // add sample grabber filter
                    _graphFields.SampleGrabber = (ISampleGrabber)new SampleGrabber();
                    hr = _graphFields.FilterGraph.AddFilter((IBaseFilter) _graphFields.SampleGrabber, "Sample Grabber");
                    DsError.ThrowExceptionForHR(hr);

                    // setup the media type for the sample grabber
                    AMMediaType amMediaType = new AMMediaType();
                    amMediaType.majorType = MediaType.Video;
                    // Asking for RGB24 makes each sample 3 bytes per pixel, matching the
                    // Format24bppRgb bitmap that BufferCB builds over the copied buffer.
                    amMediaType.subType = MediaSubType.RGB24;

                    hr = _graphFields.SampleGrabber.SetMediaType(amMediaType);
                    DsError.ThrowExceptionForHR(hr);

                    // Callback mode 1 makes the grabber call BufferCB with a copy of each frame;
                    // SampleCB is not used in this mode.
                    hr = _graphFields.SampleGrabber.SetCallback(_sampleGrabberCb, 1);
                    DsError.ThrowExceptionForHR(hr);

                    // add Null Renderer filter
                    _graphFields.NullRenderer = (IBaseFilter)new NullRenderer();
                    hr = _graphFields.FilterGraph.AddFilter(_graphFields.NullRenderer, "Null Renderer");
                    DsError.ThrowExceptionForHR(hr);

                    // connect pins between the video still pin filter and the sample grabber filter, and between the sample grabber filter and the null renderer filter
                    hr = _graphFields.CaptureGraphBuilder.RenderStream
                    (
                        PinCategory.Still,
                        MediaType.Video,
                        _graphFields.VideoStillPin,
                        (IBaseFilter) _graphFields.SampleGrabber,
                        _graphFields.NullRenderer
                    );

                    DsError.ThrowExceptionForHR(hr);
                    // Reuses amMediaType to read the format actually negotiated, since the size
                    // can differ from the preview size and only RGB24 was requested.
                    hr = _graphFields.SampleGrabber.GetConnectedMediaType(amMediaType);
                    DsError.ThrowExceptionForHR(hr);

                    try
                    {
                        VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
                        Marshal.PtrToStructure(amMediaType.formatPtr, videoInfoHeader);

                        _sampleGrabberCb.SampleWidth = videoInfoHeader.BmiHeader.Width;
                        _sampleGrabberCb.SampleHeight = videoInfoHeader.BmiHeader.Height;
                        // Example: a 640x480 frame at 24 bits per pixel gives a stride of 640 *
                        // (24 / 8) = 1920 bytes.
                        _sampleGrabberCb.SampleStride = videoInfoHeader.BmiHeader.Width * (videoInfoHeader.BmiHeader.BitCount / 8);
                    }
                    finally
                    {
                        // Frees the format block filled by GetConnectedMediaType, on both the
                        // success and the exception path.
                        DsUtils.FreeAMMediaType(amMediaType);
                    }
                }

                // publish video renderer window in this control
                IVideoWindow videoWindow = (IVideoWindow)_graphFields.VideoRenderer;
                // Makes the renderer's window a child of this control so video is drawn inside it
                // and moves with it.
                hr = videoWindow.put_Owner(Handle);
                DsError.ThrowExceptionForHR(hr);

                hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren);
                DsError.ThrowExceptionForHR(hr);

                // position video window in client rectangle
                ResizeVideoWindow(videoWindow);

                // request notifications of graph events
                hr = ((IMediaEventEx)_graphFields.FilterGraph).SetNotifyWindow(Handle, WmGraphNotify, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                // The graph is built but not running; Run or Pause change this state.
                OnGraphStateChanged(DsGraphState.Stopped);
            }
            catch (Exception ex)
            {
                // Tearing down first lets a retry start from an empty graph on the same capture
                // filter.
                FreeGraph();

                // UseVmr9 is cleared before the recursive call, so the retry happens at most once
                // and later InitializeGraph calls keep using the older renderer.
                if (ex.Message.Contains("80040273") && UseVmr9)
                {
                    UseVmr9 = false;

                    // retry render without VMR-9
                    return InitializeGraph();
                }

                OnError(ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes everything InitializeGraph added but keeps the capture filter, graph and builder
        /// so InitializeGraph can rebuild. It can be called at any time, and it always ends in
        /// NoGraph and raises GraphStateChanged even when there was nothing to free.
        /// </summary>
        public void FreeGraph()
        {
            // release DirectShow interfaces
            if (_graphFields.FilterGraph != null)
            {
                IMediaControl mediaControl = (IMediaControl)_graphFields.FilterGraph;
                // The graph is stopped before filters are disconnected and removed.
                mediaControl.Stop();

                IMediaEventEx mediaEventEx = (IMediaEventEx)_graphFields.FilterGraph;
                // Unregisters the notification window so WndProc stops receiving graph events for
                // a graph being torn down.
                mediaEventEx.SetNotifyWindow(IntPtr.Zero, WmGraphNotify, IntPtr.Zero);
            }

            if (_graphFields.VideoRenderer != null)
            {
                IVideoWindow videoWindow = (IVideoWindow)_graphFields.VideoRenderer;
                // Detaching and hiding the renderer's window unlinks it from this control before
                // the renderer is released.
                videoWindow.put_Owner(IntPtr.Zero);
                videoWindow.put_Visible(DirectShowLib.OABool.False);
            }

            // Removes every filter reachable downstream of the capture filter's output pins,
            // including anything the builder inserted on its own.
            NukeDownstream(_graphFields.VideoCaptureFilter);

            if (_graphFields.FilterGraph != null)
            {
                // Explicit removal also reaches filters that were added but never connected, such
                // as filters left behind when InitializeGraph failed partway; results are not
                // checked, so removing an already removed filter has no effect here.
                if (_graphFields.AVIDecompressor != null)
                {
                    _graphFields.FilterGraph.RemoveFilter(_graphFields.AVIDecompressor);
                }

                if (_graphFields.ColorSpaceConverter != null)
                {
                    _graphFields.FilterGraph.RemoveFilter(_graphFields.ColorSpaceConverter);
                }

                if (_graphFields.VideoRenderer != null)
                {
                    _graphFields.FilterGraph.RemoveFilter(_graphFields.VideoRenderer);
                }

                if (_graphFields.SmartTee != null)
                {
                    _graphFields.FilterGraph.RemoveFilter(_graphFields.SmartTee);
                }

                if (_graphFields.SampleGrabber != null)
                {
                    _graphFields.FilterGraph.RemoveFilter((IBaseFilter) _graphFields.SampleGrabber);
                }

                if (_graphFields.NullRenderer != null)
                {
                    _graphFields.FilterGraph.RemoveFilter(_graphFields.NullRenderer);
                }
            }

            // Each member is released and set to null so a second FreeGraph call finds nothing to
            // release.
            SafeRelease(_graphFields.AVIDecompressor);
            _graphFields.AVIDecompressor = null;
            
            SafeRelease(_graphFields.ColorSpaceConverter);
            _graphFields.ColorSpaceConverter = null;
            
            SafeRelease(_graphFields.VideoRenderer);
            _graphFields.VideoRenderer = null;
            
            SafeRelease(_graphFields.SmartTee);
            _graphFields.SmartTee = null;
            
            // Releases this control's reference to the still pin; the capture filter that owns the
            // pin stays alive until FreeCaptureFilters.
            SafeRelease(_graphFields.VideoStillPin);
            _graphFields.VideoStillPin = null;
            
            SafeRelease(_graphFields.SampleGrabber);
            _graphFields.SampleGrabber = null;
            
            SafeRelease(_graphFields.NullRenderer);
            _graphFields.NullRenderer = null;

            OnGraphStateChanged(DsGraphState.NoGraph);
        }

        /// <summary>
        /// Releases the device-level objects created by InitializeCaptureFilters. It neither stops
        /// the graph nor changes GraphState, so callers run FreeGraph first, as
        /// InitializeCaptureFilters and Dispose do. DeviceName, VideoSize, CrossbarRoutes and
        /// VideoProcAmpProperties are kept.
        /// </summary>
        public void FreeCaptureFilters()
        {
            // The ROT entry holds a reference to the graph and is disposed before the graph is
            // released.
            SafeDispose(_graphFields.ROTEntry);
            _graphFields.ROTEntry = null;
            
            SafeRelease(_graphFields.CaptureGraphBuilder);
            _graphFields.CaptureGraphBuilder = null;
            
            SafeRelease(_graphFields.FilterGraph);
            _graphFields.FilterGraph = null;
            
            SafeRelease(_graphFields.VideoCaptureFilter);
            _graphFields.VideoCaptureFilter = null;
            
            SafeRelease(_graphFields.VideoProcAmp);
            _graphFields.VideoProcAmp = null;
            
            SafeRelease(_graphFields.CaptureStreamConfig);
            _graphFields.CaptureStreamConfig = null;
           
            SafeRelease(_graphFields.VideoCompression);
            _graphFields.VideoCompression = null;
            
            SafeRelease(_graphFields.Crossbar);
            _graphFields.Crossbar = null;
            
            SafeRelease(_graphFields.PreviewStreamConfig);
            _graphFields.PreviewStreamConfig = null;
        }

        /// <summary>
        /// Starts the video signal flowing from the video capture filter to the video renderer filter.
        /// </summary>
        public void Run()
        {
            // Failures, including a missing graph, go to Error. GraphState becomes Running
            // whenever Run returns a non-failure code, which includes a transition that has not
            // yet completed.
            try
            {
                if (_graphFields.FilterGraph == null)
                {
                    throw new Exception("Graph not initialized.");
                }

                IMediaControl mediaControl = (IMediaControl)_graphFields.FilterGraph;
                DsError.ThrowExceptionForHR(mediaControl.Run());
                OnGraphStateChanged(DsGraphState.Running);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Pauses the video signal from the video capture filter to the video renderer filter.
        /// </summary>
        public void Pause()
        {
            // Same pattern as Run; InitiateStillCapture also uses it before grabbing a frame from
            // the renderer.
            try
            {
                if (_graphFields.FilterGraph == null)
                {
                    throw new Exception("Graph not initialized.");
                }

                IMediaControl mediaControl = (IMediaControl)_graphFields.FilterGraph;
                DsError.ThrowExceptionForHR(mediaControl.Pause());
                OnGraphStateChanged(DsGraphState.Paused);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Applies or removes a horizontal flip on the capture, preview and still pins so every
        /// output matches. It does nothing without a graph or when the capture filter lacks
        /// IAMVideoControl, and the SetMode results are not checked, so a device that rejects the
        /// flip fails silently.
        /// </summary>
        public void SetMirror(bool mirror)
        {
            if (GraphState == DsGraphState.NoGraph)
            {
                return;
            }

            VideoControlFlags videoControlFlags = (mirror ? VideoControlFlags.FlipHorizontal : VideoControlFlags.None);

            IAMVideoControl videoControl = _graphFields.VideoCaptureFilter as IAMVideoControl;
            
            if (videoControl == null)
            {
                return;
            }

            // ByCategory returns null when the filter has no pin of that category, and the null
            // checks below skip that pin.
            IPin pinOut = DsFindPin.ByCategory(_graphFields.VideoCaptureFilter, PinCategory.Capture, 0);
            IPin pinOut1 = DsFindPin.ByCategory(_graphFields.VideoCaptureFilter, PinCategory.Preview, 0);

            if (pinOut != null)
            {
                videoControl.SetMode(pinOut, videoControlFlags);
            }

            if (pinOut1 != null)
            {
                videoControl.SetMode(pinOut1, videoControlFlags);
            }

            if (_graphFields.VideoStillPin != null)
            {
                videoControl.SetMode(_graphFields.VideoStillPin, videoControlFlags);
            }
        }

        /// <summary>
        /// Takes one still frame by one of two paths. When the graph is running and the still-pin
        /// branch is in use, it triggers the device and the frame arrives later through BufferCB.
        /// Otherwise it pauses the graph and copies the renderer's current image, raising
        /// StillFrameCaptured before returning.
        /// </summary>
        public void InitiateStillCapture()
        {
            if (GraphState == DsGraphState.Running && _graphFields.VideoStillPin != null && !IgnoreStillPin)
            {
                try
                {
                    // see Section 2.9.6 at http://msdn2.microsoft.com/en-us/library/ms784619(VS.85).aspx
                    DsError.ThrowExceptionForHR(((IAMVideoControl) _graphFields.VideoCaptureFilter).SetMode(_graphFields.VideoStillPin, VideoControlFlags.Trigger));
                }
                catch (Exception ex)
                {
                    OnError(ex);
                }

                // Returning here keeps the renderer fallback from running as well.
                return;
            }

            // pause the video if the output pin will not be pumping a still image
            IntPtr currentBitmapInfo = IntPtr.Zero;
            // Pause reports its own failures through Error; the state check below decides whether
            // the fallback can continue.
            Pause();

            try
            {
                // give video a little bit to pause... since the next part is to copy the current frame and
                // it won't have a chance to do that until the pause is executed.
                FilterState filterState;
                // Waits up to StillCapturePauseTimeout milliseconds; if the pause has not
                // completed by then the check below rejects the capture.
                DsError.ThrowExceptionForHR(((IMediaControl)_graphFields.FilterGraph).GetState(StillCapturePauseTimeout, out filterState));

                if (filterState != FilterState.Paused)
                {
                    throw new Exception("Video could not be paused.");
                }

                // The renderer's IBasicVideo supplies the frame currently on display.
                IBasicVideo basicVideo = (IBasicVideo) _graphFields.VideoRenderer;

                int currentBitmapSize = 0;
                // The first call passes a null buffer, so it only reports the size in bytes of the
                // DIB that the second call will fill.
                DsError.ThrowExceptionForHR(basicVideo.GetCurrentImage(ref currentBitmapSize, currentBitmapInfo));

                // The buffer must be freed with FreeHGlobal, which the finally block does on every
                // path.
                currentBitmapInfo = Marshal.AllocHGlobal(currentBitmapSize);

                DsError.ThrowExceptionForHR(basicVideo.GetCurrentImage(ref currentBitmapSize, currentBitmapInfo));

                if (currentBitmapInfo == IntPtr.Zero)
                {
                    throw new Exception("Still image could not be retrieved.");
                }

                // The buffer holds a packed DIB, a bitmap header followed by the pixels, which
                // DibToImage turns into an ImageSharp image.
                Image stillImage = BitmapInfoHeader.DibToImage(currentBitmapInfo);

                if (stillImage != null)
                {
                    // The graph is left Paused after this path, so the caller must call Run to
                    // resume the preview.
                    OnStillFrameCaptured(stillImage);
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                if (currentBitmapInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(currentBitmapInfo);
                }
            }
        }

        /// <summary>
        /// Shows the capture filter's own property sheet without touching the graph, then takes a
        /// new proc-amp snapshot so the next InitializeCaptureFilters reapplies whatever the user
        /// changed.
        /// </summary>
        public void ShowVideoCaptureFilterPropertyPages(IntPtr ownerHandle, string caption)
        {
            if (!HasVideoCaptureFilterPropPages)
            {
                return;
            }

            DsCAUUID dsCauuid = new DsCAUUID();

            try
            {
                // GetPages is asked again because the earlier check freed its CLSID array.
                DsError.ThrowExceptionForHR(((ISpecifyPropertyPages) _graphFields.VideoCaptureFilter).GetPages(out dsCauuid));

                object o = _graphFields.VideoCaptureFilter;

                OleCreatePropertyFrame(ownerHandle, 32, 32, caption, 1, ref o,
                    dsCauuid.cElems, dsCauuid.pElems, 0, 0, IntPtr.Zero);

                // save any changes made to the video proc amp via the VfW dialogs
                VideoProcAmpProperties = GetVideoProcAmpProperties();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                // GetPages may fail before allocating, so the array is freed only when a pointer
                // was actually returned.
                if (dsCauuid.pElems != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(dsCauuid.pElems);
                }
            }
        }

        /// <summary>
        /// Stream format changes need the graph taken apart, so this frees the graph, shows the
        /// capture pin's format sheet, reads the chosen size into VideoSize, rebuilds the graph and
        /// returns it to its earlier state. Example: Running, then FreeGraph, the dialog,
        /// InitializeGraph (Stopped) and finally Run.
        /// </summary>
        public void ShowCapturePinPropertyPages(IntPtr ownerHandle, string caption)
        {
            if (!HasVideoCapturePinPropPages)
            {
                return;
            }

            DsGraphState currentGraphState = GraphState;

            if (currentGraphState != DsGraphState.NoGraph)
            {
                FreeGraph();
            }

            // show the property pages
            DsCAUUID dsCauuid= new DsCAUUID();

            try
            {
                DsError.ThrowExceptionForHR(((ISpecifyPropertyPages) _graphFields.CaptureStreamConfig).GetPages(out dsCauuid));

                object o = _graphFields.CaptureStreamConfig;
                
                OleCreatePropertyFrame(ownerHandle, 32, 32, caption, 1, ref o, 
                    dsCauuid.cElems, dsCauuid.pElems, 0, 0, IntPtr.Zero);

                AMMediaType amMediaType;

                if (_graphFields.CaptureStreamConfig.GetFormat(out amMediaType) == NoError)
                {
                    try
                    {
                        VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
                        Marshal.PtrToStructure(amMediaType.formatPtr, videoInfoHeader);
                        // Keeping VideoSize in step with the chosen format lets ResizeVideoWindow
                        // and later InitializeCaptureFilters calls use the new size.
                        VideoSize = new System.Drawing.Size(videoInfoHeader.BmiHeader.Width, videoInfoHeader.BmiHeader.Height);
                    }
                    finally
                    {
                        DsUtils.FreeAMMediaType(amMediaType);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                if (dsCauuid.pElems != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(dsCauuid.pElems);
                }
            }

            // The graph is rebuilt even if the dialog step failed, so the preview comes back
            // either way.
            if (currentGraphState != DsGraphState.NoGraph)
            {
                InitializeGraph();
            }

            // InitializeGraph always ends in Stopped, so a graph that was Paused or Running is
            // moved back there explicitly; if the rebuild failed, Run or Pause report their own
            // error.
            switch (currentGraphState)
            {
                case DsGraphState.Paused:
                    Pause();
                    break;

                case DsGraphState.Running:
                    Run();
                    break;

                case DsGraphState.NoGraph:
                case DsGraphState.Stopped:
                    break;

                // Reached only by a DsGraphState value this switch does not list, and then only
                // after the graph has already been rebuilt.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same teardown, dialog and rebuild sequence as ShowCapturePinPropertyPages, but VideoSize
        /// is not read back, so window sizing keeps using the capture pin's size.
        /// </summary>
        public void ShowPreviewPinPropertyPages(IntPtr ownerHandle, string caption)
        {
            if (!HasVideoPreviewPinPropPages)
            {
                return;
            }

            DsGraphState currentGraphState = GraphState;

            if (currentGraphState != DsGraphState.NoGraph)
            {
                FreeGraph();
            }

            // show the property pages
            DsCAUUID dsCauuid = new DsCAUUID();

            try
            {
                DsError.ThrowExceptionForHR(((ISpecifyPropertyPages) _graphFields.PreviewStreamConfig).GetPages(out dsCauuid));

                object o = _graphFields.PreviewStreamConfig;
                
                OleCreatePropertyFrame(ownerHandle, 32, 32, caption, 1, ref o,
                    dsCauuid.cElems, dsCauuid.pElems, 0, 0, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                if (dsCauuid.pElems != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(dsCauuid.pElems);
                }
            }

            if (currentGraphState != DsGraphState.NoGraph)
            {
                InitializeGraph();
            }

            switch (currentGraphState)
            {
                case DsGraphState.Paused:
                    Pause();
                    break;

                case DsGraphState.Running:
                    Run();
                    break;

                case DsGraphState.NoGraph:
                case DsGraphState.Stopped:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The crossbar sheet is shown on the live graph without a rebuild; afterwards the routes
        /// are read again so later InitializeCaptureFilters calls reapply the user's choice.
        /// </summary>
        public void ShowCrossbarPropertyPages(IntPtr ownerHandle, string caption)
        {
            if (!HasCrossbarPropPages)
            {
                return;
            }

            DsCAUUID dsCauuid = new DsCAUUID(); ;

            try
            {
                DsError.ThrowExceptionForHR(((ISpecifyPropertyPages) _graphFields.Crossbar).GetPages(out dsCauuid));

                object o = _graphFields.Crossbar;

                OleCreatePropertyFrame(ownerHandle, 32, 32, caption, 1, ref o,
                    dsCauuid.cElems, dsCauuid.pElems, 0, 0, IntPtr.Zero);

                // save any changes made to the crossbar routes via the dialogs
                CrossbarRoutes = GetCrossbarRoutes();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                if (dsCauuid.pElems != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(dsCauuid.pElems);
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // pass mouse click events up to this control's parent
                case 0x0210:

                    // The WParam value is compared with two button codes that become a left or a
                    // right click; the synthetic MouseClick has a click count of 1 and coordinates
                    // of 0,0, so handlers learn only which button was used.
                    switch (m.WParam.ToInt32())
                    {
                        case 0x0201:
                            OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                            break;

                        case 0x0204:
                            OnMouseClick(new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
                            break;
                    }

                    break;

                // Posted by the graph after SetNotifyWindow; a notification can stand for several
                // queued events.
                case WmGraphNotify:

                    if (_graphFields.FilterGraph != null)
                    {
                        IMediaEventEx mediaEventEx = (IMediaEventEx)_graphFields.FilterGraph;
                        EventCode eventCode;
                        IntPtr eventParam1, eventParam2;

                        // A zero timeout makes GetEvent return at once, so the loop drains the
                        // queue and stops at the first non-success result when it is empty.
                        while (mediaEventEx.GetEvent(out eventCode, out eventParam1, out eventParam2, 0) == 0)
                        {
                            // The parameters are freed for every event before it is inspected;
                            // after that only the pointer values already copied into eventCode and
                            // eventParam2 are compared.
                            DsError.ThrowExceptionForHR(mediaEventEx.FreeEventParams(eventCode, eventParam1, eventParam2));

                            if (eventCode == EventCode.DeviceLost && eventParam2 == IntPtr.Zero)
                            {
                                DeviceLost?.Invoke(this, EventArgs.Empty);
                                // Leaving the loop after DeviceLost means events queued behind it
                                // are not read during this message.
                                break;
                            }
                        }
                    }

                    break;
            }

            // Base processing runs for every message, including the two handled above.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Frees the graph before the capture filters, the order every caller of FreeCaptureFilters
        /// follows, since graph teardown walks pins on the capture filter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                FreeGraph();
                FreeCaptureFilters();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps the video fitted to the new client area; before a graph exists there is no
        /// renderer and nothing happens.
        /// </summary>
        private void DirectShowControl_Resize(object sender, EventArgs e)
        {
            if (_graphFields.VideoRenderer != null)
            {
                ResizeVideoWindow((IVideoWindow)_graphFields.VideoRenderer);
            }
        }

        /// <summary>
        /// Records the current routing as (output, input) pairs, e.g. output 0 from input 2 and
        /// output 1 from input 5 give {0, 2, 1, 5}. Outputs for which get_IsRoutedTo fails are left
        /// out. The result is null without a crossbar and empty when no output is routed.
        /// </summary>
        private int[] GetCrossbarRoutes()
        {
            if (_graphFields.Crossbar == null)
            {
                return null;
            }

            int inPinCount, outPinCount;

            // get_PinCounts reports the output count first, which is why the out arguments appear
            // in this order.
            DsError.ThrowExceptionForHR(_graphFields.Crossbar.get_PinCounts(out outPinCount, out inPinCount));

            List<int> list = new List<int>();

            for (int i = 0; i < outPinCount; i++)
            {
                int inPinToOutPin;

                if (_graphFields.Crossbar.get_IsRoutedTo(i, out inPinToOutPin) == NoError)
                {
                    list.Add(i);
                    list.Add(inPinToOutPin);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Reads ten proc-amp properties into one snapshot; without a proc-amp interface it returns
        /// Empty, which InitializeCaptureFilters takes to mean nothing has been recorded yet.
        /// </summary>
        private VideoProcAmpProperties GetVideoProcAmpProperties()
        {
            if (_graphFields.VideoProcAmp == null)
            {
                return VideoProcAmpProperties.Empty;
            }

            VideoProcAmpProperties properties = VideoProcAmpProperties.Empty;

            // The Get calls' return codes are not checked, so properties the device does not
            // support are stored as whatever Get wrote.
            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Brightness,
                out properties.Brightness,
                out properties.BrightnessAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Contrast,
                out properties.Contrast,
                out properties.ContrastAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Hue,
                out properties.Hue,
                out properties.HueAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Saturation,
                out properties.Saturation,
                out properties.SaturationAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Sharpness,
                out properties.Sharpness,
                out properties.SharpnessAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Gamma,
                out properties.Gamma,
                out properties.GammaAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.ColorEnable,
                out properties.ColorEnable,
                out properties.ColorEnableAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.WhiteBalance,
                out properties.WhiteBalance,
                out properties.WhiteBalanceAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.BacklightCompensation,
                out properties.BacklightCompensation,
                out properties.BacklightCompensationAuto
            );

            GetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Gain,
                out properties.Gain,
                out properties.GainAuto
            );

            return properties;
        }

        private void GetVideoProcAmpProperty(VideoProcAmpProperty property, out int value, out bool auto)
        {
            VideoProcAmpFlags flags;

            _graphFields.VideoProcAmp.Get
            (
                property,
                out value,
                out flags
            );

            // Auto is true only when the flags equal Auto exactly; any other value, including Auto
            // combined with another flag, is recorded as manual.
            auto = (flags == VideoProcAmpFlags.Auto);
        }

        /// <summary>
        /// Writes back all ten properties; each Set result is ignored, so a property the device
        /// rejects keeps its current value while the rest are still applied.
        /// </summary>
        private void SetVideoProcAmpProperties(VideoProcAmpProperties properties)
        {
            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Brightness,
                properties.Brightness,
                properties.BrightnessAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Contrast,
                properties.Contrast,
                properties.ContrastAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Hue,
                properties.Hue,
                properties.HueAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Saturation,
                properties.Saturation,
                properties.SaturationAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Sharpness,
                properties.Sharpness,
                properties.SharpnessAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Gamma,
                properties.Gamma,
                properties.GammaAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.ColorEnable,
                properties.ColorEnable,
                properties.ColorEnableAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.WhiteBalance,
                properties.WhiteBalance,
                properties.WhiteBalanceAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.BacklightCompensation,
                properties.BacklightCompensation,
                properties.BacklightCompensationAuto
            );

            SetVideoProcAmpProperty
            (
                VideoProcAmpProperty.Gain,
                properties.Gain,
                properties.GainAuto
            );
        }

        /// <summary>
        /// Turns the recorded bool back into the Auto or Manual flag that the matching Get call
        /// reported.
        /// </summary>
        private void SetVideoProcAmpProperty(VideoProcAmpProperty property, int value, bool auto)
        {
            _graphFields.VideoProcAmp.Set
            (
                property,
                value,
                auto ? VideoProcAmpFlags.Auto : VideoProcAmpFlags.Manual
            );
        }

        /// <summary>
        /// Depth-first teardown of everything downstream of a filter. For the chain capture to
        /// decompressor to renderer it first recurses into the decompressor, then the renderer,
        /// which has no downstream links; it disconnects and removes the renderer, then disconnects
        /// and removes the decompressor. The starting filter itself is never removed.
        /// </summary>
        private void NukeDownstream(IBaseFilter filter)
        {
            if (filter == null)
            {
                return;
            }

            int hr;

            hr = filter.EnumPins(out IEnumPins pinEnum);
            // Reset starts the enumeration at the filter's first pin.
            pinEnum.Reset();

            // The loop ends once EnumPins or Next returns anything but NoError, which includes
            // reaching the end of the pins.
            while (hr == NoError)
            {
                IPin[] pins = new IPin[1];
                IntPtr pinCount = IntPtr.Zero;

                hr = pinEnum.Next(1, pins, pinCount);

                // The count argument is a null pointer, so a fetched pin is detected by checking
                // the array slot instead of pinCount.
                if (hr == NoError && pins[0] != null)
                {
                    pins[0].ConnectedTo(out IPin connectToPin);

                    if (connectToPin != null)
                    {
                        hr = connectToPin.QueryPinInfo(out PinInfo pinInfo);

                        if (hr == NoError)
                        {
                            // Only links whose far end is an input pin are followed, so upstream
                            // connections are skipped and the recursion always moves away from the
                            // starting filter.
                            if (pinInfo.dir == PinDirection.Input)
                            {
                                // Recursing first clears the deepest filters before the current
                                // link is broken.
                                NukeDownstream(pinInfo.filter);
                                _graphFields.FilterGraph.Disconnect(connectToPin);
                                _graphFields.FilterGraph.Disconnect(pins[0]);

                                // The downstream filter is removed once both ends of its link have
                                // been disconnected.
                                _graphFields.FilterGraph.RemoveFilter(pinInfo.filter);
                            }

                            // QueryPinInfo returns a referenced filter, which is released here
                            // whether or not it was removed.
                            SafeRelease(pinInfo.filter);
                        }

                        SafeRelease(connectToPin);
                    }

                    SafeRelease(pins[0]);
                }
            }

            SafeRelease(pinEnum);
        }

        /// <summary>
        /// Places the renderer's window in the client area while keeping the video's aspect ratio;
        /// with VideoSize empty a 640x480 frame is assumed.
        /// </summary>
        private void ResizeVideoWindow(IVideoWindow videoWindow)
        {
            Rectangle videoRectangle = Rectangle.Empty;
            
            System.Drawing.Size size = VideoSize;

            if (size == System.Drawing.Size.Empty)
            {
                size = new System.Drawing.Size(640, 480);
            }

            // Video that fits and may not be enlarged is centered at its own size. Example: a
            // 1000x1000 client with 640x480 video gives a 640x480 rectangle at (180, 260).
            if (!AllowVideoUpSizing && this.ClientRectangle.Width >= size.Width && this.ClientRectangle.Height >= size.Height)
            {
                videoRectangle.Width = size.Width;
                videoRectangle.Height = size.Height;
                videoRectangle.X = (this.ClientRectangle.Width - videoRectangle.Width) / 2;
                videoRectangle.Y = (this.ClientRectangle.Height - videoRectangle.Height) / 2;
            }
            else
            {
                // Otherwise the smaller ratio scales the video to fit. Example: an 800x450 client
                // with 640x480 video gives ratios 1.25 and 0.9375, so the rectangle is 600x450.
                float ratioWidth = (float) this.ClientRectangle.Width / size.Width;
                float ratioHeight = (float) this.ClientRectangle.Height / size.Height;

                float ratio = Math.Min(ratioWidth, ratioHeight);

                videoRectangle.Width = (int) (size.Width * ratio);
                videoRectangle.Height = (int) (size.Height * ratio);

                // The side with the smaller ratio fills the client and the other is centered: in
                // the 800x450 example the width ratio is larger, so X = (800 - 600) / 2 = 100 and
                // Y = 0.
                if (ratioWidth < ratioHeight)
                {
                    videoRectangle.X = 0;
                    videoRectangle.Y = (this.ClientRectangle.Height - videoRectangle.Height) / 2;
                }
                else
                {
                    videoRectangle.X = (this.ClientRectangle.Width - videoRectangle.Width) / 2;
                    videoRectangle.Y = 0;
                }
            }

            videoWindow.SetWindowPosition(videoRectangle.X, videoRectangle.Y, videoRectangle.Width, videoRectangle.Height);
        }

        private void OnGraphStateChanged(DsGraphState graphState)
        {
            // The state is stored before the event fires so handlers read the new value.
            GraphState = graphState;
            GraphStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnStillFrameCaptured(Image stillImage)
        {
            StillFrameCaptured?.Invoke(this, stillImage);
        }

        private void OnError(Exception ex)
        {
            Error?.Invoke(this, ex);
        }

        /// <summary>
        /// Disposes only non-null objects, so cleanup can run on members that were never created.
        /// </summary>
        private void SafeDispose(IDisposable o)
        {
            if (o != null)
            {
                o.Dispose();
            }
        }

        /// <summary>
        /// ReleaseComObject drops one reference held by the runtime wrapper; null values and
        /// objects that are not COM objects are skipped.
        /// </summary>
        private void SafeRelease(object o)
        {
            if (o != null && Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DirectShowControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Name = "DirectShowControl";
            this.Resize += new System.EventHandler(this.DirectShowControl_Resize);
            this.ResumeLayout(false);
        }

        #endregion

        #region Nested type: GraphFields

        /// <summary>
        /// Every COM object the control holds. FilterGraph, CaptureGraphBuilder,
        /// VideoCaptureFilter, the configuration interfaces and ROTEntry live as long as the device
        /// and are released by FreeCaptureFilters; the renderer-side filters, still pin, grabber
        /// and null renderer belong to one built graph and are released by FreeGraph.
        /// </summary>
        private struct GraphFields
        {
            public IFilterGraph2 FilterGraph;
            public ICaptureGraphBuilder2 CaptureGraphBuilder;

            /// <summary>
            /// Created from the device moniker; InitializeGraph builds on it and NukeDownstream
            /// starts its teardown from it.
            /// </summary>
            public IBaseFilter VideoCaptureFilter;
            public IAMVideoProcAmp VideoProcAmp;

            public IAMCrossbar Crossbar;

            public IAMVideoCompression VideoCompression;

            public IAMStreamConfig CaptureStreamConfig;
            public IAMStreamConfig PreviewStreamConfig;

            /// <summary>
            /// Added by InitializeGraph and removed again by FreeGraph.
            /// </summary>
            public IBaseFilter AVIDecompressor;
            public IBaseFilter ColorSpaceConverter;
            public IBaseFilter VideoRenderer;

            public IBaseFilter SmartTee;
            /// <summary>
            /// Set only when the device has a still pin; InitiateStillCapture uses it to choose the
            /// triggered path.
            /// </summary>
            public IPin VideoStillPin;
            public ISampleGrabber SampleGrabber;
            public IBaseFilter NullRenderer;

            public DsROTEntry ROTEntry;
        }

        #endregion

        #region Nested type: SampleGrabberCB

        /// <summary>
        /// Receives frames from the still-pin sample grabber on a DirectShow streaming thread and
        /// hands each one to the owning control as an ImageSharp image.
        /// </summary>
        private class SampleGrabberCB : ISampleGrabberCB
        {
            private readonly VideoCaptureControl _owner;

            public SampleGrabberCB(VideoCaptureControl owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Written by InitializeGraph from the negotiated still format; the getters are private
            /// because only BufferCB reads them.
            /// </summary>
            public int SampleWidth { private get; set; }
            public int SampleHeight { private get; set; }
            public int SampleStride { private get; set; }

            #region ISampleGrabberCB Members

            /// <summary>
            /// Copies the frame into memory this method owns, wraps it in a 24-bit bitmap using the
            /// stored width, height and stride, converts it to an ImageSharp image, turns it
            /// upright and posts it to the control. It always returns 0, including when there is no
            /// owner.
            /// </summary>
            public int BufferCB(double sampleTime, IntPtr buffer, int bufferLen)
            {
                if (_owner == null)
                {
                    return 0;
                }

                IntPtr hMem = Marshal.AllocHGlobal(bufferLen);

                try
                {
                    Kernel32.MoveMemory(hMem, buffer, bufferLen);

                    // The Bitmap uses hMem as its pixel buffer without copying it, so it must be
                    // disposed before FreeHGlobal runs, which the using block inside the try
                    // guarantees.
                    using (Bitmap bitmap = new Bitmap(SampleWidth, SampleHeight, SampleStride,
                                                      PixelFormat.Format24bppRgb, hMem))
                    {
                        Image image;
                        using (var ms = new System.IO.MemoryStream())
                        {
                            // Round-tripping through an in-memory BMP gives the ImageSharp image
                            // its own pixel memory, independent of hMem once Load returns.
                            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                            ms.Position = 0;
                            image = SixLabors.ImageSharp.Image.Load(ms);
                        }
                        // Uncompressed RGB samples store their rows bottom-up, so the image is
                        // flipped vertically to come out upright.
                        image.Mutate(x => x.Flip(SixLabors.ImageSharp.Processing.FlipMode.Vertical));
                        // BeginInvoke queues OnStillFrameCaptured on the control's thread and
                        // returns at once, so the streaming thread is never blocked by event
                        // handlers.
                        _owner.BeginInvoke(new Action<SixLabors.ImageSharp.Image>(_owner.OnStillFrameCaptured), image);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(hMem);
                }

                return 0;
            }

            /// <summary>
            /// Not chosen by the SetCallback call in InitializeGraph; if it were called, it would
            /// only release the sample.
            /// </summary>
            public int SampleCB(double sampleTime, IMediaSample sample)
            {
                Marshal.ReleaseComObject(sample);
                return 0;
            }

            #endregion
        }

        #endregion
    }
}
