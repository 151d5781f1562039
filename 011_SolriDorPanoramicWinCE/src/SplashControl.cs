/*
 * Lays out a white panel holding a logo, a status label and a progress bar, whose positions and
 * content come from the control's resources. It has no logic of its own; host code updates it
 * through the two public fields.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace SolriDor.Panoramic.WinCE
{
public class SplashControl : UserControl
{
    private System.ComponentModel.IContainer components;

    public SplashControl()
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashControl));
        this.lblStatus = new System.Windows.Forms.Label();
        this.progressSplash = new System.Windows.Forms.ProgressBar();
        this.pbLogo = new System.Windows.Forms.PictureBox();
        this.SuspendLayout();
        // 
        // lblStatus
        // 
        this.lblStatus.BackColor = System.Drawing.Color.White;
        resources.ApplyResources(this.lblStatus, "lblStatus");
        this.lblStatus.Name = "lblStatus";
        // 
        // progressSplash
        // 
        resources.ApplyResources(this.progressSplash, "progressSplash");
        this.progressSplash.Maximum = 10;
        this.progressSplash.Name = "progressSplash";
        // 
        // pbLogo
        // 
        resources.ApplyResources(this.pbLogo, "pbLogo");
        this.pbLogo.Name = "pbLogo";
        // 
        // SplashControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.Color.White;
        this.Controls.Add(this.lblStatus);
        this.Controls.Add(this.progressSplash);
        this.Controls.Add(this.pbLogo);
        this.ForeColor = System.Drawing.Color.Coral;
        this.Name = "SplashControl";
        resources.ApplyResources(this, "$this");
        this.ResumeLayout(false);

    }

    #endregion

    public System.Windows.Forms.Label lblStatus;
    /// <summary>
    /// Maximum is 10, so Value must stay between 0 and 10.
    /// </summary>
    public System.Windows.Forms.ProgressBar progressSplash;
    private PictureBox pbLogo;
}
}
