/*
 * Holds one active fault whose occurrence times are kept as strings and turned into DateTime on
 * demand through AsDateTimeOrDefault. Equality, hashing and ordering use Id alone.
 */
using System;

namespace Evvofen.Logging.Helpers.Active
{
	public class CurrentFault : IEquatable<CurrentFault>, IComparable<CurrentFault>
	{
		public string Description { get; set; }
		public string Id { get; set; }
		public string FirstOccurred { get; set; }
		public string LastOccurred { get; set; }

		/// <summary>
		/// Converted on every read, not cached, so a change to FirstOccurred shows at once.
		/// </summary>
		public DateTime FirstOccurredDateTime { get { return FirstOccurred.AsDateTimeOrDefault(); } }
		public DateTime LastOccurredDateTime { get { return LastOccurred.AsDateTimeOrDefault(); } }

		int IComparable<CurrentFault>.CompareTo(CurrentFault other)
		{
			if (Equals(other))
				return 0;

			// non-null values come after null values, and two blank ids tie.
			if (other == null || string.IsNullOrWhiteSpace(other.Id))
				return other != null && string.IsNullOrWhiteSpace(Id) ? 0 : 1;

			return string.IsNullOrWhiteSpace(Id) ? -1 : Id.CompareTo(other.Id);
		}

		bool IEquatable<CurrentFault>.Equals(CurrentFault other)
		{
			return CheckEquality(other);
		}

		public override bool Equals(object obj)
		{
			return CheckEquality(obj as CurrentFault);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// A null other, or one with a blank Id, is unequal unless it is this same reference.
		/// Otherwise the Ids must match exactly, case included.
		/// </summary>
		private bool CheckEquality(CurrentFault other)
		{
			// reference equals?
			if (ReferenceEquals(this, other))
				return true;

			if (other == null || string.IsNullOrWhiteSpace(other.Id))
				return false;

			// Verify only Id values
			return string.Equals(Id, other.Id);
		}
	}
}
