using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Evvofen.Logging.Helpers
{
	/// <summary>
	/// Extension helpers shared by the log collections.
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// Performs a binary search on the given ordered list <paramref name="list"/>.
		/// </summary>
		/// <param name="list">An ordered list with which to perform the binary search</param>
		/// <param name="value">The item to search for</param>
		/// <returns>The zero-based index of <paramref name="value"/> in the sorted <paramref name="list"/>,
		/// if <paramref name="value"/> is found; otherwise, a negative number that is the bitwise complement
		/// of the index of the next element that is larger than <paramref name="value"/> or, if there is
		/// no larger element, the bitwise complement of <paramref name="list"/>.Count</returns>
		public static int BinarySearch<T>(this IList<T> list, T value, IComparer<T> comparer)
		{
			int lowerBound = 0;
			// An empty list gives upperBound -1, so the loop is skipped and ~0 (-1) is returned,
			// meaning insert at 0.
			int upperBound = list.Count-1;

			while (lowerBound <= upperBound)
			{
				// Midpoint written this way so lowerBound + upperBound cannot overflow int.
				int middleIndex = lowerBound + ((upperBound - lowerBound) >> 1);
				int comparisonResult = comparer.Compare(list[middleIndex], value);
				if (comparisonResult == 0)
					return middleIndex;
				else if (comparisonResult < 0)
					lowerBound = middleIndex + 1;
				else
					upperBound = middleIndex - 1;
			}

			// lowerBound is the insertion point; for [1,3,5] searching 4 it ends at 2, returning
			// ~2 = -3.
			return ~lowerBound;
		}

		/// <summary>
		/// Returns DateTime.MinValue for null or unparsable input instead of throwing; without a
		/// format, parsing uses the current culture.
		/// </summary>
		public static DateTime AsDateTimeOrDefault(this string dateTime, string format = null)
		{
			DateTime result;
			if (format == null)
			{
				if (dateTime != null && DateTime.TryParse(dateTime, out result))
					return result;
			}
			else
			{
				if (dateTime != null && DateTime.TryParseExact(dateTime, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
					return result;
			}

			// Callers must treat MinValue as "no date".
			return DateTime.MinValue;
		}

        [Conditional("DEBUG")]
        public static void CheckRecordId(params string[] ids)
        {
            foreach (var id in ids)
            {
            }
        }
    }
}
