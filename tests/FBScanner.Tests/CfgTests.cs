/*
 * Drives the configuration form through its private handlers by reflection and checks what it
 * writes: the server's config file and the service's ImagePath. A static constructor seeds the
 * registry once. Each test's constructor then deletes the config file and restores the saved
 * ImagePath, so every test starts from the same state. Modal answers, from a timer, each dialog a
 * handler opens, and LoadAsServer reads the saved file back for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using FBScannerCFG;
using FBScannerPublic;
using Microsoft.Win32;
using Xunit;

namespace FBScanner.Tests
{
	/// <summary>
	/// The configuration tool 001 through Form1's own handlers (needs an X display: xvfb-run).
	/// HKLM is Mono's file registry in a temp folder, seeded by stubs/registry/seed with a
	/// Firebird 2.5 service on port 3351.
	/// </summary>
	public class CfgTests
	{
		const string SERVICE_KEY = @"SYSTEM\CurrentControlSet\Services\firebirdserverdefaultinstance";
		/// <summary>
		/// A per-process folder ending in a slash, since every path is built by appending a name to
		/// it.
		/// </summary>
		static readonly string s_Dir = Path.Combine(Path.GetTempPath(), "fbscanner-cfgtests-" + Process.GetCurrentProcess().Id) + "/";
		static readonly string s_ImagePath;

		static CfgTests()
		{
			// Mono reads MONO_REGISTRY_PATH when HKLM is first opened.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", s_Dir + "registry");
			// Climbs from the test binaries' folder one level at a time until the seed script is
			// found; TrimEnd lets GetDirectoryName drop the last folder rather than only the
			// trailing slash.
			string s_Seed = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(s_Seed, "stubs/registry/seed")))
				s_Seed = Path.GetDirectoryName(s_Seed.TrimEnd('/'));
			// Runs the seed script with port 3351 and waits, so the service key exists before it
			// is read.
			Process.Start("sh", "\"" + Path.Combine(s_Seed, "stubs/registry/seed") + "\" 3351").WaitForExit();
			// Kept as read right after seeding; every test's constructor writes it back.
			s_ImagePath = (string)Registry.LocalMachine.OpenSubKey(SERVICE_KEY).GetValue("ImagePath");
		}

		/// <summary>
		/// xUnit creates a new instance for each test, so this runs before every test: no config
		/// file, and the seeded ImagePath in place.
		/// </summary>
		public CfgTests()
		{
			Form1.m_sInstallFilePath = s_Dir;
			MyHelper.sCurrentPath = s_Dir;
			File.Delete(s_Dir + YaServerCFG.sDefaultCFGName);
			Registry.LocalMachine.CreateSubKey(SERVICE_KEY).SetValue("ImagePath", s_ImagePath);
		}

		static object Call(object o, string s_Method, params object[] ao)
		{
			// Invokes a private instance handler by name, as the form's own event would.
			return o.GetType().GetMethod(s_Method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, ao);
		}

		static T Get<T>(object o, string s_Field)
		{
			return (T)o.GetType().GetField(s_Field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		static Form1 Open()
		{
			Form1 f = new Form1();
			f.Show();
			return f;
		}

		/// <summary>
		/// Runs a handler and answers the modal windows it opens, in order; returns their texts
		/// (a message box's message, else the window title).
		/// </summary>
		static List<string> Modal(Action a_Handler, params Func<Form, DialogResult>[] a_Answers)
		{
			List<string> ls = new List<string>();
			Timer t = new Timer();
			t.Interval = 200;
			// The WinForms timer ticks on the UI thread while the modal loop runs, so it can find
			// and answer the window the handler is blocked on.
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					// Skips forms that are not modal or are already answered, and every form once
					// all answers are used.
					if (!f.Modal || f.DialogResult != DialogResult.None || ls.Count >= a_Answers.Length)
						continue;
					// A form with a private msgbox_text field is treated as a message box, and its
					// message is recorded instead of its title.
					FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					ls.Add(fi != null ? (string)fi.GetValue(f) : f.Text);
					DialogResult r = a_Answers[ls.Count - 1](f);
					// An answer may close the window itself, for example by clicking a button, so
					// the result is set only if the window is still open and unanswered.
					if (!f.IsDisposed && f.DialogResult == DialogResult.None)
						f.DialogResult = r;
					// At most one window is answered per tick.
					break;
				}
			};
			t.Start();
			try { a_Handler(); }
			finally { t.Dispose(); }
			return ls;
		}

		static YaServerCFG LoadAsServer()
		{
			YaServerCFG o = new YaServerCFG();
			o.sFileNameCFG = s_Dir + YaServerCFG.sDefaultCFGName;
			((YaCFGLoader)o).LoadCFG();
			return o;
		}

		[Fact]
		public void OpenListsTheSeededServerAndPickingItShowsItsStartup()
		{
			Form1 f = Open();
			ListView lv = Get<ListView>(f, "lvServers");
			Assert.Equal("Firebird Server - DefaultInstance", Assert.Single(lv.Items.Cast<ListViewItem>()).SubItems[1].Text);
			Assert.Equal("3351", lv.Items[0].SubItems[3].Text);

			// Deselecting clears the startup path; selecting again fills it with the seeded
			// ImagePath and the detected server type.
			lv.Items[0].Selected = false;
			Call(f, "lvServers_SelectedIndexChanged", lv, EventArgs.Empty);
			Assert.Equal("", Get<TextBox>(f, "tbOldPathName").Text);
			lv.Items[0].Selected = true;
			Call(f, "lvServers_SelectedIndexChanged", lv, EventArgs.Empty);
			Assert.Equal(s_ImagePath, Get<TextBox>(f, "tbOldPathName").Text);
			Assert.Equal("Firebird 2.5", Get<ComboBox>(f, "cbIBServerType").Text);
		}

		[Fact]
		public void OkSavesTheCfgTheServerLoadsAndYesRewritesTheServiceStartup()
		{
			Form1 f = Open();
			Get<NumericUpDown>(f, "nudIBClient").Value = 3350;
			Get<NumericUpDown>(f, "nudIBServer").Value = 3353;
			Get<ComboBox>(f, "cbIBServerIsClassic").SelectedIndex = 0;
			Get<ComboBox>(f, "cbServiceName").Text = "FirebirdTest";

			// The only modal is the confirmation, and answering Yes lets the form rewrite the
			// service startup.
			List<string> ls = Modal(() => Call(f, "buttonNext_Click", f, EventArgs.Empty), o => DialogResult.Yes);

			Assert.Equal("Are you sure you want to modify \"Firebird Server - DefaultInstance\" startup?", ls[0]);
			YaServerCFG o_CFG = LoadAsServer();
			Assert.Equal("*", o_CFG.serverClient);
			Assert.Equal(3350, o_CFG.portClient);
			Assert.Equal("127.0.0.1", o_CFG.serverFb);
			Assert.Equal(3353, o_CFG.portYa);
			Assert.Equal(YaServerCFG.FIREBIRD25, o_CFG.iServerType);
			Assert.True(o_CFG.bIsClassic);
			Assert.Equal("FirebirdTest", o_CFG.sServiceName);
			// Only the port in ImagePath changes, from 3351 to the new server port 3353.
			Assert.Equal(s_ImagePath.Replace("-p 3351", "-p 3353"), Registry.LocalMachine.OpenSubKey(SERVICE_KEY).GetValue("ImagePath"));
		}

		[Fact]
		public void CancelSavesNothing()
		{
			Form1 f = Open();
			Get<NumericUpDown>(f, "nudIBClient").Value = 3350;
			Call(f, "buttonCancel_Click", f, EventArgs.Empty);
			// Cancel leaves neither a config file nor a changed ImagePath.
			Assert.False(File.Exists(s_Dir + YaServerCFG.sDefaultCFGName));
			Assert.Equal(s_ImagePath, Registry.LocalMachine.OpenSubKey(SERVICE_KEY).GetValue("ImagePath"));
		}

		[Fact]
		public void WhoOwnsThisPortNamesTheListeningProcess()
		{
			// The test process itself listens on 3352, so it is the owner the form must name.
			TcpListener o_Listener = new TcpListener(IPAddress.Loopback, 3352);
			o_Listener.Start();
			try
			{
				Form1 f = Open();
				Get<NumericUpDown>(f, "nudIBClient").Value = 3352;
				List<string> ls = Modal(() => Call(f, "linkLabelFBClientPort_LinkClicked", f, null), o => DialogResult.OK);
				Assert.StartsWith("Port 3352 is used now.\n\nProcess = " + Process.GetCurrentProcess().ProcessName
					+ "(" + Process.GetCurrentProcess().Id + ")", ls[0]);
			}
			finally { o_Listener.Stop(); }
		}

		[Fact]
		public void AdvancedEditsTheCfgAndAsksToRestartTheService()
		{
			Form1 f = Open();
			Modal(() => Call(f, "buttonAdvanced_Click", f, EventArgs.Empty), o =>
			{
				Get<NumericUpDown>(o, "nudMonitorPort").Value = 30351;
				Get<Button>(o, "buttonOk").PerformClick();
				return DialogResult.OK;
			});
			// Two modal windows follow Next; both get No, and the text of the second is checked.
			List<string> ls = Modal(() => Call(f, "buttonNext_Click", f, EventArgs.Empty), o => DialogResult.No, o => DialogResult.No);

			Assert.StartsWith("Restart FBScanner Service to apply changes.", ls[1]);
			Assert.Equal(30351, LoadAsServer().portMonitor);
		}

		[Fact]
		public void RegistrationListsTheRegistrationFiles()
		{
			RegInfo o_RegInfo = new RegInfo();
			o_RegInfo.Name = "Test User";
			// Written before Open so the form finds the file in its install folder, s_Dir.
			o_RegInfo.Save(s_Dir + "FBScanner_RegInfo.xml");
			Form1 f = Open();
			ListBox lb = null;
			Modal(() => Call(f, "buttonRegistration_Click", f, EventArgs.Empty), o =>
			{
				lb = Get<ListBox>(o, "listBoxRegInfo");
				return DialogResult.Cancel;
			});
			Assert.StartsWith("FBScanner_RegInfo.xml: Test User, ", (string)lb.Items[0]);
		}

		[Fact]
		public void SilentSavesTheCfgForTheFoundServer()
		{
			// The parameters are static, so this test sets SILENT before calling Run.
			Form1.m_asCommandLineParams = new string[] { "SILENT" };
			Form1.Run();
			YaServerCFG o_CFG = LoadAsServer();
			Assert.Equal(3351, o_CFG.portYa);
			Assert.Equal(YaServerCFG.FIREBIRD25, o_CFG.iServerType);
		}
	}
}
