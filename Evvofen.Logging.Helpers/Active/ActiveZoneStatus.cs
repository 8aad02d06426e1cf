/*
 * Holds one zone's description, alarm, delay, disable and fault flags and order. Equality, hashing
 * and sorting rest on Id alone, so two instances with one Id but different flags count as equal.
 */
using System;

namespace Evvofen.Logging.Helpers.Active
{
	public class ActiveZoneStatus : IEquatable<ActiveZoneStatus>, IComparable<ActiveZoneStatus>
	{
		public string Description { get; set; }
		public string Id { get; set; }
		public bool Alarmed { get; set; }
		public bool Delayed { get; set; }
		public bool Disabled { get; set; }
		public bool Faulted { get; set; }
		public int Order { get; set; }

		bool IEquatable<ActiveZoneStatus>.Equals(ActiveZoneStatus other)
		{
			return CheckEquality(other);
		}

		/// <summary>
		/// Example: Ids "A" and "B" go to string.CompareTo and give a negative value. A blank Id
		/// against "B" gives -1, and any Id against null gives 1. Two blank Ids give 0, yet Equals
		/// calls them unequal.
		/// </summary>
		int IComparable<ActiveZoneStatus>.CompareTo(ActiveZoneStatus other)
		{
			if (Equals(other))
				return 0;

			// non-null values come after null values, and two blank ids tie.
			if (other == null || string.IsNullOrWhiteSpace(other.Id))
				return other != null && string.IsNullOrWhiteSpace(Id) ? 0 : 1;

			return string.IsNullOrWhiteSpace(Id) ? -1 : Id.CompareTo(other.Id);
		}

		public override bool Equals(object obj)
		{
			return CheckEquality(obj as ActiveZoneStatus);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		private bool CheckEquality(ActiveZoneStatus other)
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
