/*
 * Declares what the engine may read from one payroll snapshot: two flags, then lookups that each
 * return a sequence of rows, every row a string-keyed dictionary that in the example holds column
 * names. Most lookups start from a company ID and narrow by state, locality, municipality, tax
 * type, employee or date range; the submitter and company lists need no company. The additional
 * wage base calls take a reporting date and, in the example, give one row whose ReturnValue column
 * carries the figure. SubmissionCompleted is the only member that returns nothing, and the example
 * calls it once its reading is done.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// The calls through which the filing and payment engine reads one payroll snapshot.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// These two are the only members that answer with a plain bool instead of rows.
        /// </summary>
        bool IsCorrection();
        bool IsReimbursingEmployerForSuta();
        IEnumerable<Dictionary<string, object>> Submitter { get; }
        /// <summary>
        /// Canada has its own submitter and company lookups, with no state argument.
        /// </summary>
        IEnumerable<Dictionary<string, object>> SubmitterForCanada { get; }
        IEnumerable<Dictionary<string, object>> SubmitterForState(string state);
        /// <summary>
        /// Local lookups take the state before the local code, here and in the company lookups.
        /// </summary>
        IEnumerable<Dictionary<string, object>> SubmitterForLocal(string state, string localCode);
        IEnumerable<Dictionary<string, object>> Companies { get; }
        IEnumerable<Dictionary<string, object>> CompaniesForCanada { get; }
        IEnumerable<Dictionary<string, object>> CompaniesForState(string state);
        /// <summary>
        /// Keyed by jurisdiction instead of company; the example passes US-NY here but the bare
        /// state NY to the three totals below, which also take a company ID.
        /// </summary>
        IEnumerable<Dictionary<string, object>> AdditionalWageBase(string jurisdiction, string type, string subType, DateTime reportingDate);
        IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalExcessWages(string companyID, string state, string type, string subType, DateTime reportingDate);
        IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxableWages(string companyID, string state, string type, string subType, DateTime reportingDate);
        /// <summary>
        /// Takes the same keys as the two totals above plus a tax rate, given as a fraction such as
        /// 0.031m for 3.1%.
        /// </summary>
        IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxAmount(string companyID, string state, string type, string subType, DateTime reportingDate, decimal taxRate);
        IEnumerable<Dictionary<string, object>> CompaniesForLocal(string state, string localCode);
        IEnumerable<Dictionary<string, object>> Company1094COtherALEMembers(string companyID);
        IEnumerable<Dictionary<string, object>> Company940StateCreditReductions(string companyID);
        IEnumerable<Dictionary<string, object>> Company940ScheduleRs(string companyID);
        IEnumerable<Dictionary<string, object>> Company941ScheduleRs(string companyID);
        IEnumerable<Dictionary<string, object>> WorkersCompensations(string companyID);
        IEnumerable<Dictionary<string, object>> Employees(string companyID);
        IEnumerable<Dictionary<string, object>> FederalEmployees(string companyID);
        IEnumerable<Dictionary<string, object>> EmployeesForState(string companyID, string state);
        /// <summary>
        /// The singular forms add an employee ID but still return a sequence rather than one row.
        /// </summary>
        IEnumerable<Dictionary<string, object>> EmployeeForState(string companyID, string employeeID, string state);
        IEnumerable<Dictionary<string, object>> EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode);
        /// <summary>
        /// The Other forms add a tax type to the local keys.
        /// </summary>
        IEnumerable<Dictionary<string, object>> EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType);
        IEnumerable<Dictionary<string, object>> EmployeeForLocal(string companyID, string employeeID, string state, string localCode, string municipalityCode);
        IEnumerable<Dictionary<string, object>> EmployeeForLocalOther(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType);
        IEnumerable<Dictionary<string, object>> Dependents(string companyID, string employeeID);
        IEnumerable<Dictionary<string, object>> Vendors(string companyID);
        /// <summary>
        /// The 1099 and W-2G vendor lookups from here to VendorW2Gs take a state; the ones after
        /// take only a company.
        /// </summary>
        IEnumerable<Dictionary<string, object>> Vendor1099Miscs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Necs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Divs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Ints(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Oids(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Patrs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Ks(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Rs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Bs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> VendorW2Gs(string companyID, string state);
        IEnumerable<Dictionary<string, object>> Vendor1099Ss(string companyID);
        IEnumerable<Dictionary<string, object>> Vendor1099Cs(string companyID);
        IEnumerable<Dictionary<string, object>> Vendor1098s(string companyID);
        IEnumerable<Dictionary<string, object>> Vendor1098Cs(string companyID);
        IEnumerable<Dictionary<string, object>> Vendor1098Es(string companyID);
        IEnumerable<Dictionary<string, object>> Vendor1098Ts(string companyID);
        IEnumerable<Dictionary<string, object>> Vendor1042Ss(string companyID);
        IEnumerable<Dictionary<string, object>> Recipients(string companyID);
        IEnumerable<Dictionary<string, object>> RecipientT4s(string companyID);
        IEnumerable<Dictionary<string, object>> RecipientT4As(string companyID);
        IEnumerable<Dictionary<string, object>> RecipientT5s(string companyID);
        IEnumerable<Dictionary<string, object>> RecipientRL1s(string companyID);
        /// <summary>
        /// Liabilities, payments and payment histories each come as an all-dates form and a
        /// BetweenDates form that adds a start and an end date.
        /// </summary>
        IEnumerable<Dictionary<string, object>> Liabilities(string companyID, string jurisdiction, string type, string subType);
        IEnumerable<Dictionary<string, object>> LiabilitiesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end);
        IEnumerable<Dictionary<string, object>> Payments(string companyID, string jurisdiction, string type, string subType);
        IEnumerable<Dictionary<string, object>> PaymentsBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end);
        IEnumerable<Dictionary<string, object>> PaymentHistories(string companyID, string jurisdiction, string type, string subType);
        IEnumerable<Dictionary<string, object>> PaymentHistoriesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end);
        IEnumerable<Dictionary<string, object>> Worksites(string companyID);
        IEnumerable<Dictionary<string, object>> OverrideTotals(string companyID);
        IEnumerable<Dictionary<string, object>> OverrideTotalsForState(string companyID, string state);
        /// <summary>
        /// These two, like Submitter and Companies, are properties and take no argument.
        /// </summary>
        IEnumerable<Dictionary<string, object>> EncryptedFields { get; }
        IEnumerable<Dictionary<string, object>> EParameters { get; }
        void SubmissionCompleted();
    }
}
