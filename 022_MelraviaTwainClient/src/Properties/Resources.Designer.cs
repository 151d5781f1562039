// The strongly typed access to Resources.resx (the button images PTwain loads), in the form that
// Visual Studio's ResXFileCodeGenerator writes, one line for each image.
using System.Drawing;

namespace Melravia.TwainClient.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Melravia.TwainClient.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static Bitmap Get(string name) {
            return ((Bitmap)(ResourceManager.GetObject(name, Culture)));
        }

        internal static Bitmap Acquire1 { get { return Get("Acquire1"); } }
        internal static Bitmap AcquireSeq1 { get { return Get("AcquireSeq1"); } }
        internal static Bitmap AcquireSeq_Hoover { get { return Get("AcquireSeq_Hoover"); } }
        internal static Bitmap AcquireSeq_Inactive { get { return Get("AcquireSeq_Inactive"); } }
        internal static Bitmap AcquireSeq_Selected { get { return Get("AcquireSeq_Selected"); } }
        internal static Bitmap Acquire_Hoover { get { return Get("Acquire_Hoover"); } }
        internal static Bitmap Acquire_Inactive { get { return Get("Acquire_Inactive"); } }
        internal static Bitmap Acquire_Selected { get { return Get("Acquire_Selected"); } }
        internal static Bitmap Config1 { get { return Get("Config1"); } }
        internal static Bitmap Config1_Hoover { get { return Get("Config1_Hoover"); } }
        internal static Bitmap Config1_Inactive { get { return Get("Config1_Inactive"); } }
        internal static Bitmap Config1_Selected { get { return Get("Config1_Selected"); } }
        internal static Bitmap Device_Manager { get { return Get("Device_Manager"); } }
        internal static Bitmap Device_Manager_Hoover { get { return Get("Device_Manager_Hoover"); } }
        internal static Bitmap Device_Manager_Inactive { get { return Get("Device_Manager_Inactive"); } }
        internal static Bitmap Device_Manager_Selected { get { return Get("Device_Manager_Selected"); } }
        internal static Bitmap Discard1 { get { return Get("Discard1"); } }
        internal static Bitmap Discard1_Hoover { get { return Get("Discard1_Hoover"); } }
        internal static Bitmap Discard1_Inactive { get { return Get("Discard1_Inactive"); } }
        internal static Bitmap Discard1_Selected { get { return Get("Discard1_Selected"); } }
        internal static Bitmap DiscardAll1 { get { return Get("DiscardAll1"); } }
        internal static Bitmap DiscardAll1_Hoover { get { return Get("DiscardAll1_Hoover"); } }
        internal static Bitmap DiscardAll1_Inactive { get { return Get("DiscardAll1_Inactive"); } }
        internal static Bitmap DiscardAll1_Selected { get { return Get("DiscardAll1_Selected"); } }
        internal static Bitmap Exit { get { return Get("Exit"); } }
        internal static Bitmap Exit_Hoover { get { return Get("Exit_Hoover"); } }
        internal static Bitmap Exit_Inactive { get { return Get("Exit_Inactive"); } }
        internal static Bitmap Exit_Selected { get { return Get("Exit_Selected"); } }
        internal static Bitmap FlipH { get { return Get("FlipH"); } }
        internal static Bitmap FlipH_Hoover { get { return Get("FlipH_Hoover"); } }
        internal static Bitmap FlipH_Inactive { get { return Get("FlipH_Inactive"); } }
        internal static Bitmap FlipH_Selected { get { return Get("FlipH_Selected"); } }
        internal static Bitmap FlipV { get { return Get("FlipV"); } }
        internal static Bitmap FlipV_Hoover { get { return Get("FlipV_Hoover"); } }
        internal static Bitmap FlipV_Inactive { get { return Get("FlipV_Inactive"); } }
        internal static Bitmap FlipV_Selected { get { return Get("FlipV_Selected"); } }
        internal static Bitmap HistStretch { get { return Get("HistStretch"); } }
        internal static Bitmap HistStretch_Hoover { get { return Get("HistStretch_Hoover"); } }
        internal static Bitmap HistStretch_Inactive { get { return Get("HistStretch_Inactive"); } }
        internal static Bitmap HistStretch_Selected { get { return Get("HistStretch_Selected"); } }
        internal static Bitmap Invert { get { return Get("Invert"); } }
        internal static Bitmap Invert_Hoover { get { return Get("Invert_Hoover"); } }
        internal static Bitmap Invert_Inactive { get { return Get("Invert_Inactive"); } }
        internal static Bitmap Invert_Selected { get { return Get("Invert_Selected"); } }
        internal static Bitmap Label { get { return Get("Label"); } }
        internal static Bitmap Led_Green1 { get { return Get("Led_Green1"); } }
        internal static Bitmap Led_Red { get { return Get("Led_Red"); } }
        internal static Bitmap LeftArrow { get { return Get("LeftArrow"); } }
        internal static Bitmap LeftArrow_Hoover { get { return Get("LeftArrow_Hoover"); } }
        internal static Bitmap LeftArrow_Inactive { get { return Get("LeftArrow_Inactive"); } }
        internal static Bitmap LeftArrow_Selected { get { return Get("LeftArrow_Selected"); } }
        internal static Bitmap Notepad1 { get { return Get("Notepad1"); } }
        internal static Bitmap Notepad1_hoover { get { return Get("Notepad1_hoover"); } }
        internal static Bitmap Notepad1_inactive { get { return Get("Notepad1_inactive"); } }
        internal static Bitmap Notepad1_selected { get { return Get("Notepad1_selected"); } }
        internal static Bitmap RightArrow { get { return Get("RightArrow"); } }
        internal static Bitmap RightArrow_Hoover { get { return Get("RightArrow_Hoover"); } }
        internal static Bitmap RightArrow_Inactive { get { return Get("RightArrow_Inactive"); } }
        internal static Bitmap RightArrow_Selected { get { return Get("RightArrow_Selected"); } }
        internal static Bitmap Rotate1 { get { return Get("Rotate1"); } }
        internal static Bitmap Rotate_Hoover { get { return Get("Rotate_Hoover"); } }
        internal static Bitmap Rotate_Inactive { get { return Get("Rotate_Inactive"); } }
        internal static Bitmap Rotate_Selected { get { return Get("Rotate_Selected"); } }
        internal static Bitmap SaveImage { get { return Get("SaveImage"); } }
        internal static Bitmap SaveImage_Hoover { get { return Get("SaveImage_Hoover"); } }
        internal static Bitmap SaveImage_Inactive { get { return Get("SaveImage_Inactive"); } }
        internal static Bitmap SaveImage_Selected { get { return Get("SaveImage_Selected"); } }
        internal static Bitmap Stop { get { return Get("Stop"); } }
        internal static Bitmap Stop_Hoover { get { return Get("Stop_Hoover"); } }
        internal static Bitmap Stop_Inactive { get { return Get("Stop_Inactive"); } }
        internal static Bitmap Stop_Selected { get { return Get("Stop_Selected"); } }
        internal static Bitmap Transfer11 { get { return Get("Transfer11"); } }
        internal static Bitmap Transfer1_Hoover { get { return Get("Transfer1_Hoover"); } }
        internal static Bitmap Transfer1_Inactive { get { return Get("Transfer1_Inactive"); } }
        internal static Bitmap Transfer1_Selected { get { return Get("Transfer1_Selected"); } }
        internal static Bitmap TransferAll1 { get { return Get("TransferAll1"); } }
        internal static Bitmap TransferAll1_Hoover { get { return Get("TransferAll1_Hoover"); } }
        internal static Bitmap TransferAll1_Inactive { get { return Get("TransferAll1_Inactive"); } }
        internal static Bitmap TransferAll1_Selected { get { return Get("TransferAll1_Selected"); } }
        internal static Bitmap Undo { get { return Get("Undo"); } }
        internal static Bitmap Undo_Hoover { get { return Get("Undo_Hoover"); } }
        internal static Bitmap Undo_Inactive { get { return Get("Undo_Inactive"); } }
        internal static Bitmap Undo_Selected { get { return Get("Undo_Selected"); } }
        internal static Bitmap X_RaySymbol { get { return Get("X_RaySymbol"); } }
        internal static Bitmap Zoom { get { return Get("Zoom"); } }
        internal static Bitmap Zoom_Hoover { get { return Get("Zoom_Hoover"); } }
        internal static Bitmap Zoom_Inactive { get { return Get("Zoom_Inactive"); } }
        internal static Bitmap Zoom_Selected { get { return Get("Zoom_Selected"); } }
        internal static Bitmap sandstone { get { return Get("sandstone"); } }
    }
}
