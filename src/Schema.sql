-- Schema of the tables and ESP_ procedures that SqlDataProvider reads: one table per procedure,
-- holding the key columns and the columns that the code reads. Every parameter but @SnapshotID
-- defaults to NULL, and a NULL parameter means no filter on its column.

-- Tables that the code names in its own SQL.
CREATE TABLE efp_filinghistory (filinghistoryid int, snapshotid int)
GO
CREATE TABLE efp_paymenthistory (paymenthistoryid int, snapshotid int)
GO
CREATE TABLE Cor_settings_All ([Key] nvarchar(100), value nvarchar(100))
GO

-- Companies and submitters.
CREATE TABLE ESP_Companies (SnapshotID int, CompanyID nvarchar(50), Name nvarchar(100), IsSubmitter bit, CreditCardCCVNumber nvarchar(10))
GO
CREATE PROCEDURE ESP_GetCompanies @SnapshotID int
AS
SELECT * FROM ESP_Companies WHERE SnapshotID = @SnapshotID
GO
CREATE TABLE ESP_CompaniesCanada (SnapshotID int, CompanyID nvarchar(50), Name nvarchar(100), IsSubmitter bit)
GO
CREATE PROCEDURE ESP_GetCompaniesCanada @SnapshotID int
AS
SELECT * FROM ESP_CompaniesCanada WHERE SnapshotID = @SnapshotID
GO
CREATE TABLE ESP_CompaniesState (SnapshotID int, CompanyID nvarchar(50), State nvarchar(50), IsSubmitter bit)
GO
CREATE PROCEDURE ESP_GetCompaniesState @SnapshotID int, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_CompaniesState WHERE SnapshotID = @SnapshotID AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_CompaniesLocal (SnapshotID int, CompanyID nvarchar(50), State nvarchar(50), LocalCode nvarchar(50), IsSubmitter bit)
GO
CREATE PROCEDURE ESP_GetCompaniesLocal @SnapshotID int, @State nvarchar(50) = NULL, @LocalCode nvarchar(50) = NULL
AS
SELECT * FROM ESP_CompaniesLocal WHERE SnapshotID = @SnapshotID AND (@State IS NULL OR State = @State) AND (@LocalCode IS NULL OR LocalCode = @LocalCode)
GO

-- Additional wage bases, not per snapshot.
CREATE TABLE ESP_AdditionalWageBases (Jurisdiction nvarchar(50), Type nvarchar(50), SubType nvarchar(50), EffectiveOnReportingDate datetime, NoLongerEffectiveAfterReportingDate datetime, WageBase decimal(18,2))
GO
CREATE PROCEDURE ESP_GetAdditionalWageBases @jurisdiction nvarchar(50) = NULL, @type nvarchar(50) = NULL
AS
SELECT * FROM ESP_AdditionalWageBases WHERE (@jurisdiction IS NULL OR Jurisdiction = @jurisdiction) AND (@type IS NULL OR Type = @type)
GO

