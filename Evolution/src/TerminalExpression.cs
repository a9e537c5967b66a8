/*
 * Shared base for leaf nodes, with a depth and node count of 1, no simplification and no state.
 * Both ToString and ToTokens return the node's name.
 */
using System;

namespace Evolution
{
	public class TerminalExpression
	{
		#region IExpression Members
		public int Depth
		{
			get
			{
				return 1;
			}
		}
		public int NodeCount
		{
			get
			{
				return 1;
			}
		}
		public bool Simplify()
		{
			return false;
		}
		public void Reset()
		{
		}
		#endregion

		#region ICloneable Members

		virtual public object Clone()
		{
			// Builds a fresh instance of the runtime type, so subclasses need a public
			// parameterless constructor, and stored values are not carried over.
			return Activator.CreateInstance(this.GetType());
		}

		#endregion

		virtual public string ShortName
		{
			get
			{
				throw new ApplicationException("must be declared in derived class");
			}
		}
		virtual public string ToString()
		{
			return ShortName;
		}
		virtual public string ToTokens()
		{
			return ShortName;
		}
		virtual public bool ContainsReferences
		{
			get
			{
				return false;
			}
		}
	}
}
