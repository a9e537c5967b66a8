using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MarketUpdater;
using MarketUpdater.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Drives the program's own windows: a timer on the UI thread hands each newly shown form to
	/// a handler, which reads it and closes it the way a user would.
	/// </summary>
	public static class Ui
	{
		public static void Run(ThreadStart start, Action<Form> onForm)
		{
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				ArrayList seen = new ArrayList();
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 200;
				timer.Tick += (s, e) =>
				{
					foreach (Form form in new ArrayList(Application.OpenForms))
					{
						if (form.Visible && !form.InvokeRequired && !seen.Contains(form))
						{
							seen.Add(form);
							try { onForm(form); }
							catch (Exception ex) { failure = failure ?? ex; form.Close(); }
						}
					}
				};
				timer.Start();
				try { start(); }
				catch (Exception ex) { failure = failure ?? ex; }
				timer.Dispose();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(60000), "the windows did not close");
			if (failure != null)
				throw new Exception("UI failure", failure);
		}

		/// <summary>
		/// Opens the main window on the given folders and hands it to onMain, runs the script on its
		/// thread, then closes it; every other form goes to onOther.
		/// </summary>
		public static void RunMainWindow(SymbolFolderList folders, Action<MainForm> onMain, Action script, Action<Form> onOther)
		{
			App.SymbolFolderList = folders;
			Exception failure = null;
			Run(() => Application.Run(new MainForm()), form =>
			{
				if (form is MainForm)
				{
					onMain((MainForm)form);
					form.BeginInvoke((MethodInvoker)(() =>
					{
						try { script(); }
						catch (Exception e) { failure = e; }
						form.Close();
					}));
				}
				else
					onOther(form);
			});
			if (failure != null)
				throw new Exception("script failed", failure);
		}

		public static string NewDirectory(string prefix)
		{
			string path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Raises Activated as the window manager does when the window gets the focus.
		/// </summary>
		public static void Activate(Form form)
		{
			typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
		}
	}

	[Collection("registry")]
	public class StartTests
	{
		const string Key = "SOFTWARE\\TORVOZO\\torvoRia\\version1.0";

		static void SetInvocations(int count)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(Key);
			key.SetValue("Invocations", count);
			key.Close();
		}

		/// <summary>
		/// Runs Main with the count of earlier runs given; returns the registration form's text and
		/// whether the main window opened after "register later".
		/// </summary>
		static bool RunMain(int earlierRuns, out string status)
		{
			SetInvocations(earlierRuns);
			string text = null;
			bool mainOpened = false;
			Ui.Run(App.Main, form =>
			{
				if (form is InitialRegistrationForm)
				{
					Ui.Activate(form);
					text = Ui.Field<Label>(form, "m_label1").Text;
					Ui.Field<Button>(form, "m_registerLaterButton").PerformClick();
				}
				else if (form is MainForm)
				{
					mainOpened = true;
					form.Close();
				}
			});
			status = text;
			return mainOpened;
		}

		[Fact]
		public void MainCountsTheRunAndOpensTheMainWindowUnderTheLimit()
		{
			string status;
			Assert.True(RunMain(3, out status));
			Assert.Equal(4, Registration.GetNumInvocations());
			Assert.Contains("run 6 more times", status);

			// the tenth run is the last one allowed
			Assert.True(RunMain(9, out status));
			Assert.Contains("run 0 more times", status);
		}

		[Fact]
		public void RegisterLaterPastTheLimitKeepsTheMainWindowShut()
		{
			string status;
			Assert.False(RunMain(Registration.NumUnregisteredInvocationsAllowed, out status));
			Assert.Contains("exceeded the limit", status);
		}

		[Fact]
		public void MenuItemsOpenTheirDialogs()
		{
			ArrayList opened = new ArrayList();
			Ui.Run(() => Application.Run(new MainForm()), form =>
			{
				if (form is MainForm)
				{
					// each dialog is modal, so the clicks run outside the timer's tick
					form.BeginInvoke((MethodInvoker)(() =>
					{
						foreach (string item in new string[] { "m_settingsMenuItem", "m_gettingStartedMenuItem", "m_feedbackMenuItem", "m_aboutMenuItem", "m_exitMenuItem" })
							Ui.Field<MenuItem>(form, item).PerformClick();
					}));
				}
				else
				{
					opened.Add(form.GetType());
					form.Close();
				}
			});
			Assert.Equal(new object[] { typeof(SettingsForm), typeof(GettingStarted), typeof(FeedbackForm), typeof(About) }, opened.ToArray());
		}

		[Fact]
		public void SettingsEditedInTheDialogAreThereAtTheNextStart()
		{
			uint size = App.Settings.SizeOfGeneration == 20 ? 30u : 20u;
			Ui.Run(() =>
			{
				SettingsForm form = new SettingsForm();
				form.Settings = App.Settings;
				form.ShowDialog();
			}, form =>
			{
				Ui.Field<NumericUpDown>(form, "m_generationSize").Value = size;
				Ui.Field<TextBox>(form, "m_smtpTextBox").Text = "localhost";
				Ui.Field<Button>(form, "m_okButton").PerformClick();
			});
			Assert.Equal(size, App.Settings.SizeOfGeneration);

			App.Save();
			App.Load();
			Assert.Equal(size, App.Settings.SizeOfGeneration);
			Assert.Equal("localhost", App.Settings.SmtpServer);
			Assert.NotNull(App.Settings.KnownEmails);
		}
	}
}
