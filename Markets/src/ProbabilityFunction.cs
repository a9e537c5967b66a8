/*
 * LowestN keeps, sorted in ascending order, the key/value pairs with the smallest keys, up to a
 * fixed count. ProbabilityFunction sorts a set of values and reports the middle one.
 */
using System;
using System.Collections;

namespace Markets
{
	class LowestN
	{
		private struct KeyValuePair
		{
			public double m_key;
			public object m_value;
		}

		public LowestN(int maxSize)
		{
			m_maxSize = maxSize;
		}

		public void Insert(double key, object val)
		{
			if (m_lowest.Count > m_maxSize && key > m_maxKey)
			{
				return;
			}

			KeyValuePair keyValuePair;
			keyValuePair.m_key = key;
			keyValuePair.m_value = val;
			// Inserts before the first strictly larger key. Equal keys keep their arrival order,
			// so when trimming, an earlier entry outlasts a later one with the same key.
			for (int i = 0; i < m_lowest.Count; ++i)
			{
				KeyValuePair kvp = (KeyValuePair)m_lowest[i];
				if (key < kvp.m_key)
				{
					m_lowest.Insert(i, keyValuePair);
					ComputeMaximum();
					// Trimming drops entries from the end, which holds the largest keys. With a
					// size of 2, keys 5, 3 and 4 give [5], then [3,5], then [3,4].
					TrimToSize();
					return;
				}
			}

			m_lowest.Add(keyValuePair);
			ComputeMaximum();
			TrimToSize();
		}

		public float[] Values
		{
			get 
			{
				float[] returns = new float[m_lowest.Count];
				for (int i = 0; i < m_lowest.Count; ++i)
				{
					KeyValuePair item = (KeyValuePair)m_lowest[i];
					// The values must be boxed floats; any other type throws on this cast.
					returns[i] = (float)item.m_value;
				}
				return returns;
			}
		}

		private void ComputeMaximum()
		{
			m_maxKey = double.MinValue;
			foreach (KeyValuePair kvp in m_lowest)
			{
				if (kvp.m_key > m_maxKey)
				{
					m_maxKey = kvp.m_key;
				}
			}
		}

		private void TrimToSize()
		{
			while (m_lowest.Count > m_maxSize)
			{
				m_lowest.RemoveAt(m_lowest.Count - 1);
			}
		}

		private int m_maxSize;
		private double m_maxKey;
		ArrayList m_lowest = new ArrayList();
	}

	public class ProbabilityFunction
	{
		public delegate double ComputeValue(double input);
		
		public ProbabilityFunction(float[] inputValues)
		{
			m_sortedValues = inputValues;
			// Sorts the passed array in place, so the caller's array is reordered too.
			Array.Sort(m_sortedValues);
		}
		
		public double GetExpectation()
		{
			// Returns the middle element: index 2 for 5 values, and also index 2 for 4 values, the
			// upper of the two middle ones. An empty array throws here.
			return m_sortedValues[m_sortedValues.Length / 2];
		}
		
		private float[] m_sortedValues;
	}
}
