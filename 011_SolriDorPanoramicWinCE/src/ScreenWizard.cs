using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
/// <summary>
/// Black wizard screen whose layout and close button come from resources.
/// </summary>
public class ScreenWizard : UserControl
{
    private System.ComponentModel.IContainer components;

    public ScreenWizard()
    {
        InitializeComponent();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Control Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenWizard));
        this.btnClose = new SolriDor.Panoramic.WinCE.PanButton();
        this.SuspendLayout();
        // 
        // btnClose
        // 
        resources.ApplyResources(this.btnClose, "btnClose");
        this.btnClose.Name = "btnClose";
        this.btnClose.Selected = true;
        // 
        // ScreenWizard
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.Color.Black;
        this.Name = "ScreenWizard";
        resources.ApplyResources(this, "$this");
        this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// Public so the host can attach a Click handler; the button is selected, so it raises Click.
    /// </summary>
    public PanButton btnClose;
}
}
