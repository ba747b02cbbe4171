/*
 * Carries one samplereports row, with Status selecting SampleReport.InsertOrUpdate's action.
 */
using System;

namespace peldaBex
{
    public class SampleReportDto
    {        
        public Int32 idx { get; set; }
        public string accno { get; set; }        
        public Byte[] report { get; set; }
        public eStatus Status { get; set; }        
    }
}
