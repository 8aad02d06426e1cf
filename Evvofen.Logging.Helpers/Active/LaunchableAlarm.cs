using System;
using Newtonsoft.Json;

namespace Evvofen.Logging.Helpers.Active
{
	public class LaunchableAlarm : IEquatable<LaunchableAlarm>, IComparable<LaunchableAlarm>
	{
		public string Description { get; set; }
		public string Id { get; set; }
		public string ActivationTimestamp { get; set; }
		public bool Active { get; set; }

		bool IEquatable<LaunchableAlarm>.Equals(LaunchableAlarm other)
		{
			return CheckEquality(other);
		}

		/// <summary>
		/// Equal ids give 0, as do two blank ids; an other that is null or has a blank id sorts
		/// before this one.
		/// </summary>
		int IComparable<LaunchableAlarm>.CompareTo(LaunchableAlarm other)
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
			return CheckEquality(obj as LaunchableAlarm);
		}

		public override int GetHashCode()
		{
			// Hashes only Id, matching equality, and throws when Id is null.
			return Id.GetHashCode();
		}

		private bool CheckEquality(LaunchableAlarm other)
		{
			// reference equals?
			if (ReferenceEquals(this, other))
				return true;

			// A blank Id on the other side never matches, even when this Id is blank too.
			if (other == null || string.IsNullOrWhiteSpace(other.Id))
				return false;

			// Verify only Id values
			return string.Equals(Id, other.Id);
		}
	}
}
