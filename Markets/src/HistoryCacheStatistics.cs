/*
 * Counts cache lookups made by History. Every lookup is a read, hits are counted separately, and
 * misses are derived as reads minus hits.
 */
namespace Markets
{
    public class HistoryCacheStatistics
    {
        public ulong Reads
        {
            get { return m_numReads; }
        }

        public ulong Hits
        {
            get { return m_numHits; }
        }

        public ulong Misses
        {
            get { return m_numReads - m_numHits; }
        }

        public override string ToString()
        {
            if (m_numReads == 0)
            {
                // With no reads there is no ratio, so nothing is shown.
                return string.Empty;
            }

            // Percentage of reads that hit. For example, 3 hits in 4 reads gives 75 and the text
            // "reads 4  hit 75%".
            float hitRatio = (float)m_numHits / (float)m_numReads * 100.0f;
            return string.Format("reads {0}  hit {1}%", m_numReads, hitRatio);
        }

        public void RecordHit()
        {
            ++m_numReads;
            ++m_numHits;
        }

        public void RecordMiss()
        {
            ++m_numReads;
        }

        private ulong m_numReads = 0;
        private ulong m_numHits = 0;
    }
}
