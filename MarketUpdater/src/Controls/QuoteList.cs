/*
 * A details-view ListView that shows quote rows grouped under label rows and refreshes them from a
 * thread-pool timer. The constructor builds the column actions, headers, context menu and default
 * rows, then starts the timer. Each tick gathers the valid non-label QuoteItems on the list's
 * thread, sorts their symbols by source, has the quote caches resolve and fetch them, then writes
 * each action's text into the cells on the list's thread. Menu and label-edit handlers take the
 * same lock as the refresh's row passes, and protected regions shield the index block. Dispose and
 * the callback share the timer as a lock alongside a volatile flag.
 */
namespace MarketUpdater.Controls
{
	#region Using Directives

	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Text;
	using System.Web;
	using System.Drawing;
	using System.Xml.Serialization;
	using System.Net.Sockets;
	using System.Threading;
	using System.Windows.Forms;

	#endregion

	public class QuoteList : System.Windows.Forms.ListView
	{
		#region Fields

		private System.ComponentModel.Container	components	= null;

		/// <summary>
		/// InitializeComponent replaces this menu and assigns it to ContextMenu before
		/// FormatContextMenu runs, so the menu items land in the one the control shows.
		/// </summary>
		private ContextMenu				m_contextMenu		= new ContextMenu();
		private QuoteListFormat			m_format			= new QuoteListFormat();
		private System.Threading.Timer	m_updateTimer		= null;
		/// <summary>
		/// The order here is the column order: header i, sub-item i and action i all belong
		/// together.
		/// </summary>
		private ArrayList				m_columnActions		= new ArrayList();
		/// <summary>
		/// Guards Items between the UI handlers and the refresh passes; it is also handed to the
		/// timer as its state, so both refresh passes lock this same object.
		/// </summary>
		private object					m_sychronizationObject	= string.Empty;
		private ProtectedRegionCollection	m_protectedRegions	= new ProtectedRegionCollection();
		/// <summary>
		/// Volatile because OnListThread polls it on the timer thread while Dispose sets it on the
		/// UI thread without holding the timer lock.
		/// </summary>
		private volatile bool			m_disposed			= false;

		#endregion

		#region Events and Event Handlers

		/// <summary>
		/// Raised from SelectedIndexChanged for a quote row picked while Control alone is held.
		/// </summary>
		public event SelectionEventHandler		SymbolSelected;

		#endregion

		#region Properties

		/// <summary>
		/// The refresh reads Colors, ConvertToUppercase and UpdateIntervalSeconds from whatever
		/// object is set here on each pass, but rows already built keep their fonts.
		/// </summary>
		public QuoteListFormat Format
		{
			get{return m_format;}
			set{m_format = value;}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Order matters: actions must exist before FormatHeader reads their names, and rows exist
		/// before the timer can fire.
		/// </summary>
		public QuoteList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			m_columnActions.Add(new ActionSymbolName());
			m_columnActions.Add(new ActionLastExecutionPrice());
			m_columnActions.Add(new ActionLastExecutionTime());
			m_columnActions.Add(new ActionHigh());
			m_columnActions.Add(new ActionLow());
			m_columnActions.Add(new ActionVolume());
			m_columnActions.Add(new ActionSource());

			FormatContextMenu();
			FormatHeader();
			AddItems();

			TimerCallback	timerDelegate = new System.Threading.TimerCallback(UpdateInformation);
            
			// With the default 10 seconds, the first tick comes after 10000 ms and then every
			// 10000 ms.
			m_updateTimer = new System.Threading.Timer(timerDelegate, m_sychronizationObject, Format.UpdateIntervalSeconds * 1000, Format.UpdateIntervalSeconds * 1000);

			
		}

		#endregion

