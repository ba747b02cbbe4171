/*
 * Defines the location record, with one container per locations column, a status used by the save
 * code and read-only properties over name, code and id. Equality and hashing use the name and the
 * id together, so two instances filled from the same row compare equal. LOCATIONLIST wraps a
 * private ABList of these records.
 */
using System;

namespace peldaBex
{
   public class LOCATIONS : IEquatable<LOCATIONS>
    {
       public eStatus  status;

        public NullableInt32Container  loc_id ;
        public StringContainer loc_addr1;
        public StringContainer loc_addr2;
        public StringContainer loc_city;
        public StringContainer loc_code;
        public StringContainer loc_country;
        public StringContainer loc_email;
        public StringContainer  loc_fax;
        public BoolConverter loc_faxvalidate;
        public StringContainer loc_name;
        public StringContainer loc_phone;
        public StringContainer loc_state;
        public StringContainer loc_zip;
        public StringContainer loc_password;
        public StringContainer loc_guid;

        public LOCATIONS()
        {
            loc_id = new NullableInt32Container();
            loc_addr1= new StringContainer();
            loc_addr2= new StringContainer();
            loc_city= new StringContainer();
            loc_code= new StringContainer();
            loc_country= new StringContainer();
            loc_email = new StringContainer();
            loc_fax= new StringContainer();
            loc_faxvalidate = new BoolConverter();
            loc_name= new StringContainer();
            loc_phone= new StringContainer();
            loc_state= new StringContainer();
            loc_zip= new StringContainer();
            loc_password = new StringContainer();
            loc_guid = new StringContainer();

            // New until the record is filled from a row or saved.
            status = eStatus.New;
        }

        /// <summary>
        /// Null is unequal and the same instance is equal. Otherwise the names are compared with
        /// ordinal, case-sensitive String.Equals and the ids must match, so two records with a null
        /// loc_id and the same name both have id -1 and compare equal.
        /// </summary>
        public bool Equals(LOCATIONS other)
        {
            if (other == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            else
            {
                return String.Equals(this.LocationName, other.LocationName) && 
                    this.LocationId.Equals(other.LocationId);
            }
        }

        /// <summary>
        /// Uses the same name and id as Equals, so equal records hash alike, and a null name counts
        /// as 0. Example: for id 5 the result is the name's hash plus 5, since an int hashes to its
        /// own value.
        /// </summary>
        public override int GetHashCode()
        {
            int hashLocName = this.LocationName == null ? 0 : this.LocationName.GetHashCode();
            int hashId = this.LocationId.GetHashCode();

            return hashLocName + hashId;
        }

        public string LocationName
        {
            get
            {
                return this.loc_name.Get();
            }
        }

        public string LocationCode
        {
            get
            {
                return this.loc_code.Get();
            }
        }

        /// <summary>
        /// Maps a null loc_id to -1, so callers and Equals get a plain int.
        /// </summary>
        public int LocationId
        {
            get
            {
                if (this.loc_id.Get() == null)
                {
                    return -1;
                }

                return this.loc_id.Get().Value;
            }
        }
    }

    public class LOCATIONLIST
    {
        private ABList<LOCATIONS> locationList = new ABList<LOCATIONS>();
    }
}
