/*
 * Keeps an ordered array of strategy folders and swaps in a new array on each add or remove; the
 * class is marked Serializable for the binary formatter. Folders are matched by reference, not by
 * content.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace MarketUpdater
{
	[Serializable]
	public class StrategyFolderList
	{
		#region Public Access

		public StrategyFolder [] Folders
		{
			get { return m_folders; }
			set { m_folders = value; }
		}

		#endregion // Public Access

		#region Public Implementation

		public StrategyFolderList() {}
		
		public void AddFolder(StrategyFolder folder)
		{
			StrategyFolder [] newFolders = new StrategyFolder[m_folders.Length+1];
			m_folders.CopyTo(newFolders, 0);
			newFolders[newFolders.Length-1] = folder;
			m_folders = newFolders;
		}
		public bool RemoveFolder(StrategyFolder folder)
		{
			// If the same folder appears more than once, the scan keeps the last index, so only
			// that copy is removed; false means no match and no change.
			int index = -1;
			for (int i=0; i<m_folders.Length; i++)
				if (m_folders[i]==folder)
					index = i;

			if (index==-1)
				return false;

			StrategyFolder [] newFolders = new StrategyFolder[m_folders.Length-1];
			for (int i=0; i<m_folders.Length-1; i++)
				if (i<index)
					newFolders[i] = m_folders[i];
				else 
					newFolders[i] = m_folders[i+1];
			m_folders = newFolders;
			return true;
		}
		public bool ReplaceFolder(StrategyFolder newFolder, StrategyFolder oldFolder)
		{
			int index = -1;
			for (int i=0; i<m_folders.Length; i++)
				if (m_folders[i]==oldFolder)
					index = i;

			if (index==-1)
				return false;

			// Replacement writes into the existing array, so a caller holding the Folders array
			// sees it, unlike with add and remove.
			m_folders[index] = newFolder;
			return true;
		}

		#endregion // Public Implementation

		#region Private Instances

		StrategyFolder [] m_folders = new StrategyFolder[0];

		#endregion // Private Instances
	}
}
