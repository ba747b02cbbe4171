/*
 * Composite field values of the HL7 model. Each class exposes its components as string properties
 * named cNN_. The inherited Render reads them by reflection and places each one at position NN. It
 * fills skipped numbers with empty components, joins everything with the component delimiter and
 * trims trailing delimiters. Each value passes through the storage's Format, so strings are
 * escaped first. The segment classes hold these objects as fNN_ properties and insert the rendered
 * text as a single field.
 */
namespace xEngine.Framework
{
    /// <summary>
    /// HD, an application or facility name.
    /// </summary>
    public class xHL7HierarchicDesignator : xHL7Component
    {
        public xHL7HierarchicDesignator(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// NameSpaceID has no cNN_ prefix, so the base Render would find no components and return
        /// an empty string; that is why Render is overridden below.
        /// </summary>
        public string NameSpaceID { get; set; }

        public override string Render()
        {
            // A null or empty name gives an empty field; with the default delimiters a '|' inside
            // becomes \F\ and a carriage return becomes \.br\.
            return Storage.Escape(NameSpaceID);
        }
    }

    public class xHL7PatientInfo : xHL7Component
    {
        public xHL7PatientInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Renders as LAST^FIRST^I; with c03_Initial null the trailing '^' is trimmed, giving
        /// LAST^FIRST, and with only c02 set the result is ^FIRST.
        /// </summary>
        public string c01_LastName { get; set; }
        public string c02_FirstName { get; set; }
        public string c03_Initial { get; set; }
    }

    public class xHL7AddressInfo : xHL7Component
    {
        public xHL7AddressInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Six consecutive components; an unset middle one leaves an empty place, e.g. street, no
        /// second line and a city give STREET^^CITY.
        /// </summary>
        public string c01_Address { get; set; }
        public string c02_Address2 { get; set; }
        public string c03_City { get; set; }
        public string c04_State { get; set; }
        public string c05_Zip { get; set; }
        public string c06_Country { get; set; }
    }

    public class xHL7PhoneInfo : xHL7Component
    {
        public xHL7PhoneInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Components 2 to 6 have no property and render empty: N1 and N2 give N1^^^^^^N2, and with
        /// c07 null only N1 remains.
        /// </summary>
        public string c01_PhoneNumber { get; set; }
        public string c07_PhoneNo { get; set; }
    }

    public class xHL7RaceInfo : xHL7Component
    {
        public xHL7RaceInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        public string c01_Identifier { get; set; }
        public string c02_Text { get; set; }
        public string c03_CodingSystem { get; set; }
    }

    public class xHL7RelationshipInfo : xHL7Component
    {
        public xHL7RelationshipInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        public string c01_Identifier { get; set; }
        public string c02_Text { get; set; }
        public string c03_CodingSystem { get; set; }
    }

    public class xHL7LocationInfo : xHL7Component
    {
        public xHL7LocationInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Positions 3 and 5 to 8 have no property, so a c09 set alone renders as eight '^'
        /// followed by its text.
        /// </summary>
        public string c01_PointOfCare { get; set; }
        public string c02_Room { get; set; }
        public string c04_FacilityName { get; set; }
        public string c09_LocationsDescription { get; set; }
    }

    public class xHL7PhysicianInfo : xHL7Component
    {
        public xHL7PhysicianInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        public string c01_ID { get; set; }
        public string c02_LastName { get; set; }
        public string c03_FirstName { get; set; }
        public string c04_Initial { get; set; }
        public string c05_Suffix { get; set; }
        public string c06_prefix { get; set; }
        public string c07_Degree { get; set; }
    }

    public class xHL7TestInfo : xHL7Component
    {
        public xHL7TestInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// A '^' typed inside one of these strings is not escaped by Escape, so it starts a new
        /// component and shifts the ones after it.
        /// </summary>
        public string c01_TestId { get; set; }
        public string c02_TestName { get; set; }
        public string c03_CodingSystem { get; set; }
        public string c04_AltId { get; set; }
        public string c05_AltText { get; set; }
        public string c06_AltCodingSystem { get; set; }
    }

    public class xHL7UnitsInfo : xHL7Component
    {
        public xHL7UnitsInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// A single component, so Render yields the escaped Identifier text with no delimiter.
        /// </summary>
        public string c01_Identifier { get; set; }
    }

    public class xHL7ProducerInfo : xHL7Component
    {
        public xHL7ProducerInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Position 4 has no property, so City follows Address after two delimiters, as in
        /// ADDR^^CITY.
        /// </summary>
        public string c01_ID { get; set; }
        public string c02_Name { get; set; }
        public string c03_Address { get; set; }
        public string c05_City { get; set; }
        public string c06_State { get; set; }
        public string c07_Zip { get; set; }
        public string c08_Director { get; set; }
        public string c09_Phone { get; set; }
    }

    public class xHL7DG1Info : xHL7Component
    {
        public xHL7DG1Info(xHL7Storage storage_) : base(storage_)
        {
        }

        /// <summary>
        /// Renders as CODE^DESC, or just CODE when the description is null or empty.
        /// </summary>
        public string c01_Code { get; set; }
        public string c02_Description { get; set; }
    }

    public class xHL7DirectorInfo : xHL7Component
    {
        public xHL7DirectorInfo(xHL7Storage storage_) : base(storage_)
        {
        }

        public string c01_Title { get; set; }
        public string c02_LastName { get; set; }
        public string c03_FirstName { get; set; }
        public string c04_Initial { get; set; }
    }
}
