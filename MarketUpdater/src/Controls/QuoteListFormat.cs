/*
 * Holds the list's display settings: named foreground/background pairs, named fonts, gridline
 * flags, the refresh interval in seconds and an upper-case switch. Colours and fonts are looked up
 * by string key, so the names the list asks for must match the ones seeded in the constructor.
 */
using System;
using System.Collections;
using System.Drawing;

namespace MarketUpdater.Controls
{
	#region Format Classes

	/// <summary>
	/// Both colours start Transparent when built with the default constructor.
	/// </summary>
	[Serializable]
	public class QuoteFieldColors
	{
		public Color		Foreground
		{
			get{return m_foreground;}
			set{m_foreground = value;}
		}

		public Color		Background
		{
			get{return m_background;}
			set{m_background = value;}
		}

		
		Color				m_foreground = Color.Transparent;
		Color				m_background = Color.Transparent;
	
		public QuoteFieldColors()
		{
		}
	
		public QuoteFieldColors(Color foreground, Color background)
		{
			m_foreground = foreground;
			m_background = background;
		}
	}

	[Serializable]
	public class QuoteListFormat
	{
		#region Properties

		/// <summary>
		/// Values are expected to be QuoteFieldColors; a key the table lacks yields null, and the
		/// list's lookups then fail when reading Background.
		/// </summary>
		public Hashtable Colors
		{
			get{return m_colors;}
			set{m_colors = value;}
		}

		public Hashtable Fonts
		{
			get{return m_fonts;}
			set{m_fonts = value;}
		}

		public bool ShowVerticalGridlines
		{
			get{return m_showVerticalGridlines;}
			set{m_showVerticalGridlines = value;}
		}

		public bool	ShowHorizontalGridlines
		{
			get{return m_showHorizontalGridlines;}
			set{m_showHorizontalGridlines = value;}
		}

		public int UpdateIntervalSeconds
		{
			get{return m_updateIntervalSeconds;}
			set{m_updateIntervalSeconds = value;}
		}

		public bool ConvertToUppercase
		{
			get{return m_convertToUppercase;}
			set{m_convertToUppercase = value;}
		}

		#endregion

		#region Fields

		Hashtable			m_fonts										= new Hashtable();
		Hashtable			m_colors									= new Hashtable();
		bool				m_showVerticalGridlines						= true;
		bool				m_showHorizontalGridlines					= true;
		/// <summary>
		/// Seconds; the list multiplies by 1000 for the timer, so 10 gives 10000 ms.
		/// </summary>
		int					m_updateIntervalSeconds						= 10;
		/// <summary>
		/// Applied to every cell text on each refresh, not to the symbols themselves.
		/// </summary>
		bool				m_convertToUppercase						= true;

		#endregion

		#region Constructors

		public QuoteListFormat()
		{
			// set up default colors

			m_colors["Displayed Values"]		= new QuoteFieldColors(Color.Black,			Color.White		);
			m_colors["Headings"]				= new QuoteFieldColors(Color.Black,			Color.Beige		);
			m_colors["Label Row"]				= new QuoteFieldColors(Color.White,			Color.Navy		);
			// Same as "Displayed Values" by default, so an unchanged symbol cell looks like the
			// others.
			m_colors["Symbol Column"]			= new QuoteFieldColors(Color.Black,			Color.White		);
			m_colors["Loading Symbols"]			= new QuoteFieldColors(Color.Gray,			Color.White		);
			m_colors["Update Indication"]		= new QuoteFieldColors(Color.Black,			Color.Gold		);
			m_colors["Grid Border"]				= new QuoteFieldColors(Color.FromArgb(55, 55, 55),	Color.Transparent	);
			m_colors["Frozen Column Indication"] = new QuoteFieldColors(Color.FromArgb(55, 55, 55),	Color.Transparent	);
			m_colors["Alert Enabled"]			= new QuoteFieldColors(Color.Blue,			Color.Transparent	);
			m_colors["Alert Triggered"]			= new QuoteFieldColors(Color.Yellow,		Color.Transparent	);
			m_colors["Past Triggered Alert"]	= new QuoteFieldColors(Color.Fuchsia,		Color.Transparent	);
			m_colors["Information Conditions"]	= new QuoteFieldColors(Color.Yellow,		Color.Transparent	);
			m_colors["Error Conditions"]		= new QuoteFieldColors(Color.Red,			Color.Transparent	);
			m_colors["Column Break"]			= new QuoteFieldColors(Color.Gray,			Color.Transparent	);

			// set up default fonts

			m_fonts["Grid Values"]				= new Font("Arial", 8, FontStyle.Regular);
			// Both fonts are Arial 8 regular; the list's row builders read "Grid Values".
			m_fonts["Headings"]					= new Font("Arial", 8, FontStyle.Regular);
		}

		#endregion
	}

	#endregion
}
