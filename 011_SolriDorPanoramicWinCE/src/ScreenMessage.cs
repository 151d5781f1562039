/*
 * Shows the shared message table ProductPAN.Shared.Messages in a grid, newest row first, and trims
 * the last row once more than 100 are held. Choosing a component in the side selector highlights
 * the rows whose Component text matches its name. The close and switcher buttons clear all
 * highlighting and raise MessageCenterClosed, and export appends every row to a text file on the
 * desktop. Every method uses the table's row index as the grid's row index, so the grid must stay
 * bound to that table in its current order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Linq;

namespace SolriDor.Panoramic.WinCE
{
    public partial class ScreenMessage : System.Windows.Forms.UserControl
    {
        #region Constructor

        public ScreenMessage()
        {
            // Creates the child controls, so it must run before the text and images below are
            // assigned to them.
            InitializeComponent();

            // If the translation or any image lookup throws, the exception is swallowed and the
            // designer's text and images stay in place.
            try
            {
                this.lblMessagesTitle.Text = Translator.GetString("UI_BTN_MSGCENTER");

                btnCloseScreen.Image = VTouchCommon.ImageButtonWide;
                btnCloseScreen.ImagePressed = VTouchCommon.ImageButtonWidePressed;
                btnCloseScreen.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;

                panbuttonExport.Image = VTouchCommon.ImageButtonWide;
                panbuttonExport.ImagePressed = VTouchCommon.ImageButtonWidePressed;
                panbuttonExport.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Backing delegate for MessageCenterClosed; it stays null until a handler subscribes.
        /// </summary>
        private EventHandler messageCenterClosed;

        public event EventHandler MessageCenterClosed
        {
            add
            {
                // Lock-free subscribe: read the current delegate, build the combined one, and
                // store it only if the field still holds what was read.
                EventHandler messageCenterClosedHandler = messageCenterClosed;
                EventHandler oldMessageCenterClosedHandler;

                do
                {
                    oldMessageCenterClosedHandler = messageCenterClosedHandler;

                    EventHandler newMessageCenterClosedHandler = (EventHandler)Delegate.Combine(oldMessageCenterClosedHandler, value);
                    // CompareExchange returns the value it found; if another thread changed the
                    // field first, the loop retries with that newer value.
                    messageCenterClosedHandler = System.Threading.Interlocked.CompareExchange(ref messageCenterClosed, newMessageCenterClosedHandler, oldMessageCenterClosedHandler);
                }
                while ((object)messageCenterClosedHandler != oldMessageCenterClosedHandler);
            }
            remove
            {
                EventHandler messageCenterClosedHandler = messageCenterClosed;
                EventHandler oldMessageCenterClosedHandler;

                do
                {
                    oldMessageCenterClosedHandler = messageCenterClosedHandler;

                    // Same retry loop as add, using Delegate.Remove; removing a handler that is
                    // not subscribed leaves the delegate unchanged.
                    EventHandler newMessageCenterClosedHandler = (EventHandler)Delegate.Remove(oldMessageCenterClosedHandler, value);
                    messageCenterClosedHandler = System.Threading.Interlocked.CompareExchange(ref messageCenterClosed, newMessageCenterClosedHandler, oldMessageCenterClosedHandler);
                }
                while ((object)messageCenterClosedHandler != oldMessageCenterClosedHandler);
            }
        }

        #endregion

        #region Dependent Types

        /// <summary>
        /// Contains all components of a Pan.
        /// </summary>
        public enum Component
        {
            /// <summary>
            /// AddMessage stores these names as the row's Component text, and
            /// SelectComponentInTable compares that text against PanSelector.Component names, so
            /// rows match only where the two enums share a name.
            /// </summary>
            None,
            RTC,
            Pan_Sensor,
            Ceph_Sensor,
            Control_Panel,
            Ext_Control_Panel,
            Workstation
        };

        #endregion

        #region Properties

        /// <summary>
        /// Row indices appended by SelectComponentInTable for each row it highlights; 100 is only
        /// the initial capacity.
        /// </summary>
        private List<int> selectedMessages = new List<int>(100);

        public List<int> SelectedMessages
        {
            get { return selectedMessages; }
            set { selectedMessages = value; }
        }

        private Component selectedComponent = Component.Workstation;

        public Component SelectedComponent
        {
            get { return selectedComponent; }
            set { selectedComponent = value; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// If a user selects anywhere on a row in the data grid, then
        /// handle highlighting the correct row.
        /// </summary>
        private void dgMessages_MouseDown(object sender, MouseEventArgs e)
        {
            // Clears every highlight first, so only the row holding the current cell remains
            // selected.
            for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
            {
                this.dgMessages.UnSelect(i);
            }
            this.dgMessages.Select(dgMessages.CurrentCell.RowNumber);
            panSelectorMC.Focus();
        }

        /// <summary>
        /// newly selected component - on click of its button
        /// </summary>
        private void panSelectorMC_SelectionChanged(object sender, EventArgs e)
        {
            // Forwards the selector's component so the matching rows are highlighted.
            this.SelectComponentInTable(this.panSelectorMC.SelectedComponent);
        }

        private void btnCloseScreen_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
                {
                    this.dgMessages.UnSelect(i);
                }
                // With no subscriber the field is null and this call throws; the catch below logs
                // that as an error.
                this.messageCenterClosed(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Unselected Error:", ex);
            }
        }

        private void dgMessages_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void dgMessages_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region Public Methods

        public void ClearMessages()
        {
            // Empties the shared table, then Refresh redraws the grid without rows.
            ProductPAN.Shared.Messages.Clear();
            dgMessages.Refresh();
        }

        /// <summary>
        /// Add a message to the data table.
        /// </summary>
        public void AddMessage(Component component, String description)
        {
            try
            {
                // Clears highlights before inserting, because inserting at index 0 moves every row
                // down one and would leave each highlight on a different message.
                for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
                {
                    this.dgMessages.UnSelect(i);
                }

                // Remove the last row if there are over 100
                if (ProductPAN.Shared.Messages.Rows.Count > 100)
                {
                    // New rows go to index 0, so the last row is the oldest; with 101 rows, row
                    // 100 is deleted before the new one is added.
                    ProductPAN.Shared.Messages.Rows[ProductPAN.Shared.Messages.Rows.Count - 1].Delete();
                }

                // Add to the INDEX 0
                Object[] row = new Object[3]
                    {
                        DateTime.Now.ToShortDateString()+ " "+DateTime.Now.ToShortTimeString(),
                        component.ToString(),
                        description
                    };
                // The row values follow the table's column order: date and time text, component
                // name, description.
                DataRow dr = ProductPAN.Shared.Messages.NewRow();
                dr.ItemArray = row;
                ProductPAN.Shared.Messages.Rows.InsertAt(dr, 0);

                Graphics g = this.CreateGraphics();
                // dgMessages[0, 2] reads the description cell of the row just inserted at the top,
                // through the grid rather than the table.
                SizeF stringSize = g.MeasureString(this.dgMessages[0, 2].ToString(), this.dgMessages.Font);

            }
            catch (Exception e)
            {
                ModuleLog.ReportError("AddMessage Failure:", e);
            }
        }

        public void SelectComponentInTable(PanSelector.Component component)
        {
            try
            {
                switch (component)
                {
                    // None selects nothing, so every row is unhighlighted.
                    case PanSelector.Component.None:
                        for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
                        {
                            this.dgMessages.UnSelect(i);
                        }
                        break;

                    default:

                        // Each row's Component text (item 1) is compared with the selected name;
                        // matching rows are highlighted and all others are unhighlighted.
                        for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
                        {
                            string compStr = component.ToString();

                            // If the component matches the row's component, highlight it
                            if (ProductPAN.Shared.Messages.Rows[i].ItemArray[1].ToString() == compStr)
                            {
                                this.dgMessages.Select(i);
                                SelectedMessages.Add(i);
                            }
                            else
                            {
                                this.dgMessages.UnSelect(i);
                            }
                        }
                        // Repaints the grid so the new highlighting shows.
                        this.dgMessages.Update();
                        break;

                }
            }
            catch (Exception e)
            {
                ModuleLog.ReportError("SelectComponentInTable() :", e);
            }
        }

        private void panbuttonCenterSwitcher_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
                {
                    this.dgMessages.UnSelect(i);
                }
                // Same behaviour as the close button: clears highlights, then raises
                // MessageCenterClosed, which throws if nobody has subscribed.
                this.messageCenterClosed(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Unselected Error:", ex);
            }

        }

        private void panbuttonExport_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens in append mode, so each export adds every current row after whatever
                // earlier exports wrote.
                StreamWriter sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\VantageTouch Message Center.txt", true);

                for (int i = 0; i < ProductPAN.Shared.Messages.Rows.Count; i++)
                {
                    string line = "";
                    foreach (object o in ProductPAN.Shared.Messages.Rows[i].ItemArray)
                    {
                        // Every value is followed by one space, so a line reads as date and time,
                        // component, description, and ends with a trailing space.
                        line = line + o.ToString() + " ";
                    }


                    sw.WriteLine(line);
                }
                sw.Close();
                // The success message is added only after the file is closed, so it appears in the
                // next export, not this one.
                AddMessage(Component.Workstation, Translator.GetString("MC_EXPORT_SUCCESS"));
            }
            catch (Exception)
            {
                // Any failure while building the path, writing or closing is reported as an
                // export-failure message in the table.
                AddMessage(Component.Workstation, Translator.GetString("MC_EXPORT_FAILURE"));
            }
        }

        public void SetGridRowHeight(DataGrid dg, int nRow, int cy)
        {
            // Reads the grid's non-public row list "m_rlrow" by reflection; if the field is
            // absent, GetField returns null and the call throws NullReferenceException.
            ArrayList al =
                (ArrayList)dg.GetType().GetField("m_rlrow", BindingFlags.Instance | BindingFlags.Static
                                                                | BindingFlags.NonPublic).GetValue(dg);
            object o = al[nRow];
            // Writes cy into the non-public "m_cy" field of the row object at index nRow; nRow
            // must be within the row list.
            o.GetType().GetField("m_cy", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).SetValue(
                o, cy);
        }

        public void SetGridDefaultRowHeight(DataGrid dg, int cy)
        {
            // Sets the non-public default row height "m_cyRow" on the grid by reflection.
            FieldInfo fi =
                dg.GetType().GetField("m_cyRow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            fi.SetValue(dg, cy);
            // Invokes the non-public "_DataRebind" so the grid rebuilds its rows with the new
            // default height.
            dg.GetType().GetMethod("_DataRebind", BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).
                Invoke(dg, new object[0]);
        }



        #endregion


    }
}
