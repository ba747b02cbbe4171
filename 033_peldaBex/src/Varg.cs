using System.Collections.Generic;

namespace peldaBex
{
    /// <summary>
    /// Varg (variable argument type data type)
    /// </summary>
    #region Varg Class

    public class Varg
    {
        /// <summary>
        /// The fields are public and have no defaults, so every one starts unset until the caller
        /// fills it in.
        /// </summary>
        public Functions.VargType vType;
        public string vName;
        public object vValue;
        public string vResType;
        public string vDispValue; // may be the same as vValue
        public string vDispItem; //full name for assiggnment pairs like the original Constu PUT("control", JH = 11)  

        public Varg()
        {
           
        }
    }
    #endregion
    public class CALCRESULTS
    {
        public int rsid;
        public string calc;
        /// <summary>
        /// This list starts empty rather than null, so callers can add result ids without checking
        /// it first.
        /// </summary>
        public List<int> neededResults = new List<int>();
        public string result;
        public bool isCalculated;
        public string error;

        public CALCRESULTS() { }
    }
}
