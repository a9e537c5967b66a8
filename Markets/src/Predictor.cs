/*
 * Predicts a return by nearest neighbours. Stored signatures are ranked by their distance to the
 * input, the returns of the 100 closest are kept, and the median of those returns is the
 * expectation.
 */
using System;
using System.Collections;

namespace Markets
{
	public class Predictor
	{
		public void AddSignature(Signature signature)
		{
			m_signatures.Add(signature);
		}
		
		public ProbabilityFunction GetProbabilityFunction(Signature inputSignature)
		{
			LowestN lowest = new LowestN(m_numNeighbors);

			foreach (Signature signature in m_signatures)
			{
				double distance = GetDistance(signature, inputSignature);
				lowest.Insert(distance, signature.Return);
			}

			return new ProbabilityFunction(lowest.Values);
		}

		private double GetDistance(Signature a, Signature b)
		{
			double distance = 0.0f;
			for (int i = 0; i < Signature.Dimension; ++i)
			{
				// Sum of absolute differences over the signature components. For two components,
				// {1,2} against {3,1} gives 2 + 1 = 3.
				distance += Math.Abs(a.SignaturePercentages[i] - b.SignaturePercentages[i]);
			}
			return distance;
		}

		private static readonly int m_numNeighbors = 100;

		ArrayList m_signatures = new ArrayList();
	}
}
