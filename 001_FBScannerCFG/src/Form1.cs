/*
 * Edits and saves the configuration of a service that sits between client applications and a
 * database server, whose settings file lives under m_sInstallFilePath. Run reads the command line:
 * SILENT writes a first-time configuration without showing any window, -START and -STOP control a
 * Windows service, and anything else opens the form. In the form, Form1_Load loads the saved
 * configuration into m_oCFG, fills the list view with servers found in the registry (m_loServer),
 * and sets the interface, port and mode controls. Each later edit updates m_oCFG and the selected
 * server, then re-tests whether the two ports are free and redraws the legend. The Ok button
 * writes everything back, may change the selected server's startup path to a new port, and may
 * offer to restart the service. The shared state is m_oCFG, m_loServer and m_iSelectedServer, so
 * Load_CSMonCFG must run before anything reads the configuration.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FBScannerPublic;

#endregion

namespace FBScannerCFG
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds only the controls; nothing is loaded until Form1_Load, so SilentInstall can work
		/// on an instance that is never shown.
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				// InitializeComponent never assigns components, so this check keeps Dispose from
				// calling through null.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Lays out the controls and wires their handlers. Form1_Load overwrites the starting port
		/// numbers and host text set here with values from the loaded configuration.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxServerList = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbNewPathName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lvServers = new System.Windows.Forms.ListView();
            this.Installed = new System.Windows.Forms.ColumnHeader();
            this.Description = new System.Windows.Forms.ColumnHeader();
            this.Mode = new System.Windows.Forms.ColumnHeader();
            this.Port = new System.Windows.Forms.ColumnHeader();
            this.ServiceName = new System.Windows.Forms.ColumnHeader();
            this.tbOldPathName = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.linkLabelFBServerPort = new System.Windows.Forms.LinkLabel();
            this.linkLabelFBClientPort = new System.Windows.Forms.LinkLabel();
            this.linkBuyNow = new System.Windows.Forms.LinkLabel();
            this.buttonRegistration = new System.Windows.Forms.Button();
            this.cbIBServerIsClassic = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cbServiceName = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.buttonAdvanced = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.nudIBClient = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.cbIBServerType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.nudIBServer = new System.Windows.Forms.NumericUpDown();
            this.cbIBClient = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbIBServer = new System.Windows.Forms.TextBox();
            this.labelLegend = new System.Windows.Forms.Label();
            this.labelLegendTotal = new System.Windows.Forms.Label();
            this.groupBoxServerList.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudIBClient)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIBServer)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonNext.Location = new System.Drawing.Point(176, 396);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(96, 23);
            this.buttonNext.TabIndex = 13;
            this.buttonNext.Text = "Ok";
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonCancel.Location = new System.Drawing.Point(353, 396);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(96, 23);
            this.buttonCancel.TabIndex = 14;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBoxServerList
            // 
            this.groupBoxServerList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxServerList.Controls.Add(this.label3);
            this.groupBoxServerList.Controls.Add(this.label2);
            this.groupBoxServerList.Controls.Add(this.tbNewPathName);
            this.groupBoxServerList.Controls.Add(this.label1);
            this.groupBoxServerList.Controls.Add(this.lvServers);
            this.groupBoxServerList.Controls.Add(this.tbOldPathName);
            this.groupBoxServerList.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.groupBoxServerList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.groupBoxServerList.ForeColor = System.Drawing.Color.MediumBlue;
            this.groupBoxServerList.Location = new System.Drawing.Point(0, 0);
            this.groupBoxServerList.Name = "groupBoxServerList";
            this.groupBoxServerList.Size = new System.Drawing.Size(624, 177);
            this.groupBoxServerList.TabIndex = 11;
            this.groupBoxServerList.TabStop = false;
            this.groupBoxServerList.Text = "Local servers";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(8, 150);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(144, 20);
            this.label3.TabIndex = 12;
            this.label3.Text = "New path to executable:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(8, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(144, 20);
            this.label2.TabIndex = 11;
            this.label2.Text = "Current path to executable:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbNewPathName
            // 
            this.tbNewPathName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbNewPathName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbNewPathName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbNewPathName.Location = new System.Drawing.Point(158, 152);
            this.tbNewPathName.Name = "tbNewPathName";
            this.tbNewPathName.Size = new System.Drawing.Size(460, 20);
            this.tbNewPathName.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(40, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(140, 20);
            this.label1.TabIndex = 9;
            this.label1.Text = "Select the used server:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lvServers
            // 
            this.lvServers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvServers.AutoArrange = false;
            this.lvServers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Installed,
            this.Description,
            this.Mode,
            this.Port,
                this.ServiceName});
            this.lvServers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lvServers.FullRowSelect = true;
            this.lvServers.GridLines = true;
            this.lvServers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvServers.HideSelection = false;
            this.lvServers.Location = new System.Drawing.Point(6, 38);
            this.lvServers.MultiSelect = false;
            this.lvServers.Name = "lvServers";
            this.lvServers.Size = new System.Drawing.Size(612, 81);
            this.lvServers.TabIndex = 1;
            this.lvServers.UseCompatibleStateImageBehavior = false;
            this.lvServers.View = System.Windows.Forms.View.Details;
            this.lvServers.SelectedIndexChanged += new System.EventHandler(this.lvServers_SelectedIndexChanged);
            // 
            // Installed
            // 
            this.Installed.Text = "";
            this.Installed.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.Installed.Width = 25;
            // 
            // Description
            // 
            this.Description.Text = "Description";
            this.Description.Width = 240;
            // 
            // Mode
            // 
            this.Mode.Text = "Mode";
            this.Mode.Width = 130;
            // 
            // Port
            // 
            this.Port.Text = "Port";
            this.Port.Width = 40;
            // 
            // ServiceName
            // 
            this.ServiceName.Text = "Service Name";
            this.ServiceName.Width = 160;
            // 
            // tbOldPathName
            // 
            this.tbOldPathName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbOldPathName.BackColor = System.Drawing.SystemColors.Control;
            this.tbOldPathName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbOldPathName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbOldPathName.Location = new System.Drawing.Point(158, 126);
            this.tbOldPathName.Name = "tbOldPathName";
            this.tbOldPathName.ReadOnly = true;
            this.tbOldPathName.Size = new System.Drawing.Size(460, 20);
            this.tbOldPathName.TabIndex = 9;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.linkLabelFBServerPort);
            this.groupBox2.Controls.Add(this.linkLabelFBClientPort);
            this.groupBox2.Controls.Add(this.linkBuyNow);
            this.groupBox2.Controls.Add(this.buttonRegistration);
            this.groupBox2.Controls.Add(this.cbIBServerIsClassic);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.cbServiceName);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.buttonAdvanced);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.nudIBClient);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.cbIBServerType);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.nudIBServer);
            this.groupBox2.Controls.Add(this.cbIBClient);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.tbIBServer);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.groupBox2.ForeColor = System.Drawing.Color.MediumBlue;
            this.groupBox2.Location = new System.Drawing.Point(0, 250);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(624, 138);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "FBScanner Service Settings   (FBScannerSVC.cfg) ";
            // 
            // linkLabelFBServerPort
            // 
            this.linkLabelFBServerPort.ActiveLinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelFBServerPort.AutoSize = true;
            this.linkLabelFBServerPort.ForeColor = System.Drawing.Color.DarkGreen;
            this.linkLabelFBServerPort.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.linkLabelFBServerPort.LinkColor = System.Drawing.Color.DarkGreen;
            this.linkLabelFBServerPort.Location = new System.Drawing.Point(257, 50);
            this.linkLabelFBServerPort.Name = "linkLabelFBServerPort";
            this.linkLabelFBServerPort.Size = new System.Drawing.Size(23, 13);
            this.linkLabelFBServerPort.TabIndex = 21;
            this.linkLabelFBServerPort.TabStop = true;
            this.linkLabelFBServerPort.Text = "Ok";
            this.linkLabelFBServerPort.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelFBServerPort_LinkClicked);
            // 
            // linkLabelFBClientPort
            // 
            this.linkLabelFBClientPort.ActiveLinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabelFBClientPort.AutoSize = true;
            this.linkLabelFBClientPort.ForeColor = System.Drawing.Color.DarkGreen;
            this.linkLabelFBClientPort.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.linkLabelFBClientPort.LinkColor = System.Drawing.Color.DarkGreen;
            this.linkLabelFBClientPort.Location = new System.Drawing.Point(256, 81);
            this.linkLabelFBClientPort.Name = "linkLabelFBClientPort";
            this.linkLabelFBClientPort.Size = new System.Drawing.Size(23, 13);
            this.linkLabelFBClientPort.TabIndex = 20;
            this.linkLabelFBClientPort.TabStop = true;
            this.linkLabelFBClientPort.Text = "Ok";
            this.linkLabelFBClientPort.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelFBClientPort_LinkClicked);
            // 
            // linkBuyNow
            // 
            this.linkBuyNow.AutoSize = true;
            this.linkBuyNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkBuyNow.Location = new System.Drawing.Point(211, 108);
            this.linkBuyNow.Name = "linkBuyNow";
            this.linkBuyNow.Size = new System.Drawing.Size(203, 24);
            this.linkBuyNow.TabIndex = 12;
            this.linkBuyNow.TabStop = true;
            this.linkBuyNow.Text = "Buy FBScanner Now";
            this.linkBuyNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkBuyNow_LinkClicked);
            // 
            // buttonRegistration
            // 
            this.buttonRegistration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRegistration.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonRegistration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonRegistration.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonRegistration.Location = new System.Drawing.Point(6, 108);
            this.buttonRegistration.Name = "buttonRegistration";
            this.buttonRegistration.Size = new System.Drawing.Size(123, 24);
            this.buttonRegistration.TabIndex = 11;
            this.buttonRegistration.Text = "Registration...";
            this.buttonRegistration.UseVisualStyleBackColor = true;
            this.buttonRegistration.Click += new System.EventHandler(this.buttonRegistration_Click);
            // 
            // cbIBServerIsClassic
            // 
            this.cbIBServerIsClassic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbIBServerIsClassic.BackColor = System.Drawing.SystemColors.Window;
            this.cbIBServerIsClassic.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIBServerIsClassic.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cbIBServerIsClassic.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbIBServerIsClassic.Items.AddRange(new object[] {
            "Local - Classic",
            "Local - SuperServer or Multithreaded",
                "Remote"});
            this.cbIBServerIsClassic.Location = new System.Drawing.Point(412, 39);
            this.cbIBServerIsClassic.Name = "cbIBServerIsClassic";
            this.cbIBServerIsClassic.Size = new System.Drawing.Size(205, 21);
            this.cbIBServerIsClassic.TabIndex = 8;
            this.cbIBServerIsClassic.SelectedIndexChanged += new System.EventHandler(this.cbIBServerIsClassic_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label5.Location = new System.Drawing.Point(313, 39);
            this.label5.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(96, 20);
            this.label5.TabIndex = 19;
            this.label5.Text = "Server Type";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbServiceName
            // 
            this.cbServiceName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbServiceName.BackColor = System.Drawing.SystemColors.Window;
            this.cbServiceName.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cbServiceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbServiceName.Location = new System.Drawing.Point(450, 75);
            this.cbServiceName.Name = "cbServiceName";
            this.cbServiceName.Size = new System.Drawing.Size(167, 21);
            this.cbServiceName.TabIndex = 9;
            this.cbServiceName.Validating += new System.ComponentModel.CancelEventHandler(this.cbServiceName_Validating);
            this.cbServiceName.SelectedIndexChanged += new System.EventHandler(this.cbServiceName_SelectedIndexChanged);
            this.cbServiceName.TextChanged += new System.EventHandler(this.cbServiceName_TextChanged);
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label10.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label10.Location = new System.Drawing.Point(365, 76);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(80, 20);
            this.label10.TabIndex = 17;
            this.label10.Text = "Service Name";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonAdvanced
            // 
            this.buttonAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAdvanced.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonAdvanced.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonAdvanced.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonAdvanced.Location = new System.Drawing.Point(495, 107);
            this.buttonAdvanced.Name = "buttonAdvanced";
            this.buttonAdvanced.Size = new System.Drawing.Size(123, 24);
            this.buttonAdvanced.TabIndex = 10;
            this.buttonAdvanced.Text = "Advanced options...";
            this.buttonAdvanced.UseVisualStyleBackColor = true;
            this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label7.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label7.Location = new System.Drawing.Point(72, 20);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(108, 20);
            this.label7.TabIndex = 9;
            this.label7.Text = "Interface";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label8.Location = new System.Drawing.Point(188, 20);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(56, 20);
            this.label8.TabIndex = 10;
            this.label8.Text = "Port";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // nudIBClient
            // 
            this.nudIBClient.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.nudIBClient.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudIBClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.nudIBClient.Location = new System.Drawing.Point(196, 78);
            this.nudIBClient.Margin = new System.Windows.Forms.Padding(4);
            this.nudIBClient.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudIBClient.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudIBClient.Name = "nudIBClient";
            this.nudIBClient.Size = new System.Drawing.Size(53, 20);
            this.nudIBClient.TabIndex = 6;
            this.nudIBClient.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudIBClient.Value = new decimal(new int[] {
            3050,
            0,
            0,
            0});
            this.nudIBClient.ValueChanged += new System.EventHandler(this.nudIBClient_ValueChanged);
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label9.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label9.Location = new System.Drawing.Point(313, 13);
            this.label9.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(96, 20);
            this.label9.TabIndex = 15;
            this.label9.Text = "Server Version";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbIBServerType
            // 
            this.cbIBServerType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbIBServerType.BackColor = System.Drawing.SystemColors.Window;
            this.cbIBServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIBServerType.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cbIBServerType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbIBServerType.Location = new System.Drawing.Point(412, 12);
            this.cbIBServerType.Name = "cbIBServerType";
            this.cbIBServerType.Size = new System.Drawing.Size(205, 21);
            this.cbIBServerType.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Location = new System.Drawing.Point(5, 78);
            this.label4.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 20);
            this.label4.TabIndex = 1;
            this.label4.Text = "FBScanner";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nudIBServer
            // 
            this.nudIBServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.nudIBServer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudIBServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.nudIBServer.ForeColor = System.Drawing.SystemColors.WindowText;
            this.nudIBServer.Location = new System.Drawing.Point(196, 46);
            this.nudIBServer.Margin = new System.Windows.Forms.Padding(5);
            this.nudIBServer.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudIBServer.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudIBServer.Name = "nudIBServer";
            this.nudIBServer.Size = new System.Drawing.Size(53, 20);
            this.nudIBServer.TabIndex = 4;
            this.nudIBServer.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudIBServer.Value = new decimal(new int[] {
            3053,
            0,
            0,
            0});
            this.nudIBServer.ValueChanged += new System.EventHandler(this.nudIBServer_ValueChanged);
            // 
            // cbIBClient
            // 
            this.cbIBClient.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbIBClient.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIBClient.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cbIBClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbIBClient.Location = new System.Drawing.Point(80, 78);
            this.cbIBClient.Name = "cbIBClient";
            this.cbIBClient.Size = new System.Drawing.Size(108, 21);
            this.cbIBClient.TabIndex = 5;
            this.cbIBClient.TextChanged += new System.EventHandler(this.cbIBClient_TextChanged);
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label6.Location = new System.Drawing.Point(6, 46);
            this.label6.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(70, 20);
            this.label6.TabIndex = 5;
            this.label6.Text = "Firebird";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbIBServer
            // 
            this.tbIBServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbIBServer.BackColor = System.Drawing.SystemColors.Window;
            this.tbIBServer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbIBServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbIBServer.Location = new System.Drawing.Point(80, 46);
            this.tbIBServer.Name = "tbIBServer";
            this.tbIBServer.Size = new System.Drawing.Size(108, 20);
            this.tbIBServer.TabIndex = 3;
            this.tbIBServer.Text = "127.0.0.1";
            this.tbIBServer.TextChanged += new System.EventHandler(this.cbIBServer_TextChanged);
            // 
            // labelLegend
            // 
            this.labelLegend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelLegend.AutoSize = true;
            this.labelLegend.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelLegend.ForeColor = System.Drawing.Color.DarkGreen;
            this.labelLegend.Location = new System.Drawing.Point(72, 194);
            this.labelLegend.Name = "labelLegend";
            this.labelLegend.Size = new System.Drawing.Size(431, 16);
            this.labelLegend.TabIndex = 15;
            this.labelLegend.Text = "Client Application  >>>  [3050] FBScanner  >>>  [3053] Firebird";
            // 
            // labelLegendTotal
            // 
            this.labelLegendTotal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelLegendTotal.AutoSize = true;
            this.labelLegendTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelLegendTotal.ForeColor = System.Drawing.Color.DarkGreen;
            this.labelLegendTotal.Location = new System.Drawing.Point(40, 219);
            this.labelLegendTotal.Name = "labelLegendTotal";
            this.labelLegendTotal.Size = new System.Drawing.Size(536, 16);
            this.labelLegendTotal.TabIndex = 16;
            this.labelLegendTotal.Text = "FBScanner cannot work: Firebird port and FBScanner port should be different";
            this.labelLegendTotal.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(624, 431);
            this.Controls.Add(this.labelLegendTotal);
            this.Controls.Add(this.labelLegend);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.groupBoxServerList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(632, 458);
            this.Name = "Form1";
            this.Text = "Install Options";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBoxServerList.ResumeLayout(false);
            this.groupBoxServerList.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudIBClient)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIBServer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Designer container, left null by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // Server currently selected in combobox
        private int m_iSelectedServer = -1;

		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.ListView lvServers;
		private System.Windows.Forms.GroupBox groupBoxServerList;
        private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbNewPathName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader Installed;
		private System.Windows.Forms.ColumnHeader Description;
		private System.Windows.Forms.ColumnHeader Mode;

        /// <summary>
        /// Filled by the caller before Run, which reads its Length, so it must not be null.
        /// </summary>
        public static string[] m_asCommandLineParams;
		/// <summary>
		/// Servers from the registry, in the same order as the list view rows, so a row index is
		/// also an index into this list.
		/// </summary>
		private System.Collections.Generic.List<CSInstalledServer> m_loServer;
		private System.Windows.Forms.TextBox tbOldPathName;
        
        private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.NumericUpDown  nudIBClient;
        private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown  nudIBServer;
        private System.Windows.Forms.TextBox        tbIBServer;
		private System.Windows.Forms.ColumnHeader Port;
		private System.Windows.Forms.ComboBox cbIBClient;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox cbIBServerType;
		private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button buttonAdvanced;
        private System.Windows.Forms.ColumnHeader ServiceName;
        private System.Windows.Forms.ComboBox cbServiceName;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox cbIBServerIsClassic;
        private System.Windows.Forms.Label label5;

        /// <summary>
        /// Loaded configuration; most handlers use it without a null check, so it must be set
        /// before any of them fire.
        /// </summary>
        private YaServerCFG m_oCFG = null;
        /// <summary>
        /// Local addresses. Their count decides whether the interface combo and the server host box
        /// can be edited.
        /// </summary>
        private string[] m_asAddress;
        /// <summary>
        /// Set when the advanced dialog reports a change, and cleared only after a restart in
        /// buttonNext_Click.
        /// </summary>
        private bool m_bNeedRestartFBScannerService = false;
        /// <summary>
        /// Result of the last client-port test; the link handlers read it right after refreshing.
        /// </summary>
        private bool m_bIBClient_PortUsed = false;
        private bool m_bIBServer_PortUsed = false;
        /// <summary>
        /// Separate testers, one for the client-side port and one for the server-side port.
        /// </summary>
        private PortTester m_oIBClient_Tester = new PortTester();
        private PortTester m_oIBServer_Tester = new PortTester();

        /// <summary>
        /// Prefix joined directly to file names such as FBScannerSVC.exe, so it must end with a
        /// path separator or be empty.
        /// </summary>
        public static string m_sInstallFilePath = "";

        
		/// <summary>
		/// The order of steps matters: configuration first, then the controls that read it, then
		/// the server scan, which also uses m_oCFG, then the address list, and finally the mode
		/// combos and port checks.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
            // Registry helper errors are shown to the user while the form is open.
            MyRegistry.bShowErrorInMeassgeBox = true;

            linkBuyNow.Visible = false;
            buttonRegistration.Visible = false;
            linkBuyNow.Visible = false;

            // The window title also captions every message box that uses this.Text.
            this.Text = "FBScanner Configuration v" + MyError.sAssemblyVersion;

            // Load GUIYa Configuration from ./FBScannerSVC.cfg
            Load_CSMonCFG();
            // Setting these values fires the ValueChanged and TextChanged handlers before
            // m_loServer exists, which is why those handlers check for null. A saved port outside
            // 1 to 65535 makes NumericUpDown throw here.
            tbIBServer.Text = m_oCFG.serverFb;
            nudIBServer.Value = m_oCFG.portYa;

            // At this point the combo has no items, so only its text is set; the matching item is
            // selected after the address list is added.
            cbIBClient.Text = m_oCFG.serverClient;
            nudIBClient.Value = m_oCFG.portClient;
            // Fires cbServiceName_TextChanged, which writes the same text back into
            // m_oCFG.sServiceName and re-tests both ports.
            cbServiceName.Text = m_oCFG.sServiceName;

            // Find servers in system registry
            Load_FindServers();

            // If there is a server selected...
            if (m_oCFG != null && m_iSelectedServer >= 0 &&  m_iSelectedServer < m_loServer.Count)
            {
                // Set it's filepath in textbox
                m_loServer[m_iSelectedServer].iNewPort = m_oCFG.portYa;
                // Because iNewPort is set first, the new startup path shown here already carries
                // the saved server port.
                tbNewPathName.Text = m_loServer[m_iSelectedServer].sNewStartupFilePath;
            }
            // At zero servers found
            else
            {
                // In the form, m_iSelectedServer is set only through
                // lvServers_SelectedIndexChanged; if no row ended up selected, path editing and
                // the list are disabled.
                tbNewPathName.Enabled = false;
                lvServers.Enabled = false;	    
            }

            // Needed both for the interface combo and by IsLocalInterface.
            m_asAddress = CSFindInstalledServers.GetLocalAddress();

            // With one address there is nothing to choose, so only "* (All)" is offered and both
            // host fields are locked.
            if(m_asAddress.Length == 1)
            {
                cbIBClient.Items.AddRange(new string[]{"* (All)"});
                SetTextBoxIBServerEnambled(false);
                cbIBClient.Enabled = false;
            }
            // Builds a list one slot longer than the addresses, with "* (All)" first; for
            // addresses {a, b} the combo gets {"* (All)", a, b}.
            if(m_asAddress.Length > 1)
            {
                string[] asAddressComplete = new String[m_asAddress.Length + 1];
                asAddressComplete[0] = "127.0.0.1";
                for (int i = 0; i < m_asAddress.Length; i++)
                {
                    asAddressComplete[i + 1] = m_asAddress[i];
                }
                asAddressComplete[0] = "* (All)";
                cbIBClient.Items.AddRange(asAddressComplete);
             }
            // Item positions must match iServerType values, because the type is stored and
            // restored as a combo index.
            cbIBServerType.Items.AddRange(m_oCFG.asServerTypeTitle);

            // The saved client interface is selected when listed; otherwise index 0, "* (All)".
            // If no address is found the list is empty and this throws.
            int iSavedClient = cbIBClient.FindStringExact(m_oCFG.serverClient);
            cbIBClient.SelectedIndex = iSavedClient >= 0 ? iSavedClient : 0;

            // If mode is "First time install"...
            // And Firebird servers detected...
            if (m_iSelectedServer >= 0 && m_iSelectedServer < m_loServer.Count && m_oCFG != null && m_oCFG.bFileExists == false)
            {
                // Set optimal default values for first time install
                FirstTimeAttach();
            }

            // An existing config restores both combos from the saved type and mode.
            if (m_oCFG.bFileExists == true) 
            {
                // Mode mapping: Remote is index 2, Classic is 0, and the other local mode is 1;
                // this is the reverse of the mapping in buttonNext_Click.
                cbIBServerType.SelectedIndex = m_oCFG.iServerType;
                if( m_oCFG.bIsRemote)
                    cbIBServerIsClassic.SelectedIndex = 2;
                else
                    cbIBServerIsClassic.SelectedIndex = m_oCFG.bIsClassic ? 0 : 1;
            }

            //Set default checkbox appearance
            if (m_oCFG.bFileExists == false && m_loServer.Count == 0)
            {
                // With no saved file and no servers found, the form starts in Remote mode with
                // both ports at 3050. Assigning the spin boxes fires their handlers, and the
                // legend is then redrawn explicitly so the equal ports are flagged.
                cbIBServerIsClassic.SelectedIndex =2;
                cbIBServerType.SelectedIndex = 0;
                m_oCFG.portYa = 3050;
                m_oCFG.portClient = 3050;
                nudIBServer.Value = m_oCFG.portYa;
                nudIBClient.Value = m_oCFG.portClient;
                Invalidate_Legend();
            }

            // Sets both port indicators once all controls hold their final values.
            PortUsed_Refresh();

        }

        /// <summary>
        /// Copies the selected server's type, service name and Classic flag into m_oCFG and mirrors
        /// them in the combos; it does nothing if there is no configuration or no valid selection.
        /// </summary>
        private void OnSelectServer()
        {
            if (m_oCFG == null)
                return;
            if (m_iSelectedServer < 0)
                return;
            if (m_iSelectedServer >= m_loServer.Count)
                return;

            CSInstalledServer srv = m_loServer[m_iSelectedServer];
            m_oCFG.iServerType = srv.iServerType;
            m_oCFG.sServiceName = srv.sServiceName;
            m_oCFG.bIsClassic = srv.bIsClassic;
            // Also fires cbServiceName_TextChanged, which re-tests both ports.
            cbServiceName.Text = srv.sServiceName;

            // Keeps SelectedIndex within the item count, since an index past the end would throw.
            if (cbIBServerType.Items.Count > m_oCFG.iServerType)
                cbIBServerType.SelectedIndex = m_oCFG.iServerType;
            // Only index 0 or 1 is ever chosen here, so two items are enough.
            if (cbIBServerIsClassic.Items.Count > 1) 
            {
                cbIBServerIsClassic.SelectedIndex = (m_oCFG.bIsClassic ?0 : 1);
            }

        }

        // Set optimal default values for first time install
        private void FirstTimeAttach()
        {
            // If we have no server, return
            if (m_oCFG == null)
                return;
            // Same guards as OnSelectServer, since m_loServer is indexed below.
            if (m_iSelectedServer < 0)
                return;
            if (m_iSelectedServer >= m_loServer.Count)
                return;

            // Example: a server on 3050 gives a client port of 3050 and a server port of 3053; if
            // 3053 is taken, the loop below tries 3054, 3055 and so on.
            CSInstalledServer srv = m_loServer[m_iSelectedServer];

            // Set IBClient value to server's default port
            // So that user does not have to change settings in admin console
            nudIBClient.Value = srv.iPort;

            // Set IBServer value to client value + 3
            // Again so that user does not have to change settings in admin console
            nudIBServer.Value = nudIBClient.Value + 3;

            // Besides FBScanner port, we need to open also Firebird port
            while (PortUsed_Test_IBServer())
            {
                // Increment by one if port is already used
                nudIBServer.Value++;
            }

            // Runs last so the type and service combos follow the selected server, not the values
            // loaded before.
            OnSelectServer();
        }

        // Find servers in system registry
        private void Load_FindServers()
        {
            // Index of the first row marked selected; it stays -1 until a row qualifies, so at
            // most one row is marked.
            int selIndex = -1;
            // Replaces any earlier list; the list view rows added below follow its order.
            m_loServer = CSFindInstalledServers.FindServers_InRegistry();
            foreach (CSInstalledServer server in m_loServer)
            {
                // One string per column: installed mark, description, mode, port and service name.
                string[] asDescription = new string[5];
                if (server.sServiceName != null && server.sServiceName.Length > 0)
                {
                    // Servers without a service name are shown in the list but do not appear in
                    // the service combo.
                    cbServiceName.Items.Add(server.sServiceName);
                    if (cbServiceName.Text == server.sServiceName)
                        cbServiceName.SelectedIndex = cbServiceName.Items.Count - 1;
                }
                // A row is marked "Ok" only when a saved file exists and its server port equals
                // this server's port.
                if (m_oCFG != null && m_oCFG.bFileExists && m_oCFG.portYa == server.iPort )
                {
                    asDescription[0] = "Ok";
                    // If the combo is still empty, it takes the most recently added service name.
                    if (cbServiceName.SelectedIndex < 0 && 
                        (cbServiceName.Text == null || cbServiceName.Text.Length == 0))
                        cbServiceName.SelectedIndex = cbServiceName.Items.Count - 1;
                }
                else
                    asDescription[0] = "";

                asDescription[1] = server.sDescritption;
                asDescription[2] = server.sStartupMode + " " + server.sStartupType;
                asDescription[3] = server.iPort.ToString();
                asDescription[4] = server.sServiceName;
                // Marked selected before being added, so the list view starts with that row
                // highlighted.
                System.Windows.Forms.ListViewItem DataItem = new System.Windows.Forms.ListViewItem(asDescription);

                // If first server to be selected...
                if (selIndex < 0)
                {
                    // If the server is running, or it's the only server found, or it's matching with existing configuration
                    if (server.iStartupType == 2 || server.iStartupType == 5 || m_loServer.Count == 1 || server.iServerType == m_oCFG.iServerType)
                    {
                        // This server is explicitly selected
                        selIndex = lvServers.Items.Count;
                        DataItem.Selected = true;
                    }
                }
                // Rows are appended in list order, which keeps lvServers.Items.Count equal to the
                // index of the server being added.
                lvServers.Items.Add(DataItem);
            }
        }

        // Read current model
        private void Load_CSMonCFG()
        {
            // Also records in bFileExists whether a saved file was found, which decides between
            // first-time defaults and restoring saved values.
            m_oCFG = YaServerCFG.MakeAndLoadCFG(Form1.m_sInstallFilePath);
        }

        /// <summary>
        /// Reports whether the default settings file under m_sInstallFilePath can be opened for
        /// reading.
        /// </summary>
        static public bool FileCFGExist()
        {
            bool bExist = false;
            string sCFGFileAddress = m_sInstallFilePath;
            sCFGFileAddress += YaServerCFG.sDefaultCFGName;

            System.IO.FileStream csmonCfgFile = null;
            System.IO.StreamReader csmonCfgStream = null;

            try
            {
                // Opens read-only while allowing other readers and writers, so a file held open by
                // the running service still counts as present.
                csmonCfgFile = new System.IO.FileStream(sCFGFileAddress,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.Read,
                    System.IO.FileShare.ReadWrite);

                csmonCfgStream = new System.IO.StreamReader(csmonCfgFile);
                // Reaching this line means the file opened, which is all the check needs; nothing
                // is read.
                bExist = true;
            }
            catch (System.IO.FileNotFoundException)
            {
                bExist = false;
            }
            catch (Exception)
            {
                // Any failure to open, such as a missing folder or denied access, is treated as no
                // file.
                bExist = false;
            }
            finally
            {
                // The reader is closed before the underlying file stream it wraps.
                if (csmonCfgStream != null)
                    csmonCfgStream.Close();
                if (csmonCfgFile != null)
                    csmonCfgFile.Close();
            }
            return bExist;
        }

        /// <summary>
        /// Called on every selection change, including the brief deselection while switching rows.
        /// </summary>
        private void lvServers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Get sender as a listview
            System.Windows.Forms.ListView lv = (System.Windows.Forms.ListView)sender;
            // If no item is selected...
            if (lv.SelectedIndices.Count == 0)
            {
                // Handle index change to -1 (no item selected)
                Server_OnChangeIndex(-1);
                // With MultiSelect off, at most one index is selected, so the first is the only
                // one.
                return;
            }
            // Handle index change to corresponding index in server list
            Server_OnChangeIndex(lv.SelectedIndices[0]);
        }

        // Server selection changed.
        private void Server_OnChangeIndex(int i_NewIndex)
        {
            // Check new index
            if (i_NewIndex < 0 || i_NewIndex >= m_loServer.Count)
            {
                // An index outside the list clears the selection and both paths, and disables the
                // path box.
                m_iSelectedServer = -1;
                tbOldPathName.Text = "";
                tbNewPathName.Text = "";
                tbNewPathName.Enabled = false;
                return;
            }

            // Nothing to do if the selected index did not change
            if (m_iSelectedServer == i_NewIndex) 
                return;

            if (tbNewPathName.Enabled == false)
                tbNewPathName.Enabled = true;

            // Must be set before OnSelectServer, which reads it.
            m_iSelectedServer = i_NewIndex;

            OnSelectServer();

            // Display old and new pathname
            tbOldPathName.Text = m_loServer[m_iSelectedServer].sStartupFilePath;
            // The new path comes from the server object, so it reflects iNewPort as last set by
            // nudIBServer_ValueChanged or Form1_Load.
            tbNewPathName.Text = m_loServer[m_iSelectedServer].sNewStartupFilePath;
        }

        private void label2_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the selected server's new port, and so its new startup path, in step with the spin
        /// box, then re-tests the port and redraws the legend.
        /// </summary>
        private void nudIBServer_ValueChanged(object sender, System.EventArgs e)
        {
            // This handler fires during InitializeComponent and early in Form1_Load, before
            // m_loServer is assigned, so the null check is required.
            if (m_loServer != null && m_iSelectedServer >= 0 && m_iSelectedServer < m_loServer.Count)
            {
                m_loServer[m_iSelectedServer].iNewPort =
                    (int)((System.Windows.Forms.NumericUpDown)sender).Value;
                tbNewPathName.Text = m_loServer[m_iSelectedServer].sNewStartupFilePath;
            }
            PortUsed_Refresh_IBServer();
            Invalidate_Legend();
        }

        /// <summary>
        /// Copies the controls into m_oCFG, saves it, applies a startup path change to the selected
        /// server if confirmed, and may restart the service.
        /// </summary>
        private void buttonNext_Click(object sender, System.EventArgs e)
        {
            
            // Create config
            if (m_oCFG != null)
            {
                m_oCFG.serverFb = tbIBServer.Text;
                m_oCFG.serverClient = cbIBClient.Text;
                // Keeps only the star from an entry such as "* (All)", so the file stores "*" for
                // all interfaces.
                if(m_oCFG.serverClient[0] == '*')
                    m_oCFG.serverClient = m_oCFG.serverClient.Substring(0, 1);
                // serverMonitor is not edited on this form; it is reduced the same way as it came
                // from the configuration.
                if(m_oCFG.serverMonitor[0] == '*')
                    m_oCFG.serverMonitor = m_oCFG.serverMonitor.Substring(0, 1);
                m_oCFG.portYa = (int)nudIBServer.Value;
                m_oCFG.portClient = (int)nudIBClient.Value;
                // The selected server's type is applied first, but the combo wins below if the
                // user picked something else.
                if (m_loServer.Count > 0 && m_iSelectedServer >= 0 && m_iSelectedServer < m_loServer.Count)
                {
                    m_oCFG.iServerType = m_loServer[m_iSelectedServer].iServerType;
                }
                // Force manual change if User changes combo value
                if (m_oCFG.iServerType != cbIBServerType.SelectedIndex)
                {
                    // The process name is captured before the type changes and assigned again
                    // afterwards, so it stays as it was before the assignment.
                    string sProcess = (string)m_oCFG.sServerProcess;
                    m_oCFG.iServerType = cbIBServerType.SelectedIndex;
                    m_oCFG.sServerProcess = sProcess;
                }
                // Remote is index 2 and Classic is index 0; index 1 leaves both flags false.
                m_oCFG.bIsRemote = cbIBServerIsClassic.SelectedIndex == 2;
                m_oCFG.bIsClassic = cbIBServerIsClassic.SelectedIndex == 0;
                // Saved before any server change, so the settings file is written even if the
                // rename prompt is declined.
                m_oCFG.SaveCFG();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("this.m_oCFG == null");
            }
            
            // Check if restart service is needed
            bool bRestartIB = false;
            // The startup change is offered only when the path box differs from the server's
            // current path.
            if (m_iSelectedServer >= 0 && m_iSelectedServer < m_loServer.Count)
            {
                // Check if server startup changed
                if (tbNewPathName.Text != tbOldPathName.Text)
                {
                    // Confirm rename
                    string sMessage = "Are you sure you want to modify \"" + m_loServer[m_iSelectedServer].sDescritption + "\" startup?";
                    if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(
                        this, sMessage, "Modify SQL Server TCP-port", System.Windows.Forms.MessageBoxButtons.YesNo))
                    {
                        // The text box value is used, so a path typed by hand takes priority over
                        // the computed one.
                        m_loServer[m_iSelectedServer].sNewStartupFilePath = tbNewPathName.Text;
                        m_loServer[m_iSelectedServer].SetNewPort();
                        // Once the server's startup is changed, the separate service restart
                        // prompt is skipped.
                        bRestartIB = true;
                    }
                }
            }
            // Restart FBScanner Service to take new config into account...
            if (!bRestartIB && m_bNeedRestartFBScannerService)
            {
                if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(
                    this, "Restart FBScanner Service to apply changes.\nDo you prefer to restart now?",
                    this.Text, System.Windows.Forms.MessageBoxButtons.YesNo))
                {
                    string[] Args = new string[1];
                    // The only service restarted here is the one named FBScannerService.
                    Args[0] = "FBScannerService";
                    CSInstalledServer.RestartServices(Args);
                    m_bNeedRestartFBScannerService = false;
                }
            }
            Close();
        }

        private void buttonAdvanced_Click(object sender, System.EventArgs e)
        {
            // The dialog edits the same m_oCFG object that this form later saves.
            FormAdvanced dlg = new FormAdvanced(m_oCFG); 
            dlg.ShowDialog(this);
            // OR-ing keeps the flag set if an earlier visit to the dialog changed something and a
            // later one did not.
            m_bNeedRestartFBScannerService |= (dlg.bModify);
        }

        private void cbServiceName_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Service name changes re-test both ports, because ownership checks look up the server
            // by this name.
            m_oCFG.sServiceName = cbServiceName.Text;
            PortUsed_Refresh();
        }

        private void cbServiceName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Covers text typed into the combo, which does not change its selected index.
            m_oCFG.sServiceName = cbServiceName.Text;
            PortUsed_Refresh();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void buttonRegistration_Click(object sender, System.EventArgs e)
        {
            // Reads registration entries from the program's current path before showing them.
            FBScannerPublic.RegInfoBindingList myRegInfoList = new FBScannerPublic.RegInfoBindingList();
            myRegInfoList.Load(FBScannerPublic.MyHelper.sCurrentPath);
            FormRegistrationList dlg_RegInfo = new FormRegistrationList();
            dlg_RegInfo.loRegInfo = myRegInfoList;
            dlg_RegInfo.ShowDialog(this);
        }

        /// <summary>
        /// Returns at once when stored registration info loads and passes its test. Otherwise it
        /// makes sure the installer registry key exists and, only if that key has no "Key" value,
        /// writes one.
        /// </summary>
        public static void TestEvGen()
        {
            FBScannerPublic.RegInfo myRegInfo = new FBScannerPublic.RegInfo();
            string sKeyValue = null;
            
            bool bOk = myRegInfo.Load() && myRegInfo.Test();
            if (bOk)
                return;

            MyRegistry.RegKeyLM_CheckSubKey(CSInstalledServer.sInstallerRegKeyMy, true); 
            DateTime dtEvent = System.DateTime.Now;
            // The three additions come to seven days in total after the current time.
            dtEvent = dtEvent.AddDays(1);
            dtEvent = dtEvent.AddDays(4);
            dtEvent = dtEvent.AddDays(2);

            // An existing value is never replaced, so later runs keep the first value written.
            bOk = MyRegistry.ReadRegKeyLM_String(CSInstalledServer.sInstallerRegKeyMy, "Key", ref sKeyValue);
            if (!bOk)
            {
                FBScannerPublic.HDW.LoadRSAKeys_Self();
                // The tick count of the computed time is encrypted and stored as text.
                byte[] enc = FBScannerPublic.HDW.Encrypt(System.BitConverter.GetBytes(dtEvent.Ticks));
                sKeyValue = FBScannerPublic.MyHelper.Bytes2String(enc);
                MyRegistry.WriteRegKeyLM_String(CSInstalledServer.sInstallerRegKeyMy, "Key", sKeyValue);
            }
        }

        private void linkBuyNow_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The link is hidden in Form1_Load, so this runs only if it is shown again.
            System.Windows.Forms.WebBrowser wb = new System.Windows.Forms.WebBrowser();
            wb.Navigate("https://secure.shareit.com/shareit/product.html?productid=YOUR_PRODUCT_ID", true);
        }

        private System.Windows.Forms.Button buttonRegistration;
        private System.Windows.Forms.LinkLabel linkBuyNow;
        private System.Windows.Forms.Label labelLegend;
        private System.Windows.Forms.LinkLabel linkLabelFBClientPort;
        private System.Windows.Forms.LinkLabel linkLabelFBServerPort;
        private System.Windows.Forms.Label labelLegendTotal;

        private void Invalidate_Legend()
        {
            String s = "Client Application  >>>  [";
            string sHostFB = tbIBServer.Text;
            string sHostClient = cbIBClient.Text;
            // The client host is omitted when it is empty, loopback, localhost or any "*" entry.
            if (sHostClient.Length > 0 && sHostClient != "127.0.0.1" && sHostClient[0] != '*' && 
                sHostClient.ToLower() != "localhost")
            {
                s = s + sHostClient + ":";
            }
            s += nudIBClient.Value;
            s += "] FBScanner  >>>  [";
            if (sHostFB != "127.0.0.1")
            {
                s = s + sHostFB + ":";
            }
            s += nudIBServer.Value;
            s += "] Firebird";
            labelLegend.Text = s;

            // Every legend redraw also rechecks for a port clash.
            CheckPorts();
        }

        /// <summary>
        /// Flags the case where both ports are equal and the server is local, because both
        /// listeners would then need the same local port.
        /// </summary>
        private void CheckPorts()
        {
            int iPortServer = System.Convert.ToInt32(nudIBServer.Value);
            int iPortClient = System.Convert.ToInt32(nudIBClient.Value);
            String sHost = tbIBServer.Text;
            // Example: both ports 3050 with host "localhost" turns the fields red and shows the
            // warning; the same ports with host "srv1" do not.
            if (iPortServer == iPortClient && (sHost == "127.0.0.1" || sHost.ToLower() == "localhost"))
            {
                // Colors are assigned only when they differ from the current ones.
                if (nudIBServer.ForeColor != System.Drawing.Color.Red)
                    nudIBServer.ForeColor = System.Drawing.Color.Red;
                if (nudIBClient.ForeColor != System.Drawing.Color.Red)
                    nudIBClient.ForeColor = System.Drawing.Color.Red;
                if (labelLegend.ForeColor != System.Drawing.Color.Red)
                    labelLegend.ForeColor = System.Drawing.Color.Red;
                labelLegendTotal.Visible = true;
            }
            else
            {
                if (nudIBServer.ForeColor != System.Drawing.Color.Black)
                    nudIBServer.ForeColor = System.Drawing.Color.Black;
                if (nudIBClient.ForeColor != System.Drawing.Color.Black)
                    nudIBClient.ForeColor = System.Drawing.Color.Black;
                if (labelLegend.ForeColor != System.Drawing.Color.DarkGreen)
                    labelLegend.ForeColor = System.Drawing.Color.DarkGreen;
                labelLegendTotal.Visible = false;
            }
        }

        private bool PortUsed_Test_IBClient()
        {
            // The combo text is passed as shown, for example "* (All)".
            m_bIBClient_PortUsed = m_oIBClient_Tester.ListenerPortUsed(cbIBClient.Text, System.Convert.ToInt32(nudIBClient.Value));
            return m_bIBClient_PortUsed;
        }

        private bool IsLocalInterface(string s_Interface)
        {
            if (s_Interface.IndexOf("*") == 0)
                return true;
            if (s_Interface.ToLower().Trim() == "all")
                return true;
            if (s_Interface.ToLower().Trim() == "127.0.0.1")
                return true;
            if (s_Interface.ToLower().Trim() == "localhost")
                return true;
            // Loads the addresses on demand, because this can run before Form1_Load reaches
            // GetLocalAddress.
            if (m_asAddress == null)
                m_asAddress = CSFindInstalledServers.GetLocalAddress();
            foreach (string s_Adapter in m_asAddress)
            {
                if (s_Adapter == s_Interface)
                    return true;
            }
            return false;
        }

        private bool PortUsed_Test_IBServer()
        {
            String sInterfaceName = tbIBServer.Text;
            // Listeners can only be checked on this machine, so a remote host is always reported
            // as free.
            if (IsLocalInterface(sInterfaceName))
            {
                m_bIBServer_PortUsed = m_oIBServer_Tester.ListenerPortUsed(sInterfaceName, System.Convert.ToInt32(nudIBServer.Value));
            }
            else
                m_bIBServer_PortUsed = false;
            return m_bIBServer_PortUsed;
        }

        private void PortUsed_Refresh_IBClient()
        {
            PortUsed_Test_IBClient();

            // A used port is acceptable when its owner is this product's service or the selected
            // database server; any other owner shows red.
            if (m_bIBClient_PortUsed)
            {
                // Owner is FBScanner or Firebird?
                if (PortUsed_By_FBScanner(System.Convert.ToInt32(nudIBClient.Value)) ||
                    PortUsed_By_IBServer(System.Convert.ToInt32(nudIBClient.Value)))
                {
                    // Yes -> Green
                    linkLabelFBClientPort.LinkColor = System.Drawing.Color.DarkGreen;
                    linkLabelFBClientPort.Text = "Ok...";
                }
                else
                {
                    // No -> Red
                    linkLabelFBClientPort.LinkColor = System.Drawing.Color.Red;
                    linkLabelFBClientPort.Text = "Port used...";
                }
            }
            else
            {
                // Port is free-> green
                linkLabelFBClientPort.LinkColor = System.Drawing.Color.DarkGreen;
                linkLabelFBClientPort.Text = "Ok";
            }
        }

        private void PortUsed_Refresh_IBServer()
        {
            PortUsed_Test_IBServer();

            // Same colour rules as the client port, using the server port and its own link.
            if (m_bIBServer_PortUsed)
            {
                // Owner is FBScanner or Firebird?
                if (PortUsed_By_FBScanner(System.Convert.ToInt32(nudIBServer.Value)) ||
                    PortUsed_By_IBServer(System.Convert.ToInt32(nudIBServer.Value)))
                {
                    // Yes -> Green
                    linkLabelFBServerPort.LinkColor = System.Drawing.Color.DarkGreen;
                    linkLabelFBServerPort.Text = "Ok...";
                }
                else
                {
                    // No -> Red
                    linkLabelFBServerPort.LinkColor = System.Drawing.Color.Red;
                    linkLabelFBServerPort.Text = "Port used...";
                }
            }
            else
            {
                // Port is free-> green
                linkLabelFBServerPort.LinkColor = System.Drawing.Color.DarkGreen;
                linkLabelFBServerPort.Text = "Ok";
            }
        }

        private void PortUsed_Refresh()
        {
            // The client port is refreshed first, then the server port; the two results are
            // independent.
            PortUsed_Refresh_IBClient();
            PortUsed_Refresh_IBServer();
        }

        private void nudIBClient_ValueChanged(object sender, System.EventArgs e)
        {
            // The legend is redrawn after the test so the clash check sees the new value.
            PortUsed_Refresh_IBClient();
            Invalidate_Legend();
        }

        /// <summary>
        /// The background color is changed along with Enabled so a locked box looks read-only.
        /// </summary>
        private void SetTextBoxIBServerEnambled(bool b_Enabled)
        {
            if (b_Enabled)
            {
                tbIBServer.Enabled = true;
                tbIBServer.BackColor = System.Drawing.SystemColors.Window;
            }
            else
            {
                tbIBServer.Enabled = false;
                tbIBServer.BackColor = System.Drawing.SystemColors.Control;
            }
        }

        private void cbIBServerIsClassic_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Stays null until Form1_Load has read the addresses; until then the control state
            // cannot be worked out.
            if (m_asAddress == null)
                return;

            int iSelectedIndex = cbIBServerIsClassic.SelectedIndex;

            // The server host box can be edited when there are several local addresses or the mode
            // is Remote (index 2); with one address and a local mode it stays locked.
            SetTextBoxIBServerEnambled(m_asAddress.Length > 1 || iSelectedIndex > 1);
            // Remote mode disables the server list and service name, since these describe servers
            // installed on this machine.
            groupBoxServerList.Enabled = iSelectedIndex < 2;
            cbServiceName.Enabled = iSelectedIndex < 2;

        }

        /// <summary>
        /// Wired to the server host text box; a host change can switch the test between local and
        /// remote.
        /// </summary>
        private void cbIBServer_TextChanged(object sender, System.EventArgs e)
        {
            PortUsed_Refresh_IBServer();
            Invalidate_Legend();
        }

        /// <summary>
        /// Only the indicator is refreshed here; the legend is redrawn when the client port
        /// changes.
        /// </summary>
        private void cbIBClient_TextChanged(object sender, System.EventArgs e)
        {
            PortUsed_Refresh_IBClient();
        }

        // Returns info about owner of a Listener Port in use or "" if port not used
        private string PortUsed_Info(int i_PortListener)
        {
            // No owner
            string s_Info = "";

            // Port Used ?
            string sProcess;
            // The helper result is taken as zero when it found an owning process.
            int iPid;
            if (YaIPHlpApi.GetPID_OnListenerPort(i_PortListener, out sProcess, out iPid) == 0)
            {
                // Get the process with this PID
                try
                {
                    // Reading MainModule can fail for a process that has exited or cannot be
                    // opened; the catch then leaves the info empty.
                    System.Diagnostics.Process oProcess = System.Diagnostics.Process.GetProcessById(iPid);
                    s_Info =
                        "Port " + i_PortListener + " is used now.\n\nProcess = " + sProcess + "(" + iPid +
                        ")\n\n" + oProcess.MainModule.FileName;
                }
                catch (Exception)
                {
                    // Process not found
                }
            }
            return s_Info;
        }

        private void linkLabelFBClientPort_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            PortUsed_Refresh_IBClient();
            string sPortUsed_Info;
            // The refresh just above updates the flag, so the message matches the current state.
            if (m_bIBClient_PortUsed == false)
                sPortUsed_Info = "Port is free.";
            else
                sPortUsed_Info = PortUsed_Info(System.Convert.ToInt32(nudIBClient.Value));
            // An empty result means no owner details could be read, so a generic message is shown
            // instead.
            if (sPortUsed_Info.Length > 0)
                System.Windows.Forms.MessageBox.Show(sPortUsed_Info, this.Text);
            else
                System.Windows.Forms.MessageBox.Show("Additional information is not available.", this.Text);
        }

        private void linkLabelFBServerPort_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            PortUsed_Refresh_IBServer();
            string sPortUsed_Info;
            if (m_bIBServer_PortUsed == false)
                sPortUsed_Info = "Port is free.";
            else
                sPortUsed_Info = PortUsed_Info(System.Convert.ToInt32(nudIBServer.Value));
            // Shown as returned, with no fallback text.
            System.Windows.Forms.MessageBox.Show(sPortUsed_Info, this.Text);
        }

        /// <summary>
        /// True when the port's listener is a process whose full executable path contains the
        /// install path plus FBScannerSVC.exe, compared ignoring case.
        /// </summary>
        private bool PortUsed_By_FBScanner(int i_PortListener)
        {
            string sPathFBScannerSVC;
            sPathFBScannerSVC = m_sInstallFilePath;
            sPathFBScannerSVC += "FBScannerSVC.exe";

            string sProcess;
            int iPid;
            if (YaIPHlpApi.GetPID_OnListenerPort(i_PortListener, out sProcess, out iPid) == 0)
            {
                // Get the process with this PID
                try
                {
                    System.Diagnostics.Process oProcess = System.Diagnostics.Process.GetProcessById(iPid);

                    // Compare exec program name
                    String sProcessName = oProcess.MainModule.FileName.ToLower();
                    // A substring test, so the install path can match anywhere in the full module
                    // path.
                    if (sProcessName.IndexOf(sPathFBScannerSVC.ToLower()) >= 0)
                    {
                        // Yes -> Our FBScannerSVC
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Process not found
                }
            }
            // Port not used or process not selected
            return false;
        }

        private bool PortUsed_By_IBServer(int i_PortListener)
        {
            // The server is looked up by the service name in the combo, not by the selected list
            // row.
            string sService = cbServiceName.Text;
            string sPathFBServer = "";
            if (m_loServer == null)
                return false;
            if (m_loServer.Count == 0)
                return false; // No Firebird server found. No process can match.


            foreach (CSInstalledServer server in m_loServer)
            {
                if (server.sServiceName == sService)
                {
                    // The first server with that service name is used.
                    sPathFBServer = server.sFilePath;
                    break;
                }
            }

            string sProcess;
            int iPid;
            if (YaIPHlpApi.GetPID_OnListenerPort(i_PortListener, out sProcess, out iPid) == 0)
            {
                // Get the process with this PID
                try
                {
                    System.Diagnostics.Process oProcess = System.Diagnostics.Process.GetProcessById(iPid);

                    // Compare exec program name
                    String sProcessName = oProcess.MainModule.FileName.ToLower();
                    // Compared ignoring case against the owning process's full module path.
                    if (sProcessName.IndexOf(sPathFBServer.ToLower()) >= 0)
                    {
                        // Yes -> Our Firebird process
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Process not found
                }
            }
            // Port not used or process not selected
            return false;

        }

        private void cbServiceName_TextChanged(object sender, System.EventArgs e)
        {
            // Fires on every keystroke and on programmatic text changes in Form1_Load and
            // OnSelectServer.
            m_oCFG.sServiceName = cbServiceName.Text;
            PortUsed_Refresh();
        }


        /////////////////////////////////////////////////
        // Start and Stop services to avoid file locks//
        /////////////////////////////////////////////////

        // Stopping a service
        private static void StopService(string s_ServiceName)
        {
            // With no name given, the service named FBScannerService is used.
            if(s_ServiceName == null)
                s_ServiceName = "FBScannerService";
            try
            {
                System.ServiceProcess.ServiceController sc_Service = 
                    new System.ServiceProcess.ServiceController(s_ServiceName);
                // Only a service that is not already stopped is asked to stop; the call returns
                // without waiting for the stop to finish.
                if (!sc_Service.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                {
                    sc_Service.Stop();
                    Console.WriteLine("Service \"" + s_ServiceName + "\" successfully stopped.");
                }
            }
            catch (Exception ex)
            {
                // Errors, such as an unknown service, are only written to the console.
                Console.WriteLine(ex.Message);
            }
        }

        // Starting a service
        private static void StartService(string s_ServiceName)
        {
            if (s_ServiceName == null)
                s_ServiceName = "FBScannerService";
            try
            {
                System.ServiceProcess.ServiceController sc_Service = 
                    new System.ServiceProcess.ServiceController(s_ServiceName);
                // Only a service that is not already running is started; the call does not wait
                // for it to reach Running.
                if (!sc_Service.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Running))
                {
                    sc_Service.Start();
                    Console.WriteLine("Service \"" + s_ServiceName + "\" successfully started.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        
        public static void Run()
        {
            // The first argument is matched ignoring case; the optional second argument is a
            // service name.
            if (m_asCommandLineParams.Length > 0)
            {
                string sSilent =  m_asCommandLineParams[0].ToUpper();
                if (sSilent == "SILENT")
                {
                    /////////////////////////////////////
                    // Silent Mode will end here....////
                    /////////////////////////////////////
                    Form1 myForm1 = new Form1();
                    // No message loop runs and the form is never shown, so Form1_Load does not
                    // fire; SilentInstall loads its own data.
                    myForm1.SilentInstall();
                    return;
                }
                else if (sSilent == "-START")
                {
                    string sService = null;
                    if (m_asCommandLineParams.Length > 1)
                        sService = m_asCommandLineParams[1];
                    StartService(sService);
                    return;
                }
                else if (sSilent == "-STOP")
                {
                    string sService = null;
                    if (m_asCommandLineParams.Length > 1)
                        sService = m_asCommandLineParams[1];
                    StopService(sService);
                    return;
                }

            }
            // With no arguments, or an unrecognised first one, the interactive form runs.
            System.Windows.Forms.Application.Run(new Form1());
        }

        /// <summary>
        /// Writes a first-time configuration without showing anything. It picks a server, sets the
        /// ports and interfaces, and saves, but only when no settings file exists yet.
        /// </summary>
        private void SilentInstall()
        {
            // An existing file is left untouched, so running silent setup again keeps the user's
            // settings.
            if (FileCFGExist())
            {
                // Nothing todo - Installation keeps old settings
                return;
            }

            // Check if we need to do silly things to "install" the product....
            TestEvGen();

            // Create ./FBScannerSVC.cfg
            m_oCFG = YaServerCFG.MakeAndLoadCFG(Form1.m_sInstallFilePath);
            // Find servers in system registry
            m_loServer = CSFindInstalledServers.FindServers_InRegistry();

            // If only one server found choose it...
            if (m_loServer.Count == 1)
            {
                // A single server is chosen whatever its startup type.
                m_iSelectedServer = 0;
            }
            else
            {
                int iBestMatchIndex = -1;
                int iBestMatchServerType = -1;
                // The first server with startup type 2 or 5 wins at once; otherwise the best match
                // is the highest type among 3, 4 and 5. Example: types 3, 5, 4 select the second
                // server.
                for (int iServer = 0; iServer < m_loServer.Count; iServer++)
                {
                    CSInstalledServer server = m_loServer[iServer];

                    // If the server is running...
                    if (server.iStartupType == 2 || server.iStartupType == 5)
                    {
                        // This server is explicitly selected
                        m_iSelectedServer = iServer;
                        break;
                    }
                    // Other types never set the best match, so a list of only such types falls
                    // back to index 0 below.
                    if (iBestMatchIndex < 0 || iBestMatchServerType < server.iServerType)
                    {
                        switch (server.iServerType)
                        {
                            case 3:
                                {
                                    iBestMatchIndex = iServer;
                                    iBestMatchServerType = server.iServerType;
                                    break;
                                }
                            case 4:
                                {
                                    iBestMatchIndex = iServer;
                                    iBestMatchServerType = server.iServerType;
                                    break;
                                }
                            case 5:
                                {
                                    iBestMatchIndex = iServer;
                                    iBestMatchServerType = server.iServerType;
                                    break;
                                }
                        }
                    }
                }
                if (m_iSelectedServer < 0 && iBestMatchIndex >= 0)
                {
                    m_iSelectedServer = iBestMatchIndex;
                }
                if (m_iSelectedServer < 0)
                {
                    // With an empty list this sets 0, but the range check below then fails and
                    // nothing is saved.
                    m_iSelectedServer = 0;
                }
            }

            // Load IP adresses
            m_asAddress = CSFindInstalledServers.GetLocalAddress();

            // If selected server exist (size>0) ...
            // And Firebird servers detected...
            if (m_iSelectedServer >= 0 && m_iSelectedServer < m_loServer.Count && m_oCFG != null && m_oCFG.bFileExists == false)
            {
                // Listens on all interfaces starting at 3053 and forwards to a local server on
                // that server's current port.
                m_oCFG.serverClient = "*";
                m_oCFG.portClient = 3053;
                m_oCFG.serverFb = "127.0.0.1";
                m_oCFG.portYa = m_loServer[m_iSelectedServer].iPort;
                // Besides FBScanner port, we need to open also Firebird port
                while (m_oIBServer_Tester.ListenerPortUsed("*", m_oCFG.portClient))
                {
                    // Increment by one if port is already used
                    m_oCFG.portClient++;
                }
                m_oCFG.iServerType = m_loServer[m_iSelectedServer].iServerType;
                m_oCFG.bIsClassic = m_loServer[m_iSelectedServer].bIsClassic;
                m_oCFG.bIsRemote = false;

                // Written only on this first-time path; the selected server's startup path is not
                // changed here.
                m_oCFG.SaveCFG();
            }
        }
    }
}
