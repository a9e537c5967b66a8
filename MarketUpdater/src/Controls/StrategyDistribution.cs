/*
 * Holds the TestHarness passed to the constructor and exposes it read-only; it stores or computes
 * nothing else.
 */
using Trading;
using Markets;
using Visualization;

namespace MarketUpdater.Controls
{
    public class StrategyDistribution
    {
        public TestHarness TestHarness
        {
        	get
            {
                return m_testHarness;
            }
        }

        private TestHarness m_testHarness = null;
        public StrategyDistribution(TestHarness testHarness)
        {
            m_testHarness = testHarness;
        }
    }
}
