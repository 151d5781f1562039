/*
 * A user control that runs the patient entry service procedure by exchanging messages over the
 * Service channel. StartProcedure asks the state machine to begin the main procedure, the left and
 * right buttons request a side step, and the Finish button ends any running procedure, notifies
 * the control module and resets the screen. Replies arrive in OnStmServiceMessage, which records
 * the reported procedure and shows or hides the task panel and the success and failure images.
 * OnServiceMessage lets another screen force the same reset through FinishProcedure. The code
 * treats a CurrentProcedure of zero as idle.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using SolriDor.ProductPAN;

#endregion

#pragma warning disable 1591

namespace SolriDor.Panoramic.WinCE
{
   /// <summary>
   ///     Service screen for the patient entry procedure.
   /// </summary>
   public class srvc_PatientEntry : UserControl, IServiceScreen
   {
      #region Private Data

      private IContainer components;

      #endregion

      #region Construction

      /// <summary>
      ///     Constructor, Designer
      /// </summary>
      public srvc_PatientEntry()
      {
         //
         // Required for Windows.Forms Class Composition Designer support
         //
         InitializeComponent();

         // Start from a known status
         CurrentProcedure = 0;
         CurrentSubProcedure = 0;
         // InitializeComponent must already have run, because SetProcedureSelection touches
         // pnlTasks and both picture boxes.
         SetProcedureSelection(CurrentProcedure);
      }


      /// <summary>
      ///     Constructor
      /// </summary>
      /// <param name="parent"></param>
      /// <param name="style"></param>
      public srvc_PatientEntry(Control parent, DockStyle style) : this()
      {
         // Parent and Dock are set after this(), so the designer layout is already built when the
         // control joins its parent.
         Parent = parent;
         Dock = style;
      }

      #endregion
	  
		private PanButton panbuttonFinish;
		private PanButton panbtnPatientLeft;
		private PanButton panbtnPatientRight;
        private Panel pnlTasks;
        private PictureBox pbSuccess;
        private PictureBox pbFailure;
        /// <summary>
        /// Set when a side step is reported and passed to SetTaskSelection, which does not read it.
        /// </summary>
        private ServiceTask CurrentTask;
        /// <summary>
        /// None is 0, and the two side settings take the implicit values 1 and 2.
        /// </summary>
        public enum ServiceTask
        {
            None = 0x00,
            SetSystemRightSided,
            SetSystemLeftSided
        }
        /// <summary>
        /// The main procedure last reported by the state machine; a nonzero value makes the Finish
        /// button send ProcedureEnd for it.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// Records which side step the state machine last reported.
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;
		
		// Setting Selection For Procedure
		private void SetProcedureSelection(MaintenanceProcedure procedure)
		{
            // Only PatientEntry shows the task panel and clears both notices; any other value
            // hides the panel and leaves the images as they are, so a failure notice stays up
            // after a reset.
            switch (procedure)
            {
                      case MaintenanceProcedure.PatientEntry:
                    pbSuccess.Visible = false;
                    pbFailure.Visible = false;
                    pnlTasks.Visible = true;
                    break;
                default:
                    pnlTasks.Visible = false;
                    break;
            }
            this.Update();
		}
        // Setting Selection For Task
        private void SetTaskSelection(ServiceTask task)
        {
            // The task is not consulted: any reported side step hides pnlTasks, taking both side
            // buttons off screen until SetProcedureSelection shows it again.
            pnlTasks.Visible = false;
            this.Update();
        }
		
		//
		// Start Procedure
		//
		public void StartProcedure()
		{
			// Notify Parent to switch to this procedure
            ServiceMessageArgs args = new ServiceMessageArgs();
            // CurrentProcedure is not changed here; it changes only when the state machine answers
            // with ProcedureStartStop for PatientEntry.
            args.Procedure = ServiceProcedure.PatientEntry;            
			args.Command = ServiceCommand.SignalToStm;
			args.StmProcedure = MaintenanceProcedure.PatientEntry;
			args.UserAction = StmUserAction.Procedure;
			Service.FireServiceMessage(this, args);            
		}
		
		//
		// Finish Procedure
		//
		private void FinishProcedure()
		{
		    // Start from a known status
		    CurrentProcedure = 0;
		    // The screen is reset before the parent is told, so it is already idle when the parent
		    // reacts.
		    SetProcedureSelection(CurrentProcedure);
			
			// Notify Parent
			ServiceMessageArgs args = new ServiceMessageArgs();
			args.Command = ServiceCommand.FinishProcedure;
			args.Procedure = ServiceProcedure.PatientEntry;
			Service.FireServiceMessage(this, args);			
		}
				
		//
		// Set patient entry to right sided
		//
		private void panbtnPatientRight_Click(object sender, System.EventArgs e)
		{
			// No local state changes here; the screen updates only when the state machine reports
			// RightHighPatientEntry back through OnStmServiceMessage.
			ServiceMessageArgs args = new ServiceMessageArgs();
			args.Command = ServiceCommand.SignalToStm;
            args.Procedure = ServiceProcedure.PatientEntry;
			args.StmProcedure = MaintenanceProcedure.RightHighPatientEntry;			
			args.UserAction = StmUserAction.ProcedureStep;
			Service.FireServiceMessage(this, args);			      			      
		}

		//
		// Set patient entry to left sided 
		//
		private void panbtnPatientLeft_Click(object sender, System.EventArgs e)
		{
			// Same pattern as the right button, with LeftHighPatientEntry as the requested step.
			ServiceMessageArgs args = new ServiceMessageArgs();
			args.Command = ServiceCommand.SignalToStm;
            args.Procedure = ServiceProcedure.PatientEntry;
			args.StmProcedure = MaintenanceProcedure.LeftHighPatientEntry;
			args.UserAction = StmUserAction.ProcedureStep;
			Service.FireServiceMessage(this, args);			      			      
		}
		
		//
		// Finish button
		//
		private void panbuttonFinish_Click(object sender, System.EventArgs e)
		{
			// Stop Current Procedure if any
			if (CurrentProcedure != 0)
			{
				// ProcedureEnd is sent only while a main procedure is recorded, naming that
				// procedure.
				ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.PatientEntry;               
				args.Command = ServiceCommand.SignalToStm;
				args.StmProcedure = CurrentProcedure;
				args.UserAction = StmUserAction.ProcedureEnd;
				Service.FireServiceMessage(this, args);				
			}
			
            // Concatenating the enum uses its name, so the text becomes, for example,
            // "ServiceFinishProcedure=PatientEntry".
            SolriDor.Panoramic.ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.PatientEntry);

			// FinishProcedure then zeroes CurrentProcedure and fires FinishProcedure to the
			// parent.
			FinishProcedure();
		}
		
		//
		// From Service Main Screen
		//	
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                // --------------- Procedure StartStop --------------
                case MaintenanceMessageCode.ProcedureStartStop:
               
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                            // ------------ Main Procedure -------------
                        case MaintenanceProcedure.PatientEntry:
                            // Only the main procedure updates CurrentProcedure; side steps go to
                            // CurrentSubProcedure and leave the main value in place.
                            CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            SetProcedureSelection(CurrentProcedure);
                            break;
                        case MaintenanceProcedure.RightHighPatientEntry:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.SetSystemRightSided;
                            SetTaskSelection(CurrentTask);
                            break;
                        case MaintenanceProcedure.LeftHighPatientEntry:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.SetSystemLeftSided;
                            SetTaskSelection(CurrentTask);
                            break;     
                        default:
                            break;
                    }
                    break;
                // --------------- Procedure Failure --------------
                case MaintenanceMessageCode.ProcedureFailure:
                    // Display 'Failure' Notice
                    this.pbFailure.Visible = true;
                    // A failure hides the tasks but keeps CurrentProcedure, so a later Finish
                    // still sends ProcedureEnd.
                    this.pnlTasks.Visible = false;
                    break;
                // --------------- Procedure Error --------------
                case MaintenanceMessageCode.ProcedureError:
                    // Errors act only while a procedure is recorded; resetting to zero sends
                    // SetProcedureSelection to its default branch, which hides the panel while the
                    // failure image stays visible.
                    if (CurrentProcedure != 0)
                    {
                        // Display 'Failure' Notice
                        this.pbFailure.Visible = true;
                        // Yes, stop current procedure
                        CurrentProcedure = 0;
                        // Reset Selection
                        SetProcedureSelection(CurrentProcedure);
                    }
                    break;
                // --------------- Procedure Ended --------------                            
                case MaintenanceMessageCode.ProcedureEnded:
                    // Display 'Success' Notice
                    this.pbSuccess.Visible = true;
                    // The success image is shown without changing any recorded procedure.
                    break;
                // --------------- Procedure Ready --------------                
                case MaintenanceMessageCode.ProcedureReady:
                    break;
                default:
                    break;
            }
        }

		//
		// From Service Auxiliary Screen
		//
		public void OnServiceMessage(object sender, ServiceMessageArgs args)
		{
			// Only FinishProcedure is handled; unlike the Finish button, this path sends no
			// ProcedureEnd to the state machine.
			switch (args.Command)
			{
				case ServiceCommand.FinishProcedure:
					FinishProcedure();
					break;
				default:
					break;
			}
		}

      #region Component Designer generated code

      /// <summary>
      ///     Required method for Designer support - do not modify
      ///     the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(srvc_PatientEntry));
			this.pnlTasks = new System.Windows.Forms.Panel();
			this.panbtnPatientLeft = new SolriDor.Panoramic.WinCE.PanButton();
			this.panbtnPatientRight = new SolriDor.Panoramic.WinCE.PanButton();
			this.pbSuccess = new System.Windows.Forms.PictureBox();
			this.panbuttonFinish = new SolriDor.Panoramic.WinCE.PanButton();
			this.pbFailure = new System.Windows.Forms.PictureBox();
			this.pnlTasks.SuspendLayout();
			this.SuspendLayout();
			//
			// pnlTasks
			//
			this.pnlTasks.BackColor = System.Drawing.Color.Black;
			this.pnlTasks.Controls.Add(this.panbtnPatientLeft);
			this.pnlTasks.Controls.Add(this.panbtnPatientRight);
			resources.ApplyResources(this.pnlTasks, "pnlTasks");
			this.pnlTasks.Name = "pnlTasks";
			//
			// panbtnPatientLeft
			//
			this.panbtnPatientLeft.Image = ((System.Drawing.Image)(resources.GetObject("panbtnPatientLeft.Image")));
			this.panbtnPatientLeft.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbtnPatientLeft.ImagePressed")));
			resources.ApplyResources(this.panbtnPatientLeft, "panbtnPatientLeft");
			this.panbtnPatientLeft.Name = "panbtnPatientLeft";
			this.panbtnPatientLeft.Selected = true;
			this.panbtnPatientLeft.Click += new System.EventHandler(this.panbtnPatientLeft_Click);
			//
			// panbtnPatientRight
			//
			this.panbtnPatientRight.Image = ((System.Drawing.Image)(resources.GetObject("panbtnPatientRight.Image")));
			this.panbtnPatientRight.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbtnPatientRight.ImagePressed")));
			resources.ApplyResources(this.panbtnPatientRight, "panbtnPatientRight");
			this.panbtnPatientRight.Name = "panbtnPatientRight";
			this.panbtnPatientRight.Selected = true;
			this.panbtnPatientRight.Click += new System.EventHandler(this.panbtnPatientRight_Click);
			//
			// pbSuccess
			//
			resources.ApplyResources(this.pbSuccess, "pbSuccess");
			this.pbSuccess.Name = "pbSuccess";
			//
			// panbuttonFinish
			//
			this.panbuttonFinish.BackColor = System.Drawing.Color.Black;
			this.panbuttonFinish.EnableSound = true;
			resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
			this.panbuttonFinish.ForeColor = System.Drawing.Color.White;
			this.panbuttonFinish.Name = "panbuttonFinish";
			this.panbuttonFinish.Selected = true;
			this.panbuttonFinish.TextShadow = true;
			this.panbuttonFinish.Click += new System.EventHandler(this.panbuttonFinish_Click);
			//
			// pbFailure
			//
			resources.ApplyResources(this.pbFailure, "pbFailure");
			this.pbFailure.Name = "pbFailure";
			//
			// srvc_PatientEntry
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Black;
			this.Controls.Add(this.pnlTasks);
			this.Controls.Add(this.panbuttonFinish);
			this.Controls.Add(this.pbFailure);
			this.Controls.Add(this.pbSuccess);
			this.Name = "srvc_PatientEntry";
			resources.ApplyResources(this, "$this");
			this.pnlTasks.ResumeLayout(false);
			this.ResumeLayout(false);

      }

      #endregion
   }
}
