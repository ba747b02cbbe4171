using System;
using System.Collections.Generic;

namespace xEngine.Framework
{
    /// <summary>
    /// Named string parameters. Add overwrites an existing key; the Param* readers fall back to the
    /// given default when the key is missing or its text does not parse.
    /// </summary>
    public class xParamDictionary : Dictionary<string, string>
    {
        public xParamDictionary()
        {
        }

        public xParamDictionary(IDictionary<string, string> values_) : base(values_)
        {
        }

        public new void Add(string key_, string value_)
        {
            this[key_] = value_;
        }

        public string ParamString(string key_, string default_)
        {
            string value;
            return TryGetValue(key_, out value) ? value : default_;
        }

        public int ParamInt(string key_, string default_)
        {
            int value;
            if (int.TryParse(ParamString(key_, default_), out value))
                return value;
            return int.Parse(default_);
        }

        public bool ParamBool(string key_, string default_)
        {
            bool value;
            if (bool.TryParse(ParamString(key_, default_), out value))
                return value;
            return bool.Parse(default_);
        }
    }
}
