/*
 * Event arguments carrying a name, an id and a rule GUID string.
 */
using System;

namespace peldaBex
{
    public class UCEventArgs : EventArgs
    {
        public string name;
        public string id;
        public string ruleGuid;
    }
}
