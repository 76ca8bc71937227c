/*
 * Shows one text line per entry of loRegInfo, built when the form loads, in a fixed window. The
 * only button is Close. It returns DialogResult.Cancel and writes nothing back.
 */
using System;
using System.Windows.Forms;
using FBScannerPublic;

namespace FBScannerCFG
{
    /// <summary>
    /// Lists the registration files in loRegInfo: file, name, company and licence dates, as
    /// stored. Nothing is verified here; the licence check stays where the program makes it.
    /// </summary>
    public class FormRegistrationList : System.Windows.Forms.Form
    {
        /// <summary>
        /// The caller must assign this before showing the form, since the list is filled only on
        /// Load. If it is null, the list stays empty.
        /// </summary>
        public RegInfoBindingList loRegInfo = null;

        private ListBox listBoxRegInfo = new ListBox();
        private Button buttonClose = new Button();

        public FormRegistrationList()
        {
            listBoxRegInfo.Location = new System.Drawing.Point(8, 8);
            listBoxRegInfo.Size = new System.Drawing.Size(584, 160);
            buttonClose.Text = "Close";
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Location = new System.Drawing.Point(517, 176);
            this.Controls.Add(listBoxRegInfo);
            this.Controls.Add(buttonClose);
            this.CancelButton = buttonClose;
            this.ClientSize = new System.Drawing.Size(600, 208);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Registration";
            this.Load += new System.EventHandler(this.FormRegistrationList_Load);
        }

        /// <summary>
        /// Runs once, when the form is first shown. Entries added to loRegInfo later do not appear.
        /// </summary>
        private void FormRegistrationList_Load(object sender, System.EventArgs e)
        {
            if (loRegInfo == null)
                return;
            // GetFileName drops the folder, so C:\lic\a.reg shows as "a.reg". Dates use the
            // current culture's short date format.
            foreach (RegInfo o in loRegInfo)
                listBoxRegInfo.Items.Add(System.IO.Path.GetFileName(o.FileName) + ": " + o.Name + ", " + o.Company
                    + ", " + o.LicensedFrom.ToShortDateString() + " - " + o.LicensedTo.ToShortDateString());
        }
    }
}
