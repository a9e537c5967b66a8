/*
 * Keeps an ordered array of symbol folders with add, remove and replace matched by reference; add
 * and remove swap in a new array, and the class is marked Serializable for the binary formatter.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace MarketUpdater
{
	[Serializable]
	public class SymbolFolderList
	{
		#region Public Access

		public SymbolFolder [] Folders
		{
			get { return m_folders; }
			set { m_folders = value; }
		}

		#endregion // Public Access

		#region Public Implementation

		public SymbolFolderList() {}
		
		public void AddFolder(SymbolFolder folder)
		{
			SymbolFolder [] newFolders = new SymbolFolder[m_folders.Length+1];
			m_folders.CopyTo(newFolders, 0);
			newFolders[newFolders.Length-1] = folder;
			m_folders = newFolders;
		}
		public bool RemoveFolder(SymbolFolder folder)
		{
			// With duplicates the last matching index wins, and a folder not in the list returns
			// false with no change.
			int index = -1;
			for (int i=0; i<m_folders.Length; i++)
				if (m_folders[i]==folder)
					index = i;

			if (index==-1)
				return false;

			SymbolFolder [] newFolders = new SymbolFolder[m_folders.Length-1];
			for (int i=0; i<m_folders.Length-1; i++)
				if (i<index)
					newFolders[i] = m_folders[i];
				else 
					newFolders[i] = m_folders[i+1];
			m_folders = newFolders;
			return true;
		}
		public bool ReplaceFolder(SymbolFolder newFolder, SymbolFolder oldFolder)
		{
			int index = -1;
			for (int i=0; i<m_folders.Length; i++)
				if (m_folders[i]==oldFolder)
					index = i;

			if (index==-1)
				return false;

			// Replacement happens in place in the current array, so a reference obtained from
			// Folders sees it.
			m_folders[index] = newFolder;
			return true;
		}

		#endregion // Public Implementation

		#region Private Instances

		SymbolFolder [] m_folders = new SymbolFolder[0];

		#endregion // Private Instances
	}
}
