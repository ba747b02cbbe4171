/*
 * Pairs one sid value with a list of order ids, which starts empty.
 */
using System.Collections.Generic;

namespace peldaBex
{
    public class IncludeInterimSid
    {
        public int sid { get; set; }
        public List<int> orderIds { get; set; } = new List<int>();
    }
}
