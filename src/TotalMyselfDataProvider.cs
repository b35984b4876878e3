/*
 * Abstract base that takes on IDataProvider by redeclaring each of its members as abstract, so a
 * concrete provider overrides every lookup and the engine reaches it through either type. Its only
 * concrete member is SqlDateTimeMin, a floor for subclasses that send dates to SQL Server. It
 * holds no instance state and has no constructor of its own, so subclasses set up their connection
 * and snapshot themselves.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// Base of the data providers: every lookup of IDataProvider, left to the provider that reads
    /// the snapshot.
    /// </summary>
    public abstract class TotalMyselfDataProvider : IDataProvider
    {
        /// <summary>
        /// 1753-01-01 00:00:00, the least value that a SQL Server datetime holds.
        /// </summary>
        protected static readonly DateTime SqlDateTimeMin = new DateTime(1753, 1, 1);

        /// <summary>
        /// The members are abstract rather than virtual, so a subclass that leaves any one out
        /// fails to compile instead of inheriting a default answer.
        /// </summary>
        public abstract bool IsCorrection();
        public abstract bool IsReimbursingEmployerForSuta();
        /// <summary>
        /// An abstract get-only property can be overridden only with a getter; a subclass cannot
        /// add a setter to it.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> Submitter { get; }
        public abstract IEnumerable<Dictionary<string, object>> SubmitterForCanada { get; }
        public abstract IEnumerable<Dictionary<string, object>> SubmitterForState(string state);
        public abstract IEnumerable<Dictionary<string, object>> SubmitterForLocal(string state, string localCode);
        /// <summary>
        /// Calls through IDataProvider and calls through this class reach the same override, since
        /// these public members implement the interface implicitly.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> Companies { get; }
        public abstract IEnumerable<Dictionary<string, object>> CompaniesForCanada { get; }
        public abstract IEnumerable<Dictionary<string, object>> CompaniesForState(string state);
        /// <summary>
        /// The wage base lookup and its three totals keep the interface's argument order, with the
        /// reporting date last and the tax amount's rate after it.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> AdditionalWageBase(string jurisdiction, string type, string subType, DateTime reportingDate);
        public abstract IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalExcessWages(string companyID, string state, string type, string subType, DateTime reportingDate);
        public abstract IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxableWages(string companyID, string state, string type, string subType, DateTime reportingDate);
        public abstract IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxAmount(string companyID, string state, string type, string subType, DateTime reportingDate, decimal taxRate);
        public abstract IEnumerable<Dictionary<string, object>> CompaniesForLocal(string state, string localCode);
        public abstract IEnumerable<Dictionary<string, object>> Company1094COtherALEMembers(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Company940StateCreditReductions(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Company940ScheduleRs(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Company941ScheduleRs(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> WorkersCompensations(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Employees(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> FederalEmployees(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> EmployeesForState(string companyID, string state);
        /// <summary>
        /// Overrides must keep these exact parameter lists. A method with a changed list is only an
        /// overload and overrides nothing, so the abstract member stays unimplemented and the
        /// subclass does not compile.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> EmployeeForState(string companyID, string employeeID, string state);
        public abstract IEnumerable<Dictionary<string, object>> EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode);
        public abstract IEnumerable<Dictionary<string, object>> EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType);
        public abstract IEnumerable<Dictionary<string, object>> EmployeeForLocal(string companyID, string employeeID, string state, string localCode, string municipalityCode);
        public abstract IEnumerable<Dictionary<string, object>> EmployeeForLocalOther(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType);
        public abstract IEnumerable<Dictionary<string, object>> Dependents(string companyID, string employeeID);
        public abstract IEnumerable<Dictionary<string, object>> Vendors(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Miscs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Necs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Divs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Ints(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Oids(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Patrs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Ks(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Rs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Bs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> VendorW2Gs(string companyID, string state);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Ss(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1099Cs(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1098s(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1098Cs(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1098Es(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1098Ts(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Vendor1042Ss(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> Recipients(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> RecipientT4s(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> RecipientT4As(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> RecipientT5s(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> RecipientRL1s(string companyID);
        /// <summary>
        /// The four-key lookups take company, jurisdiction, type and subtype in that order; the
        /// example passes null for the last three.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> Liabilities(string companyID, string jurisdiction, string type, string subType);
        /// <summary>
        /// The BetweenDates overrides take the start and end dates after the four keys.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> LiabilitiesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end);
        public abstract IEnumerable<Dictionary<string, object>> Payments(string companyID, string jurisdiction, string type, string subType);
        public abstract IEnumerable<Dictionary<string, object>> PaymentsBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end);
        public abstract IEnumerable<Dictionary<string, object>> PaymentHistories(string companyID, string jurisdiction, string type, string subType);
        public abstract IEnumerable<Dictionary<string, object>> PaymentHistoriesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end);
        public abstract IEnumerable<Dictionary<string, object>> Worksites(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> OverrideTotals(string companyID);
        public abstract IEnumerable<Dictionary<string, object>> OverrideTotalsForState(string companyID, string state);
        /// <summary>
        /// EncryptedFields and EParameters are the only properties besides the submitter and
        /// company lists.
        /// </summary>
        public abstract IEnumerable<Dictionary<string, object>> EncryptedFields { get; }
        public abstract IEnumerable<Dictionary<string, object>> EParameters { get; }
        /// <summary>
        /// This is the one void member; in the example it is called once, after all reads.
        /// </summary>
        public abstract void SubmissionCompleted();
    }
}
