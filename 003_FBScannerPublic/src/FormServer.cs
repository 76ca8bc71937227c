/*
 * A modal dialog for choosing a server. The caller fills the combo box with SetServerList and
 * shows the form. After OK, the caller reads the chosen text back through sServer. Cancel closes
 * the form without touching the stored value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FBScannerPublic
{
	public class FormServer: System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxServers;

		/// <summary>
		/// Only OnButton_Ok assigns this in the code shown. After Cancel it keeps its previous
		/// value, which is null for a new form.
		/// </summary>
		public string m_sServer;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormServer));
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxServers = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.AccessibleDescription = null;
            this.buttonOk.AccessibleName = null;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.BackgroundImage = null;
            this.buttonOk.Font = null;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleDescription = null;
            this.buttonCancel.AccessibleName = null;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackgroundImage = null;
            this.buttonCancel.Font = null;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // comboBoxServers
            // 
            this.comboBoxServers.AccessibleDescription = null;
            this.comboBoxServers.AccessibleName = null;
            resources.ApplyResources(this.comboBoxServers, "comboBoxServers");
            this.comboBoxServers.BackgroundImage = null;
            this.comboBoxServers.Font = null;
            this.comboBoxServers.FormattingEnabled = true;
            this.comboBoxServers.Name = "comboBoxServers";
            // 
            // FormServer
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.comboBoxServers);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Font = null;
            this.Name = "FormServer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		public FormServer()
		{
			//
			// Required for Windows Forms Designer support
			//
			InitializeComponent();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.OnButton_Cancel();
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			this.OnButton_Ok();
		}

		private void textBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.OnButton_Ok();
			}
		}
		#region stuff

		/// <summary>
		/// The combo box's current text is captured before Close, so the value stays readable after
		/// the dialog ends. Setting DialogResult is what makes ShowDialog return OK to the caller.
		/// </summary>
		private void OnButton_Ok()
		{
			this.m_sServer = this.comboBoxServers.Text;

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		private void OnButton_Cancel()
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		#endregion

		#region get-set
		public string sServer
		{
			get{return this.m_sServer;}
		}
		/// <summary>
		/// The shown text is set first, then each entry is appended in list order. Duplicates are
		/// added again, and a null list throws when foreach enumerates it.
		/// </summary>
		public void SetServerList(List<String> ls_, string s_Current)
		{
			this.comboBoxServers.Text = s_Current;
			foreach (string s in ls_)
			{
				this.comboBoxServers.Items.Add(s);
			}
		}
		#endregion
	}
}
