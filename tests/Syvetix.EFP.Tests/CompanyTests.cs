/*
 * Checks that SqlDataProvider, built for one snapshot, returns the company, submitter, wage-base,
 * schedule, worksite and override-total rows that each test first inserts through the shared
 * Database fixture. Each test takes its own snapshot number, inserts rows with Database.Insert,
 * builds a provider on that snapshot and compares sorted values from Database.Column, so the order
 * of returned rows does not matter. The AdditionalWageBases rows carry no SnapshotID, so each test
 * gives them jurisdictions of their own (US-QA to US-QD) to keep them apart.
 */
using System;
using System.Linq;
using Xunit;

namespace Syvetix.EFP.Tests
{
    /// <summary>Companies, submitters, additional wage bases, company schedules, worksites and totals.</summary>
    [Collection("Database")]
    public class CompanyTests
    {
        /// <summary>
        /// Lies inside the 2026-01-01 to 2026-12-31 range of both wage bases inserted in the
        /// quarter-totals test.
        /// </summary>
        private static readonly DateTime Reporting = new DateTime(2026, 6, 30);
        /// <summary>
        /// One Database instance is shared by every class in the "Database" collection, so rows
        /// from other tests sit in the same tables under other snapshots.
        /// </summary>
        private readonly Database db;

        public CompanyTests(Database db)
        {
            this.db = db;
        }

        [Fact]
        public void CompaniesAndSubmittersComeBackForEachScope()
        {
            int snapshot = db.NewSnapshot();
            // C3 has IsSubmitter NULL and C2 has false, so the expectations below require
            // Submitter to take only rows where it is true, while Companies takes all three.
            db.Insert("ESP_Companies", "SnapshotID, CompanyID, IsSubmitter", snapshot, "C1", true, snapshot, "C2", false, snapshot, "C3", null);
            db.Insert("ESP_CompaniesCanada", "SnapshotID, CompanyID, IsSubmitter", snapshot, "K1", false, snapshot, "K2", true);
            // C2 has rows for NY and NJ, but the NY query expects C2 only once and no NJ row.
            db.Insert("ESP_CompaniesState", "SnapshotID, CompanyID, State, IsSubmitter", snapshot, "C1", "NY", true, snapshot, "C2", "NY", false, snapshot, "C2", "NJ", false);
            // The L2 row is there so that the local query must match on LocalCode as well as
            // State.
            db.Insert("ESP_CompaniesLocal", "SnapshotID, CompanyID, State, LocalCode, IsSubmitter", snapshot, "C1", "NY", "L1", true, snapshot, "C2", "NY", "L1", false, snapshot, "C2", "NY", "L2", false);
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);

            Assert.Equal(new[] { "C1", "C2", "C3" }, Database.Column(provider.Companies, "CompanyID"));
            Assert.Equal(new[] { "C1" }, Database.Column(provider.Submitter, "CompanyID"));
            Assert.Equal(new[] { "K1", "K2" }, Database.Column(provider.CompaniesForCanada, "CompanyID"));
            Assert.Equal(new[] { "K2" }, Database.Column(provider.SubmitterForCanada, "CompanyID"));
            Assert.Equal(new[] { "C1", "C2" }, Database.Column(provider.CompaniesForState("NY"), "CompanyID"));
            Assert.Equal(new[] { "C1" }, Database.Column(provider.SubmitterForState("NY"), "CompanyID"));
            Assert.Equal(new[] { "C1", "C2" }, Database.Column(provider.CompaniesForLocal("NY", "L1"), "CompanyID"));
            Assert.Equal(new[] { "C1" }, Database.Column(provider.SubmitterForLocal("NY", "L1"), "CompanyID"));
        }

