/*
 * Checks how SqlDataProvider is opened and what it reports about its run. A provider is built
 * either straight from a snapshot number, with an optional correction flag and atlas ID, or from a
 * filing or payment history ID that is looked up to find its snapshot. The tests also cover the
 * reimbursement setting read from Cor_settings_All, encrypted fields and e-file parameters, and
 * clearing card CCV numbers once a submission completes. The last tests exercise the GetDecimal
 * and ShouldCount helpers, which get by with no usable connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Syvetix.EFP.Tests
{
    /// <summary>Opening a provider, the run's settings, e-file parameters and finishing a submission.</summary>
    [Collection("Database")]
    public class ProviderTests
    {
        private readonly Database db;

        public ProviderTests(Database db)
        {
            this.db = db;
        }

        [Fact]
        public void HistoryIDsAndConstructorsOpenTheirSnapshots()
        {
            int filed = db.NewSnapshot(), paid = db.NewSnapshot();
            // History IDs are offset by 1000 from their snapshots, so the test would fail if the
            // ID were simply taken as the snapshot number.
            db.Insert("efp_filinghistory", "filinghistoryid, snapshotid", 1000 + filed, filed);
            db.Insert("efp_paymenthistory", "paymenthistoryid, snapshotid", 1000 + paid, paid);

            // The Filing kind reads efp_filinghistory, and the Payment kind below reads
            // efp_paymenthistory.
            var filing = new SqlDataProvider(db.ConnectionString, "Filing", 1000 + filed);
            Assert.Equal(filed, filing.SnapshotID);
            Assert.Equal(db.ConnectionString, filing.ConnectionString);
            // Without an atlas ID, the provider reports -1.
            Assert.Equal(-1, filing.AtlasID);
            Assert.Equal(paid, new SqlDataProvider(db.ConnectionString, "Payment", 1000 + paid).SnapshotID);
            // The fourth argument sets AtlasID, while the snapshot stays the one passed in.
            var atlas = new SqlDataProvider(db.ConnectionString, filed, false, 77);
            Assert.Equal(filed, atlas.SnapshotID);
            Assert.Equal(77, atlas.AtlasID);
        }

        [Fact]
        public void AnUnknownHistoryIDThrows()
        {
            // An ID with no history row makes the constructor throw NullReferenceException, and
            // this test pins that behaviour.
            Assert.Throws<NullReferenceException>(() => new SqlDataProvider(db.ConnectionString, "Filing", 999999));
        }

        [Fact]
        public void SettingsReportReimbursementAndCorrection()
        {
            // The settings table is not keyed by snapshot, so it is emptied first to leave exactly
            // one reimbursement row.
            db.Run("DELETE FROM Cor_settings_All");
            db.Insert("Cor_settings_All", "[Key], value", "EFP_ReimbursableEmployer", "true");
            // The third argument, true, opens the provider as a correction run, and IsCorrection
            // reports it.
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, db.NewSnapshot(), true);

            Assert.True(provider.IsReimbursingEmployerForSuta());
            Assert.True(provider.IsCorrection());
            // A provider opened without that flag reports no correction.
            Assert.False(new SqlDataProvider(db.ConnectionString, 0).IsCorrection());
        }

        [Fact]
        public void AMissingOrUnreadableReimbursementSettingIsFalse()
        {
            var provider = new SqlDataProvider(db.ConnectionString, 0);
            db.Run("DELETE FROM Cor_settings_All");
            // With no setting row, the answer is false.
            Assert.False(provider.IsReimbursingEmployerForSuta());
            // The text 1 is not read as true, unlike the text true used in the previous test.
            db.Insert("Cor_settings_All", "[Key], value", "EFP_ReimbursableEmployer", "1");
            Assert.False(provider.IsReimbursingEmployerForSuta());
        }

        [Fact]
        public void EncryptedFieldsAndEParametersComeFromTheirSnapshot()
        {
            int snapshot = db.NewSnapshot(), atlas = db.NewSnapshot();
            db.Insert("ESP_EncryptedFields", "SnapshotID, Name", snapshot, "SSN", snapshot, "EIN");
            // Own and Shared belong to the snapshot, Shared with a null CompanyID; Atlas sits
            // under a second snapshot, which is later used as an atlas ID.
            db.Insert("ESP_ParametersAndValues", "SnapshotID, CompanyID, Name", snapshot, "C1", "Own", snapshot, null, "Shared", atlas, "C1", "Atlas");

            var provider = new SqlDataProvider(db.ConnectionString, snapshot);
            Assert.Equal(new[] { "EIN", "SSN" }, Database.Column(provider.EncryptedFields, "Name"));
            // Both the company row and the null-company row come back, but not the row of the
            // atlas snapshot.
            Assert.Equal(new[] { "Own", "Shared" }, Database.Column(provider.EParameters, "Name"));
            // With that snapshot number given as the atlas ID, EParameters return only its row.
            Assert.Equal(new[] { "Atlas" }, Database.Column(new SqlDataProvider(db.ConnectionString, snapshot, false, atlas).EParameters, "Name"));
        }

        [Fact]
        public void SubmissionCompletedClearsTheCCVOfItsOwnSnapshotOnly()
        {
            int own = db.NewSnapshot(), other = db.NewSnapshot();
            // Two companies sit in the completing snapshot, and one with the same CompanyID sits
            // in another snapshot.
            db.Insert("ESP_Companies", "SnapshotID, CompanyID, CreditCardCCVNumber", own, "C1", "123", own, "C2", "456", other, "C1", "789");

            new SqlDataProvider(db.ConnectionString, own).SubmissionCompleted();

            // A new provider rereads the companies and finds both CCV numbers of the completed
            // snapshot set to null.
            Assert.Equal(new string[] { null, null }, Database.Column(new SqlDataProvider(db.ConnectionString, own).Companies, "CreditCardCCVNumber"));
            // The other snapshot's row keeps its number even though it shares CompanyID C1.
            Assert.Equal(new[] { "789" }, Database.Column(new SqlDataProvider(db.ConnectionString, other).Companies, "CreditCardCCVNumber"));
        }

        [Fact]
        public void ColumnValueHelpersReadStoredValues()
        {
            int snapshot = db.NewSnapshot();
            db.Insert("ESP_Worksites", "SnapshotID, CompanyID, WorksiteID, Name", snapshot, "C1", "W1", "Main");
            db.Insert("ESP_OverrideTotals", "SnapshotID, CompanyID, State, TotalID, Amount", snapshot, "C1", "NY", "T1", 12.5m);
            var provider = new SqlDataProvider(db.ConnectionString, snapshot);
            var total = provider.OverrideTotals("C1").Single();
            var worksite = provider.Worksites("C1").Single();

            // GetDecimal turns the stored amount back into 12.5.
            Assert.Equal(12.5m, provider.GetDecimal(total["Amount"]));
            Assert.True(provider.ShouldCount(total, "Amount"));
            Assert.True(provider.ShouldCount(worksite, "Name"));
            // A key the row does not have is not counted.
            Assert.False(provider.ShouldCount(worksite, "Missing"));
        }

        [Fact]
        public void GetDecimalConvertsEachType()
        {
            // The helpers run with an empty connection string, so they work from the values passed
            // in alone.
            var provider = new SqlDataProvider("", 0);
            Assert.Equal(1.5m, provider.GetDecimal(1.5m));
            Assert.Equal(3m, provider.GetDecimal(3));
            Assert.Equal(2.25m, provider.GetDecimal(2.25d));
            Assert.Equal(0.5m, provider.GetDecimal(0.5f));
            Assert.Equal(1m, provider.GetDecimal(true));
            Assert.Equal(0m, provider.GetDecimal(false));
            // A long and a null both give 0, as the test pins.
            Assert.Equal(0m, provider.GetDecimal(5L));
            Assert.Equal(0m, provider.GetDecimal(null));
        }

        [Fact]
        public void ShouldCountJudgesEachType()
        {
            var provider = new SqlDataProvider("", 0);
            // One value per type. A zero decimal, false, the earliest SQL Server datetime, an
            // empty string, a negative float and a long are expected not to count. A nonzero int,
            // a later date, a positive double and even a blank char do count.
            var row = new Dictionary<string, object>
            {
                { "Decimal", 0m }, { "Int", 2 }, { "Bool", false }, { "Unset", new DateTime(1753, 1, 1) }, { "Date", new DateTime(2026, 1, 1) },
                { "Empty", "" }, { "Double", 0.5d }, { "Float", -1f }, { "Char", ' ' }, { "Long", 5L }
            };
            // Sorting ordinally makes the comparison independent of the dictionary's enumeration
            // order.
            var counted = row.Keys.Where(k => provider.ShouldCount(row, k)).OrderBy(k => k, StringComparer.Ordinal);
            Assert.Equal(new[] { "Char", "Date", "Double", "Int" }, counted);
            // An empty key matches nothing in the row.
            Assert.False(provider.ShouldCount(row, ""));
        }
    }
}
