namespace Syvetix.EFP
{
    /// <summary>
    /// A company in a state.
    /// </summary>
    public class CompanyStateKey : CachingKey
    {
        public CompanyStateKey(string companyID, string state) : base(companyID, state)
        {
        }
    }

    /// <summary>
    /// A company in a state and locality.
    /// </summary>
    public class CompanyStateLocalKey : CachingKey
    {
        public CompanyStateLocalKey(string companyID, string state, string localCode) : base(companyID, state, localCode)
        {
        }
    }

    /// <summary>
    /// A company and one other member of its aggregated employer group.
    /// </summary>
    public class CompanyALEMemberKey : CachingKey
    {
        public CompanyALEMemberKey(string companyID, string aleMemberID) : base(companyID, aleMemberID)
        {
        }
    }

    /// <summary>
    /// A company and one client of its Schedule R.
    /// </summary>
    public class CompanyClientKey : CachingKey
    {
        public CompanyClientKey(string companyID, string clientID) : base(companyID, clientID)
        {
        }
    }

    /// <summary>
    /// An employee of a company.
    /// </summary>
    public class CompanyEmployeeKey : CachingKey
    {
        public CompanyEmployeeKey(string companyID, string employeeID) : base(companyID, employeeID)
        {
        }
    }

    /// <summary>
    /// An employee of a company in a state.
    /// </summary>
    public class CompanyEmployeeStateKey : CachingKey
    {
        public CompanyEmployeeStateKey(string companyID, string employeeID, string state) : base(companyID, employeeID, state)
        {
        }

        public string CompanyID { get { return Parts[0]; } }

        public string EmployeeID { get { return Parts[1]; } }

        public string State { get { return Parts[2]; } }
    }

    /// <summary>
    /// An employee of a company in a state, locality and municipality.
    /// </summary>
    public class CompanyEmployeeStateLocalMuniKey : CachingKey
    {
        public CompanyEmployeeStateLocalMuniKey(string companyID, string employeeID, string state, string localCode, string municipalityCode) : base(companyID, employeeID, state, localCode, municipalityCode)
        {
        }

        public string CompanyID { get { return Parts[0]; } }

        public string EmployeeID { get { return Parts[1]; } }

        public string State { get { return Parts[2]; } }

        public string LocalCode { get { return Parts[3]; } }

        public string MunicipalityCode { get { return Parts[4]; } }
    }

    /// <summary>
    /// An employee's local tax of one type.
    /// </summary>
    public class CompanyEmployeeStateLocalMuniTaxTypeKey : CachingKey
    {
        public CompanyEmployeeStateLocalMuniTaxTypeKey(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType) : base(companyID, employeeID, state, localCode, municipalityCode, taxType)
        {
        }
    }

    /// <summary>
    /// A dependent of a company's employee.
    /// </summary>
    public class CompanyEmployeeDependentKey : CachingKey
    {
        public CompanyEmployeeDependentKey(string companyID, string employeeID, string dependentID) : base(companyID, employeeID, dependentID)
        {
        }
    }

    /// <summary>
    /// A vendor of a company.
    /// </summary>
    public class CompanyVendorKey : CachingKey
    {
        public CompanyVendorKey(string companyID, string vendorID) : base(companyID, vendorID)
        {
        }
    }

    /// <summary>
    /// A vendor's form in a state.
    /// </summary>
    public class CompanyVendorStateKey : CachingKey
    {
        public CompanyVendorStateKey(string companyID, string vendorID, string state, string stateW2ID) : base(companyID, vendorID, state, stateW2ID)
        {
        }

        public string StateW2ID { get { return Parts[3]; } set { Parts[3] = value; } }
    }

    /// <summary>
    /// A worksite of a company.
    /// </summary>
    public class CompanyWorksiteKey : CachingKey
    {
        public CompanyWorksiteKey(string companyID, string worksiteID) : base(companyID, worksiteID)
        {
        }
    }

    /// <summary>
    /// An override total of a company in a state.
    /// </summary>
    public class CompanyStateTotalKey : CachingKey
    {
        public CompanyStateTotalKey(string companyID, string state, string totalID) : base(companyID, state, totalID)
        {
        }
    }
}
