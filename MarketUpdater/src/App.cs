using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

using Markets;
using MarketUpdater.Forms;

namespace MarketUpdater
{
	/// <summary>
	/// The program's start, and the settings every part reads. The settings, the symbol folders and
	/// the strategy folders are loaded from the last run's files when the class is first touched
	/// and saved when the main window closes.
	/// </summary>
	public class App
	{
		#region members

		private static OptimizationSettings m_settings;
		public static OptimizationSettings Settings
		{
			get { return m_settings; }
		}

		private static SymbolFolderList m_symbolFolderList;
		/// <summary>
		/// The symbol folders; the main window shows them in its symbol tree and puts the tree's
		/// folders back here when it closes.
		/// </summary>
		public static SymbolFolderList SymbolFolderList
		{
			get { return m_symbolFolderList; }
			set { m_symbolFolderList = value; }
		}

		private static StrategyFolderList m_strategyFolderList;
		/// <summary>
		/// The strategy folders, with their results and distribution settings; the main window
		/// shows them in its strategy tree and puts the tree's folders back here when it closes.
		/// </summary>
		public static StrategyFolderList StrategyFolderList
		{
			get { return m_strategyFolderList; }
			set { m_strategyFolderList = value; }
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

		private static string SymbolFoldersPath
		{
			get { return Path.Combine(DataFolder, "symbolfolders.xml"); }
		}

		private static string StrategyFoldersPath
		{
			get { return Path.Combine(DataFolder, "strategyfolders.xml"); }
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

			if (File.Exists(SymbolFoldersPath))
			{
				m_symbolFolderList = (SymbolFolderList)ReadXml(SymbolFoldersPath, typeof(SymbolFolderList));
				// Parent is not serialized, so each symbol is given its folder again.
				foreach (SymbolFolder folder in m_symbolFolderList.Folders)
				{
					foreach (DataElement element in folder.Symbols)
					{
						element.Parent = folder;
					}
				}
			}
			else
			{
				m_symbolFolderList = CreateDefaultSymbolFolders();
			}

			if (File.Exists(StrategyFoldersPath))
			{
				m_strategyFolderList = (StrategyFolderList)ReadXml(StrategyFoldersPath, typeof(StrategyFolderList));
			}
			else
			{
				m_strategyFolderList = new StrategyFolderList();
			}
		}

		public static void Save()
		{
			Directory.CreateDirectory(DataFolder);
			using (FileStream stream = File.Create(SettingsPath))
			{
				new BinaryFormatter().Serialize(stream, m_settings);
			}
			WriteXml(SymbolFoldersPath, m_symbolFolderList);
			WriteXml(StrategyFoldersPath, m_strategyFolderList);
		}

		private static object ReadXml(string path, Type type)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				return new XmlSerializer(type).Deserialize(stream);
			}
		}

		private static void WriteXml(string path, object value)
		{
			using (FileStream stream = File.Create(path))
			{
				new XmlSerializer(value.GetType()).Serialize(stream, value);
			}
		}

		/// <summary>
		/// The settings dialog's own starting values; the update takes the whole history.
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

		/// <summary>
		/// The one folder a first run starts with, "Nasdaq 100" with that index's members, written
		/// to a directory of its own under DataFolder until the user picks another. When the
		/// members cannot be fetched the folder starts empty; Edit folder fills it.
		/// </summary>
		private static SymbolFolderList CreateDefaultSymbolFolders()
		{
			SymbolFolder folder = new SymbolFolder("Nasdaq 100", Path.Combine(DataFolder, "Nasdaq 100"));
			try
			{
				folder.SymbolsAsStrings = (string[])YahooComponents.GetComponents(Indices.Nasdaq100).ToArray(typeof(string));
			}
			catch (Exception e)
			{
				Utilities.Log.Msg("The members of the Nasdaq 100 could not be fetched: " + e.Message);
			}
			Directory.CreateDirectory(folder.Destination);

			SymbolFolderList list = new SymbolFolderList();
			list.AddFolder(folder);
			return list;
		}
	}
}
