using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;

using MarketUpdater.Forms;

namespace MarketUpdater
{
	/// <summary>
	/// The program's start, and the settings every part reads. The settings are loaded from the
	/// last run's file when the class is first touched and saved when the main window closes.
	/// </summary>
	public class App
	{
		#region members

		private static OptimizationSettings m_settings;
		public static OptimizationSettings Settings
		{
			get { return m_settings; }
		}

		/// <summary>
		/// The folder that holds what one run saves for the next.
		/// </summary>
		public static string DataFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MarketUpdater"); }
		}

		private static string SettingsPath
		{
			get { return Path.Combine(DataFolder, "settings.bin"); }
		}

		#endregion

		static App()
		{
			Load();
		}

		[STAThread]
		public static void Main()
		{
			Registration.RegisterInvocation();
			InitialRegistrationForm registrationForm = new InitialRegistrationForm();
			if (registrationForm.ShowDialog() == DialogResult.OK)
			{
				MainForm mainForm = new MainForm();
				mainForm.Closed += new EventHandler(MainForm_Closed);
				Application.Run(mainForm);
			}
		}

		private static void MainForm_Closed(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Reads what the last run saved; a first run gets the defaults.
		/// </summary>
		public static void Load()
		{
			if (File.Exists(SettingsPath))
			{
				using (FileStream stream = File.OpenRead(SettingsPath))
				{
					m_settings = (OptimizationSettings)new BinaryFormatter().Deserialize(stream);
				}
			}
			else
			{
				m_settings = CreateDefaultSettings();
			}
		}

		public static void Save()
		{
			Directory.CreateDirectory(DataFolder);
			using (FileStream stream = File.Create(SettingsPath))
			{
				new BinaryFormatter().Serialize(stream, m_settings);
			}
		}

		/// <summary>
		/// The settings dialog's own starting values, with dates taken from the data.
		/// </summary>
		private static OptimizationSettings CreateDefaultSettings()
		{
			OptimizationSettings settings = new OptimizationSettings();
			settings.NumberOfGenerations = 1;
			settings.SizeOfGeneration = 10;
			settings.ComplexityOfNewGenerations = 3;
			settings.PercentElite = 0.1;
			settings.PercentMutate = 0.5;
			settings.PercentCrossover = 0.2;
			settings.PercentEvolvable = 0.2;
			settings.MinimumPercentUsable = 10;
			settings.NumberInitialTrials = 10;
			settings.NumberFinalTrials = 1000;
			settings.MinimumSharePrice = 1;
			settings.MinimumAnnualTrades = 1;
			settings.InitialAllocationPerStock = 5000;
			settings.MaximumStartDate = true;
			settings.FixedStartDate = DateTime.Today.AddYears(-5);
			settings.MaximumEndDate = true;
			settings.FixedEndDate = DateTime.Today;
			settings.SmtpServer = "localhost";
			settings.KnownEmails = new ArrayList();
			return settings;
		}
	}
}
