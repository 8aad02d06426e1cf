/*
 * Holds one configuration changeset, with its time, user and list of change details, as
 * deserialized from the audit JSON files and written back out by the log service. Changesets are
 * ordered by time, then by user.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evvofen.Logging.Service
{
    // Basic Class to static serialized logs for web service to deserialize
    public class ConfigurationChangeset : IComparable<ConfigurationChangeset>, IEquatable<ConfigurationChangeset>
    {
        public ConfigurationChangeset() { }

        // Public Properties
        public DateTime ChangeDateTime { get; set; }
        public string User { get; set; }
        public List<Detail> Details { get; set; }

        public int CompareTo(ConfigurationChangeset other)
        {
            // must handle null cases (Array.Sort calls this method)
            if (other == null) { return 1; }

            // Sort by Date
            var result = ChangeDateTime.CompareTo(other.ChangeDateTime);
            if (result == 0)
            {
                // Reached only when the times are equal. string.CompareTo is culture-sensitive and
                // treats a null other.User as smaller.
                result = User.CompareTo(other.User);
            }

            return result;
        }

        public bool Equals(ConfigurationChangeset other)
        {
            if (other == null) { return false; }
            // Equality follows ordering, so two changesets with the same time and user are equal
            // whatever their details.
            return (CompareTo(other) == 0);
        }

        public override bool Equals(object obj)
        {
            if (this == obj) { return true; }
            return Equals(obj as ConfigurationChangeset);
        }

        public override int GetHashCode()
        {
            // Equal changesets always share a time, so hashing only the time keeps them in the
            // same bucket.
            return ChangeDateTime.GetHashCode();
        }

        public class Detail
        {
            public Detail() { }

            public string ChangeType { get; set; }
            public string Description { get; set; }
            public string Data { get; set; }
        }
    }
}
