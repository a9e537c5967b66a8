/*
 * Appends one line to a fixed log file only when its folder exists, otherwise dropping the
 * message; locking the static path serializes writers within the process.
 */
using System.IO;

namespace Utilities
{
	/// <summary>
	/// this is for fast debugging - don't log too much
	/// </summary>
	public class Log
	{
		private static readonly string m_logFolder="G:/Documents and Settings/root/My Documents/Finance";
		private static readonly string m_logPath=m_logFolder+"/log.txt";
		
		static public void Msg(string output)
		{
			lock(m_logPath)
			{
				if (Directory.Exists(m_logFolder))
				{
					FileStream fs=new FileStream(m_logPath,FileMode.Append);
					TextWriter myTextWriter=new StreamWriter(fs);
					myTextWriter.WriteLine(output);
					myTextWriter.Close();
				}
			}
		}
	}
}
