namespace Utilities
{
	/// <summary>
	/// Linear interpolation between two points.
	/// </summary>
	public class Interpolation
	{
		/// <summary>
		/// Interpolation.
		/// </summary>
		public static double Interpolate(double t1, double t2, double t3, double v1, double v3)
		{
			// Equal times would divide by zero. For t1=0, t3=10, t2=5, v1=2, v3=4 the result is 3.
			// A t2 outside t1..t3 extrapolates.
			if (t3==t1)
			{
				return v1;
			}
			return v1 + (v3-v1)*(t2-t1)/(t3-t1);
		}
	}
}
