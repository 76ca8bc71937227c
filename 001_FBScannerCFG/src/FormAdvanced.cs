/*
 * Lets the user edit a second group of service settings held in the YaServerCFG that the caller
 * passes in, and changes that same object. The constructor copies the config values into the
 * controls. Only buttonOk_Click copies them back, so Cancel leaves the config as it was. Ok finds
 * changes in two ways. It compares the config's saved text before and after the copy, and it
 * compares each password with the decrypted text shown when the dialog opened.
 */
using System;
using System.Windows.Forms;
using FBScannerPublic;

namespace FBScannerCFG
{
    /// <summary>
    /// The FBScannerSVC.cfg settings Form1 does not show: monitor listener, monitor passwords,
    /// parser, plan extraction, profiler and the idle timeout. Ok writes them into the given
    /// config in place and sets bModify when anything changed; saving stays with Form1.
    /// </summary>
    public class FormAdvanced : System.Windows.Forms.Form
    {
        private YaServerCFG m_oCFG;
        /// <summary>
        /// Read by the caller once the dialog has closed. It stays false on Cancel, because only
        /// buttonOk_Click assigns it.
        /// </summary>
        public bool bModify = false;

        private TextBox tbMonitorInterface = new TextBox();
        private NumericUpDown nudMonitorPort = new NumericUpDown();
        private TextBox tbPSWAdmin = new TextBox();
        private TextBox tbPSWRO = new TextBox();
        private CheckBox chbParserEnable = new CheckBox();
        private CheckBox chbExtractPlans = new CheckBox();
        private CheckBox chbProfilerEnable = new CheckBox();
        private NumericUpDown nudClientTimeout = new NumericUpDown();
        private Button buttonOk = new Button();
        private Button buttonCancel = new Button();
        /// <summary>
        /// The decrypted passwords as they were when the dialog opened. Ok compares the text boxes
        /// against these to decide whether a password was edited.
        /// </summary>
        private string m_sPSWAdmin, m_sPSWRO;

        public FormAdvanced(YaServerCFG o_CFG)
        {
            m_oCFG = o_CFG;
            // Must run before the values below are set. A NumericUpDown starts at 0–100, so
            // setting a port of 3050 before Maximum is raised would throw
            // ArgumentOutOfRangeException.
            InitializeComponent();

            m_sPSWAdmin = m_oCFG.sPSW_Decrypted_Admin;
            m_sPSWRO = m_oCFG.sPSW_Decrypted_RO;
            tbMonitorInterface.Text = m_oCFG.serverMonitor;
            // The config value must lie in 1..65535, and iClientTimeout must lie in 0..100000.
            // Otherwise setting Value throws here.
            nudMonitorPort.Value = m_oCFG.portMonitor;
            tbPSWAdmin.Text = m_sPSWAdmin;
            tbPSWRO.Text = m_sPSWRO;
            chbParserEnable.Checked = m_oCFG.bParserEnable;
            chbExtractPlans.Checked = m_oCFG.bClientFlagsDefault_ExtractPlans;
            chbProfilerEnable.Checked = m_oCFG.bProfilerEnable;
            nudClientTimeout.Value = m_oCFG.iClientTimeout;
        }

        private void InitializeComponent()
        {
            nudMonitorPort.Minimum = 1;
            nudMonitorPort.Maximum = 65535;
            nudClientTimeout.Maximum = 100000;
            tbPSWAdmin.PasswordChar = '*';
            tbPSWRO.PasswordChar = '*';
            AddRow(0, "Monitor interface", tbMonitorInterface);
            AddRow(1, "Monitor port", nudMonitorPort);
            AddRow(2, "Admin password", tbPSWAdmin);
            AddRow(3, "Read-only password", tbPSWRO);
            AddRow(4, "", chbParserEnable);
            AddRow(5, "", chbExtractPlans);
            AddRow(6, "", chbProfilerEnable);
            AddRow(7, "Client idle timeout (min)", nudClientTimeout);
            chbParserEnable.Text = "Parser enabled";
            chbExtractPlans.Text = "Extract plans by default";
            chbProfilerEnable.Text = "Profiler enabled";

            buttonOk.Text = "Ok";
            buttonOk.Location = new System.Drawing.Point(150, 230);
            buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(240, 230);
            this.Controls.Add(buttonOk);
            this.Controls.Add(buttonCancel);
            this.AcceptButton = buttonOk;
            this.CancelButton = buttonCancel;
            this.ClientSize = new System.Drawing.Size(400, 265);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Advanced options";
        }

        /// <summary>
        /// Lays out rows 27 pixels apart, label on the left and control at x = 160. For row 7 the
        /// label sits at y = 10 + 7·27 = 199, which clears the buttons at y = 230. Check-box rows
        /// pass an empty label.
        /// </summary>
        private void AddRow(int i_Row, string s_Label, Control o_Control)
        {
            Label label = new Label();
            label.Text = s_Label;
            label.Location = new System.Drawing.Point(8, 10 + i_Row * 27);
            label.Size = new System.Drawing.Size(150, 20);
            o_Control.Location = new System.Drawing.Point(160, 8 + i_Row * 27);
            o_Control.Size = new System.Drawing.Size(220, 20);
            this.Controls.Add(label);
            this.Controls.Add(o_Control);
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            // Takes a snapshot before the six plain values are copied in. Comparing the whole text
            // afterwards catches a change in any of them without a check per field.
            string s_Before = m_oCFG.SaveCFG_ToString();
            m_oCFG.serverMonitor = tbMonitorInterface.Text;
            m_oCFG.portMonitor = (int)nudMonitorPort.Value;
            m_oCFG.bParserEnable = chbParserEnable.Checked;
            m_oCFG.bClientFlagsDefault_ExtractPlans = chbExtractPlans.Checked;
            m_oCFG.bProfilerEnable = chbProfilerEnable.Checked;
            m_oCFG.iClientTimeout = (long)nudClientTimeout.Value;
            // If the user re-ticks a box back to its old state, the two strings match and bModify
            // stays false. The passwords are handled after this line, so they must set bModify
            // themselves.
            bModify = s_Before != m_oCFG.SaveCFG_ToString();
            // Each encryption of a password gives other bytes, so only a changed one is set.
            if (tbPSWAdmin.Text != m_sPSWAdmin)
            {
                // Compared with the text shown at open, not with the config. Retyping the same
                // password therefore counts as no change.
                m_oCFG.sPSW_Decrypted_Admin = tbPSWAdmin.Text;
                bModify = true;
            }
            if (tbPSWRO.Text != m_sPSWRO)
            {
                m_oCFG.sPSW_Decrypted_RO = tbPSWRO.Text;
                bModify = true;
            }
            // buttonOk has no DialogResult of its own, so it is set here. That way ShowDialog
            // returns OK to the caller.
            this.DialogResult = DialogResult.OK;
            Close();
        }
    }
}
