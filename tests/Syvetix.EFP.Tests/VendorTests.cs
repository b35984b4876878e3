/*
 * Checks SqlDataProvider's vendor lookups and the lookups for each vendor tax form; some forms are
 * read by company and state, others by company alone. Each test fills every form table of one
 * fresh snapshot with the same rows, then loops over a table of provider methods so one assertion
 * covers all the forms. The last test shows that a provider opened as a correction returns only
 * rows flagged as corrected, and otherwise only unflagged ones. The earlier tests therefore set
 * that flag to 0 on the two forms that filter on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Syvetix.EFP.Tests
{
    /// <summary>Vendors and their forms.</summary>
    [Collection("Database")]
    public class VendorTests
    {
        private readonly Database db;

        public VendorTests(Database db)
        {
            this.db = db;
        }

        [Fact]
        public void VendorsAndTheirStateFormsComeBackByCompanyAndState()
        {
            int snapshot = db.NewSnapshot();
            db.Insert("ESP_Vendors", "SnapshotID, CompanyID, VendorID", snapshot, "C1", "V1", snapshot, "C1", "V2", snapshot, "C2", "V3");
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);
            // Keys are the table names after ESP_Vendor, and each value takes a company and a
            // state.
            var forms = new Dictionary<string, Func<string, string, IEnumerable<Dictionary<string, object>>>>
            {
                { "1099Miscs", provider.Vendor1099Miscs }, { "1099Necs", provider.Vendor1099Necs }, { "1099Divs", provider.Vendor1099Divs },
                { "1099Ints", provider.Vendor1099Ints }, { "1099Oids", provider.Vendor1099Oids }, { "1099Patrs", provider.Vendor1099Patrs },
                { "1099Ks", provider.Vendor1099Ks }, { "1099Rs", provider.Vendor1099Rs }, { "1099Bs", provider.Vendor1099Bs }, { "W2Gs", provider.VendorW2Gs }
            };
            foreach (var form in forms.Keys)
            {
                // One vendor in one state under two state W-2 IDs, and a row of another state.
                db.Insert("ESP_Vendor" + form, "SnapshotID, CompanyID, VendorID, State, StateW2ID", snapshot, "C1", "V1", "NY", "W1", snapshot, "C1", "V1", "NY", "W2", snapshot, "C1", "V2", "NJ", "W3");
            }
            // The inserts set no correction flag, so the 1099-PATR rows are marked 0, which makes
            // them originals that the non-correction provider selects, as the last test shows.
            db.Run("UPDATE ESP_Vendor1099Patrs SET Corrected1099Indicator = 0 WHERE SnapshotID = @p0", snapshot);

            // V3 belongs to C2 and is left out.
            Assert.Equal(new[] { "V1", "V2" }, Database.Column(provider.Vendors("C1"), "VendorID"));
            Assert.Equal(new[] { "V3" }, Database.Column(provider.Vendors("C2"), "VendorID"));
            foreach (var form in forms)
            {
                // Both NY rows of V1 come back, one per state W-2 ID, and V2's NJ row is dropped.
                Assert.Equal(new[] { "W1", "W2" }, Database.Column(form.Value("C1", "NY"), "StateW2ID"));
            }
        }

        [Fact]
        public void CompanyFormsComeBackByCompany()
        {
            int snapshot = db.NewSnapshot();
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);
            // These forms are read by company only, so each value takes just a company.
            var forms = new Dictionary<string, Func<string, IEnumerable<Dictionary<string, object>>>>
            {
                { "1099Cs", provider.Vendor1099Cs }, { "1098s", provider.Vendor1098s }, { "1098Cs", provider.Vendor1098Cs },
                { "1098Es", provider.Vendor1098Es }, { "1098Ts", provider.Vendor1098Ts }, { "1042Ss", provider.Vendor1042Ss }
            };
            // The 1099-S table is filled as well and is checked on its own after the loop.
            foreach (var form in new[] { "1099Ss" }.Concat(forms.Keys))
            {
                db.Insert("ESP_Vendor" + form, "SnapshotID, CompanyID, VendorID", snapshot, "C1", "V1", snapshot, "C1", "V2", snapshot, "C2", "V3");
            }
            // As with 1099-PATR, the 1099-C rows are marked as originals.
            db.Run("UPDATE ESP_Vendor1099Cs SET Corrected1099Indicator = 0 WHERE SnapshotID = @p0", snapshot);

            Assert.Equal(new[] { "V1", "V2" }, Database.Column(provider.Vendor1099Ss("C1"), "VendorID"));
            foreach (var form in forms)
            {
                Assert.Equal(new[] { "V1", "V2" }, Database.Column(form.Value("C1"), "VendorID"));
            }
        }

        [Fact]
        public void CorrectedFormsChooseOriginalOrCorrectedPatronageAndCancellationRows()
        {
            int snapshot = db.NewSnapshot();
            // One original row and one corrected row for each of the two forms that carry the
            // flag.
            db.Insert("ESP_Vendor1099Patrs", "SnapshotID, CompanyID, VendorID, State, Corrected1099Indicator", snapshot, "C1", "Original", "NY", false, snapshot, "C1", "Corrected", "NY", true);
            db.Insert("ESP_Vendor1099Cs", "SnapshotID, CompanyID, VendorID, Corrected1099Indicator", snapshot, "C1", "Original", false, snapshot, "C1", "Corrected", true);
            var originals = new SqlDataProvider(db.ConnectionString, snapshot);
            // The third argument opens the same snapshot as a correction run.
            var corrections = new SqlDataProvider(db.ConnectionString, snapshot, true);

            Assert.Equal(new[] { "Original" }, Database.Column(originals.Vendor1099Patrs("C1", "NY"), "VendorID"));
            Assert.Equal(new[] { "Original" }, Database.Column(originals.Vendor1099Cs("C1"), "VendorID"));
            // The correction provider returns only the flagged rows.
            Assert.Equal(new[] { "Corrected" }, Database.Column(corrections.Vendor1099Patrs("C1", "NY"), "VendorID"));
            Assert.Equal(new[] { "Corrected" }, Database.Column(corrections.Vendor1099Cs("C1"), "VendorID"));
        }
    }
}
