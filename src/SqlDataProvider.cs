/*
 * Reads the data for one snapshot out of SQL Server, mostly through stored procedures, and hands
 * each row to callers as a dictionary from column name to value. Null columns and columns of
 * unlisted SQL types are left out of those dictionaries. The constructors fix the connection
 * string and snapshot ID, optionally looking the snapshot up from a filing or payment history row,
 * and most queries pass that ID along. Most lookups load every row of one kind for the snapshot on
 * first enumeration, file each row under each key combination with parts left null, and answer
 * later calls from memory; recipient slips are cached per company, while liabilities, payments and
 * payment histories are queried afresh on each call. The employee local views merge in the
 * employee state row for the same company, employee and state, and the wage-base methods combine
 * the cached wage-base table with those state rows to total excess wages, taxable wages and tax.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;


namespace Syvetix.EFP
{
    /// <summary>
    /// Each instance is tied to one connection string and one snapshot, and every cache below lives
    /// on the instance, so two providers never share loaded rows and a filled cache is not
    /// refreshed from the database. Cached lookups hand out the same dictionary objects on every
    /// call, so a caller that edits a returned dictionary changes what later callers of this
    /// instance see.
    /// </summary>
    public class SqlDataProvider : TotalMyselfDataProvider, IDataProvider
    {

        /// <summary>
        /// Reports the value passed as filingCorrectedForms, which also chooses the 1099-PATR and
        /// 1099-C rows.
        /// </summary>
        public override bool IsCorrection()
        {
            // Only the three- and four-argument constructors set this flag. The others leave it
            // false, so providers built from a history ID or a bare snapshot ID report no
            // correction.
            return this.CorrectedForms;
        }
        public override bool IsReimbursingEmployerForSuta()
        {

            // Reads a single setting by a fixed key with no snapshot filter and opens a fresh
            // connection on each call. The answer is not cached, so repeated calls query again.
            bool returnValue = false;
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT value FROM Cor_settings_All WHERE [Key] = 'EFP_ReimbursableEmployer'";

                    var val = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when no row matches, which skips the parse and
                    // returns the initial false. A stored NULL arrives as DBNull, whose text is
                    // empty, so it fails bool.TryParse and returns false, as does text such as 1
                    // or yes. Only true or false in any letter case parse; for example True gives
                    // true.
                    if (val != null && !bool.TryParse(val.ToString(), out returnValue))
                    {
                        return false;
                    }

                    return returnValue;

                }
            }
        }
        #region Private Members
        /// <summary>
        /// Chooses whether the 1099-PATR and 1099-C loaders keep corrected or uncorrected rows:
        /// each row's Corrected1099Indicator must equal this value. It is false unless a
        /// constructor taking filingCorrectedForms sets it.
        /// </summary>
        private bool CorrectedForms { get; set; }
        /// <summary>
        /// Set once by Init. Every query builds its own SqlConnection from it and disposes it, so
        /// no connection is held between calls.
        /// </summary>
        private string _connectionString = "";

        private int _snapshotID;


        #endregion


        public string ConnectionString { get { return _connectionString; } }
        public int SnapshotID { get { return this._snapshotID; } }
        public int AtlasID { get; set; } = -1;




        /// <summary>
        /// Whitelist of SQL type names, as reported by SqlDataReader.GetDataTypeName, whose columns
        /// are copied into row dictionaries. A column of any other type, such as uniqueidentifier,
        /// varbinary or time, is left out without notice, so callers never see a key for it.
        /// </summary>
        private string[] validSqlTypes = new[] { "bigint", "decimal", "float", "int", "money", "numeric", "real", "smallint", "smallmoney", "tinyint", "char", "nchar", "ntext", "nvarchar", "sysname", "text", "varchar", "date", "datetime", "datetime2", "bit", "image" };

        #region Caching

        /// <summary>
        /// Null until Companies is first enumerated, then the list of every company row for the
        /// snapshot. Once set it is never reloaded.
        /// </summary>
        private List<Dictionary<string, object>> _companiesCache;
        private List<Dictionary<string, object>> _companiesForCanadaCache;
        /// <summary>
        /// Each row appears in the list of every key combination produced from its own key, so one
        /// row can sit in several lists. Lookups build a key with the unknown parts null and fetch
        /// that list directly.
        /// </summary>
        private Dictionary<CompanyStateKey, List<Dictionary<string, object>>> _stateCompaniesCache;

        /// <summary>
        /// Wage bases keyed by jurisdiction, type, subtype and effective date range. The cache is
        /// filled by a procedure that receives no snapshot argument.
        /// </summary>
        private Dictionary<CompanyAdditionalWageBasesKey, decimal> _additionalWageBasesCache;

        /// <summary>
        /// Unlike the snapshot-wide caches, the recipient and slip caches are created empty up
        /// front and filled per company ID, with one procedure call for each distinct company asked
        /// for.
        /// </summary>
        private Dictionary<string, List<Dictionary<string, object>>> _recipientsCache = new Dictionary<string, List<Dictionary<string, object>>>();
        private Dictionary<string, List<Dictionary<string, object>>> _recipientT4sCache = new Dictionary<string, List<Dictionary<string, object>>>();
        private Dictionary<string, List<Dictionary<string, object>>> _recipientT4AsCache = new Dictionary<string, List<Dictionary<string, object>>>();
        private Dictionary<string, List<Dictionary<string, object>>> _recipientT5sCache = new Dictionary<string, List<Dictionary<string, object>>>();
        private Dictionary<string, List<Dictionary<string, object>>> _rl1SlipsCache = new Dictionary<string, List<Dictionary<string, object>>>();

        private Dictionary<CompanyStateLocalKey, List<Dictionary<string, object>>> _localCompaniesCache;
        private Dictionary<CompanyALEMemberKey, List<Dictionary<string, object>>> _companies1094COtherALEMembersCache;
        private Dictionary<CompanyStateKey, List<Dictionary<string, object>>> _companies940CreditReductionCache;
        private Dictionary<CompanyClientKey, List<Dictionary<string, object>>> _companies940ScheduleRCache;
        private Dictionary<CompanyClientKey, List<Dictionary<string, object>>> _companies941ScheduleRCache;
        private Dictionary<CompanyStateKey, List<Dictionary<string, object>>> _companyWorkersCompensationCache;
        private Dictionary<CompanyEmployeeKey, List<Dictionary<string, object>>> _federalEmployeeCache;
        /// <summary>
        /// Holds one merged dictionary per company, employee and state rather than a list, and is
        /// searched by scanning keys instead of through null-key expansion. ClearEmployeeStateCache
        /// sets it back to null.
        /// </summary>
        private Dictionary<CompanyEmployeeStateKey, Dictionary<string, object>> _employeeForStateCache;
        /// <summary>
        /// Built from the state cache plus the local procedure, and also searched by scanning keys.
        /// It is not cleared when the state cache is cleared.
        /// </summary>
        private Dictionary<CompanyEmployeeStateLocalMuniKey, Dictionary<string, object>> _employeeForLocalCache;
        /// <summary>
        /// Unlike the local cache, this one is expanded through null-key combinations, so lookups
        /// go by exact key.
        /// </summary>
        private Dictionary<CompanyEmployeeStateLocalMuniTaxTypeKey, List<Dictionary<string, object>>> _employeeForLocalOtherCache;
        private Dictionary<CompanyEmployeeDependentKey, List<Dictionary<string, object>>> _dependentsCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendorsCache;
        /// <summary>
        /// The vendor caches that follow share one shape. Lookups into the state-keyed forms always
        /// leave the vendor part and the fourth key part null and supply company and state.
        /// </summary>
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099MiscCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099NecsCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099DivCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099IntCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099OidCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099PatrCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099KCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099RCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendor1099BCache;
        private Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>> _vendorW2GCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1099sCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1099CsCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1098sCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1098CsCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1098EsCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1098TsCache;
        private Dictionary<CompanyVendorKey, List<Dictionary<string, object>>> _vendor1042SsCache;
        private Dictionary<CompanyWorksiteKey, List<Dictionary<string, object>>> _worksitesCache;
        private Dictionary<CompanyStateTotalKey, List<Dictionary<string, object>>> _overrideTotalsCache;
        /// <summary>
        /// Both lists are null until their property is first enumerated and then hold every row the
        /// procedure returned. An empty result stays cached as an empty list.
        /// </summary>
        private List<Dictionary<string, object>> _encryptedFieldsCache;
        private List<Dictionary<string, object>> _eparametersCache;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDataProvider"/> class.
        /// </summary>
        public SqlDataProvider(string connectionString, string submissionType, int historyID)
        {
            // Stays 0 only until one of the two queries below assigns it. If the history row is
            // missing, the cast throws instead, so a provider is never built from this path with
            // 0.
            var snapshotID = 0;
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();
                // The test is case-sensitive and matches the word anywhere. Any submission type
                // containing Filing reads the filing history table, and every other value reads
                // the payment history table. A null submissionType throws here.
                if (submissionType.Contains("Filing"))
                {

                    using (var cmd = new SqlCommand("select snapshotid from efp_filinghistory where filinghistoryid = @HistoryID", cnn))
                    {
                        cmd.Parameters.AddWithValue("@HistoryID", historyID);
                        // ExecuteScalar gives null when no history row has this ID and DBNull when
                        // its snapshot column is NULL. The cast to int throws in both cases, so
                        // construction fails rather than going on.
                        snapshotID = (int)cmd.ExecuteScalar();
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand("select snapshotid from efp_paymenthistory where paymenthistoryid = @HistoryID", cnn))
                    {
                        cmd.Parameters.AddWithValue("@HistoryID", historyID);
                        snapshotID = (int)cmd.ExecuteScalar();
                    }

                }


            }
            // Called after the lookup connection is disposed. CorrectedForms stays false and
            // AtlasID stays -1 for providers built this way.
            Init(connectionString, snapshotID);

        }

        /// <summary>
        /// Skips any history lookup and takes the given snapshot ID as is. CorrectedForms stays
        /// false and AtlasID stays -1.
        /// </summary>
        public SqlDataProvider(string connectionString, int snapshotID)
        {
            Init(connectionString, snapshotID);
        }

        /// <summary>
        /// All loading is deferred until a lookup is enumerated, so the flag set after Init is in
        /// place before the 1099-PATR and 1099-C rows are filtered by it.
        /// </summary>
        public SqlDataProvider(string connectionString, int snapshotID, bool filingCorrectedForms)
        {
            this.Init(connectionString, snapshotID);
            this.CorrectedForms = filingCorrectedForms;
        }

        /// <summary>
        /// Same as the three-argument form, plus an AtlasID that EParameters sends instead of the
        /// snapshot ID.
        /// </summary>
        public SqlDataProvider(string connectionString, int snapshotID, bool filingCorrectedForms, int atlasID)
        {
            this.Init(connectionString, snapshotID);
            this.CorrectedForms = filingCorrectedForms;
            AtlasID = atlasID;
        }

        /// <summary>
        /// Only stores the two values. It opens no connection and resets no cache, and it is called
        /// only from the constructors.
        /// </summary>
        private void Init(string connectionString, int snapshotID)
        {
            this._snapshotID = snapshotID;
            this._connectionString = connectionString;

        }


        /// <summary>
        /// Filters the cached company rows lazily. Enumerating it the first time may trigger the
        /// company query through Companies.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Submitter
        {
            get
            {

                foreach (Dictionary<string, object> company in Companies)
                {
                    // The ContainsKey test is needed because a NULL IsSubmitter column is left out
                    // of the row entirely. When the column is present, a bit value arrives as
                    // bool; a value of any other type makes the cast throw.
                    if (company.ContainsKey("IsSubmitter") && (bool)company["IsSubmitter"])
                    {
                        yield return company;
                    }
                }
            }
        }

        /// <summary>
        /// Same filter over the Canadian company rows, which come from a separate procedure and
        /// cache.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> SubmitterForCanada
        {
            get
            {

                foreach (Dictionary<string, object> company in CompaniesForCanada)
                {
                    if (company.ContainsKey("IsSubmitter") && (bool)company["IsSubmitter"])
                    {
                        yield return company;
                    }
                }
            }
        }
        /// <summary>
        /// Same IsSubmitter filter over the state-indexed company rows for one state, so a
        /// submitter appears only if the state procedure returned a row for it in that state.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> SubmitterForState(string state)
        {

            foreach (Dictionary<string, object> company in CompaniesForState(state))
            {
                if (company.ContainsKey("IsSubmitter") && (bool)company["IsSubmitter"])
                {
                    yield return company;
                }
            }
        }

        /// <summary>
        /// Same filter over the company rows indexed by state and local code.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> SubmitterForLocal(string state, string localCode)
        {

            foreach (Dictionary<string, object> company in CompaniesForLocal(state, localCode))
            {
                if (company.ContainsKey("IsSubmitter") && (bool)company["IsSubmitter"])
                {
                    yield return company;
                }
            }
        }

        /// <summary>
        /// Being an iterator, this does nothing until the caller starts enumerating. The first
        /// enumeration loads every company row for the snapshot, and later ones read the list. The
        /// field is assigned before the query runs, so if the query throws, the empty list remains
        /// and no later enumeration queries again.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Companies
        {
            get
            {

                if (_companiesCache == null)
                {
                    _companiesCache = new List<Dictionary<string, object>>();

                    using (var connection = new SqlConnection(ConnectionString))
                    {
                        connection.Open();
                        using (var command = new SqlCommand("ESP_GetCompanies", connection))
                        {
                            command.CommandType = System.Data.CommandType.StoredProcedure;
                            // The snapshot ID is the only parameter, so every company the
                            // procedure returns for the snapshot lands in the cache, submitters
                            // included.
                            command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);

                            using (var dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    // Each row becomes its own dictionary. Null columns and
                                    // unlisted types are omitted, so one company may lack keys
                                    // that another company has.
                                    var result = GetDataFromSqlDataReader(dr);
                                    _companiesCache.Add(result);
                                }
                            }
                        }
                    }

                }

                if (_companiesCache.Count > 0)
                {
                    foreach (var comp in _companiesCache)
                    {
                        yield return comp;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Companies with its own procedure and cache. This includes the deferred load and
        /// the empty list left behind if the query throws.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> CompaniesForCanada
        {
            get
            {

                if (_companiesForCanadaCache == null)
                {
                    _companiesForCanadaCache = new List<Dictionary<string, object>>();

                    using (var connection = new SqlConnection(ConnectionString))
                    {
                        connection.Open();
                        using (var command = new SqlCommand("ESP_GetCompaniesCanada", connection))
                        {
                            command.CommandType = System.Data.CommandType.StoredProcedure;
                            command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);

                            using (var dr = command.ExecuteReader())
                            {

                                while (dr.Read())
                                {
                                    var result = GetDataFromSqlDataReader(dr);
                                    _companiesForCanadaCache.Add(result);
                                }
                            }
                        }
                    }

                }

                if (_companiesForCanadaCache.Count > 0)
                {
                    foreach (var comp in _companiesForCanadaCache)
                    {
                        yield return comp;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the company rows for all states of the snapshot on the first enumeration and
        /// indexes them by company and state. The lookup key leaves the company null, asking for
        /// every company with a row in the given state.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> CompaniesForState(string state)
        {
            var key = new CompanyStateKey(null, state);
            if (_stateCompaniesCache == null)
            {
                _stateCompaniesCache = new Dictionary<CompanyStateKey, List<Dictionary<string, object>>>();
                // Holds exactly one row per key before expansion. Rows are not merged here, so
                // this pattern needs the procedure to return distinct keys.
                var cacheLocation = new Dictionary<CompanyStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompaniesState", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        // The state argument is not sent to the procedure. Every row it returns is
                        // cached, and the caller's state only picks which list to read.
                        command.Parameters.AddWithValue("@State", null);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The key's parts come from columns of the current row. Two rows
                                // yielding equal keys make cacheLocation.Add throw, which leaves
                                // the already-created empty cache in the field.
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateKey>(dr);
                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                // Each row is added to the list of every combination its key expands to. A lookup
                // key with the company left null therefore reaches the row only through one of
                // these expanded keys.
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyStateKey>())
                    {
                        if (!_stateCompaniesCache.ContainsKey(newKey))
                        {
                            _stateCompaniesCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        _stateCompaniesCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            // A state with no rows has no list, giving an empty sequence rather than an error.
            if (_stateCompaniesCache.ContainsKey(key))
            {
                foreach (var dic in _stateCompaniesCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns a single dictionary whose ReturnValue is the decimal wage base in force on
        /// reportingDate for the exact jurisdiction, type and subtype, or zero when none is set up.
        /// It sends no snapshot ID and uses no company data.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> AdditionalWageBase(string jurisdiction, string type, string subType, DateTime reportingDate)
        {

            var dic = new Dictionary<string, object>();
            if (this._additionalWageBasesCache == null)
            {
                // The wage-base table is loaded whole on the first call and reused for all later
                // calls.
                this._additionalWageBasesCache = new Dictionary<CompanyAdditionalWageBasesKey, decimal>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetAdditionalWageBases", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // Both filters are passed as null, so the cache holds every wage base the
                        // procedure returns, whatever jurisdiction a later call asks for.
                        command.Parameters.AddWithValue("@jurisdiction", null);
                        command.Parameters.AddWithValue("@type", null);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var dicJurisdiction = dr.GetString(dr.GetOrdinal("Jurisdiction"));
                                var dicType = dr.GetString(dr.GetOrdinal("Type"));
                                var dicSubType = dr.GetString(dr.GetOrdinal("SubType"));
                                // GetString and GetDateTime throw on a NULL in any of these five
                                // columns, so every wage-base row must carry all of them.
                                var from = dr.GetDateTime(dr.GetOrdinal("EffectiveOnReportingDate"));
                                var to = dr.GetDateTime(dr.GetOrdinal("NoLongerEffectiveAfterReportingDate"));
                                var newKey = new CompanyAdditionalWageBasesKey(dicJurisdiction, dicType, dicSubType, from, to);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                decimal wageBase;
                                // A row whose WageBase is missing, or whose text does not parse as
                                // a decimal, is dropped, so its period behaves as if no wage base
                                // were set. Two rows with the same five key values make Add throw.
                                if (result.ContainsKey("WageBase") && decimal.TryParse(result["WageBase"].ToString(), out wageBase))
                                {
                                    this._additionalWageBasesCache.Add(newKey, wageBase);
                                }

                            }
                        }
                    }
                }
            }
            // String parts must match exactly, including letter case. Both ends of the range are
            // inclusive. DateTime comparison includes the time of day, so if
            // NoLongerEffectiveAfterReportingDate is stored at midnight, a reportingDate later on
            // that same day falls outside the range.
            var wageBases = this._additionalWageBasesCache.Where(c => c.Key.Jurisdiction == jurisdiction && c.Key.Type == type && c.Key.SubType == subType && c.Key.EffectiveOnReportingDate <= reportingDate && reportingDate <= c.Key.NoLongerEffectiveAfterReportingDate);
            // Exactly one match yields its value. No match yields zero, which the callers below
            // treat as no wage base. Two or more overlapping rows throw, and because this is an
            // iterator the exception surfaces when the result is enumerated, not when the method
            // is called.
            if (wageBases.Count() == 1)
            {
                dic.Add("ReturnValue", wageBases.First().Value);
            }
            else if (wageBases.Count() == 0)
            {
                dic.Add("ReturnValue", decimal.Zero);
            }
            else
            {
                throw new Exception("Multiple wage bases are set up for a single reporting date. Please contact support for assistance.");
            }
            yield return dic;
        }

        /// <summary>
        /// Sums, over the company's employees in the state, the part of this quarter's SUTA wages
        /// that lies above the wage base. With a zero wage base the total is zero, and no employee
        /// rows are read.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalExcessWages(string companyID, string state, string type, string subType, DateTime reportingDate)
        {
            // The wage base is looked up under the state prefixed with US-, so the state argument
            // must match the form the wage-base rows use after that prefix.
            var jurisdiction = "US-" + state;
            var dic = new Dictionary<string, object>();
            // AdditionalWageBase always yields exactly one dictionary or throws. FirstOrDefault
            // therefore never returns null here, and ReturnValue is always a boxed decimal, as the
            // unboxing cast requires.
            var wageBase = (decimal)this.AdditionalWageBase(jurisdiction, type, subType, reportingDate).FirstOrDefault()["ReturnValue"];
            if (wageBase == decimal.Zero)
            {
                dic.Add("ReturnValue", decimal.Zero);
            }
            else
            {
                decimal returnValue = decimal.Zero;
                decimal quarterSutaWages = decimal.Zero;
                decimal annualSutaWages = decimal.Zero;
                foreach (var employee in this.EmployeesForState(companyID, state))
                {
                    // An employee counts only if both wage columns are present, parse as decimals
                    // and are positive, and the annual total has reached the wage base; anyone
                    // else adds nothing. Parsing goes through ToString, so a numeric column of any
                    // listed SQL type passes if its text parses.
                    if (employee.ContainsKey("QuarterlySutaWages") && decimal.TryParse(employee["QuarterlySutaWages"].ToString(), out quarterSutaWages) && quarterSutaWages > decimal.Zero
                        && employee.ContainsKey("AnnualSutaWages") && decimal.TryParse(employee["AnnualSutaWages"].ToString(), out annualSutaWages) && annualSutaWages > decimal.Zero
                        && annualSutaWages >= wageBase)
                    {
                        // Wages before this quarter are annual minus quarter. With a wage base of
                        // 7000, annual 12000 and quarter 3000, prior wages are 9000, already over
                        // the base, so the whole 3000 is excess. With annual 9000 and quarter
                        // 3000, prior wages are 6000, and only 9000 - 7000 = 2000 is excess.
                        if (annualSutaWages - quarterSutaWages >= wageBase)
                        {
                            returnValue += quarterSutaWages;
                        }
                        else
                        {
                            returnValue += (annualSutaWages - wageBase);
                        }
                    }
                }
                dic.Add("ReturnValue", returnValue);
            }
            yield return dic;
        }

        /// <summary>
        /// Sums the part of this quarter's SUTA wages that falls at or below the wage base. For
        /// each employee with positive quarterly and annual wages, this amount plus the excess from
        /// the previous method equals the quarter's wages.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxableWages(string companyID, string state, string type, string subType, DateTime reportingDate)
        {
            var jurisdiction = "US-" + state;
            var dic = new Dictionary<string, object>();
            var wageBase = (decimal)this.AdditionalWageBase(jurisdiction, type, subType, reportingDate).FirstOrDefault()["ReturnValue"];
            if (wageBase == decimal.Zero)
            {
                dic.Add("ReturnValue", decimal.Zero);
            }
            else
            {
                decimal returnValue = decimal.Zero;
                decimal quarterSutaWages = decimal.Zero;
                decimal annualSutaWages = decimal.Zero;
                foreach (var employee in this.EmployeesForState(companyID, state))
                {
                    if (employee.ContainsKey("QuarterlySutaWages") && decimal.TryParse(employee["QuarterlySutaWages"].ToString(), out quarterSutaWages) && quarterSutaWages > decimal.Zero
                        && employee.ContainsKey("AnnualSutaWages") && decimal.TryParse(employee["AnnualSutaWages"].ToString(), out annualSutaWages) && annualSutaWages > decimal.Zero)
                    {
                        // There are three cases. If the year's wages are still below the base, the
                        // whole quarter is taxable. If wages before this quarter already met the
                        // base, nothing is taxable. Otherwise the base is crossed within the
                        // quarter: with base 7000, annual 9000 and quarter 3000, this gives 3000 -
                        // (9000 - 7000) = 1000, the amount that brings prior wages of 6000 up to
                        // the base.
                        if (annualSutaWages < wageBase)
                        {
                            returnValue += quarterSutaWages;
                        }
                        else if (annualSutaWages - quarterSutaWages >= wageBase)
                        {
                            returnValue += decimal.Zero;
                        }
                        else
                        {
                            returnValue += quarterSutaWages - (annualSutaWages - wageBase);
                        }
                    }
                }
                dic.Add("ReturnValue", returnValue);
            }
            yield return dic;
        }

        /// <summary>
        /// Uses the same taxable split as the previous method, multiplied by taxRate per employee,
        /// so the result is the tax on this quarter's taxable SUTA wages at that rate. A zero wage
        /// base returns zero even when taxRate is not zero.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxAmount(string companyID, string state, string type, string subType, DateTime reportingDate, decimal taxRate)
        {
            var jurisdiction = "US-" + state;
            var dic = new Dictionary<string, object>();
            var wageBase = (decimal)this.AdditionalWageBase(jurisdiction, type, subType, reportingDate).FirstOrDefault()["ReturnValue"];
            if (wageBase == decimal.Zero)
            {
                dic.Add("ReturnValue", decimal.Zero);
            }
            else
            {
                decimal returnValue = decimal.Zero;
                decimal quarterSutaWages = decimal.Zero;
                decimal annualSutaWages = decimal.Zero;
                foreach (var employee in this.EmployeesForState(companyID, state))
                {
                    if (employee.ContainsKey("QuarterlySutaWages") && decimal.TryParse(employee["QuarterlySutaWages"].ToString(), out quarterSutaWages) && quarterSutaWages > decimal.Zero
                        && employee.ContainsKey("AnnualSutaWages") && decimal.TryParse(employee["AnnualSutaWages"].ToString(), out annualSutaWages) && annualSutaWages > decimal.Zero)
                    {
                        if (annualSutaWages < wageBase)
                        {
                            returnValue += quarterSutaWages * taxRate;
                        }
                        else if (annualSutaWages - quarterSutaWages >= wageBase)
                        {
                            returnValue += decimal.Zero;
                        }
                        else
                        {
                            // The wage base minus prior wages equals the taxable part from the
                            // previous method. With base 7000, annual 9000 and quarter 3000, it is
                            // (7000 - 6000) times the rate, so at a rate of 0.027 this employee
                            // adds 27.
                            returnValue += (wageBase - (annualSutaWages - quarterSutaWages)) * taxRate;
                        }
                    }
                }
                dic.Add("ReturnValue", returnValue);
            }
            yield return dic;

        }

        /// <summary>
        /// Same load-once, expand-and-look-up pattern as CompaniesForState, indexed by company,
        /// state and local code. The key leaves the company null, asking for every company with
        /// rows for that state and local code.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> CompaniesForLocal(string state, string localCode)
        {
            var key = new CompanyStateLocalKey(null, state, localCode);
            if (this._localCompaniesCache == null)
            {
                this._localCompaniesCache = new Dictionary<CompanyStateLocalKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyStateLocalKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompaniesLocal", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@State", null);
                        command.Parameters.AddWithValue("@LocalCode", null);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateLocalKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyStateLocalKey>())
                    {
                        if (!this._localCompaniesCache.ContainsKey(newKey))
                        {
                            this._localCompaniesCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._localCompaniesCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._localCompaniesCache.ContainsKey(key))
            {
                foreach (var dic in this._localCompaniesCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Loads every other-ALE-member row for the snapshot once and returns those filed under the
        /// given company with the member part left null.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company1094COtherALEMembers(string companyID)
        {
            var key = new CompanyALEMemberKey(companyID, null);
            if (this._companies1094COtherALEMembersCache == null)
            {
                this._companies1094COtherALEMembersCache = new Dictionary<CompanyALEMemberKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyALEMemberKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompany1094COtherALEMembers", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyALEMemberKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyALEMemberKey>())
                    {
                        if (!this._companies1094COtherALEMembersCache.ContainsKey(newKey))
                        {
                            this._companies1094COtherALEMembersCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._companies1094COtherALEMembersCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._companies1094COtherALEMembersCache.ContainsKey(key))
            {
                foreach (var dic in this._companies1094COtherALEMembersCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns the company's state credit-reduction rows, keeping only rows whose IsChecked is
        /// true at load time. Unchecked rows, or rows with no flag, never reach the cache, so they
        /// cannot be looked up later.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company940StateCreditReductions(string companyID)
        {
            var key = new CompanyStateKey(companyID, null);
            if (this._companies940CreditReductionCache == null)
            {
                this._companies940CreditReductionCache = new Dictionary<CompanyStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompany940StateCreditReductions", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                bool isChecked = false;
                                // A NULL IsChecked never appears in the row, so ContainsKey fails
                                // first. A bool value becomes the text True or False, which
                                // bool.TryParse accepts. Because unchecked rows are skipped, a
                                // duplicate key only throws when both rows are checked.
                                if(result.ContainsKey("IsChecked") && bool.TryParse(result["IsChecked"] == null ? null : result["IsChecked"].ToString(), out isChecked) && isChecked)
                                { 
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyStateKey>())
                    {
                        if (!this._companies940CreditReductionCache.ContainsKey(newKey))
                        {
                            this._companies940CreditReductionCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._companies940CreditReductionCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._companies940CreditReductionCache.ContainsKey(key))
            {
                foreach (var dic in this._companies940CreditReductionCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Loads the Form 940 Schedule R rows, keyed by company and client. The lookup leaves the
        /// client part null to get every client row for the company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company940ScheduleRs(string companyID)
        {
            var key = new CompanyClientKey(companyID, null);
            if (this._companies940ScheduleRCache == null)
            {
                this._companies940ScheduleRCache = new Dictionary<CompanyClientKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyClientKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompany940ScheduleRs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyClientKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyClientKey>())
                    {
                        if (!this._companies940ScheduleRCache.ContainsKey(newKey))
                        {
                            this._companies940ScheduleRCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._companies940ScheduleRCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._companies940ScheduleRCache.ContainsKey(key))
            {
                foreach (var dic in this._companies940ScheduleRCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Same as the 940 Schedule R loader but with its own procedure and cache; the two never
        /// share rows.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company941ScheduleRs(string companyID)
        {
            var key = new CompanyClientKey(companyID, null);
            if (this._companies941ScheduleRCache == null)
            {
                this._companies941ScheduleRCache = new Dictionary<CompanyClientKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyClientKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompany941ScheduleRs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyClientKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyClientKey>())
                    {
                        if (!this._companies941ScheduleRCache.ContainsKey(newKey))
                        {
                            this._companies941ScheduleRCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._companies941ScheduleRCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._companies941ScheduleRCache.ContainsKey(key))
            {
                foreach (var dic in this._companies941ScheduleRCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Workers' compensation rows keyed by company and state. The lookup passes a null state,
        /// so it reads the combination with the state part left null for the given company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> WorkersCompensations(string companyID)
        {
            var key = new CompanyStateKey(companyID, null);
            if (this._companyWorkersCompensationCache == null)
            {
                this._companyWorkersCompensationCache = new Dictionary<CompanyStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetCompanyWorkersCompensations", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyStateKey>())
                    {
                        if (!this._companyWorkersCompensationCache.ContainsKey(newKey))
                        {
                            this._companyWorkersCompensationCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._companyWorkersCompensationCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._companyWorkersCompensationCache.ContainsKey(key))
            {
                foreach (var dic in this._companyWorkersCompensationCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns the same sequence as FederalEmployees and shares its cache.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Employees(string companyID)
        {
            return FederalEmployees(companyID);
        }


        /// <summary>
        /// Loads every employee row for the snapshot once, indexed by company and employee. It
        /// returns the given company's employees through the key with the employee part null.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> FederalEmployees(string companyID)
        {
            var key = new CompanyEmployeeKey(companyID, null);
            if (this._federalEmployeeCache == null)
            {
                this._federalEmployeeCache = new Dictionary<CompanyEmployeeKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyEmployeeKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetEmployees", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyEmployeeKey>())
                    {
                        if (!this._federalEmployeeCache.ContainsKey(newKey))
                        {
                            this._federalEmployeeCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._federalEmployeeCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._federalEmployeeCache.ContainsKey(key))
            {
                foreach (var dic in this._federalEmployeeCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Leaves employeeID null, which EmployeeForState treats as no filter, so all employees of
        /// the company in that state are returned.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeesForState(string companyID, string state)
        {
            return EmployeeForState(companyID, null, state);
        }

        /// <summary>
        /// Merges the rows of four procedures into one dictionary per company, employee and state,
        /// then filters the merged rows by whichever arguments are not blank. Null, empty or
        /// whitespace-only arguments all mean no filter, so three nulls return every merged row,
        /// which is what the local lookups ask for.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeeForState(string companyID, string employeeID, string state)
        {
            var key = new CompanyEmployeeStateKey(companyID, employeeID, state);
            if (this._employeeForStateCache == null)
            {
                // The rows are built in a local dictionary and reach the field only at the end, so
                // a partly read set is never visible through the field.
                var cacheLocation = new Dictionary<CompanyEmployeeStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    // One command object is reused for all four procedures. Each block clears the
                    // parameters and swaps the procedure name before running, and the order of the
                    // blocks sets which procedure's values win.
                    SqlCommand command = new SqlCommand();
                    command.Connection = connection;

                    using (command)
                    {
                        //employee sutas
                        command.Parameters.Clear();
                        // CommandType is set only here and stays StoredProcedure for the later
                        // blocks, which change only the command text and parameters.
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.CommandText = "ESP_GetEmployeesSutas";
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@EmployeeID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(dr);
                                // When a key has already been seen, only columns it does not yet
                                // have are added. Earlier values win, so a column returned by both
                                // the SUTA and W2 procedures keeps the SUTA value.
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    var values = cacheLocation[newKey];
                                    values = GetDataFromSqlDataReaderAndPlaceInExistingDictionary(dr, values);
                                    cacheLocation[newKey] = values;
                                }
                                else
                                {
                                    Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                        //employee state W2s
                        command.Parameters.Clear();
                        // Adds state W2 columns to the same per-employee-state dictionaries. An
                        // employee-state with no SUTA row starts its dictionary here.
                        command.CommandText = "ESP_GetEmployeesStateW2s";
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@EmployeeID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(dr);
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    var values = cacheLocation[newKey];
                                    values = GetDataFromSqlDataReaderAndPlaceInExistingDictionary(dr, values);
                                    cacheLocation[newKey] = values;
                                }
                                else
                                {
                                    Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                        //employee state other
                        command.Parameters.Clear();
                        // Third source: it fills only columns that the SUTA and W2 rows left
                        // absent.
                        command.CommandText = "ESP_GetEmployeesStateOthers";
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@EmployeeID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(dr);
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    var values = cacheLocation[newKey];
                                    values = GetDataFromSqlDataReaderAndPlaceInExistingDictionary(dr, values);
                                    cacheLocation[newKey] = values;
                                }
                                else
                                {

                                    Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                        //employee state transit
                        try
                        {
                            // Any exception from the transit procedure is caught and dropped, even
                            // one raised partway through its rows. The cache is still published
                            // with whatever transit columns were merged before the failure. A
                            // failure in one of the three blocks above is not caught and goes to
                            // the caller.
                            command.Parameters.Clear();
                            command.CommandText = "ESP_GetEmployeesTransit";
                            command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                            command.Parameters.AddWithValue("@CompanyID", null);
                            command.Parameters.AddWithValue("@EmployeeID", null);
                            command.Parameters.AddWithValue("@State", null);
                            using (var dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(dr);
                                    if (cacheLocation.ContainsKey(newKey))
                                    {
                                        var values = cacheLocation[newKey];
                                        values = GetDataFromSqlDataReaderAndPlaceInExistingDictionary(dr, values);
                                        cacheLocation[newKey] = values;
                                    }
                                    else
                                    {

                                        Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                        cacheLocation.Add(newKey, result);
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                        // The cache is published only after all procedures have run. If one of the
                        // first three throws, the field stays null and the next call reads again.
                        this._employeeForStateCache = cacheLocation;
                    }

                }
            }


            if (this._employeeForStateCache != null)
            {
                IEnumerable<CompanyEmployeeStateKey> keys = _employeeForStateCache.Keys;
                // The filters are chained lazily over the cache's key collection and applied only
                // when the loop runs. Each call scans all keys, since this cache has no expanded
                // index.
                if (!string.IsNullOrWhiteSpace(companyID))
                {
                    keys = keys.Where(k => k.CompanyID == companyID);
                }
                if (!string.IsNullOrWhiteSpace(employeeID))
                {
                    keys = keys.Where(k => k.EmployeeID == employeeID);
                }
                if (!string.IsNullOrWhiteSpace(state))
                {
                    keys = keys.Where(k => k.State == state);
                }
                foreach (var newKey in keys)
                {

                    // The dictionary handed out is the cached object itself, so the local lookups
                    // that keep a reference to it share the same instance.
                    yield return this._employeeForStateCache[newKey];

                }
            }
        }
        /// <summary>
        /// Leaves employeeID null, which EmployeeForLocal treats as no filter.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode)
        {
            return EmployeeForLocal(companyID, null, state, localCode, municipalityCode);
        }

        /// <summary>
        /// Passes a null employeeID into the exact-key lookup of EmployeeForLocalOther. It finds
        /// rows only through a combination with the employee part null.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType)
        {
            return EmployeeForLocalOther(companyID, null, state, localCode, municipalityCode, taxType);
        }

        /// <summary>
        /// Returns, for each matching local row, the local columns merged with the employee's state
        /// columns. It also returns a fallback row for each employee state that has no local row at
        /// all. Blank arguments mean no filter, as in EmployeeForState.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeeForLocal(string companyID, string employeeID, string state, string localCode, string municipalityCode)
        {
            var key = new CompanyEmployeeStateLocalMuniKey(companyID, employeeID, state, localCode, municipalityCode);
            if (this._employeeForLocalCache == null)
            {
                var cacheLocation = new Dictionary<CompanyEmployeeStateLocalMuniKey, Dictionary<string, object>>();
                // Holds the first state row per company, employee and state. It is used both to
                // enrich local rows and to add employees who have no local rows.
                var stateCache = new Dictionary<CompanyEmployeeStateKey, Dictionary<string, object>>();
                // Records which state keys matched at least one local row. Only the presence of a
                // key is tested; the stored value is always true.
                Dictionary<CompanyEmployeeStateKey, bool> usedKeys = new Dictionary<CompanyEmployeeStateKey, bool>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    // Triggers or reuses the state cache. Any state row that has a State column
                    // must also carry CompanyID and EmployeeID as strings, or the lookup or cast
                    // on the next lines throws.
                    foreach (var dic in this.EmployeeForState(null, null, null))
                    {
                        if (dic.ContainsKey("State"))
                        {
                            var newStateKey = new CompanyEmployeeStateKey((string)dic["CompanyID"], (string)dic["EmployeeID"], (string)dic["State"]);
                            if (!stateCache.ContainsKey(newStateKey))
                            {
                                stateCache.Add(newStateKey, dic);
                            }
                        }
                    }
                    // The connection opened above stays unused while EmployeeForState loads
                    // through its own connection. It serves only this procedure.
                    using (var command = new SqlCommand("ESP_GetEmployeesLocal", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@EmployeeID", null);
                        command.Parameters.AddWithValue("@State", null);
                        command.Parameters.AddWithValue("@LocalCode", null);
                        command.Parameters.AddWithValue("@MunicipalityCode", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateLocalMuniKey>(dr);
                                Dictionary<string, object> result;
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    result = cacheLocation[newKey];
                                    result = GetDataFromSqlDataReaderAndPlaceInExistingDictionary(dr, result);
                                    cacheLocation[newKey] = result;
                                }
                                else
                                {
                                    result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }
                                // Every local row must carry CompanyID, EmployeeID and State as
                                // string columns, or this lookup or cast throws.
                                var stateKey = new CompanyEmployeeStateKey((string)result["CompanyID"], (string)result["EmployeeID"], (string)result["State"]);
                                if (stateCache.ContainsKey(stateKey))
                                {
                                    // The state columns are copied into the local row without
                                    // replacing local values, so a column present in both keeps
                                    // the local value. The local dictionary is changed in place,
                                    // and the same object is already stored in cacheLocation.
                                    result = CombineSecondDictionaryIntoFirstDictionaryNotOverwriting(result, stateCache[stateKey]);
                                    usedKeys[stateKey] = true;
                                }

                            }
                        }

                    }
                    // State rows that matched no local row are added under a key with null local
                    // and municipality codes. For example, an employee with rows for two states
                    // but local rows only in the first gets one merged row per local entry in the
                    // first state and one plain state row for the second.
                    foreach (var eStateKey in stateCache.Keys)
                    {
                        if (!usedKeys.ContainsKey(eStateKey))
                        {
                            var newKey = new CompanyEmployeeStateLocalMuniKey(eStateKey.CompanyID, eStateKey.EmployeeID, eStateKey.State, null, null);
                            cacheLocation.Add(newKey, stateCache[eStateKey]);
                        }
                    }
                }
                // Published only after the whole build succeeds, so a failure leaves the field
                // null and the next call rebuilds it.
                this._employeeForLocalCache = cacheLocation;
            }
            if (this._employeeForLocalCache != null)
            {
                IEnumerable<CompanyEmployeeStateLocalMuniKey> keys = _employeeForLocalCache.Keys;
                if (!string.IsNullOrWhiteSpace(companyID))
                {
                    keys = keys.Where(k => k.CompanyID == companyID);
                }
                if (!string.IsNullOrWhiteSpace(employeeID))
                {
                    keys = keys.Where(k => k.EmployeeID == employeeID);
                }
                if (!string.IsNullOrWhiteSpace(state))
                {
                    keys = keys.Where(k => k.State == state);
                }
                // Fallback rows have null local and municipality codes, so a non-blank localCode
                // or municipalityCode filter excludes them. A blank filter includes them alongside
                // the real local rows.
                if (!string.IsNullOrWhiteSpace(localCode))
                {
                    keys = keys.Where(k => k.LocalCode == localCode);
                }
                if (!string.IsNullOrWhiteSpace(municipalityCode))
                {
                    keys = keys.Where(k => k.MunicipalityCode == municipalityCode);
                }
                foreach (var newKey in keys)
                {
                    yield return this._employeeForLocalCache[newKey];
                }
            }
        }
        /// <summary>
        /// Built like EmployeeForLocal from the local-other procedure plus state fallbacks, but
        /// then indexed through null-key expansion, so lookups go by exact key instead of by
        /// filtering. Blank strings get no special handling here; the key is built from the
        /// arguments as given.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeeForLocalOther(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType)
        {
            var key = new CompanyEmployeeStateLocalMuniTaxTypeKey(companyID, employeeID, state, localCode, municipalityCode, taxType);
            if (this._employeeForLocalOtherCache == null)
            {
                var cacheLocation = new Dictionary<CompanyEmployeeStateLocalMuniTaxTypeKey, Dictionary<string, object>>();
                var stateCache = new Dictionary<CompanyEmployeeStateKey, Dictionary<string, object>>();
                Dictionary<CompanyEmployeeStateKey, bool> usedKeys = new Dictionary<CompanyEmployeeStateKey, bool>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    foreach (var dic in this.EmployeeForState(null, null, null))
                    {
                        if (dic.ContainsKey("State"))
                        {
                            var newStateKey = new CompanyEmployeeStateKey((string)dic["CompanyID"], (string)dic["EmployeeID"], (string)dic["State"]);
                            if (!stateCache.ContainsKey(newStateKey))
                            {
                                stateCache.Add(newStateKey, dic);
                            }
                        }
                    }
                    using (var command = new SqlCommand("ESP_GetEmployeesLocalOther", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@EmployeeID", null);
                        command.Parameters.AddWithValue("@State", null);
                        command.Parameters.AddWithValue("@LocalCode", null);
                        command.Parameters.AddWithValue("@MunicipalityCode", null);
                        command.Parameters.AddWithValue("@TaxType", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateLocalMuniTaxTypeKey>(dr);
                                Dictionary<string, object> result;
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    result = cacheLocation[newKey];
                                    result = GetDataFromSqlDataReaderAndPlaceInExistingDictionary(dr, result);
                                    cacheLocation[newKey] = result;
                                }
                                else
                                {
                                    result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }
                                // Same precondition as the local lookup: CompanyID, EmployeeID and
                                // State must be present as strings on every local-other row.
                                var stateKey = new CompanyEmployeeStateKey((string)result["CompanyID"], (string)result["EmployeeID"], (string)result["State"]);
                                if (stateCache.ContainsKey(stateKey))
                                {
                                    result = CombineSecondDictionaryIntoFirstDictionaryNotOverwriting(result, stateCache[stateKey]);
                                    usedKeys[stateKey] = true;
                                }
                            }
                        }
                    }
                }
                // Runs after the connection is disposed. Fallback rows get null local,
                // municipality and tax type parts, so they are reachable only through combinations
                // that leave those parts null.
                foreach (var eStateKey in stateCache.Keys)
                {
                    if (!usedKeys.ContainsKey(eStateKey))
                    {
                        var newKey = new CompanyEmployeeStateLocalMuniTaxTypeKey(eStateKey.CompanyID, eStateKey.EmployeeID, eStateKey.State, null, null, null);
                        cacheLocation.Add(newKey, stateCache[eStateKey]);
                    }
                }
                // Unlike the snapshot-wide caches, the field is assigned only after all rows are
                // read, so a failed load leaves it null and the next call retries.
                this._employeeForLocalOtherCache = new Dictionary<CompanyEmployeeStateLocalMuniTaxTypeKey, List<Dictionary<string, object>>>();
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyEmployeeStateLocalMuniTaxTypeKey>())
                    {
                        if (!this._employeeForLocalOtherCache.ContainsKey(newKey))
                        {
                            this._employeeForLocalOtherCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._employeeForLocalOtherCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            // With every part supplied, the list holds the rows filed under that exact key. With
            // parts left null, it holds every row filed under that combination.
            if (this._employeeForLocalOtherCache.ContainsKey(key))
            {
                foreach (var dic in this._employeeForLocalOtherCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Dependents keyed by company, employee and dependent. The lookup leaves the dependent
        /// part null to return all dependents of one employee.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Dependents(string companyID, string employeeID)
        {
            var key = new CompanyEmployeeDependentKey(companyID, employeeID, null);
            if (this._dependentsCache == null)
            {
                this._dependentsCache = new Dictionary<CompanyEmployeeDependentKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyEmployeeDependentKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetDependents", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@EmployeeID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeDependentKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyEmployeeDependentKey>())
                    {
                        if (!this._dependentsCache.ContainsKey(newKey))
                        {
                            this._dependentsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._dependentsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._dependentsCache.ContainsKey(key))
            {
                foreach (var dic in this._dependentsCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Vendor rows keyed by company and vendor. Returns every vendor of the given company from
        /// the snapshot-wide cache.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendors(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendorsCache == null)
            {
                this._vendorsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendors", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendorsCache.ContainsKey(newKey))
                        {
                            this._vendorsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendorsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendorsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendorsCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns the 1099-MISC rows for a company in one state. All rows for the snapshot are
        /// read on the first call, whatever company or state that call asks for; later calls cost
        /// only a dictionary lookup.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Miscs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099MiscCache == null)
            {
                this._vendor1099MiscCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Miscs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099MiscCache.ContainsKey(newKey))
                        {
                            this._vendor1099MiscCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099MiscCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099MiscCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099MiscCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Same as the 1099-MISC loader for 1099-NEC rows, with its own procedure and cache.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Necs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099NecsCache == null)
            {
                this._vendor1099NecsCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Necs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099NecsCache.ContainsKey(newKey))
                        {
                            this._vendor1099NecsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099NecsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099NecsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099NecsCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns 1099-DIV rows by company and state, with an extra step for keys that repeat
        /// while the rows are read.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Divs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099DivCache == null)
            {
                this._vendor1099DivCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Divs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                // When a row's key was already seen, the row's StateW2ID is
                                // written onto the newly read key before it is added; otherwise
                                // the key is added as read. This branch needs the row to contain a
                                // StateW2ID column, or the indexer throws.
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    newKey.StateW2ID = result["StateW2ID"] == null ? null : result["StateW2ID"].ToString();
                                    cacheLocation.Add(newKey, result);
                                }
                                else
                                {
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099DivCache.ContainsKey(newKey))
                        {
                            this._vendor1099DivCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099DivCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099DivCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099DivCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1099-INT rows by company and state, with the same load and lookup as the
        /// 1099-MISC loader.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Ints(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099IntCache == null)
            {
                this._vendor1099IntCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Ints", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099IntCache.ContainsKey(newKey))
                        {
                            this._vendor1099IntCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099IntCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099IntCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099IntCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns 1099-OID rows by company and state, with the same load and lookup as the
        /// 1099-MISC loader.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Oids(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099OidCache == null)
            {
                this._vendor1099OidCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Oids", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099OidCache.ContainsKey(newKey))
                        {
                            this._vendor1099OidCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099OidCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099OidCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099OidCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns the 1099-PATR rows for a company and state, keeping only rows whose corrected
        /// flag matches CorrectedForms. One provider therefore sees either originals or
        /// corrections, never both.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Patrs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099PatrCache == null)
            {
                this._vendor1099PatrCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Patrs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The flag is read straight from the reader before the row
                                // dictionary is built. A NULL Corrected1099Indicator makes this
                                // cast throw, so the column must be non-null on every row.
                                if ((bool)dr["Corrected1099Indicator"] == this.CorrectedForms)
                                {
                                    var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                    Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }

                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099PatrCache.ContainsKey(newKey))
                        {
                            this._vendor1099PatrCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099PatrCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099PatrCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099PatrCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1099-K rows by company and state, with the same StateW2ID step as the 1099-DIV
        /// loader for keys already seen.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Ks(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099KCache == null)
            {
                this._vendor1099KCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Ks", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                if (cacheLocation.ContainsKey(newKey))
                                {
                                    newKey.StateW2ID = result["StateW2ID"] == null ? null : result["StateW2ID"].ToString();
                                    cacheLocation.Add(newKey, result);
                                }
                                else
                                {
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099KCache.ContainsKey(newKey))
                        {
                            this._vendor1099KCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099KCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099KCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099KCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns 1099-R rows by company and state, loaded snapshot-wide on the first call.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Rs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099RCache == null)
            {
                this._vendor1099RCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Rs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099RCache.ContainsKey(newKey))
                        {
                            this._vendor1099RCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099RCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099RCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099RCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns 1099-B rows by company and state, loaded snapshot-wide on the first call.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Bs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendor1099BCache == null)
            {
                this._vendor1099BCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Bs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendor1099BCache.ContainsKey(newKey))
                        {
                            this._vendor1099BCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099BCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099BCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099BCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns W-2G rows by company and state, loaded snapshot-wide on the first call.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> VendorW2Gs(string companyID, string state)
        {
            var key = new CompanyVendorStateKey(companyID, null, state, null);
            if (this._vendorW2GCache == null)
            {
                this._vendorW2GCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendorW2Gs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorStateKey>())
                    {
                        if (!this._vendorW2GCache.ContainsKey(newKey))
                        {
                            this._vendorW2GCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendorW2GCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendorW2GCache.ContainsKey(key))
            {
                foreach (var dic in this._vendorW2GCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1099-S rows by company, keyed by company and vendor with the vendor part left
        /// null in the lookup.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Ss(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1099sCache == null)
            {
                this._vendor1099sCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Ss", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // This procedure receives only the snapshot ID, with no company or vendor
                        // parameters, unlike the other vendor loaders.
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1099sCache.ContainsKey(newKey))
                        {
                            this._vendor1099sCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099sCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099sCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099sCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1099-C rows by company. They are filtered on the corrected flag like the
        /// 1099-PATR loader but keyed without a state.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Cs(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1099CsCache == null)
            {
                this._vendor1099CsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1099Cs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Same precondition as for 1099-PATR: Corrected1099Indicator must
                                // be a non-null bit on every row.
                                if ((bool)dr["Corrected1099Indicator"] == this.CorrectedForms)
                                {
                                    var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                    Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                    cacheLocation.Add(newKey, result);
                                }
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1099CsCache.ContainsKey(newKey))
                        {
                            this._vendor1099CsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099CsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1099CsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1099CsCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1098 rows by company from a snapshot-wide cache keyed by company and vendor.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1098s(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1098sCache == null)
            {
                this._vendor1098sCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1098s", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1098sCache.ContainsKey(newKey))
                        {
                            this._vendor1098sCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1098sCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1098sCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1098sCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns 1098-C rows by company, following the same pattern as the 1098 loader.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1098Cs(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1098CsCache == null)
            {
                this._vendor1098CsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1098Cs", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1098CsCache.ContainsKey(newKey))
                        {
                            this._vendor1098CsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1098CsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1098CsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1098CsCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1098-E rows by company, following the same pattern as the 1098 loader.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1098Es(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1098EsCache == null)
            {
                this._vendor1098EsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1098Es", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1098EsCache.ContainsKey(newKey))
                        {
                            this._vendor1098EsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1098EsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1098EsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1098EsCache[key])
                {
                    yield return dic;
                }
            }
        }
        /// <summary>
        /// Returns 1098-T rows by company, following the same pattern as the 1098 loader.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1098Ts(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1098TsCache == null)
            {
                this._vendor1098TsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1098Ts", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1098TsCache.ContainsKey(newKey))
                        {
                            this._vendor1098TsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1098TsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1098TsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1098TsCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Returns 1042-S rows by company, following the same pattern as the 1098 loader.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1042Ss(string companyID)
        {
            var key = new CompanyVendorKey(companyID, null);
            if (this._vendor1042SsCache == null)
            {
                this._vendor1042SsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetVendor1042Ss", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@VendorID", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);
                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyVendorKey>())
                    {
                        if (!this._vendor1042SsCache.ContainsKey(newKey))
                        {
                            this._vendor1042SsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._vendor1042SsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._vendor1042SsCache.ContainsKey(key))
            {
                foreach (var dic in this._vendor1042SsCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Reads recipients one company at a time. The first call for a company queries just that
        /// company and caches its list, and later calls for the same company read the list.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Recipients(string companyID)
        {
            // Null is stored as the empty string, so null and empty share one cache entry and the
            // procedure is sent an empty string, never null.
            companyID = companyID ?? string.Empty;
            if (!_recipientsCache.ContainsKey(companyID))
            {
                var values = new List<Dictionary<string, object>>();
                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetRecipients", cnn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CompanyID", companyID);
                        cmd.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var value = GetDataFromSqlDataReader(rdr);
                                values.Add(value);
                            }
                        }
                    }
                }

                // Stored only after all rows are read, so a failed query leaves no entry and the
                // next call for that company retries. An empty result is cached too and is not
                // queried again.
                _recipientsCache[companyID] = values;
            }
            foreach (var value in _recipientsCache[companyID])
            {
                yield return value;
            }
        }

        /// <summary>
        /// Per-company T4 slips, cached the same way as Recipients, with null mapped to the empty
        /// string.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientT4s(string companyID)
        {
            companyID = companyID ?? string.Empty;
            if (!_recipientT4sCache.ContainsKey(companyID))
            {
                var values = new List<Dictionary<string, object>>();
                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetRecipientT4s", cnn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CompanyID", companyID);
                        cmd.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var value = GetDataFromSqlDataReader(rdr);
                                values.Add(value);
                            }
                        }
                    }
                }

                _recipientT4sCache[companyID] = values;
            }
            foreach (var value in _recipientT4sCache[companyID])
            {
                yield return value;
            }
        }
        /// <summary>
        /// Per-company T4A slips, cached the same way as Recipients.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientT4As(string companyID)
        {
            companyID = companyID ?? string.Empty;
            if (!_recipientT4AsCache.ContainsKey(companyID))
            {
                var values = new List<Dictionary<string, object>>();
                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetRecipientT4As", cnn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CompanyID", companyID);
                        cmd.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var value = GetDataFromSqlDataReader(rdr);
                                values.Add(value);
                            }
                        }
                    }
                }

                _recipientT4AsCache[companyID] = values;
            }
            foreach (var value in _recipientT4AsCache[companyID])
            {
                yield return value;
            }
        }

        /// <summary>
        /// Per-company T5 slips, cached the same way as Recipients.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientT5s(string companyID)
        {
            companyID = companyID ?? string.Empty;
            if (!_recipientT5sCache.ContainsKey(companyID))
            {
                var values = new List<Dictionary<string, object>>();
                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetRecipientT5s", cnn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CompanyID", companyID);
                        cmd.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var value = GetDataFromSqlDataReader(rdr);
                                values.Add(value);
                            }
                        }
                    }
                }

                _recipientT5sCache[companyID] = values;
            }
            foreach (var value in _recipientT5sCache[companyID])
            {
                yield return value;
            }
        }

        /// <summary>
        /// Per-company RL-1 slips, cached the same way as Recipients in their own dictionary.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientRL1s(string companyID)
        {
            companyID = companyID ?? string.Empty;
            if (!_rl1SlipsCache.ContainsKey(companyID))
            {
                var values = new List<Dictionary<string, object>>();
                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetRecipientRL1s", cnn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CompanyID", companyID);
                        cmd.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var value = GetDataFromSqlDataReader(rdr);
                                values.Add(value);
                            }
                        }
                    }
                }

                _rl1SlipsCache[companyID] = values;
            }
            foreach (var value in _rl1SlipsCache[companyID])
            {
                yield return value;
            }
        }

        /// <summary>
        /// Shorthand for the widest date range, from SqlDateTimeMin up to DateTime.MaxValue.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Liabilities(string companyID, string jurisdiction, string type, string subType)
        {
            return LiabilitiesBetweenDates(companyID, jurisdiction, type, subType, SqlDateTimeMin, DateTime.MaxValue);
        }

        /// <summary>
        /// Not cached: every enumeration runs the procedure again with all seven parameters. The
        /// rows are read into a list and the connection is closed before the first row is yielded.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> LiabilitiesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end)
        {
            var values = new List<Dictionary<string, object>>();
            using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
            {
                cnn.Open();
                using (SqlCommand cmd = new SqlCommand("ESP_GetLiabilities", cnn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CompanyID", companyID);
                    cmd.Parameters.AddWithValue("@Jurisdiction", jurisdiction);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.Parameters.AddWithValue("@SubType", subType);
                    cmd.Parameters.AddWithValue("@Start", start);
                    cmd.Parameters.AddWithValue("@End", end);
                    cmd.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var value = GetDataFromSqlDataReader(rdr);
                            values.Add(value);
                        }
                    }
                }
            }
            foreach (var value in values)
            {
                yield return value;
            }
        }

        public override IEnumerable<Dictionary<string, object>> Payments(string companyID, string jurisdiction, string type, string subType)
        {
            return PaymentsBetweenDates(companyID, jurisdiction, type, subType, SqlDateTimeMin, DateTime.MaxValue);
        }

        /// <summary>
        /// Queries the payment rows afresh on each enumeration. Unlike LiabilitiesBetweenDates, the
        /// rows are yielded while still inside the using block, so the connection stays open until
        /// the caller finishes or disposes the enumeration.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> PaymentsBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end)
        {
            using (var con = new SqlConnection(this.ConnectionString))
            {
                con.Open();
                var values = new List<Dictionary<string, object>>();
                using (SqlCommand cmd = new SqlCommand("ESP_GetPayments", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                    cmd.Parameters.AddWithValue("@CompanyID", companyID);
                    cmd.Parameters.AddWithValue("@Jurisdiction", jurisdiction);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.Parameters.AddWithValue("@SubType", subType);
                    cmd.Parameters.AddWithValue("@Start", start);
                    cmd.Parameters.AddWithValue("@End", end);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var value = GetDataFromSqlDataReader(rdr);
                            values.Add(value);
                        }
                    }
                }
                foreach (var value in values)
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Shorthand for PaymentHistoriesBetweenDates over the widest range, from SqlDateTimeMin to
        /// DateTime.MaxValue.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> PaymentHistories(string companyID, string jurisdiction, string type, string subType)
        {
            return PaymentHistoriesBetweenDates(companyID, jurisdiction, type, subType, SqlDateTimeMin, DateTime.MaxValue);
        }

        /// <summary>
        /// Same shape as PaymentsBetweenDates: no cache, and the connection stays open while the
        /// caller enumerates.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> PaymentHistoriesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end)
        {
            using (var con = new SqlConnection(this.ConnectionString))
            {
                con.Open();
                var values = new List<Dictionary<string, object>>();
                using (SqlCommand cmd = new SqlCommand("ESP_GetPaymentHistories", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                    cmd.Parameters.AddWithValue("@CompanyID", companyID);
                    cmd.Parameters.AddWithValue("@Jurisdiction", jurisdiction);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.Parameters.AddWithValue("@SubType", subType);
                    cmd.Parameters.AddWithValue("@Start", start);
                    cmd.Parameters.AddWithValue("@End", end);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var value = GetDataFromSqlDataReader(rdr);
                            values.Add(value);
                        }
                    }
                }
                foreach (var value in values)
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Worksite rows keyed by company and worksite. The lookup leaves the worksite part null to
        /// return every worksite of the company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Worksites(string companyID)
        {
            var key = new CompanyWorksiteKey(companyID, null);
            if (this._worksitesCache == null)
            {
                this._worksitesCache = new Dictionary<CompanyWorksiteKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyWorksiteKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetWorksites", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyWorksiteKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);

                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyWorksiteKey>())
                    {
                        if (!this._worksitesCache.ContainsKey(newKey))
                        {
                            this._worksitesCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._worksitesCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._worksitesCache.ContainsKey(key))
            {
                foreach (var dic in this._worksitesCache[key])
                {
                    yield return dic;
                }
            }
        }

        /// <summary>
        /// Passes a null state, which asks for the combination with the state part null under the
        /// given company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> OverrideTotals(string companyID)
        {
            return OverrideTotalsForState(companyID, null);
        }

        public override IEnumerable<Dictionary<string, object>> OverrideTotalsForState(string companyID, string state)
        {
            // The third key part is always null in lookups, so each list returned covers every
            // value of that part under the given company and state combination.
            var key = new CompanyStateTotalKey(companyID, state, null);
            if (this._overrideTotalsCache == null)
            {
                this._overrideTotalsCache = new Dictionary<CompanyStateTotalKey, List<Dictionary<string, object>>>();
                var cacheLocation = new Dictionary<CompanyStateTotalKey, Dictionary<string, object>>();
                using (var connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SqlCommand("ESP_GetOverrideTotals", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        command.Parameters.AddWithValue("@CompanyID", null);
                        command.Parameters.AddWithValue("@State", null);
                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var newKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateTotalKey>(dr);

                                Dictionary<string, object> result = GetDataFromSqlDataReader(dr);

                                cacheLocation.Add(newKey, result);
                            }
                        }
                    }
                }
                foreach (var returnedKey in cacheLocation.Keys)
                {
                    foreach (var newKey in returnedKey.GenerateAllNullKeyCombinations<CompanyStateTotalKey>())
                    {
                        if (!this._overrideTotalsCache.ContainsKey(newKey))
                        {
                            this._overrideTotalsCache.Add(newKey, new List<Dictionary<string, object>>());
                        }
                        this._overrideTotalsCache[newKey].Add(cacheLocation[returnedKey]);
                    }
                }
            }
            if (this._overrideTotalsCache.ContainsKey(key))
            {
                foreach (var dic in this._overrideTotalsCache[key])
                {
                    yield return dic;
                }
            }
        }



        /// <summary>
        /// Loads, once per provider, the encrypted-field rows for the snapshot. It follows the same
        /// deferred-load rules as Companies.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EncryptedFields
        {
            get
            {

                if (_encryptedFieldsCache == null)
                {
                    _encryptedFieldsCache = new List<Dictionary<string, object>>();

                    using (var connection = new SqlConnection(ConnectionString))
                    {
                        connection.Open();
                        using (var command = new SqlCommand("ESP_GetEncryptedFields", connection))
                        {
                            command.CommandType = System.Data.CommandType.StoredProcedure;
                            command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);

                            using (var dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var result = GetDataFromSqlDataReader(dr);
                                    _encryptedFieldsCache.Add(result);
                                }
                            }
                        }
                    }

                }

                if (_encryptedFieldsCache.Count > 0)
                {
                    foreach (var comp in _encryptedFieldsCache)
                    {
                        yield return comp;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the parameter rows with their values once per provider. The snapshot sent can be
        /// replaced by AtlasID.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EParameters
        {
            get
            {

                if (_eparametersCache == null)
                {
                    _eparametersCache = new List<Dictionary<string, object>>();

                    using (var connection = new SqlConnection(ConnectionString))
                    {
                        connection.Open();
                        using (var command = new SqlCommand("ESP_GetParametersAndValues", connection))
                        {
                            command.CommandType = System.Data.CommandType.StoredProcedure;
                            // With AtlasID unset at -1, the provider's snapshot is sent. Any other
                            // AtlasID, including 0, is sent as the @SnapshotID value instead.
                            command.Parameters.AddWithValue("@SnapshotID", AtlasID == -1 ? this.SnapshotID : AtlasID);
                            command.Parameters.AddWithValue("@CompanyID", null);

                            using (var dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var result = GetDataFromSqlDataReader(dr);
                                    _eparametersCache.Add(result);
                                }
                            }
                        }
                    }

                }

                if (_eparametersCache.Count > 0)
                {
                    foreach (var comp in _eparametersCache)
                    {
                        yield return comp;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the reader's current row into a dictionary of column name to value. A NULL column,
        /// a column named SnapshotID and a column whose SQL type is not in validSqlTypes get no
        /// entry, so callers must test ContainsKey rather than compare with null. When two columns
        /// share a name, the first one wins.
        /// </summary>
        private Dictionary<string, object> GetDataFromSqlDataReader(SqlDataReader dr)
        {
            var dic = new Dictionary<string, object>();
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (!dr.IsDBNull(i))
                {
                    string name = dr.GetName(i);
                    if (name != "SnapshotID" && validSqlTypes.Contains(dr.GetDataTypeName(i)) && !dic.ContainsKey(name))
                    {
                        dic.Add(name, dr.GetValue(i));
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Applies the same filtering as GetDataFromSqlDataReader but adds into a dictionary that
        /// already exists and never replaces a key it has, so the first source to supply a column
        /// wins. It changes existingData in place and returns that same object.
        /// </summary>
        private Dictionary<string, object> GetDataFromSqlDataReaderAndPlaceInExistingDictionary(SqlDataReader dr, Dictionary<string, object> existingData)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (!dr.IsDBNull(i))
                {
                    string name = dr.GetName(i);
                    if (name != "SnapshotID" && validSqlTypes.Contains(dr.GetDataTypeName(i)) && !existingData.ContainsKey(name))
                    {
                        existingData.Add(name, dr.GetValue(i));
                    }
                }
            }
            return existingData;
        }

        /// <summary>
        /// Copies keys missing from the first dictionary out of the second, keeping the first's
        /// values on conflict. The first dictionary is changed in place and returned; the second is
        /// not changed, though its values are shared by reference.
        /// </summary>
        private Dictionary<string, object> CombineSecondDictionaryIntoFirstDictionaryNotOverwriting(Dictionary<string, object> firstDictionary, Dictionary<string, object> secondDictionary)
        {
            foreach (var key in secondDictionary.Keys)
            {
                if (!firstDictionary.ContainsKey(key))
                {
                    firstDictionary.Add(key, secondDictionary[key]);
                }
            }
            return firstDictionary;
        }

        /// <summary>
        /// Converts a boxed number or flag to decimal: decimal, int, double and float convert,
        /// false gives 0 and true gives 1. Any other type, including long, short, byte, string or
        /// null, returns 0, so a bigint, smallint or tinyint column reads as 0 here.
        /// </summary>
        public decimal GetDecimal(object o)
        {
            if (o is decimal)
            {
                return (decimal)o;
            }
            else if (o is int)
            {
                return (int)o;
            }
            else if (o is double)
            {
                // A double such as 1.5 gives 1.5. A NaN, an infinity or a value beyond decimal's
                // range makes this cast throw OverflowException; the float branch behaves the same
                // way.
                return (decimal)(double)o;
            }
            else if (o is float)
            {
                return (decimal)(float)o;
            }
            else if (o is bool)
            {
                if ((bool)o == false)
                {
                    return decimal.Zero;
                }
                else
                {
                    return decimal.One;
                }
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Reports whether a column holds a value that counts as present: a positive number, true,
        /// a date after SqlDateTimeMin, a non-empty string or any char. A missing column, a null or
        /// empty column name, zero or negative numbers, and any other type, such as long or short,
        /// count as not present.
        /// </summary>
        public bool ShouldCount(Dictionary<string, object> data, string columnName)
        {
            if (string.IsNullOrEmpty(columnName) || !data.ContainsKey(columnName))
            {
                return false;
            }
            object o = data[columnName];
            if (o is decimal)
            {
                return (decimal)o > decimal.Zero;
            }
            else if (o is int)
            {
                return (int)o > 0;
            }
            else if (o is bool)
            {
                return (bool)o;
            }
            else if (o is DateTime)
            {
                // A date equal to or earlier than SqlDateTimeMin is treated as no date.
                return (DateTime)o > SqlDateTimeMin;
            }
            else if (o is string)
            {
                return ((string)o).Length > 0;
            }
            else if (o is double)
            {
                return (double)o > 0.0f;
            }
            else if (o is float)
            {
                return (float)o > 0.0f;
            }
            else if (o is char)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the stored CCV number on every company row of the snapshot once a submission is
        /// done. Any exception, from opening the connection to running the update, is caught and
        /// discarded, so the caller gets no sign of whether the update ran.
        /// </summary>
        public override void SubmissionCompleted()
        {
            try
            {
                using (SqlConnection cnn = new SqlConnection(this.ConnectionString))
                {
                    cnn.Open();
                    using (SqlCommand cmd = cnn.CreateCommand())
                    {
                        // An inline parameterised statement rather than a stored procedure. It
                        // touches only rows of this provider's snapshot.
                        cmd.CommandText = "UPDATE ESP_Companies SET CreditCardCCVNumber=NULL WHERE SnapshotID=@SnapshotID";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Drops only the employee state cache, so the next state lookup reloads all four
        /// procedures. The local and local-other caches keep what they built from the earlier state
        /// rows until the provider is discarded.
        /// </summary>
        public void ClearEmployeeStateCache()
        {
            this._employeeForStateCache = null;
        }
    }
}
