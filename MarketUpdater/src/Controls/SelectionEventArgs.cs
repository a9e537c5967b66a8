/*
 * Event data that carries the selected QuoteItem to handlers. The item is set once at construction
 * and exposed read-only.
 */
using System;
using System.Web;

using Markets;
using Utilities;
using System.Windows.Forms;

namespace MarketUpdater.Controls
{
	/// <summary>
	/// Carries the quote item that was selected.
	/// </summary>
	public class SelectionEventArgs : EventArgs
	{
		#region Class variables
		private QuoteItem m_selectedItem;
        #endregion

		#region Accessors
		public QuoteItem SelectedItem
		{
			get{return m_selectedItem;}
		}
        #endregion

		public SelectionEventArgs(QuoteItem selectedItem)
		{
			m_selectedItem = selectedItem;
		}
	}

}
