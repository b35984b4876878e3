/*
 * Checks SqlDataProvider's Canadian recipient and slip lookups, and its liability, payment and
 * payment-history lookups, each against one fresh snapshot. Both tests build a table of provider
 * methods keyed by the database table each one reads. They insert the same rows into every table
 * and run the same assertions in a loop, so one test body covers several lookups.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Syvetix.EFP.Tests
{
    /// <summary>Canadian recipients and slips; liabilities, payments and payment histories.</summary>
    [Collection("Database")]
    public class PaymentTests
    {
        private readonly Database db;

        public PaymentTests(Database db)
        {
            this.db = db;
        }

        [Fact]
        public void RecipientsAndTheirSlipsComeBackByCompany()
        {
            int snapshot = db.NewSnapshot();
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);
            // Each key is the table name after the ESP_ prefix, and each value is the provider
            // method that reads that table.
            var slips = new Dictionary<string, Func<string, IEnumerable<Dictionary<string, object>>>>
            {
                { "Recipients", provider.Recipients }, { "RecipientT4s", provider.RecipientT4s }, { "RecipientT4As", provider.RecipientT4As },
                { "RecipientT5s", provider.RecipientT5s }, { "RecipientRL1s", provider.RecipientRL1s }
            };
            foreach (var slip in slips)
            {
                // Two C1 rows and one C2 row go in, so the C1 lookup must return exactly the two
                // C1 rows.
                db.Insert("ESP_" + slip.Key, "SnapshotID, CompanyID", snapshot, "C1", snapshot, "C1", snapshot, "C2");
                Assert.Equal(new[] { "C1", "C1" }, Database.Column(slip.Value("C1"), "CompanyID"));
            }
        }

        [Fact]
        public void LiabilitiesPaymentsAndHistoriesComeBackBetweenTheirDates()
        {
            int snapshot = db.NewSnapshot();
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);
            // Each entry names the table and its date column, then gives the lookup without dates
            // and the lookup limited to a date range.
            var lookups = new (string Table, string Date, Func<string, string, string, string, IEnumerable<Dictionary<string, object>>> All, Func<string, string, string, string, DateTime, DateTime, IEnumerable<Dictionary<string, object>>> Between)[]
            {
                ("Liabilities", "LiabilityDate", provider.Liabilities, provider.LiabilitiesBetweenDates),
                ("Payments", "PaymentDate", provider.Payments, provider.PaymentsBetweenDates),
                ("PaymentHistories", "PaymentDate", provider.PaymentHistories, provider.PaymentHistoriesBetweenDates)
            };
            foreach (var lookup in lookups)
            {
                // Amounts 1 to 3 are C1 rows in US-NY, dated the range's first day, its last day
                // and the day after it; amount 4 is in US-NJ and amount 5 belongs to C2, so both
                // must be filtered out.
                db.Insert("ESP_" + lookup.Table, "SnapshotID, CompanyID, Jurisdiction, Type, " + lookup.Date + ", Amount",
                    snapshot, "C1", "US-NY", "SUTA", new DateTime(2026, 1, 15), 1m, snapshot, "C1", "US-NY", "SUTA", new DateTime(2026, 3, 31), 2m,
                    snapshot, "C1", "US-NY", "SUTA", new DateTime(2026, 4, 1), 3m, snapshot, "C1", "US-NJ", "SUTA", new DateTime(2026, 2, 1), 4m, snapshot, "C2", "US-NY", "SUTA", new DateTime(2026, 2, 1), 5m);

                // A null type and a null fourth argument apply no filter, which leaves amounts 1,
                // 2 and 3.
                Assert.Equal(new[] { "1", "2", "3" }, Database.Column(lookup.All("C1", "US-NY", null, null), "Amount"));
                // Both ends of the range are included: amount 1 on the start day and amount 2 on
                // the end day are kept, while amount 3 on the following day is dropped.
                Assert.Equal(new[] { "1", "2" }, Database.Column(lookup.Between("C1", "US-NY", "SUTA", null, new DateTime(2026, 1, 15), new DateTime(2026, 3, 31)), "Amount"));
            }
        }
    }
}