-- Company schedules.
CREATE TABLE ESP_Company1094COtherALEMembers (SnapshotID int, CompanyID nvarchar(50), ALEMemberID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetCompany1094COtherALEMembers @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Company1094COtherALEMembers WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_Company940StateCreditReductions (SnapshotID int, CompanyID nvarchar(50), State nvarchar(50), IsChecked bit)
GO
CREATE PROCEDURE ESP_GetCompany940StateCreditReductions @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Company940StateCreditReductions WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_Company940ScheduleRs (SnapshotID int, CompanyID nvarchar(50), ClientID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetCompany940ScheduleRs @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Company940ScheduleRs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_Company941ScheduleRs (SnapshotID int, CompanyID nvarchar(50), ClientID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetCompany941ScheduleRs @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Company941ScheduleRs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_CompanyWorkersCompensations (SnapshotID int, CompanyID nvarchar(50), State nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetCompanyWorkersCompensations @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_CompanyWorkersCompensations WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO

-- Employees, their state and local rows, and dependents.
CREATE TABLE ESP_Employees (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetEmployees @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Employees WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_EmployeesSutas (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), State nvarchar(50), QuarterlySutaWages decimal(18,2), AnnualSutaWages decimal(18,2))
GO
CREATE PROCEDURE ESP_GetEmployeesSutas @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_EmployeesSutas WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_EmployeesStateW2s (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), State nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetEmployeesStateW2s @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_EmployeesStateW2s WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_EmployeesStateOthers (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), State nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetEmployeesStateOthers @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_EmployeesStateOthers WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_EmployeesTransit (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), State nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetEmployeesTransit @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_EmployeesTransit WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_EmployeesLocal (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), State nvarchar(50), LocalCode nvarchar(50), MunicipalityCode nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetEmployeesLocal @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL, @State nvarchar(50) = NULL, @LocalCode nvarchar(50) = NULL, @MunicipalityCode nvarchar(50) = NULL
AS
SELECT * FROM ESP_EmployeesLocal WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID) AND (@State IS NULL OR State = @State) AND (@LocalCode IS NULL OR LocalCode = @LocalCode) AND (@MunicipalityCode IS NULL OR MunicipalityCode = @MunicipalityCode)
GO
CREATE TABLE ESP_EmployeesLocalOther (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), State nvarchar(50), LocalCode nvarchar(50), MunicipalityCode nvarchar(50), TaxType nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetEmployeesLocalOther @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL, @State nvarchar(50) = NULL, @LocalCode nvarchar(50) = NULL, @MunicipalityCode nvarchar(50) = NULL, @TaxType nvarchar(50) = NULL
AS
SELECT * FROM ESP_EmployeesLocalOther WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID) AND (@State IS NULL OR State = @State) AND (@LocalCode IS NULL OR LocalCode = @LocalCode) AND (@MunicipalityCode IS NULL OR MunicipalityCode = @MunicipalityCode) AND (@TaxType IS NULL OR TaxType = @TaxType)
GO
CREATE TABLE ESP_Dependents (SnapshotID int, CompanyID nvarchar(50), EmployeeID nvarchar(50), DependentID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetDependents @SnapshotID int, @CompanyID nvarchar(50) = NULL, @EmployeeID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Dependents WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@EmployeeID IS NULL OR EmployeeID = @EmployeeID)
GO

-- Vendors and their forms.
CREATE TABLE ESP_Vendors (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetVendors @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendors WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_Vendor1099Miscs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Miscs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Miscs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Necs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Necs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Necs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Divs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Divs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Divs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Ints (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Ints @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Ints WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Oids (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Oids @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Oids WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Patrs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Corrected1099Indicator bit, Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Patrs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Patrs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Ks (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Ks @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Ks WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Rs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Rs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Rs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Bs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Bs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Bs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_VendorW2Gs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), State nvarchar(50), StateW2ID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendorW2Gs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_VendorW2Gs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_Vendor1099Ss (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Ss @SnapshotID int
AS
SELECT * FROM ESP_Vendor1099Ss WHERE SnapshotID = @SnapshotID
GO
CREATE TABLE ESP_Vendor1099Cs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Corrected1099Indicator bit, Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1099Cs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1099Cs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID)
GO
CREATE TABLE ESP_Vendor1098s (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1098s @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1098s WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID)
GO
CREATE TABLE ESP_Vendor1098Cs (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1098Cs @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1098Cs WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID)
GO
CREATE TABLE ESP_Vendor1098Es (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1098Es @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1098Es WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID)
GO
CREATE TABLE ESP_Vendor1098Ts (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1098Ts @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1098Ts WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID)
GO
CREATE TABLE ESP_Vendor1042Ss (SnapshotID int, CompanyID nvarchar(50), VendorID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetVendor1042Ss @SnapshotID int, @CompanyID nvarchar(50) = NULL, @VendorID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Vendor1042Ss WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@VendorID IS NULL OR VendorID = @VendorID)
GO

-- Canadian recipients and slips; @CompanyID is compared as given.
CREATE TABLE ESP_Recipients (SnapshotID int, CompanyID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetRecipients @CompanyID nvarchar(50) = NULL, @SnapshotID int
AS
SELECT * FROM ESP_Recipients WHERE SnapshotID = @SnapshotID AND CompanyID = @CompanyID
GO
CREATE TABLE ESP_RecipientT4s (SnapshotID int, CompanyID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetRecipientT4s @CompanyID nvarchar(50) = NULL, @SnapshotID int
AS
SELECT * FROM ESP_RecipientT4s WHERE SnapshotID = @SnapshotID AND CompanyID = @CompanyID
GO
CREATE TABLE ESP_RecipientT4As (SnapshotID int, CompanyID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetRecipientT4As @CompanyID nvarchar(50) = NULL, @SnapshotID int
AS
SELECT * FROM ESP_RecipientT4As WHERE SnapshotID = @SnapshotID AND CompanyID = @CompanyID
GO
CREATE TABLE ESP_RecipientT5s (SnapshotID int, CompanyID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetRecipientT5s @CompanyID nvarchar(50) = NULL, @SnapshotID int
AS
SELECT * FROM ESP_RecipientT5s WHERE SnapshotID = @SnapshotID AND CompanyID = @CompanyID
GO
CREATE TABLE ESP_RecipientRL1s (SnapshotID int, CompanyID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetRecipientRL1s @CompanyID nvarchar(50) = NULL, @SnapshotID int
AS
SELECT * FROM ESP_RecipientRL1s WHERE SnapshotID = @SnapshotID AND CompanyID = @CompanyID
GO

-- Liabilities, payments and payment histories, kept between @Start and @End.
CREATE TABLE ESP_Liabilities (SnapshotID int, CompanyID nvarchar(50), Jurisdiction nvarchar(50), Type nvarchar(50), SubType nvarchar(50), LiabilityDate datetime, Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetLiabilities @SnapshotID int, @CompanyID nvarchar(50) = NULL, @Jurisdiction nvarchar(50) = NULL, @Type nvarchar(50) = NULL, @SubType nvarchar(50) = NULL, @Start datetime = NULL, @End datetime = NULL
AS
SELECT * FROM ESP_Liabilities WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@Jurisdiction IS NULL OR Jurisdiction = @Jurisdiction)
    AND (@Type IS NULL OR Type = @Type) AND (@SubType IS NULL OR SubType = @SubType) AND (@Start IS NULL OR LiabilityDate >= @Start) AND (@End IS NULL OR LiabilityDate <= @End)
GO
CREATE TABLE ESP_Payments (SnapshotID int, CompanyID nvarchar(50), Jurisdiction nvarchar(50), Type nvarchar(50), SubType nvarchar(50), PaymentDate datetime, Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetPayments @SnapshotID int, @CompanyID nvarchar(50) = NULL, @Jurisdiction nvarchar(50) = NULL, @Type nvarchar(50) = NULL, @SubType nvarchar(50) = NULL, @Start datetime = NULL, @End datetime = NULL
AS
SELECT * FROM ESP_Payments WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@Jurisdiction IS NULL OR Jurisdiction = @Jurisdiction)
    AND (@Type IS NULL OR Type = @Type) AND (@SubType IS NULL OR SubType = @SubType) AND (@Start IS NULL OR PaymentDate >= @Start) AND (@End IS NULL OR PaymentDate <= @End)
GO
CREATE TABLE ESP_PaymentHistories (SnapshotID int, CompanyID nvarchar(50), Jurisdiction nvarchar(50), Type nvarchar(50), SubType nvarchar(50), PaymentDate datetime, Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetPaymentHistories @SnapshotID int, @CompanyID nvarchar(50) = NULL, @Jurisdiction nvarchar(50) = NULL, @Type nvarchar(50) = NULL, @SubType nvarchar(50) = NULL, @Start datetime = NULL, @End datetime = NULL
AS
SELECT * FROM ESP_PaymentHistories WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@Jurisdiction IS NULL OR Jurisdiction = @Jurisdiction)
    AND (@Type IS NULL OR Type = @Type) AND (@SubType IS NULL OR SubType = @SubType) AND (@Start IS NULL OR PaymentDate >= @Start) AND (@End IS NULL OR PaymentDate <= @End)
GO

-- Worksites, override totals, encrypted fields and e-file parameters.
CREATE TABLE ESP_Worksites (SnapshotID int, CompanyID nvarchar(50), WorksiteID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetWorksites @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_Worksites WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
CREATE TABLE ESP_OverrideTotals (SnapshotID int, CompanyID nvarchar(50), State nvarchar(50), TotalID nvarchar(50), Amount decimal(18,2))
GO
CREATE PROCEDURE ESP_GetOverrideTotals @SnapshotID int, @CompanyID nvarchar(50) = NULL, @State nvarchar(50) = NULL
AS
SELECT * FROM ESP_OverrideTotals WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID) AND (@State IS NULL OR State = @State)
GO
CREATE TABLE ESP_EncryptedFields (SnapshotID int, Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetEncryptedFields @SnapshotID int
AS
SELECT * FROM ESP_EncryptedFields WHERE SnapshotID = @SnapshotID
GO
CREATE TABLE ESP_ParametersAndValues (SnapshotID int, CompanyID nvarchar(50), Name nvarchar(100))
GO
CREATE PROCEDURE ESP_GetParametersAndValues @SnapshotID int, @CompanyID nvarchar(50) = NULL
AS
SELECT * FROM ESP_ParametersAndValues WHERE SnapshotID = @SnapshotID AND (@CompanyID IS NULL OR CompanyID = @CompanyID)
GO