        [Fact]
        public void WageBasesOfTwoStatesAndTheirQuarterTotals()
        {
            int snapshot = db.NewSnapshot();
            // With a QA base of 7000, E1 (annual 5000) stays under it, E2 (annual 9000, quarter
            // 3000) crosses it from 6000 and E3 (annual 12000, quarter 3000) passed it at 9000.
            db.Insert("ESP_AdditionalWageBases", "Jurisdiction, Type, SubType, EffectiveOnReportingDate, NoLongerEffectiveAfterReportingDate, WageBase",
                "US-QA", "SUTA", "ER", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), 7000m,
                "US-QB", "SUTA", "ER", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), 5000m);
            // Under the base, crossing it this quarter, and over it before this quarter.
            db.Insert("ESP_EmployeesSutas", "SnapshotID, CompanyID, EmployeeID, State, QuarterlySutaWages, AnnualSutaWages",
                snapshot, "C1", "E1", "QA", 2000m, 5000m, snapshot, "C1", "E2", "QA", 3000m, 9000m, snapshot, "C1", "E3", "QA", 3000m, 12000m);
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);

            Assert.Equal(7000m, provider.AdditionalWageBase("US-QA", "SUTA", "ER", Reporting).Single()["ReturnValue"]);
            Assert.Equal(5000m, provider.AdditionalWageBase("US-QB", "SUTA", "ER", Reporting).Single()["ReturnValue"]);
            // The expected excess is 0 for E1, 9000 − 7000 = 2000 for E2 and 3000 for E3, which
            // totals 5000.
            Assert.Equal(5000m, provider.AdditionalWageBaseTotalExcessWages("C1", "QA", "SUTA", "ER", Reporting).Single()["ReturnValue"]);
            // The expected taxable wages are 2000 for E1, 7000 − 6000 = 1000 for E2 and 0 for E3,
            // which totals 3000.
            Assert.Equal(3000m, provider.AdditionalWageBaseTotalTaxableWages("C1", "QA", "SUTA", "ER", Reporting).Single()["ReturnValue"]);
            // The tax expected is the taxable 3000 times the rate 0.01.
            Assert.Equal(30m, provider.AdditionalWageBaseTotalTaxAmount("C1", "QA", "SUTA", "ER", Reporting, 0.01m).Single()["ReturnValue"]);
        }

        [Fact]
        public void AWageBaseIsZeroWithoutARangeInclusiveAtBothEndsAndRefusedWhenRangesOverlap()
        {
            // US-QD has two ranges that both cover June 1 to June 30, 2026.
            db.Insert("ESP_AdditionalWageBases", "Jurisdiction, Type, SubType, EffectiveOnReportingDate, NoLongerEffectiveAfterReportingDate, WageBase",
                "US-QC", "SUTA", "ER", new DateTime(2026, 1, 1), new DateTime(2026, 3, 31), 100m,
                "US-QD", "SUTA", "ER", new DateTime(2026, 1, 1), new DateTime(2026, 6, 30), 100m,
                "US-QD", "SUTA", "ER", new DateTime(2026, 6, 1), new DateTime(2026, 12, 31), 200m);
            // The fresh snapshot has no rows, which suits this test because wage-base rows are not
            // filtered by snapshot.
            var provider = new SqlDataProvider(db.ConnectionString, db.NewSnapshot());

            // No row has SubType EE, so the expected result is one row holding 0 and not an empty
            // set.
            Assert.Equal(0m, provider.AdditionalWageBase("US-QC", "SUTA", "EE", new DateTime(2026, 2, 1)).Single()["ReturnValue"]);
            Assert.Equal(100m, provider.AdditionalWageBase("US-QC", "SUTA", "ER", new DateTime(2026, 1, 1)).Single()["ReturnValue"]);
            // Both the first and the last day of a range are expected to find the base.
            Assert.Equal(100m, provider.AdditionalWageBase("US-QC", "SUTA", "ER", new DateTime(2026, 3, 31)).Single()["ReturnValue"]);
            // The day after NoLongerEffectiveAfterReportingDate is expected to give 0.
            Assert.Equal(0m, provider.AdditionalWageBase("US-QC", "SUTA", "ER", new DateTime(2026, 4, 1)).Single()["ReturnValue"]);
            Assert.Equal(200m, provider.AdditionalWageBase("US-QD", "SUTA", "ER", new DateTime(2026, 7, 1)).Single()["ReturnValue"]);
            // June 15 falls in both US-QD ranges. Assert.Throws<Exception> passes only when the
            // thrown type is exactly Exception and not a subclass.
            Assert.Throws<Exception>(() => provider.AdditionalWageBase("US-QD", "SUTA", "ER", new DateTime(2026, 6, 15)).Single());
        }

        [Fact]
        public void CompanySchedulesComeBackForEachCompany()
        {
            int snapshot = db.NewSnapshot();
            db.Insert("ESP_Company1094COtherALEMembers", "SnapshotID, CompanyID, ALEMemberID", snapshot, "C1", "M1", snapshot, "C1", "M2", snapshot, "C2", "M3");
            // Only CA and NY are checked; NJ (false) and PA (NULL) are expected to be left out.
            db.Insert("ESP_Company940StateCreditReductions", "SnapshotID, CompanyID, State, IsChecked", snapshot, "C1", "CA", true, snapshot, "C1", "NY", true, snapshot, "C1", "NJ", false, snapshot, "C1", "PA", null);
            db.Insert("ESP_Company940ScheduleRs", "SnapshotID, CompanyID, ClientID", snapshot, "C1", "R1", snapshot, "C1", "R2", snapshot, "C2", "R3");
            db.Insert("ESP_Company941ScheduleRs", "SnapshotID, CompanyID, ClientID", snapshot, "C1", "S1", snapshot, "C2", "S2", snapshot, "C2", "S3");
            db.Insert("ESP_CompanyWorkersCompensations", "SnapshotID, CompanyID, State", snapshot, "C1", "NY", snapshot, "C1", "NJ", snapshot, "C2", "NY");
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);

            Assert.Equal(new[] { "M1", "M2" }, Database.Column(provider.Company1094COtherALEMembers("C1"), "ALEMemberID"));
            Assert.Equal(new[] { "CA", "NY" }, Database.Column(provider.Company940StateCreditReductions("C1"), "State"));
            Assert.Equal(new[] { "R1", "R2" }, Database.Column(provider.Company940ScheduleRs("C1"), "ClientID"));
            Assert.Equal(new[] { "S1" }, Database.Column(provider.Company941ScheduleRs("C1"), "ClientID"));
            Assert.Equal(new[] { "S2", "S3" }, Database.Column(provider.Company941ScheduleRs("C2"), "ClientID"));
            // Database.Column sorts values with ordinal comparison, so NJ comes before NY whatever
            // order the provider returns them in.
            Assert.Equal(new[] { "NJ", "NY" }, Database.Column(provider.WorkersCompensations("C1"), "State"));
        }

        [Fact]
        public void WorksitesAndOverrideTotalsComeBackByCompanyAndState()
        {
            int snapshot = db.NewSnapshot();
            db.Insert("ESP_Worksites", "SnapshotID, CompanyID, WorksiteID", snapshot, "C1", "W1", snapshot, "C1", "W2", snapshot, "C2", "W3");
            db.Insert("ESP_OverrideTotals", "SnapshotID, CompanyID, State, TotalID", snapshot, "C1", "NY", "T1", snapshot, "C1", "NY", "T2", snapshot, "C1", "NJ", "T3");
            IDataProvider provider = new SqlDataProvider(db.ConnectionString, snapshot);

            Assert.Equal(new[] { "W1", "W2" }, Database.Column(provider.Worksites("C1"), "WorksiteID"));
            // Without a state, every total for C1 comes back, across NY and NJ.
            Assert.Equal(new[] { "T1", "T2", "T3" }, Database.Column(provider.OverrideTotals("C1"), "TotalID"));
            Assert.Equal(new[] { "T1", "T2" }, Database.Column(provider.OverrideTotalsForState("C1", "NY"), "TotalID"));
        }
    }
}
