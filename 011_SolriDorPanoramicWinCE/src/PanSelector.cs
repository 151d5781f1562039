/*
 * Shows a clickable picture of the panoramic unit and tracks which of its parts is selected. Each
 * part has an unselected and a selected picture box stacked at the same spot, and only the
 * unselected ones have mouse-down handlers. Each handler passes its part to SelectComponent, which
 * records the choice, restacks the images to highlight that part, and can raise SelectionChanged.
 */
namespace SolriDor.Panoramic.WinCE
{
    using System;
    using System.Windows.Forms;


    public partial class PanSelector : UserControl
    {
        #region Constructors

        public PanSelector()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void SelectComponent(PanSelector.Component component, object sender, MouseEventArgs e, bool updatevalues)
        {
            // Set before the event fires, so SelectionChanged handlers that read SelectedComponent
            // see the new value.
            this.SelectedComponent = component;

            // Raising every unselected image first clears any earlier highlight, and the switch
            // then lifts only the chosen part's selected image above them.
            panOverhead_Unselected.BringToFront();
            panSensor_UnSelected.BringToFront();
            panTubeHead_UnSelected.BringToFront();
            panControlModule_UnSelected.BringToFront();
            panPatientTable_UnSelected.BringToFront();
            panColumn_Unselected.BringToFront();

            // Values with no case here, such as None, Workstation or Ceph_Sensor, leave every part
            // unselected. A highlighted part's selected image covers the unselected one that has
            // the handler, so clicking that part again does not call SelectComponent.
            switch (component)
            {
                case Component.Pan_Sensor:
                    {
                        panSensor_Selected.BringToFront();   
                        break;
                    }
                case Component.RTC:
                    {
                        panOverhead_Selected.BringToFront();
                        break;
                    }
                case Component.TubeHead:
                    {
                        panTubeHead_Selected.BringToFront();                                            
                        break;
                    }
                case Component.Control_Panel:
                    {
                        panControlModule_Selected.BringToFront();                                              
                        break;
                    }
                case Component.PatientTable:
                    {
                        panPatientTable_Selected.BringToFront();
                        break;
                    }
                case Component.Column:
                    {
                        panColumn_Selected.BringToFront();
                        break;
                    }
            }

            // With false, only the picture and SelectedComponent change, so callers can set the
            // selection without notifying listeners.
            if (updatevalues == true)
            {
                // The clicked picture box and its mouse arguments are passed on as the event's
                // sender and arguments, instead of this control.
                if (SelectionChanged != null)
                    SelectionChanged(sender, (EventArgs)e);
            }        
        }

        private void panOverhead_Unselected_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.RTC, sender, e, true);
        }

        private void panSensor_UnSelected_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.Pan_Sensor, sender, e, true);
        }

        private void panTubeHead_UnSelected_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.TubeHead, sender, e, true);
        }

        private void pbPanoramic_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.None, sender, e, true);
        }

        private void panControlModule_UnSelected_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.Control_Panel, sender, e, true);
        }

        private void panPatientTable_UnSelected_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.PatientTable, sender, e, true);
        }

        private void panColumn_Unselected_MouseDown(object sender, MouseEventArgs e)
        {
            SelectComponent(PanSelector.Component.Column, sender, e, true);
        }
        #endregion
    }
}