		#region Methods
		/// <summary>
		/// Opens a TCP connection, reads a greeting, sends a connect command, reads ten replies,
		/// sends a disconnect and returns the transcript, with sent messages prefixed by
		/// "&gt;&gt;&gt; " and every piece ending in "|"; the client is closed even if a read
		/// throws.
		/// </summary>
		static public string Test()
		{
			string strReturn = string.Empty;
			TcpClient c = new TcpClient("datafeed.dukascopy.com", 9999);
			try
			{
			strReturn += readLine(c); 
			string message = "$connect|EUR/USD:1";
			strReturn += (">>> " + message) + "|";
			// Messages go out as ASCII ending in a NUL byte, the same terminator readLine stops
			// on.
			Byte[] outputBuffer = Encoding.ASCII.GetBytes(message + '\0');
			c.GetStream().Write(outputBuffer, 0, outputBuffer.Length);
			for( int i = 0; i < 10; i++ )
			{
				strReturn += readLine(c);
			}
			message = "$disconnect|EUR/USD";
			strReturn += (">>> " + message) + "|";
			outputBuffer = Encoding.ASCII.GetBytes(message + '\0');
			c.GetStream().Write(outputBuffer, 0, outputBuffer.Length);
			}
			finally
			{
			c.Close();
			}
			return strReturn;
		}
/// <summary>
/// Reads one byte at a time until a NUL or end of stream, mapping each byte to the char with the
/// same code, and appends "|"; at end of stream with nothing read it returns just "|".
/// </summary>
static string readLine(TcpClient socket) 
		{
			string streamIn = string.Empty;
			int readByte;

			while( (readByte = socket.GetStream().ReadByte()) != -1 ) 
			{
				if( readByte == 0 ) 
				{
					break;
				} 
				
				streamIn = streamIn + (char) readByte;
			}

			streamIn = streamIn + "|";
			return streamIn;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				// Holding the timer lock waits for a running UpdateInformation to finish before
				// the timer is disposed; a refresh waiting on this thread sees the flag and ends.
				m_disposed = true;
				lock(m_updateTimer)
				{
					m_updateTimer.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// One header per action; the symbol column is 100 pixels wide and every other column 70.
		/// </summary>
		private void FormatHeader()
		{
			foreach(IAction action in m_columnActions)
			{
				ColumnHeader	columnHeader = new ColumnHeader();
				columnHeader.Text = action.Name;
				if(action is ActionSymbolName)
				{
					columnHeader.Width = 100;
				}
				else
				{
					columnHeader.Width = 70;
				}
				Columns.Add(columnHeader);
			}
		}

		private void FormatContextMenu()
		{
			MenuItem	formatColumns	= new MenuItem("Format Columns...");
			MenuItem	formatPage		= new MenuItem("Format Page...");
			MenuItem	separator		= new MenuItem("-");

			m_contextMenu.MenuItems.Add(formatColumns);
			m_contextMenu.MenuItems.Add(formatPage);
			m_contextMenu.MenuItems.Add(separator);
			m_contextMenu.MenuItems.Add(new MenuItem("Insert Symbol...", new EventHandler(OnInsertSymbol)));
			m_contextMenu.MenuItems.Add(new MenuItem("Insert Symbol List..."));
			m_contextMenu.MenuItems.Add(new MenuItem("Insert Label Row", new EventHandler(OnInsertLabelRow)));
			// Ins and Del reach the blank-row and delete handlers through these shortcuts.
			m_contextMenu.MenuItems.Add(new MenuItem("Insert Blank Row", new EventHandler(OnInsertBlankRow), Shortcut.Ins));
			m_contextMenu.MenuItems.Add(new MenuItem("Delete Row", new EventHandler(OnDeleteRow), Shortcut.Del));
		}

		/// <summary>
		/// Builds a quote row of ten "-" cells in the grid font and displayed colours; the
		/// QuoteItem in Tag is what the refresh reads. Turning off UseItemStyleForSubItems lets
		/// each cell keep its own colours.
		/// </summary>
		private ListViewItem CreateItem(string symbol)
		{
			Font					gridValuesFont		= (Font)m_format.Fonts["Grid Values"];
			QuoteFieldColors		displayedColors		= (QuoteFieldColors)m_format.Colors["Displayed Values"];
			ListViewItem.ListViewSubItem[]	subitems			= new ListViewItem.ListViewSubItem[10];

			for (int i = 0; i < subitems.Length; i++)
			{
				subitems[i] = new ListViewItem.ListViewSubItem();
				subitems[i].Text = "-";
				subitems[i].Font = gridValuesFont;
				subitems[i].BackColor = displayedColors.Background;
				subitems[i].ForeColor = displayedColors.Foreground;
			}

			ListViewItem			item				= new ListViewItem(subitems, 0);
			item.Tag = new Markets.QuoteItem(symbol);
			item.UseItemStyleForSubItems = false;
			return item;
		}

		/// <summary>
		/// The LabelRow flag makes the refresh skip this row and makes label edits keep its
		/// QuoteItem; colours are set on the whole row.
		/// </summary>
		private ListViewItem CreateLabelRow(string label)
		{
			Font			gridValuesFont	= (Font)m_format.Fonts["Grid Values"];
			QuoteFieldColors	labelRowColors	= (QuoteFieldColors)m_format.Colors["Label Row"];

			ListViewItem	item			= new ListViewItem(label);
			Markets.QuoteItem labelItem			= new Markets.QuoteItem(label);
			labelItem.LabelRow				= true;
			item.Tag = labelItem;
			item.BackColor					= labelRowColors.Background;
			item.ForeColor					= labelRowColors.Foreground;
			return item;
		}

		private void AddItems()
		{
			ListViewItem	item;

			item = CreateLabelRow("Indices");
			Items.Add(item); 

			ListViewItem indexStart = CreateItem("qqqq");
			this.Items.Add(indexStart);
			this.Items.Add(CreateItem("spy"));
			this.Items.Add(CreateItem("dia"));
			ListViewItem indexEnd = CreateItem("iwm");
			// The region added next starts at item, which still holds the Indices label row, and
			// ends at this last index row.
			this.Items.Add(indexEnd);

			// protect this area of the table from being deleted
			m_protectedRegions.Regions.Add(new ProtectedRegion(item, indexEnd));


			Items.Add(CreateLabelRow("Foreign Exchange"));

			string[] forexSymbols;

			forexSymbols = new string[]
					{
						"chf/usd",
						"usd/jpy",
						"ind/chf",
						"usd/sar",
						"jpy/eur",
						"gbp/chf",
					};

			foreach(string value in forexSymbols)
			{
				Items.Add(CreateItem(value));
			}

			Items.Add(CreateLabelRow("Domestic Equities"));

			// "qqqq" is also an index row, so two rows share a symbol; the source-resolution step
			// updates every row whose symbol matches.
			string[] equitySymbols = new string[]
					{
						"msft",
						"klac",
						"pixr",
						"qqqq",
						"adbe",
						"adsk",
						"hgic",
						"pvn",
						"ptc",
						"onnn",
					};

			foreach(string value in equitySymbols)
			{
				Items.Add(CreateItem(value));
			}
		}

		/// <summary>
		/// Details view with full-row, single selection and first-column label editing; the
		/// handlers wired here enforce protected regions and rebind edited symbols.
		/// </summary>
		private void InitializeComponent()
		{
			m_contextMenu												= new ContextMenu();

			//
			// view
			//

			this.AllowColumnReorder										= true;
			this.AutoArrange											= false;
			this.ContextMenu											= m_contextMenu;
			this.GridLines												= true;
			this.LabelEdit												= true;
			this.MultiSelect											= false;
			this.View													= System.Windows.Forms.View.Details;
			this.FullRowSelect											= true;

			//
			// events
			//

			this.AfterLabelEdit											+= new LabelEditEventHandler(QuoteList_AfterLabelEdit);
			this.BeforeLabelEdit										+= new LabelEditEventHandler(QuoteList_BeforeLabelEdit);
			this.KeyUp													+= new KeyEventHandler(QuoteList_KeyUp);
			this.SelectedIndexChanged									+= new EventHandler(QuoteList_SelectedIndexChanged);
		}

		/// <summary>
		/// Runs on a thread-pool thread from the timer, not the UI thread, so the rows are read and
		/// written through OnListThread. The timer is stopped first so a slow fetch cannot overlap
		/// the next tick, and it is re-armed only at the end; an exception before that leaves it
		/// stopped.
		/// </summary>
		private void UpdateInformation(object synchronizationObject)
		{
			lock(m_updateTimer)
			{
				// A tick already queued when the list was disposed ends here.
				if(m_disposed)
				{
					return;
				}
				// Both -1 values stop the timer, so no tick can start while this pass runs.
				m_updateTimer.Change(-1, -1);

				ArrayList	quoteItems = new ArrayList();

				// Waits for the read pass so quoteItems is filled before sorting; false means
				// disposal began, and the method returns with the timer left stopped.
				if(!OnListThread(new MethodInvoker(delegate
				{
				lock(synchronizationObject)
				{
					foreach(ListViewItem item in Items)
					{
						Markets.QuoteItem		quote = item.Tag as Markets.QuoteItem;

						if(quote != null && quote.Valid && !quote.LabelRow)
						{
							quoteItems.Add(quote);
						}
					}
				}
				}), true))
				{
					return;
				}

				ArrayList	quoteCacheQuotes	= new ArrayList();
				ArrayList	oanda				= new ArrayList();
				ArrayList	unknown				= new ArrayList();

				// Symbols are upper-cased for the caches; a source outside these three cases is
				// left out of every list.
				foreach(Markets.QuoteItem item in quoteItems)
				{
					switch(item.Source)
					{
					case Markets.QuoteSources.Unknown:
						unknown.Add(item.Symbol.ToUpper());
						break;
					case Markets.QuoteSources.INet:
						quoteCacheQuotes.Add(item.Symbol.ToUpper());
						break;
					case Markets.QuoteSources.Forex:
						oanda.Add(item.Symbol.ToUpper());
						break;
					}
				}

				// fill unknown lists

				Markets.INetQuoteCache.RetrieveQuotes(unknown);

				// Each unknown symbol is classed as INet if its cache now holds it, else as Forex
				// (and made valid) if it has a Forex id, else marked invalid, which drops its rows
				// from later gathers. Resolved rows join a fetch list from the next tick, since
				// the lists were built above.
				foreach(string item in unknown)
				{
					if(Markets.INetQuoteCache.Quotes.ContainsKey(item))
					{
						foreach(Markets.QuoteItem quote in quoteItems)
						{
							if(quote.Symbol.ToUpper() == item)
							{
								quote.Source = Markets.QuoteSources.INet;
							}
						}
					}
					else if(Markets.ForexCache.IdFromSymbol.ContainsKey(item))
					{
						foreach(Markets.QuoteItem quote in quoteItems)
						{
							if(quote.Symbol.ToUpper() == item)
							{
								quote.Valid = true;
								quote.Source = Markets.QuoteSources.Forex;
							}
						}
					}
					else
					{
						foreach(Markets.QuoteItem quote in quoteItems)
						{
							if(quote.Symbol.ToUpper() == item)
							{
								quote.Valid = false;
								quote.Source = Markets.QuoteSources.Unknown;
							}
						}
					}
				}
			
				// fill lists with valid quotes

				Markets.INetQuoteCache.RetrieveQuotes(quoteCacheQuotes);
				// These fetches run on the timer thread while holding the timer lock, so a Dispose
				// meanwhile blocks until they return.
				Markets.ForexCache.RetrieveQuotes(oanda);

				// Posted without waiting, so the timer is re-armed while the write pass may still
				// be queued.
				OnListThread(new MethodInvoker(delegate
				{
				lock(m_sychronizationObject)
				{
					BeginUpdate();

					foreach(ListViewItem item in Items)
					{
						Markets.QuoteItem		quote = item.Tag as Markets.QuoteItem;

						if(quote == null || quote.LabelRow)
						{
							continue;
						}
						// Bounded by both counts; with seven actions only cells 0 to 6 of the ten
						// are written.
						for(int i = 0; i < Columns.Count && i < m_columnActions.Count; i++)
						{
							IAction	action = m_columnActions[i] as IAction;
							ListViewItem.ListViewSubItem	subitem = item.SubItems[i];

							bool updated = false;

							string newText = action.Process(quote);

							if(Format.ConvertToUppercase)
							{
								newText = newText.ToUpper();
							}

							if(subitem.Text != newText)
							{
								subitem.Text = newText;
								updated = true;
							}

							// A changed cell turns "Update Indication" (gold by default) and falls
							// back on the next pass that finds it unchanged, so a new price stays
							// highlighted for one interval; an unchanged symbol cell uses "Symbol
							// Column".
							string colorKey = updated ? "Update Indication" : "Displayed Values";

							if(i == 0 && !updated)
							{
								colorKey = "Symbol Column";
							}

							Color background = (Format.Colors[colorKey] as QuoteFieldColors).Background;
							Color foreground = (Format.Colors[colorKey] as QuoteFieldColors).Foreground;

							if(background != subitem.BackColor)
								subitem.BackColor = background;
							if(foreground != subitem.ForeColor)
								subitem.ForeColor = foreground;
						}
					}

					EndUpdate();
				}
				}), false);

				// Re-armed with the current interval, so changing UpdateIntervalSeconds to 5 makes
				// the next tick come 5000 ms later.
				m_updateTimer.Change(Format.UpdateIntervalSeconds * 1000, Format.UpdateIntervalSeconds * 1000);
			}
		}

		/// <summary>
		/// Runs part of a refresh on the list's own thread, the only one that may touch it; a list
		/// with no window yet runs it here. With wait set, returns once it has run, or false once
		/// the list is being disposed, as Dispose waits on that thread for the refresh to end.
		/// </summary>
		private bool OnListThread(MethodInvoker rows, bool wait)
		{
			// With no window handle yet, or when already on the list's thread, the pass runs
			// inline and counts as done.
			if(!InvokeRequired)
			{
				rows();
				return true;
			}
			// The posted pass checks the flag again so one queued before disposal leaves the list
			// untouched.
			IAsyncResult result = BeginInvoke(new MethodInvoker(delegate
			{
				if(!m_disposed)
				{
					rows();
				}
			}));
			// Polling every 100 ms lets the wait notice disposal while the UI thread is blocked in
			// Dispose on the timer lock.
			while(wait && !result.AsyncWaitHandle.WaitOne(100, false))
			{
				if(m_disposed)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The dialog is offered the Forex symbol names; on OK the chosen symbols go before the
		/// single selected row, or are appended when none or several are selected or the row is
		/// protected.
		/// </summary>
		public void OnInsertSymbol(object sender, EventArgs args)
		{
			ArrayList	symbols			= new ArrayList();

			IDictionaryEnumerator	enumerator	= Markets.ForexCache.IdFromSymbol.GetEnumerator();

			while(enumerator.MoveNext())
			{
				symbols.Add((string)enumerator.Key);
			}

			AddSymbolDialog		dialog = new AddSymbolDialog();
			
			dialog.AddSymbols(symbols);

			DialogResult result = dialog.ShowDialog();

			if(result != DialogResult.OK)
			{
				return;
			}

			lock(m_sychronizationObject)
			{
				if(SelectedIndices.Count == 1 && !m_protectedRegions.IsProtected(SelectedIndices[0], Items))
				{
					foreach(string symbol in dialog.SelectedSymbols)
					{
						ListViewItem item = CreateItem(symbol);
						Items.Insert(SelectedIndices[0], item);
					}
				}
				else
				{
					foreach(string symbol in dialog.SelectedSymbols)
					{
						Items.Add(CreateItem(symbol));
					}
				}
			}
		}

		/// <summary>
		/// Inserts a placeholder label for the user to rename, following the same insert-or-append
		/// rule as the symbol insert.
		/// </summary>
		public void OnInsertLabelRow(object sender, EventArgs args)
		{
			lock(m_sychronizationObject)
			{
				if(SelectedIndices.Count == 1 && !m_protectedRegions.IsProtected(SelectedIndices[0], Items))
				{
					Items.Insert(SelectedIndices[0], CreateLabelRow("(type new label)"));
				}
				else
				{
					Items.Add(CreateLabelRow("(type new label)"));
				}
			}
		}

		/// <summary>
		/// A blank row is a quote row for "---", placed by the same rule.
		/// </summary>
		public void OnInsertBlankRow(object sender, EventArgs args)
		{
			lock(m_sychronizationObject)
			{
				if(SelectedIndices.Count == 1 && !m_protectedRegions.IsProtected(SelectedIndices[0], Items))
				{
					Items.Insert(SelectedIndices[0], CreateItem("---"));
				}
				else
				{
					Items.Add(CreateItem("---"));
				}
			}
		}

		/// <summary>
		/// Works only with exactly one row selected and leaves protected rows in place; selection
		/// then moves to the row now at that index, or to the first row once the last was removed,
		/// e.g. deleting index 5 of six rows selects row 0.
		/// </summary>
		public void OnDeleteRow(object sender, EventArgs args)
		{
			int currentIndex = 0;

			lock(m_sychronizationObject)
			{
				if(SelectedItems.Count != 1)
				{
					return;
				}

				currentIndex = SelectedIndices[0];

				if(!m_protectedRegions.IsProtected(currentIndex, Items))
				{
					Items.RemoveAt(currentIndex);
				}
				Focus();

				if (currentIndex < Items.Count)
				{
					Items[currentIndex].Selected = true;
				}
				else if (Items.Count > 0)
				{
					Items[0].Selected = true;
				}
			}
		}

		/// <summary>
		/// Any row inside a protected region cannot be renamed.
		/// </summary>
		private void QuoteList_BeforeLabelEdit(object sender, LabelEditEventArgs args)
		{
			if(m_protectedRegions.IsProtected(args.Item, Items))
			{
				args.CancelEdit = true;
			}
		}

		private void QuoteList_AfterLabelEdit(object sender, LabelEditEventArgs args)
		{
			// A null Label means the edit was cancelled, so the row is left as it was; a label row
			// keeps its QuoteItem and takes only the new text.
			if(args.Label == null || (Items[args.Item].Tag as Markets.QuoteItem).LabelRow)
			{
				return;
			}

			lock(m_sychronizationObject)
			{
				ListViewItem	item	= Items[args.Item];
				// An empty label becomes "---"; otherwise the symbol is upper-cased and a new
				// QuoteItem replaces the old one, discarding its state.
				string			symbol	= args.Label == string.Empty ? "---" : args.Label.ToUpper();

				item.Tag = new Markets.QuoteItem(symbol);

				QuoteFieldColors	loadingSymbolsColors	= (QuoteFieldColors)Format.Colors["Loading Symbols"];

				foreach(ListViewItem.ListViewSubItem subitem in item.SubItems)
				{
					// Every cell shows "Loading..." in the loading colours until a later refresh
					// rewrites it.
					subitem.Text = "Loading...";
					subitem.ForeColor = loadingSymbolsColors.Foreground;
					subitem.BackColor = loadingSymbolsColors.Background;
				}
			}
		}

		public void RefreshQuotes()
		{
			// The next tick comes in 100 ms, then at the normal period; during a running pass the
			// re-arm at its end overrides this.
			m_updateTimer.Change(100, Format.UpdateIntervalSeconds * 1000);
		}

		private void QuoteList_KeyUp(object sender, KeyEventArgs args)
		{
			if(args.KeyCode == Keys.F5)
			{
				RefreshQuotes();
			}
		}

		private void QuoteList_SelectedIndexChanged(object sender, EventArgs args)
		{
			if(SelectedItems.Count < 1)
			{
				return;
			}

			Markets.QuoteItem quote = SelectedItems[0].Tag as Markets.QuoteItem;

			if(quote == null || quote.LabelRow)
			{
				return;
			}

			// The equality test means Control alone, so Ctrl+Shift does not raise the event.
			if(ModifierKeys == Keys.Control && SymbolSelected != null)
			{
				SymbolSelected(this, new SelectionEventArgs(quote));
			}
		}

		#endregion
	}
}
