/*
 * Holds the main-menu handlers of the monitor form. Most of them read the ID of the selected grid
 * row and send a numeric command through the current ViewerManagerInstant, some only after a
 * Yes/No confirmation. Others open modal dialogs, connect to or disconnect from a server, open
 * links or mail links, or filter the filter context menu. Each handler copies m_oViewerManager
 * into a local and returns when it is null. Several re-read it after a modal dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using FBScannerGridStyleControls;
using FBScannerPublic;
using FBScannerViewer.Properties;

namespace FBScannerViewer
{
	public partial class FormMonitor : Form
	{
		private delegate void AccessDenied_Deleagate();

		private delegate void BadProtocolVersion_Deleagate();

		private delegate void ClearGridDelegate();

		private delegate void ConnectError_Deleagate(string s_Error);

		private delegate void Connections_AfterChangeDelegate();

		private delegate void OnConnectDelegate();

		private delegate void OnDisconnectDelegate();

		private delegate void OnReceive_SnapShotDeleagate();

		private delegate void PasswordRequired_Deleagate();

		private delegate void RefreshActivityIconDelegate();

		private delegate void RefreshTimeDelegate();

		/// <summary>
		/// SendMessage_Support uses this delegate to post itself back onto the UI thread when it is
		/// called from another thread.
		/// </summary>
		private delegate void SendMessage_Support_Deleagate(string s_MailTo, string s_Subject, string s_ErrorLog_Data, string s_CFG_Data);

		private delegate void SetStatus_Left_Deleagate(string s_Text);

		private delegate void Statements_AfterChangeDelegate();

		private delegate void Transactions_AfterChangeDelegate();

		/// <summary>
		/// Static, so every FormMonitor instance shares this one lock.
		/// </summary>
		public static Mutex mutexGrid = new Mutex();

		public static FormMonitor m_formMonitor = null;

		private string GetRowTitle(FBScannerGridRow row_)
		{
			if (row_ == null)
			{
				return "";
			}
			string text = "";
			try
			{
				string text2 = row_.Cells[ColumnCustomName.Name].Value.ToString();
				if (text2 != null && text2.Length > 0)
				{
					text = text + " " + text2;
				}
				text2 = row_.Cells[ColumnClient_Name.Name].Value.ToString();
				if (text2 != null && text2.Length > 0)
				{
					text = text + " " + text2;
				}
				text2 = row_.Cells[ColumnClient_IP.Name].Value.ToString();
				if (text2 != null && text2.Length > 0)
				{
					text = text + " (" + text2 + ")";
				}
				text2 = row_.Cells[ColumnUser.Name].Value.ToString();
				if (text2 != null && text2.Length > 0)
				{
					text = text + " [" + text2 + "]";
				}
				text2 = row_.Cells[ColumnDatabase.Name].Value.ToString();
				if (text2 != null && text2.Length > 0)
				{
					text = text + " " + text2;
				}
				return text;
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
			return "";
		}

		/// <summary>
		/// The non-null formLatestQuery check stops a second dialog from opening while one is
		/// shown.
		/// </summary>
		private void toolStripMainMenuItemLatestQuery_Click(object sender, EventArgs e)
		{
			ViewerManagerInstant viewerManagerInstant = m_oViewerManager;
			if (viewerManagerInstant == null || formLatestQuery != null)
			{
				return;
			}
			try
			{
				// A null current row gives ID 0, which ends the handler without sending anything.
				FBScannerGridRow fBScannerGridRow = (FBScannerGridRow)(object)dataGridView1.CurrentRow;
				long num = ((fBScannerGridRow != null) ? fBScannerGridRow.iID : 0);
				if (num == 0L)
				{
					return;
				}
				viewerManagerInstant = m_oViewerManager;
				if (viewerManagerInstant != null)
				{
					// Command 4148 is sent before the modal dialog opens and 4149 after it closes,
					// so the two bracket the dialog's lifetime for this row ID.
					viewerManagerInstant.SendData(4148, num);
					formLatestQuery = new FormLatestQuery(this, GetRowTitle(fBScannerGridRow));
					formLatestQuery.ShowDialog(this);
					// Clearing the field lets the check at the top open the dialog again next
					// time.
					formLatestQuery = null;
					viewerManagerInstant = m_oViewerManager;
					if (viewerManagerInstant != null)
					{
						viewerManagerInstant.SendData(4149, num);
					}
				}
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
		}

		private void toolStripMainMenuItemDisconnect_Click(object sender, EventArgs e)
		{
			ViewerManagerInstant viewerManagerInstant = m_oViewerManager;
			if (viewerManagerInstant == null)
			{
				return;
			}
			try
			{
				string sClient_IP_and_Port;
				// GetID_OnCurrentRow also returns the client's IP and port, which the confirmation
				// text shows.
				long id_OnCurrentRow = GetID_OnCurrentRow(out sClient_IP_and_Port);
				if (id_OnCurrentRow != 0)
				{
					DialogResult dialogResult = MessageBox.Show(this, Resources.Message_Disconnect_Question + "\n\n" + Resources.Message_Client + "\t" + sClient_IP_and_Port, Resources.Message_Disconnect_Header, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					if (dialogResult == DialogResult.Yes && viewerManagerInstant != null)
					{
						// Command 4133 is sent only when the user answers Yes and the row ID is
						// nonzero.
						viewerManagerInstant.SendData(4133, id_OnCurrentRow);
					}
				}
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
		}

		private void toolStripMainMenuItemDisconnectAll_Click(object sender, EventArgs e)
		{
			FormDisconnectSome formDisconnectSome = new FormDisconnectSome(this);
			formDisconnectSome.ShowDialog(this);
		}

		private void toolStripMainMenuItemKillProcess_Click(object sender, EventArgs e)
		{
			ViewerManagerInstant viewerManagerInstant = m_oViewerManager;
			if (viewerManagerInstant == null)
			{
				return;
			}
			try
			{
				string sClient_IP_and_Port;
				long id_OnCurrentRow = GetID_OnCurrentRow(out sClient_IP_and_Port);
				if (id_OnCurrentRow > 0L && id_OnCurrentRow > 0L)
				{
					DialogResult dialogResult = MessageBox.Show(this, Resources.Message_KillProcess_Question + "\n\n" + Resources.Message_Client + "\t" + sClient_IP_and_Port, Resources.Message_KillProcess_Header, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					if (dialogResult == DialogResult.Yes)
					{
						// The manager is read again after the modal confirmation rather than
						// reusing the earlier copy.
						viewerManagerInstant = m_oViewerManager;
						if (viewerManagerInstant != null)
						{
							viewerManagerInstant.SendData(4151, id_OnCurrentRow);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
		}

		private void toolStripMainMenuItemPing_Click(object sender, EventArgs e)
		{
			ViewerManagerInstant viewerManagerInstant = m_oViewerManager;
			if (viewerManagerInstant == null)
			{
				return;
			}
			try
			{
				string sClient_IP_and_Port;
				long id_OnCurrentRow = GetID_OnCurrentRow(out sClient_IP_and_Port);
				// Unlike disconnect and kill, ping sends command 4153 at once with no
				// confirmation.
				if (viewerManagerInstant != null && id_OnCurrentRow > 0L)
				{
					viewerManagerInstant.SendData(4153, id_OnCurrentRow);
				}
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
		}

		private void toolStripMainMenuItemPingAll_Click(object sender, EventArgs e)
		{
			// Goes through SendCommand with 0 in place of a row ID.
			SendCommand(4152, 0L);
		}

		private void toolStripMainMenuItemExtractPlans_Click(object sender, EventArgs e)
		{
			ViewerManagerInstant viewerManagerInstant = m_oViewerManager;
			if (viewerManagerInstant == null)
			{
				return;
			}
			FBScannerGridRow connect_OnCurrentRow = GetConnect_OnCurrentRow();
			if (connect_OnCurrentRow != null)
			{
				// The checked state of toolStripMenuItemPlanId picks command 4164 over 4163. The
				// row ID and a third argument of 1 are sent with it.
				viewerManagerInstant.SendData(toolStripMenuItemPlanId.Checked ? 4164 : 4163, connect_OnCurrentRow.iID, 1L);
			}
		}

		private void connectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FormServer formServer = new FormServer();
			// Copies the combo box items so FormServer can offer them next to the current text.
			List<string> list = new List<string>();
			foreach (string item in toolStripComboBoxMainServer.Items)
			{
				list.Add(item);
			}
			formServer.SetServerList(list, toolStripComboBoxMainServer.Text);
			if (formServer.ShowDialog(this) == DialogResult.OK)
			{
				// The chosen server is written back to the combo box before connecting, so Connect
				// and the box show the same name.
				toolStripComboBoxMainServer.Text = formServer.sServer;
				Connect(toolStripComboBoxMainServer.Text);
			}
		}

		private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Disconnect();
		}

		private void toolStripMenuItemRecentServer_Click(object sender, EventArgs e)
		{
			try
			{
				string name = ((ToolStripMenuItem)sender).Name;
				// The server name comes from the item's Name. For example,
				// "toolStripMenuItemRecentServer_host1" gives "host1". Replace removes every
				// occurrence of the prefix text, not only a leading one.
				string text = name.Replace("toolStripMenuItemRecentServer_", "");
				toolStripComboBoxMainServer.Text = text;
				Connect(toolStripComboBoxMainServer.Text);
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
		}

		/// <summary>
		/// Shell execution lets the system pick the handler for the string, whether a web link or a
		/// mailto link. If starting it throws, the fallback asks a WebBrowser control to navigate
		/// with a new window requested.
		/// </summary>
		public static void Navigate(string s_URL)
		{
			string text = s_URL;
			string arguments = "";
			string workingDirectory = "";
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(text, arguments);
				startInfo.UseShellExecute = true;
				startInfo.WorkingDirectory = workingDirectory;
				Process.Start(startInfo);
			}
			catch
			{
				WebBrowser webBrowser = new WebBrowser();
				webBrowser.Navigate(s_URL, true);
			}
		}

		private void toolStripMainMenuItemForum_Click(object sender, EventArgs e)
		{
			// Only the "ru-RU" UI culture opens the forum link. Every other culture falls through
			// to the support-mail handler.
			string name = Thread.CurrentThread.CurrentUICulture.Name;
			if (name == "ru-RU")
			{
				Navigate("http://forum.vendor.example/phpBB3/viewforum.php?f=32");
			}
			else
			{
				toolStripMainMenuItemSupport_Click(sender, e);
			}
		}

		private void toolStripMainMenuItemOptions_Click(object sender, EventArgs e)
		{
			// formOptions refers to the dialog only while it is shown and is set back to null once
			// ShowDialog returns.
			formOptions = new FormOptions(this);
			formOptions.ShowDialog(this);
			formOptions = null;
		}

		public ViewerManagerInstant oMonitorClient => m_oViewerManager;

		private void toolStripMainMenuItemSupport_Click(object sender, EventArgs e)
		{
			SendMail_Support("support@vendor.example", "FBScanner");
		}

		public void SendMail_Support(string s_MailTo, string s_Subject)
		{
			SendMessage_Support(s_MailTo, s_Subject, "", "");
		}

		public void SendMessage_Support(string s_MailTo, string s_Subject, string s_ErrorLog_Data, string s_CFG_Data)
		{
			// From a non-UI thread the call is posted with BeginInvoke and returns without
			// waiting.
			if (InvokeRequired)
			{
				SendMessage_Support_Deleagate method = SendMessage_Support;
				BeginInvoke(method, s_MailTo, s_Subject, s_ErrorLog_Data, s_CFG_Data);
			}
			else
			{
				// Only the address and subject go into the link; the error-log and config
				// arguments are not used on this path.
				Navigate("mailto:" + s_MailTo + "?subject=" + s_Subject);
			}
		}

		public void SendMessage_AddtionalFiles_Set(List<YaClientDataObj> lo_CD)
		{
			YaClientData yaClientData = null;
			// Takes the first object whose iObjectType is 13 and iAction is 1. If there is none,
			// nothing is sent.
			foreach (YaClientDataObj item in lo_CD)
			{
				if (item.iObjectType == 13 && item.iAction == 1)
				{
					yaClientData = (YaClientData)item;
					break;
				}
			}
			if (yaClientData != null)
			{
				// That object's sCursorName and sCustomName are passed as the error-log and config
				// data.
				SendMessage_Support(m_sMailTo_Support, m_sMailTo_Support_Subject, yaClientData.sCursorName, yaClientData.sCustomName);
			}
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void toolStripMenuFilter_ItemSearch_TextChanged(object sender, EventArgs e)
		{
			string model = toolStripMenuFilter_ItemSearch.Text.ToUpper();
			// The first four menu items are never hidden by the search. Matching is a
			// case-insensitive substring test done with ToUpper, and empty search text shows every
			// item.
			for (int i = 4; i < contextMenuStripFilter.Items.Count; i++)
			{
				ToolStripItem toolStripItem = contextMenuStripFilter.Items[i];
				if (model.Length > 0 && toolStripItem.Text.ToUpper().IndexOf(model) < 0)
				{
					toolStripItem.Visible = false;
				}
				else
				{
					toolStripItem.Visible = true;
				}
			}
		}

		private void ViewerRefreshTime_FromRegistry()
		{
			int num = default(int);
			// If the registry value cannot be read, m_iViewerRefreshTime keeps its current value.
			if (MyRegistry.ReadRegKeyUser_Int32(ViewerManagerInstant.sRegKeyUserMy + "\\", "ViewerRefreshTime", ref num))
			{
				m_iViewerRefreshTime = num;
			}
		}

		/// <summary>
		/// Plain get and set over m_iViewerRefreshTime, with no range check on the value.
		/// </summary>
		public long iViewerRefreshTime
		{
			get
			{
				return m_iViewerRefreshTime;
			}
			set
			{
				m_iViewerRefreshTime = value;
			}
		}
	}
}
