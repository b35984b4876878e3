// Does the engine's part against a database with src/Schema.sql: stores a small snapshot, opens a
// provider for its filing history and prints what the library reads and computes from it.
// Usage: Example "Server=127.0.0.1,PORT;User ID=x;Password=x;Encrypt=False"
using System;
using System.Data.SqlClient;
using System.Linq;
using Syvetix.EFP;

// Takes the connection string as the only argument; with none given, args[0] throws
// IndexOutOfRangeException before anything connects.
var connectionString = args[0];
// This connection only seeds data and is disposed at the end of the block; the providers below are
// given the same string instead.
using (var connection = new SqlConnection(connectionString))
{
    connection.Open();
    // Builds one placeholder per value, @p0, @p1 and so on, in argument order, so the values must
    // follow the column list; three values give VALUES (@p0, @p1, @p2). Only the values travel as
    // parameters, while the table and column names are pasted into the SQL as given.
    void Insert(string table, string columns, params object[] values)
    {
        var names = string.Join(", ", values.Select((v, i) => "@p" + i));
        using (var command = new SqlCommand("INSERT INTO " + table + " (" + columns + ") VALUES (" + names + ")", connection))
        {
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            command.ExecuteNonQuery();
        }
    }
    // Filing history 1 points at snapshot 1, the SnapshotID every company row and the other
    // snapshot-keyed rows carry and the one the provider below is opened with.
    Insert("efp_filinghistory", "filinghistoryid, snapshotid", 1, 1);
    // ACME is the only company seeded with IsSubmitter true; the Submitter.Single() call below
    // throws unless exactly one row comes back.
    Insert("ESP_Companies", "SnapshotID, CompanyID, Name, IsSubmitter, CreditCardCCVNumber", 1, "ACME", "Acme Payroll", true, "123");
    Insert("ESP_Companies", "SnapshotID, CompanyID, Name, IsSubmitter, CreditCardCCVNumber", 1, "BETA", "Beta Foods", false, "456");
    // Wage base rows carry no SnapshotID. This one covers all of 2026 at 12,500, so the 2026-06-30
    // quarter end lies inside its range. The NY annual wages seeded below fall on both sides of
    // it: 10,000 under, 15,000 and 30,000 over.
    Insert("ESP_AdditionalWageBases", "Jurisdiction, Type, SubType, EffectiveOnReportingDate, NoLongerEffectiveAfterReportingDate, WageBase", "US-NY", "SUTA", "ER", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), 12500m);
    var sutaColumns = "SnapshotID, CompanyID, EmployeeID, State, QuarterlySutaWages, AnnualSutaWages";
    Insert("ESP_EmployeesSutas", sutaColumns, 1, "ACME", "E1", "NY", 4000m, 10000m);
    Insert("ESP_EmployeesSutas", sutaColumns, 1, "ACME", "E2", "NY", 5000m, 15000m);
    Insert("ESP_EmployeesSutas", sutaColumns, 1, "ACME", "E3", "NY", 6000m, 30000m);
    // E4 is the only employee seeded in NJ, so it is the row a lookup for NY has to leave out.
    Insert("ESP_EmployeesSutas", sutaColumns, 1, "ACME", "E4", "NJ", 3000m, 9000m);
    Insert("ESP_Vendor1099Necs", "SnapshotID, CompanyID, VendorID, State, StateW2ID, Amount", 1, "ACME", "V1", "NY", "NY-1", 1200m);
    Insert("ESP_Vendor1099Necs", "SnapshotID, CompanyID, VendorID, State, StateW2ID, Amount", 1, "ACME", "V2", "NY", "NY-2", 800m);
    Insert("ESP_Liabilities", "SnapshotID, CompanyID, Jurisdiction, Type, SubType, LiabilityDate, Amount", 1, "ACME", "US-NY", "SUTA", "ER", new DateTime(2026, 6, 30), 201.50m);
    Insert("ESP_Payments", "SnapshotID, CompanyID, Jurisdiction, Type, SubType, PaymentDate, Amount", 1, "ACME", "US-NY", "SUTA", "ER", new DateTime(2026, 7, 15), 201.50m);
}

var provider = new SqlDataProvider(connectionString, "Filing", 1);
var quarterEnd = new DateTime(2026, 6, 30);
Console.WriteLine("Snapshot " + provider.SnapshotID + ", submitter: " + provider.Submitter.Single()["Name"]);
foreach (var company in provider.Companies)
{
    Console.WriteLine("Company " + company["CompanyID"] + ": " + company["Name"]);
}
Console.WriteLine("NY employees of ACME: " + string.Join(", ", provider.EmployeesForState("ACME", "NY").Select(e => e["EmployeeID"] + " (quarter " + e["QuarterlySutaWages"] + ", year " + e["AnnualSutaWages"] + ")")));
// Single throws unless the lookup returns exactly one row; the computed figure is read from its
// ReturnValue column, as in the three lines after.
Console.WriteLine("NY additional wage base: " + provider.AdditionalWageBase("US-NY", "SUTA", "ER", quarterEnd).Single()["ReturnValue"]);
Console.WriteLine("  taxable wages: " + provider.AdditionalWageBaseTotalTaxableWages("ACME", "NY", "SUTA", "ER", quarterEnd).Single()["ReturnValue"]);
Console.WriteLine("  excess wages:  " + provider.AdditionalWageBaseTotalExcessWages("ACME", "NY", "SUTA", "ER", quarterEnd).Single()["ReturnValue"]);
// The rate goes in as a fraction, 0.031m for 3.1%.
Console.WriteLine("  tax at 3.1%:   " + provider.AdditionalWageBaseTotalTaxAmount("ACME", "NY", "SUTA", "ER", quarterEnd, 0.031m).Single()["ReturnValue"]);
foreach (var nec in provider.Vendor1099Necs("ACME", "NY"))
{
    Console.WriteLine("1099-NEC vendor " + nec["VendorID"] + ": " + nec["Amount"]);
}
foreach (var liability in provider.Liabilities("ACME", null, null, null))
{
    // The cast throws InvalidCastException if LiabilityDate comes back as DBNull or as any type
    // other than DateTime.
    Console.WriteLine("Liability " + liability["Jurisdiction"] + " " + liability["Type"] + " " + ((DateTime)liability["LiabilityDate"]).ToString("yyyy-MM-dd") + ": " + liability["Amount"]);
}
foreach (var payment in provider.Payments("ACME", null, null, null))
{
    Console.WriteLine("Payment " + payment["Jurisdiction"] + " " + payment["Type"] + " " + ((DateTime)payment["PaymentDate"]).ToString("yyyy-MM-dd") + ": " + payment["Amount"]);
}
provider.SubmissionCompleted();
// A second provider, opened with just the snapshot ID, rereads the companies after
// SubmissionCompleted. Count tallies rows whose dictionary holds a CreditCardCCVNumber key at all,
// whatever its value.
Console.WriteLine("Submission completed; companies still holding a card CCV: " + new SqlDataProvider(connectionString, provider.SnapshotID).Companies.Count(c => c.ContainsKey("CreditCardCCVNumber")));
