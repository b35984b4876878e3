/*
 * Checks that SqlDataProvider returns employee, dependent, state and local rows for one snapshot
 * of the shared test database. Each test takes a fresh snapshot number from Database.NewSnapshot,
 * inserts rows tagged with it, then opens a provider on that snapshot, so rows written by other
 * tests carry other SnapshotIDs. Database.Column pulls one column out of the returned rows for
 * comparison. The state test also pins that the provider keeps serving its earlier state result
 * until ClearEmployeeStateCache is called.
 */
using System.Linq;
using Xunit;

namespace Syvetix.EFP.Tests
{
    /// <summary>Federal, state and local employees, and dependents.</summary>
    [Collection("Database")]
    public class EmployeeTests
    {
        /// <summary>
        /// Shared database fixture that xUnit hands to every class in the Database collection;
        /// classes in one collection do not run in parallel with each other.
        /// </summary>
        private readonly Database db;

        public EmployeeTests(Database db)
        {
            this.db = db;
        }

        [Fact]
        public void EmployeesAndDependentsComeBackByCompanyAndEmployee()
        {
            int snapshot = db.NewSnapshot();
            // Two employees under C1 and one under C2, so each company lookup must drop the other
            // company's rows.
            db.Insert("ESP_Employees", "SnapshotID, CompanyID, EmployeeID", snapshot, "C1", "E1", snapshot, "C1", "E2", snapshot, "C2", "E3");
            // E1 has two dependents and E2 has one, so asking for C1 and E1 must leave out D3.
            db.Insert("ESP_Dependents", "SnapshotID, CompanyID, EmployeeID, DependentID", snapshot, "C1", "E1", "D1", snapshot, "C1", "E1", "D2", snapshot, "C1", "E2", "D3");
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);

            Assert.Equal(new[] { "E1", "E2" }, Database.Column(provider.Employees("C1"), "EmployeeID"));
            // FederalEmployees is expected to read these same ESP_Employees rows, giving only E3
            // for C2.
            Assert.Equal(new[] { "E3" }, Database.Column(provider.FederalEmployees("C2"), "EmployeeID"));
            Assert.Equal(new[] { "D1", "D2" }, Database.Column(provider.Dependents("C1", "E1"), "DependentID"));
        }

        [Fact]
        public void StateEmployeesMergeFourProceduresAndReloadAfterClearing()
        {
            int snapshot = db.NewSnapshot();
            // E1 has NY rows in the SUTA, state W-2 and other-state tables, E2 only in SUTA, E3
            // only an NJ other-state row, and E4 only a transit row, so the merge must join and
            // combine all four sources.
            db.Insert("ESP_EmployeesSutas", "SnapshotID, CompanyID, EmployeeID, State, QuarterlySutaWages", snapshot, "C1", "E1", "NY", 1000m, snapshot, "C1", "E2", "NY", 2000m);
            db.Insert("ESP_EmployeesStateW2s", "SnapshotID, CompanyID, EmployeeID, State, Amount", snapshot, "C1", "E1", "NY", 100m);
            db.Insert("ESP_EmployeesStateOthers", "SnapshotID, CompanyID, EmployeeID, State, Amount", snapshot, "C1", "E1", "NY", 200m, snapshot, "C1", "E3", "NJ", 300m);
            db.Insert("ESP_EmployeesTransit", "SnapshotID, CompanyID, EmployeeID, State, Amount", snapshot, "C1", "E4", "NY", 400m);
            var provider = new SqlDataProvider(db.ConnectionString, snapshot);

            // E1's rows from the separate tables come back as one row: wages of 1000 from the SUTA
            // table and Amount 100 from the W-2 table, not the 200 from the other-state table.
            var merged = provider.EmployeeForState("C1", "E1", "NY").Single();
            Assert.Equal(1000m, merged["QuarterlySutaWages"]);
            Assert.Equal(100m, merged["Amount"]);
            // E4 is found through the transit table alone, while E3 is left out because its row is
            // for NJ.
            Assert.Equal(new[] { "E1", "E2", "E4" }, Database.Column(provider.EmployeesForState("C1", "NY"), "EmployeeID"));
            // A blank company, an empty employee and a null state act as no filter, so all four
            // employees come back across both states.
            Assert.Equal(new[] { "E1", "E2", "E3", "E4" }, Database.Column(provider.EmployeeForState(" ", "", null), "EmployeeID"));

            // E5 is written after the provider has already read the NY employees.
            db.Insert("ESP_EmployeesSutas", "SnapshotID, CompanyID, EmployeeID, State", snapshot, "C1", "E5", "NY");
            // Still three, because the provider serves its earlier result instead of rereading the
            // tables.
            Assert.Equal(3, provider.EmployeesForState("C1", "NY").Count());
            // Clearing the cache makes the next call read the tables again, which picks up E5.
            provider.ClearEmployeeStateCache();
            Assert.Equal(new[] { "E1", "E2", "E4", "E5" }, Database.Column(provider.EmployeesForState("C1", "NY"), "EmployeeID"));
        }

        [Fact]
        public void LocalRowsCarryTheirStateRowAndEmployeesWithoutOneStillComeBack()
        {
            int snapshot = db.NewSnapshot();
            db.Insert("ESP_EmployeesSutas", "SnapshotID, CompanyID, EmployeeID, State, QuarterlySutaWages", snapshot, "C1", "E1", "NY", 1000m, snapshot, "C1", "E2", "NY", 2000m);
            db.Insert("ESP_EmployeesStateW2s", "SnapshotID, CompanyID, EmployeeID, State, Amount", snapshot, "C1", "E1", "NY", 100m);
            // Local and local-other rows exist only for E1; E2 has nothing but a SUTA row.
            db.Insert("ESP_EmployeesLocal", "SnapshotID, CompanyID, EmployeeID, State, LocalCode, MunicipalityCode, Amount", snapshot, "C1", "E1", "NY", "L1", "M1", 5m);
            db.Insert("ESP_EmployeesLocalOther", "SnapshotID, CompanyID, EmployeeID, State, LocalCode, MunicipalityCode, TaxType, Amount", snapshot, "C1", "E1", "NY", "L1", "M1", "T1", 7m);
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);

            // The local row keeps its own Amount of 5 and also carries the NY state row's
            // QuarterlySutaWages of 1000.
            var local = provider.EmployeeForLocal("C1", "E1", "NY", "L1", "M1").Single();
            Assert.Equal(5m, local["Amount"]);
            Assert.Equal(1000m, local["QuarterlySutaWages"]);
            // With no local or municipality code, E2 still comes back even though it has no local
            // row.
            Assert.Equal(new[] { "E1", "E2" }, Database.Column(provider.EmployeesForLocal("C1", "NY", null, null), "EmployeeID"));
            // Filtering on local code L1 keeps only E1, the one employee with such a row.
            Assert.Equal(new[] { "E1" }, Database.Column(provider.EmployeesForLocal("C1", "NY", "L1", null), "EmployeeID"));

            var other = provider.EmployeeForLocalOther("C1", "E1", "NY", "L1", "M1", "T1").Single();
            Assert.Equal(7m, other["Amount"]);
            Assert.Equal(1000m, other["QuarterlySutaWages"]);
            Assert.Equal(new[] { "E1", "E2" }, Database.Column(provider.EmployeesForLocalOther("C1", "NY", null, null, null), "EmployeeID"));
            // Even with null local codes, E2's row carries the 2000 of SUTA wages from its state
            // row.
            Assert.Equal(2000m, provider.EmployeeForLocalOther("C1", "E2", "NY", null, null, null).Single()["QuarterlySutaWages"]);
        }
    }
}
