/*
 * Orders the stored TestHarness entries by Quality1, highest first, with an insertion sort that
 * keeps a parallel list of qualities in step with the result list.
 */
using System;
using System.Collections;

namespace Trading
{
public class Population
{
	private ArrayList m_population = new ArrayList();
	private static Random m_random = new Random();

	public ArrayList GenePool
	{
		get 
		{
			return new ArrayList();
		}
	}
	public Population()
	{
	}

	public ArrayList GetSorted()
	{
		ArrayList result = new ArrayList();
		ArrayList qualities = new ArrayList() ;

		foreach (TestHarness test in m_population)
		{
			double quality = test.Quality1;
			if (qualities.Count == 0 || quality < (double)qualities[qualities.Count - 1])
			{
				qualities.Add(quality);
				result.Add(test);
			}
			else
			{
				// The insertion point is the count of stored qualities strictly greater than this
				// one, so [5,3] with 4 gives index 1 and yields [5,4,3].
				int orderIndex = 0;
				for (int i = 0; i < qualities.Count; ++i)
				{
					if (quality < (double)qualities[i])
						orderIndex++;
				}
				qualities.Insert(orderIndex, quality);
				result.Insert(orderIndex, test);
			}
		}

		return result;
	}
}
}
