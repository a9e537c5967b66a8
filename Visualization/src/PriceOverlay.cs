/*
 * Wraps one untyped overlay list; Overlays returns that same instance, so callers add and remove
 * entries directly.
 */
using System.Collections;

namespace Visualization
{
	/// <summary>
	/// Summary description for PriceOverlay.
	/// </summary>
	public class PriceOverlay
	{
		private System.Collections.ArrayList m_overlays = new System.Collections.ArrayList();
		public System.Collections.ArrayList Overlays
		{
			get{return m_overlays;}
		}

		public PriceOverlay()
		{
		}
	}
}
