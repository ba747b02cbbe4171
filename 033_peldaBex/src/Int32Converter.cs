/*
 * Wrappers that each hold one typed value, turn an arbitrary object into it through Set, and
 * return the stored result from Get. Most Set methods first map null, or an object whose ToString
 * is empty, to a fixed empty value (-1, null or false), then convert with System.Convert. The date
 * and time containers parse the text with DateTime.TryParse instead. The containers share no
 * state. A failed conversion either throws from Convert or, for decimal and the date types, falls
 * back to null or DateTime.MinValue.
 */
using System;

namespace peldaBex
{
    public class Int32Container
    {
        /// <summary>
        /// -1 is both the initial value and what Set stores for null or empty input.
        /// </summary>
        private int ivalue = -1;
        
        public int Get()
        {
            return ivalue;
        }

        public void Set(object value)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                ivalue = -1;
                return;
            }
            // Parsing goes through the string form, so 42 or "42" give 42, but a double 3.7
            // becomes "3.7" and throws FormatException. Values outside the Int32 range throw
            // OverflowException.
            ivalue = Convert.ToInt32(value.ToString());
        }
    }

    public class NullableInt32Container
    {
        private Int32? ivalue;
        
        public Int32? Get()
        {
            return ivalue;
        }

        public void Set(object value)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                ivalue = null;
                return;
            }
            
            // Unlike Int32Container, the object is converted directly, so a double 3.7 rounds to 4
            // and 2.5 rounds to even, giving 2. A non-numeric string still throws.
            ivalue= Convert.ToInt32(value);
        }
    }

    public class DecimalContainer
    {
        private decimal? dvalue;

        public decimal? Get()
        {
            return dvalue;
        }

        public void Set(object value)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                dvalue = null;
                return;
            }
            // Any conversion failure is caught and leaves the value null, the same result as empty
            // input.
            try
            {
                dvalue = Convert.ToDecimal(value.ToString());
            }
            catch
            {
                dvalue = null;
            }
        }
        
    }

    public class NullableFloatContainer
    {
        private float? fvalue;
        
        public float? Get()
        {
            return fvalue;
        }

        public void Set(object value)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                fvalue = null;
                return;
            }
            
            // Converted directly, so an unparsable string throws rather than yielding null.
            fvalue = Convert.ToSingle(value);
        }
    }

    public class BoolConverter
    {
        private bool bvalue;
        
        public bool Get()
        {
            return bvalue;
        }
        
        public void Set(object value)
        {
            if (value == null || value.ToString() == string.Empty)
            {
                bvalue = false;
                return;
            }
            
            // Strings must read True or False in any letter case, so "1" throws. Numeric values
            // map 0 to false and anything else to true.
            bvalue = Convert.ToBoolean(value);
        }
    }

    public class StringContainer
    {
        private string svalue = string.Empty;
        
        public string Get()
        {
            return svalue;
        }
        
        public void Set(object value)
        {
            // Only null is mapped here; an empty string is stored as it is, which gives the same
            // result.
            if (value == null)
            {
                svalue = string.Empty;
                return;
            }

            svalue = value.ToString();
        }
    }

    public class DateContainer
    {
        private DateTime dvalue;
        
        public DateTime Get()
        {
            // The time of day is dropped on read, so a stored 14:30 value comes back as midnight
            // of the same day.
            return dvalue.Date;
        }
        
        public void Set(object value)
        {

            // value must not be null, since ToString is called on it directly. The text is parsed
            // with the current culture, and an unparsable string leaves DateTime.MinValue, which
            // is also the value before any Set.
            if (DateTime.TryParse(value.ToString(), out dvalue) == false)
            {
                dvalue = DateTime.MinValue;
            }
        }
    }

    public class TimeContainer
    {
        private DateTime tvalue;
        
        public DateTime Get()
        {
            // Same parsing as DateContainer, but Get keeps the full date and time.
            return tvalue;
        }
        
        public void Set(object value)
        {
            if (DateTime.TryParse(value.ToString(), out tvalue) == false)
            {
                tvalue = DateTime.MinValue;
            }
        }
    }

    public class DateTimeContainer
    {
        private DateTime dtvalue;
        
        public DateTime Get()
        {
            return dtvalue;
        }
        
        public void Set(object value)
        {
            if (DateTime.TryParse(value.ToString(), out dtvalue) == false)
            {
                dtvalue = DateTime.MinValue;
            }
        }
    }
}
