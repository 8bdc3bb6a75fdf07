/*
 * Orders items by the date their ToString text parses to, for non-generic sorting.
 */
using System;
using System.Collections;
namespace Welbeza.ProcessManager
{
	internal class DateTimeComparer: IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			// Unparseable text throws FormatException, and a null item fails at ToString.
			DateTime dt1=DateTime.Parse(x.ToString());
			DateTime dt2=DateTime.Parse(y.ToString());
			return dt1.CompareTo(dt2);
		}

		#endregion
	}


}
