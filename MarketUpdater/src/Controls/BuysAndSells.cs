using Markets;
using Trading;

namespace MarketUpdater.Controls {
  /// <summary>
  /// Pairs a span of days with the trade results for it; both are kept as passed, null included,
  /// and never replaced.
  /// </summary>
  public class BuysAndSells {
    private DayListSubset m_days;
    private TradeResults m_trades;
    /// <summary>
    /// Days pertaining to the trades
    /// </summary>
    public DayListSubset Days{
      get{
        return m_days;
      }
    }
    /// <summary>
    /// the trades
    /// </summary>
    public TradeResults Trades{
      get{
        return m_trades;
      }
    }
    /// <summary>
    /// ctor
    /// </summary>
    public BuysAndSells( DayListSubset days, TradeResults trades ){
      m_days = days;
      m_trades = trades;
    }
  }
}
