/*
 * Marks ranges of list view items as protected by holding their first and last items rather than
 * indices, so a range keeps its position relative to its items when rows shift. The collection
 * answers whether an index is protected by looking up each boundary item's current position in the
 * list.
 */
using System;
using System.Collections;

using System.Windows.Forms;

namespace MarketUpdater.Controls
{
	/// <summary>
	/// A contiguous range of items in a list, bounded by a start
	/// and an end item, that is protected.
	/// </summary>
	public class ProtectedRegion
	{
		#region Class variables
		private ListViewItem m_start;
        private ListViewItem m_end;
		#endregion

		#region Accessors
		public ListViewItem Start
		{
			get {return m_start;}
			set {m_start = value;}
		}
		public ListViewItem End
		{
			get {return m_end;}
			set {m_end = value;}
		}
		#endregion

		public ProtectedRegion(ListViewItem start, ListViewItem end)
		{
            m_start = start;
			m_end = end;
		}
	}

    /// <summary>
    /// A collection of protected regions.
    /// </summary>
    public class ProtectedRegionCollection
    {
        #region Class variables
        /// <summary>
        /// Regions are kept in an untyped list, and IsProtected casts every entry to
        /// ProtectedRegion.
        /// </summary>
        private ArrayList m_regions = new ArrayList();
        #endregion

        #region Accessors
        public ArrayList Regions
        {
            get {return m_regions;}
            set {m_regions = value;}
        }
        #endregion

        #region Member functions from ProtectedRegion
        /// <summary>
        /// Returns true when testIndex lies between a region's start and end positions, inclusive.
        /// For example, with the start item at 2 and the end at 5, index 5 is protected and 6 is
        /// not. A negative index returns false before any lookup. A boundary item missing from
        /// allItems throws ApplicationException. If End sits before Start, that region matches no
        /// index.
        /// </summary>
        public bool IsProtected(int testIndex, ListView.ListViewItemCollection allItems)
        {
            if(testIndex < 0)
                return false;

            foreach(ProtectedRegion region in m_regions)
            {
                int startIndex = allItems.IndexOf(region.Start);
                if(startIndex < 0)
                    throw(new System.ApplicationException("region start was unknown!"));

                int stopIndex = allItems.IndexOf(region.End);
                if(stopIndex < 0)
                    throw(new System.ApplicationException("region end was unknown!"));

                if(testIndex >= startIndex && testIndex <= stopIndex)
                    return true;
            }
            return false;
        }
        #endregion
	}
}
