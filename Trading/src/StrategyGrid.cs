using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace Trading
{
/// <summary>
/// This class is used to display the results of strategies being tested.
/// Call AddStrategy to add a strategy and recalculate the results and 
/// this class will hold and display them and grade the results if they
/// are sortable.
/// </summary>
public class StrategyGrid : DataGrid
{
	private ArrayList m_strategyList = new ArrayList();
	private DataSet m_set;
	public event EventHandler StrategySelected;
	public event EventHandler TestSelected;
	private TestHarness m_currentStrategy;
	private int m_testIndex;

	public TestHarness CurrentStrategy
	{
		get { return m_currentStrategy; }
	}
	public int CurrentTest
	{
		get { return m_testIndex; }
	}

	public StrategyGrid()
	{
		m_set = new DataSet();
		MakeParentTable();
		MakeChildTable();
		MakeDataRelation();
		// Binds the grid to the parent table, so strategies show first and each row can expand
		// through the DetailedResults relation.
		SetDataBinding(m_set, "ParentTable");
		CurrentCellChanged += new EventHandler(StrategyGrid_CurrentCellChanged);
	}

	public void AddStrategy(TestHarness strategy)
	{
		//add strategy to list
		m_strategyList.Add(strategy);

		//add results to table
		DataTable resultsTable = m_set.Tables["ParentTable"];
		object[] overviewRow = new object[4];
		// Left null so the Strategy column's AutoIncrement fills in the key when the row is added.
		overviewRow[0] = null;
		overviewRow[1] = Math.Round(strategy.Results.ProfitDollars,2);
		overviewRow[2] = Math.Round(100*strategy.Results.ProfitPercent,1);
		overviewRow[3] = strategy.Results.NumberOfTrades;
		DataRow overviewRowWrapper = resultsTable.NewRow();
		overviewRowWrapper.ItemArray = overviewRow;
		resultsTable.Rows.Add(overviewRowWrapper);
		// Reads back the auto-assigned key so the detail rows can point to their parent through
		// the relation.
		int index = (int)overviewRowWrapper[0];

		DataTable detailsTable = m_set.Tables["ResultsTable"];
		TradeResults result;

		//get substrategy details
		int resultIndex=0;
		foreach(object trobj in strategy.Results.TradeResults)
		{
			result=(TradeResults)trobj;
			object[] detailRow = new object[6];
			// This per-strategy counter goes into resultID and becomes the test index that the
			// detail selection reports.
			detailRow[0] = resultIndex++;
			detailRow[1] = result.Symbol;
			detailRow[2] = Math.Round(result.ProfitDollars,2);
			detailRow[3] = Math.Round(100*result.ProfitPercent,1);
			detailRow[4] = result.NumberOfTrades;
			// Must equal the parent's Strategy key, or the detail row fails the relation's foreign
			// key constraint.
			detailRow[5] = index;
			DataRow detailRowWrapper = detailsTable.NewRow();
			detailRowWrapper.ItemArray = detailRow;
			detailsTable.Rows.Add(detailRowWrapper);
		}
	}

	/// <summary>
	/// Sets up a table representing the overview of the strategy
	/// performance (does not include details)
	/// </summary>
	private void
		MakeParentTable()
	{
		// Create a new DataTable titled 'ParentTable'
		DataTable parentTable = new DataTable("ParentTable");
		
		// Add strategy column
		DataColumn strategyIndexColumn = new DataColumn();
		strategyIndexColumn.DataType = System.Type.GetType("System.Int32");
		strategyIndexColumn.ColumnName = "Strategy";
		// Keys start at 0 and go up by 1, so they match the position in m_strategyList, which is
		// what GetBestStrategies and the selection handler look up.
		strategyIndexColumn.AutoIncrement = true;
		strategyIndexColumn.ReadOnly = true;
		strategyIndexColumn.Unique = true;
		parentTable.Columns.Add(strategyIndexColumn);

		//add profit dollar column
		DataColumn profitDollarColumn = new DataColumn();
		profitDollarColumn.DataType = System.Type.GetType("System.Double");
		profitDollarColumn.ColumnName = "Profit $";
		profitDollarColumn.AutoIncrement = false;
		profitDollarColumn.ReadOnly = true;
		profitDollarColumn.Unique = false;
		parentTable.Columns.Add(profitDollarColumn);

		//add profit percent column
		DataColumn profitPercentColumn = new DataColumn();
		profitPercentColumn.DataType = System.Type.GetType("System.Double");
		profitPercentColumn.ColumnName = "Profit %";
		profitPercentColumn.AutoIncrement = false;
		profitPercentColumn.ReadOnly = true;
		profitPercentColumn.Unique = false;
		parentTable.Columns.Add(profitPercentColumn);

		//add number of trades column
		DataColumn tradesColumn = new DataColumn();
		tradesColumn.DataType = System.Type.GetType("System.Int32");
		tradesColumn.ColumnName = "Trades";
		tradesColumn.AutoIncrement = false;
		tradesColumn.ReadOnly = true;
		tradesColumn.Unique = false;
		parentTable.Columns.Add(tradesColumn);
		
		// Make the ID column the primary key column.
		DataColumn[] PrimaryKeyColumns = new DataColumn[1];
		PrimaryKeyColumns[0] = parentTable.Columns["Strategy"];
		parentTable.PrimaryKey = PrimaryKeyColumns;

		// Add the new DataTable to the DataSet.
		m_set.Tables.Add(parentTable);
	}
	/// <summary>
	/// Sets up a table representing the details of the strategy results
	/// </summary>
	private void
		MakeChildTable()
	{
		// Create a new DataTable titled 'results'
		DataTable resultsTable = new DataTable("ResultsTable");

		//add result number (group)
		DataColumn resultIndexColumn = new DataColumn();
		resultIndexColumn.DataType = System.Type.GetType("System.Int32");
		resultIndexColumn.ColumnName = "resultID";
		resultIndexColumn.AutoIncrement = false;
		// The caption stays resultID while the column holds the per-strategy counter set in
		// AddStrategy.
		resultIndexColumn.Caption = "resultID";
		resultIndexColumn.ReadOnly = true;
		resultIndexColumn.Unique = false;
		resultsTable.Columns.Add(resultIndexColumn);

		// add symbol column
		DataColumn stockSymbolColumn = new DataColumn();
		stockSymbolColumn.DataType = System.Type.GetType("System.String");
		stockSymbolColumn.ColumnName = "Symbol";
		stockSymbolColumn.AutoIncrement = false;
		stockSymbolColumn.ReadOnly = true;
		stockSymbolColumn.Unique = false;
		resultsTable.Columns.Add(stockSymbolColumn);

		//add profit dollar column
		DataColumn profitDollarColumn = new DataColumn();
		profitDollarColumn.DataType = System.Type.GetType("System.Double");
		profitDollarColumn.ColumnName = "Profit $";
		profitDollarColumn.AutoIncrement = false;
		profitDollarColumn.ReadOnly = true;
		profitDollarColumn.Unique = false;
		resultsTable.Columns.Add(profitDollarColumn);

		//add profit percent column
		DataColumn profitPercentColumn = new DataColumn();
		profitPercentColumn.DataType = System.Type.GetType("System.Double");
		profitPercentColumn.ColumnName = "Profit %";
		profitPercentColumn.AutoIncrement = false;
		profitPercentColumn.ReadOnly = true;
		profitPercentColumn.Unique = false;
		resultsTable.Columns.Add(profitPercentColumn);

		//add number of trades column
		DataColumn tradesColumn = new DataColumn();
		tradesColumn.DataType = System.Type.GetType("System.Int32");
		tradesColumn.ColumnName = "Trades";
		tradesColumn.AutoIncrement = false;
		tradesColumn.ReadOnly = true;
		tradesColumn.Unique = false;
		resultsTable.Columns.Add(tradesColumn);

		//add strategy number (parent table's primary key)
		DataColumn strategyIndexColumn = new DataColumn();
		strategyIndexColumn.DataType = System.Type.GetType("System.Int32");
		strategyIndexColumn.ColumnName = "Strategy";
		strategyIndexColumn.AutoIncrement = false;
		strategyIndexColumn.ReadOnly = true;
		strategyIndexColumn.Unique = false;
		// This column takes part in the DetailedResults relation and is the sixth column, which
		// the selection handler reads as index 5.
		resultsTable.Columns.Add(strategyIndexColumn);
		
		// Add the result table to the DataSet.
		m_set.Tables.Add(resultsTable);
	}

	/// <summary>
	/// Sets up a relationship between the two tables so that the rows
	/// of the child table are only the ones relating to the indicated
	/// strategy
	/// </summary>
	private void
		MakeDataRelation()
	{
		// DataRelation requires two DataColumn (parent and child) and a name.
		DataRelation relation;
		DataColumn parentColumn = 
			m_set.Tables["ParentTable"].Columns["Strategy"];
		DataColumn childColumn = 
			m_set.Tables["ResultsTable"].Columns["Strategy"];

		relation = new DataRelation("DetailedResults", parentColumn, childColumn);
		// Adding the relation also adds a foreign key constraint, so every detail row needs an
		// existing parent Strategy key.
		m_set.Tables["ResultsTable"].ParentRelations.Add(relation);
	}

	public void
		Run()
	{
	}

	/// <summary>
	/// Gets the indicated number of best strategies
	/// </summary>
	/// <param name="numStrategies">the number of best strategies needed</param>
	public ArrayList
		GetBestStrategies(int numStrategies)
	{
		ArrayList result = new ArrayList();
		// Asking for more strategies than rows shows a message and returns an empty list.
		if (numStrategies > m_set.Tables["ParentTable"].Rows.Count)
		{
			MessageBox.Show("Not enough strategies to select that many!");
			return result;
		}

		// Grid cells are read by row position, so this only works while the parent table is on
		// screen.
		if (DataMember != "ParentTable")
		{
			MessageBox.Show("Must be on top level data table to perform this operation!");
			return result;
		}

		// sorted by profit percent, the first numStrategies should be the best
		for (int i = 0; i < numStrategies; ++i)
		{
			// Column 0 holds the Strategy key, which is the index into m_strategyList.
			int strategyIndex = (int)this[i,0];
			result.Add(m_strategyList[strategyIndex]);
		}
		return result;
	}

	/// <summary>
	/// Performs an action when the table is changed including firing events
	/// </summary>
	private void StrategyGrid_CurrentCellChanged(object sender, EventArgs e)
	{
		// table is the parent table
		int strategyIndex = -1;
		int testIndex = -1;
		if (DataMember == "ParentTable")
		{
			// check that we have a result
			if (CurrentCell.RowNumber >= 0)
			{
				// The bound check guards against the new-row placeholder, whose row number equals
				// the row count.
				if (CurrentCell.RowNumber < m_set.Tables["ParentTable"].Rows.Count)
				{
					// have a result, get the packed strategy
					strategyIndex = (int)this[this.CurrentCell.RowNumber,0];
				}
			}
		}
		else if (DataMember == "ParentTable.DetailedResults")
		{
			// check that we have a result
			if (CurrentCell.RowNumber >= 0)
			{
				// Only the current strategy's detail rows are shown, so the new-row placeholder's
				// number equals their count, not the whole table's.
				DataRowView parent = (DataRowView)BindingContext[DataSource, "ParentTable"].Current;
				if (CurrentCell.RowNumber < parent.Row.GetChildRows("DetailedResults").Length)
				{
					// have a result, get the packed strategy
					strategyIndex = (int)this[this.CurrentCell.RowNumber,5];
					testIndex = (int)this[this.CurrentCell.RowNumber,0];
				}
			}
		}

		// change current strategy if valid
		if (strategyIndex != -1 && strategyIndex < m_strategyList.Count)
		{
			// set the current strategy
			m_currentStrategy = (TestHarness)m_strategyList[strategyIndex];

			// fire event if any subscriptions
			if (StrategySelected != null)
				this.StrategySelected(this, null);
		}

		// change current test if valid
		if (testIndex != -1 && testIndex < m_currentStrategy.Results.TradeResults.Count)
		{
			// set the current test
			m_testIndex = testIndex;

			// fire event if any subscriptions
			if (TestSelected != null)
				this.TestSelected(this, null);
		}
	}
}
}
