/*
 * Value key for one additional wage base. The constructor sets five read-only fields, and Equals
 * and GetHashCode both cover all five, so keys built from the same jurisdiction, type, subtype and
 * date range find each other in a dictionary or set.
 */
using System;

namespace Syvetix.EFP
{
    /// <summary>
    /// An additional wage base's jurisdiction, type, subtype and effective date range, compared by
    /// value.
    /// </summary>
    public class CompanyAdditionalWageBasesKey
    {
        public CompanyAdditionalWageBasesKey(string jurisdiction, string type, string subType, DateTime effectiveOnReportingDate, DateTime noLongerEffectiveAfterReportingDate)
        {
            this.Jurisdiction = jurisdiction;
            this.Type = type;
            this.SubType = subType;
            this.EffectiveOnReportingDate = effectiveOnReportingDate;
            this.NoLongerEffectiveAfterReportingDate = noLongerEffectiveAfterReportingDate;
        }

        public string Jurisdiction { get; }
        public string Type { get; }
        public string SubType { get; }
        public DateTime EffectiveOnReportingDate { get; }
        public DateTime NoLongerEffectiveAfterReportingDate { get; }

        public override bool Equals(object obj)
        {
            var other = obj as CompanyAdditionalWageBasesKey;
            // Strings compare ordinally, so US-NY and us-ny differ, and two null strings count as
            // equal; dates compare by ticks, with DateTimeKind ignored.
            return other != null && string.Equals(other.Jurisdiction, this.Jurisdiction, StringComparison.Ordinal) && string.Equals(other.Type, this.Type, StringComparison.Ordinal)
                && string.Equals(other.SubType, this.SubType, StringComparison.Ordinal) && other.EffectiveOnReportingDate == this.EffectiveOnReportingDate
                && other.NoLongerEffectiveAfterReportingDate == this.NoLongerEffectiveAfterReportingDate;
        }

        public override int GetHashCode()
        {
            // HashCode.Combine accepts null strings and is seeded per process, so the hash is not
            // stable across runs.
            return HashCode.Combine(this.Jurisdiction, this.Type, this.SubType, this.EffectiveOnReportingDate, this.NoLongerEffectiveAfterReportingDate);
        }
    }
}
