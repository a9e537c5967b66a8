/*
 * Tracks the user's registration level and a usage count in a per-user registry key, and confirms
 * a stored level with a remote server over TCP. On first use the static constructor runs
 * ValidateUsernamePassword, which seeds placeholder values, reads the stored level and drops it to
 * Unregistered when the server does not answer "ok". Each server exchange is a sequence of
 * binary-serialized strings: a greeting from ConnectToServer, a command, its arguments, one reply
 * string, then "exit".
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Configuration;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;

using Utilities;

namespace MarketUpdater
{
	public class Registration
	{
		#region RegistrationLevels

		/// <summary>
		/// Levels are stored as their ToString text, so renaming a member makes earlier stored
		/// values hit the unknown-level exception in ValidateUsernamePassword.
		/// </summary>
		public enum RegistrationLevels { Unregistered=0, RegisteredUser, FullUser };

		#endregion // RegistrationLevels

		#region Registration Instances

		private static readonly string m_usernameKey = "username";
		private static readonly string m_passwordKey = "password";
		private static readonly string m_levelKey = "level";
		private static readonly string m_registryKey = "SOFTWARE\\TORVOZO\\torvoRia\\version1.0";
		private static readonly int    m_numUnregisteredInvocationsAllowed = 10;
		private static readonly string m_salt = "<registration-salt>";
		/// <summary>
		/// One hash instance is shared by every GeneratePassword call.
		/// </summary>
		private static SHA512 m_shaM = new SHA512Managed();
		private static RegistrationLevels m_registrationLevel = RegistrationLevels.Unregistered;

		#endregion // Registration Instances

		#region Public Access

		public static RegistrationLevels RegistrationLevel
		{
			get { return m_registrationLevel; }
		}
		public static int NumUnregisteredInvocationsAllowed
		{
			get { return m_numUnregisteredInvocationsAllowed; }
		}

		#endregion // Public Access

		#region Public Implementation

		static Registration()
		{
			ValidateUsernamePassword();
		}

		/// <summary>
		/// CreateSubKey opens the key and creates it when absent, so a first run reads 0 and stores
		/// 1; the cast to int expects the value to have been written as a number.
		/// </summary>
		public static void RegisterInvocation()
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_registryKey);
			int numInvocations = (int)regKey.GetValue("Invocations", 0);
			regKey.SetValue("Invocations", numInvocations+1);
			regKey.Close();
		}
		public static int GetNumInvocations()
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_registryKey);
			int numInvocations = (int)regKey.GetValue("Invocations", 0);
			regKey.Close();
			return numInvocations;
		}
		public static string GetUsername()
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_registryKey);
			string username = (string)regKey.GetValue(m_usernameKey);
			regKey.Close();
			return username;
		}
		public static string GetPassword()
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_registryKey);
			string password = (string)regKey.GetValue(m_passwordKey);
			regKey.Close();
			return password;
		}

		/// <summary>
		/// True only while the calendar's latest date and today are before the constant, so a fixed
		/// end date does not pass it. Reading it forces the MarketCalendar fetch.
		/// </summary>
		public static bool ValidateTimeLimit()
		{
			DateTime validDate = new DateTime(2006, 1, 1);
			return MarketCalendar.LatestDate < validDate && DateTime.Today < validDate;
		} 

		public static void ValidateUsernamePassword()
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_registryKey);
			// Missing values are seeded with placeholder text, so the reads below do not return
			// null.
			if (regKey.GetValue(m_usernameKey)==null)
				regKey.SetValue(m_usernameKey, "<enter email>");
			if (regKey.GetValue(m_passwordKey)==null)
				regKey.SetValue(m_passwordKey, "<enter password>");
			if (regKey.GetValue(m_levelKey)==null)
				regKey.SetValue(m_levelKey, RegistrationLevels.Unregistered.ToString());
			string username = (string)regKey.GetValue(m_usernameKey);
			string password = (string)regKey.GetValue(m_passwordKey);
			string level = (string)regKey.GetValue(m_levelKey);
			// Any stored text other than the three level names throws, and the throw leaves the
			// static constructor, so the class fails to initialize.
			switch (level)
			{
				case "Unregistered":
					m_registrationLevel = RegistrationLevels.Unregistered;
					break;
				case "RegisteredUser":
					m_registrationLevel = RegistrationLevels.RegisteredUser;
					break;
				case "FullUser":
					m_registrationLevel = RegistrationLevels.FullUser;
					break;
				default:
					throw new ApplicationException(string.Format("unknown registration level {0}", level));
			}
			regKey.Close();

			// Only a level above Unregistered is checked; a failed check or a server error lowers
			// the level for this run but does not rewrite the registry.
			if (m_registrationLevel != RegistrationLevels.Unregistered)
				if (!CheckRegistration(username, password, m_registrationLevel))
					m_registrationLevel = RegistrationLevels.Unregistered;
		}

		public static void StoreRegistration(string username, string password, RegistrationLevels level)
		{
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_registryKey);
			regKey.SetValue(m_usernameKey, username);
			regKey.SetValue(m_passwordKey, password);
			regKey.SetValue(m_levelKey, level.ToString());
			regKey.Close();
		}

		/// <summary>
		/// The password is the hex form of a SHA-512 over the ASCII username followed by the salt,
		/// so a username always yields the same string; ASCII encoding turns non-ASCII characters
		/// into '?', so usernames that differ only there hash alike.
		/// </summary>
		public static String GeneratePassword(string username)
		{
			byte [] array = m_shaM.ComputeHash(System.Text.Encoding.ASCII.GetBytes(username+m_salt));
			return Conversion.BytesToHex(array);
		}

		/// <summary>
		/// Host and port come from the RegistrationHost and RegistrationPort app settings, and
		/// int.Parse throws if the port setting is absent or not a number. The greeting is sent
		/// before anything else, so the caller's first write is the command.
		/// </summary>
		public static TcpClient ConnectToServer()
		{
			string server = ConfigurationSettings.AppSettings["RegistrationHost"];
			IPHostEntry nameofHost = Dns.Resolve(server);
			IPAddress serverAddress = Dns.Resolve(nameofHost.HostName).AddressList[0];
			int port = int.Parse(ConfigurationSettings.AppSettings["RegistrationPort"]);
			TcpClient client = new TcpClient(server, port);
			NetworkStream clientStream = client.GetStream();
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(clientStream, @"torvoria daily");
			return client;
		}

		/// <summary>
		/// Returns true only when the server's one reply string is exactly "ok"; unlike
		/// CheckRegistration, this method does not catch connection or protocol errors.
		/// </summary>
		public static bool RequestPassword(string emailAddress)
		{
			TcpClient client = ConnectToServer();
			NetworkStream clientStream = client.GetStream();
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new StringOnlyBinder();
			bf.Serialize(clientStream, "requestPassword");
			bf.Serialize(clientStream, emailAddress);
			string result = (string)bf.Deserialize(clientStream);
			bool isOk = result.CompareTo("ok")==0;
			bf.Serialize(clientStream, "exit");
			client.Close();
			return isOk;
		}

		public static bool CheckRegistration(string emailAddress, string password, RegistrationLevels registrationLevel)
		{
			try
			{
				TcpClient client = ConnectToServer();
				NetworkStream clientStream = client.GetStream();
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new StringOnlyBinder();
				// FullUser sends checkFullUser; every other level sends checkRegisteredUser.
				bf.Serialize(clientStream, registrationLevel==RegistrationLevels.FullUser ? "checkFullUser" : "checkRegisteredUser");
				bf.Serialize(clientStream, emailAddress);
				bf.Serialize(clientStream, password);
				string result = (string)bf.Deserialize(clientStream);
				bool isOk = result.CompareTo("ok")==0;
				bf.Serialize(clientStream, "exit");
				client.Close();
				return isOk;
			}
			catch
			{
				// Any failure, including an unreachable server or a rejected reply type, shows a
				// message and counts as not registered.
				MessageBox.Show(
					"Unable to communicate with the torvoRia login server.\nPlease contact service for support.\nSee www.vendor-support.example or email help@vendor-support.example for assistance."
				);
				return false;
			}
		}

		#endregion // Public Implementation

		#region Private Implementation

		/// <summary>
		/// Its only override throws, so a reply containing any type the formatter must resolve
		/// fails with SerializationException and no object is created.
		/// </summary>
		private sealed class StringOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				throw new SerializationException(string.Format("unexpected type {0} in server reply", typeName));
			}
		}

		#endregion // Private Implementation
	}
}
