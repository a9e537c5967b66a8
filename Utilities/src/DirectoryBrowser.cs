using System.Windows.Forms;

namespace Utilities
{
	/// <summary>
	/// The DirectoryBrowser object.
	/// </summary>
	public class DirectoryBrowser : System.Windows.Forms.Design.FolderNameEditor 
	{
		/// <summary>
		/// The description for the browser.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set	{ _description = value;  }
		}

		/// <summary>
		/// The directory path returned by the browser during a drop event.
		/// </summary>
		public string ReturnPath
		{
			get { return _returnPath; }
		}

		/// <summary>
		/// One browser instance is reused on every call, so its settings carry over.
		/// </summary>
		private FolderBrowser fb = new FolderBrowser();

		private string _description = "Choose Directory";
		private string _returnPath = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public DirectoryBrowser()
		{
		}

		/// <summary>
		/// Run the DirectoryBrowser.
		/// </summary>
		private DialogResult RunDialog()
		{
			fb.Description         = Description;
			fb.StartLocation = FolderBrowserFolder.MyComputer;
			DialogResult result    = fb.ShowDialog();

			// A cancelled dialog clears ReturnPath, so a path from an earlier run is never
			// returned.
			if (result == DialogResult.OK) _returnPath = fb.DirectoryPath;
			else 
				_returnPath = string.Empty;

			return result;
		}

		/// <summary>
		/// Display the dialog.
		/// </summary>
		/// <returns></returns>
		public DialogResult ShowDialog()
		{
			// Read ReturnPath after this returns OK.
			return RunDialog();
		}
	}

}
