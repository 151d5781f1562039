/*
 * Carries one control-module message to ModuleMessageType handlers: a command, device and
 * maintenance parameters, a name/value pair and preview image data. SetEmpty resets every field to
 * its blank value and marks the object empty, so one instance can be reused.
 */
#region Using directives

using System;
using System.Drawing;

using SolriDor.Filters;
using SolriDor.ProductPAN;

#endregion

namespace SolriDor.Panoramic.ControlModuleManager
{
  /// <summary>
  /// the delegate to handle the module message event.
  /// </summary>
  public delegate void ModuleMessageType(object sender, ModuleMessageArgs args);

  public class ModuleMessageArgs : EventAgrsLink<ModuleMessageArgs>
  {
    public StmCommandToControlModule CurrentCommand { get; set; }

    public StmDeviceParameters CurrentParameters;
    public StmDeviceMaintenanceParameters CurrentMaintenanceParameters;

    public String ParamName { get; set; }
    public String ParamValue { get; set; }

    public Bitmap PreviewImage { get; set; }

    public Int32 PreviewWidth { get; set; }
    public Int32 PreviewHeight { get; set; }
    public PFImage PreviewPFImage { get; set; }

    public ModuleMessageArgs() { }

    public override void SetEmpty() 
    {
      this.CurrentCommand = StmCommandToControlModule.nothing;

      this.CurrentParameters.Reset();
      this.CurrentMaintenanceParameters.Reset();

      this.ParamName = String.Empty;
      this.ParamValue = String.Empty;

      this.PreviewWidth = 0;
      this.PreviewHeight = 0;

      // SetEmpty disposes PreviewImage, so a handler that keeps the bitmap after a reset must copy
      // it first; PreviewPFImage is only dropped, not disposed.
      if (this.PreviewImage != null) { this.PreviewImage.Dispose(); this.PreviewImage = null; }
      this.PreviewPFImage = null;

      this.IsEmpty = true;
    }
  }
}
