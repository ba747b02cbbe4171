using System.Data;

namespace Reporting
{
    /// <summary>
    /// The tables and columns the report renderers fill, shared by every report data set: each
    /// report's data set has them all, and a report template reads the ones it shows.
    /// </summary>
    public class ReportDataSet : DataSet
    {
        private static readonly string[][] s_tables =
        {
            new[] { "Result", "shadeLine", "ts_id", "rs_name", "rs_units", "rs_resNorm", "rs_resAbn", "rs_flagkey", "rs_flag", "rs_range", "rs_tech", "rs_comment", "FontSize", "Font", "CommentFontSize", "CommentFont", "order", "FamilyIdx", "ResultType", "Comment", "CutOff" },
            new[] { "Header", "FacilityName", "FacilityAddress", "FacilityAddr2", "FacilityCityStateZip", "FacilityPhone", "FacilityFax", "FacilityEmail", "FacilityMedDirector", "FacilityLabDirector", "CliaNumber", "DirectorFname", "DirectorLname", "DirectorInit", "DirectorTitle", "ReportType", "LogoPos", "HeaderPos", "IntComPos", "BwOnly", "Link", "FontSize", "Font", "FacilityLogo", "PatientInformation", "PatientInfoColors", "RequestInformation", "RequestInfoColors", "SampleInformation", "SampleInfoColors", "Subject", "Comment", "PracticeName", "Alais" },
            new[] { "Patient", "PatientName", "PatientDOB", "PatientSex", "PatientMRN", "PatientComment", "Link", "FontSize", "Font" },
            new[] { "Sample", "SampleAccession", "SampleRequestDoc", "SampleRequestLoc", "PracticeName", "PracticeAddr", "PracticeAddr2", "PracticeCityStateZip", "SampleOrderDT", "SampleCollectedDT", "SampleReceivedDT", "SampleReportedDT", "SampleComment", "SampleType", "SampleFasting", "Link", "CopyTo", "FontSize", "Font", "RequesterFontSize", "RequesterFont" },
            new[] { "HeaderFooter", "Link" },
            new[] { "Test", "ts_id", "TestName", "FontSize", "Font", "VerifiedDT", "VerifiedTech", "SampleType", "Link", "TestCode" },
            new[] { "Prescribed", "Link", "medications", "HeaderText", "HeaderColors", "Supress" },
            new[] { "SpecimenValidity", "Link", "Supress", "Test", "Outcome", "Measured", "RefRange", "Comment", "HeaderText", "HeaderColors" },
            new[] { "DrugFamily", "FamilyName", "link", "FamilyIdx", "Order" },
            new[] { "Consistent", "Rcount", "Medication", "Link", "DataLink", "Comment", "HeaderText", "HeaderColors" },
            new[] { "ConsistentResults", "Parent", "Amount", "Cutoff", "Interpretation", "DataLink" },
            new[] { "InConsistentResults", "Parent", "Amount", "Cutoff", "Interpretation", "DetectionWindow", "DataLink" },
            new[] { "NotConsistent", "Rcount", "Medication", "Link", "DataLink", "Comment", "HeaderText", "HeaderColors" },
            new[] { "PresentResults", "Parent", "Amount", "Cutoff", "Interpretation", "DetectionWindow", "DataLink" },
            new[] { "Present", "Rcount", "Link", "DataLink", "Drug", "HeaderText", "HeaderColors", "Comment" },
            new[] { "NotReported", "Link", "Medications", "HeaderText", "HeaderColors" },
            new[] { "HeadAcc", "Link" },
            new[] { "HeadClass", "FamilyName", "Link", "FamilyIdx", "Order" },
            new[] { "ResultCol", "order", "FamilyIdx", "rs_name", "shadeLine", "Testid", "rs_units", "rs_id", "rs_range" },
            new[] { "TestClass", "TestName", "Testid", "Link", "Order" },
            new[] { "Results", "testcode", "ResultCode", "ResultName" }
        };

        public ReportDataSet()
        {
            foreach (string[] table in s_tables)
            {
                DataTable dt = Tables.Add(table[0]);
                for (int i = 1; i < table.Length; i++)
                    dt.Columns.Add(table[i], typeof(object));
            }
        }
    }

    /// <summary>The general and drug-screen sample report.</summary>
    public class crSampleReport : ReportDataSet
    {
    }

    /// <summary>The pain management screen and confirmation report.</summary>
    public class crPMReport : ReportDataSet
    {
    }

    /// <summary>The pain management summary (consistent, inconsistent and present drugs).</summary>
    public class Millennium : ReportDataSet
    {
    }

    /// <summary>The pain management cumulative report.</summary>
    public class crPMCumulative : ReportDataSet
    {
    }

    /// <summary>The patient cumulative report.</summary>
    public class crPatientCumulative : ReportDataSet
    {
    }

    /// <summary>The cumulative report.</summary>
    public class crCumulative : ReportDataSet
    {
    }

    /// <summary>The fax cover sheet.</summary>
    public class FaxCover : ReportDataSet
    {
    }

    /// <summary>The fax validation sheet.</summary>
    public class FaxValidation : ReportDataSet
    {
    }

    /// <summary>The data of a subreport.</summary>
    public class SubReport : ReportDataSet
    {
    }

    /// <summary>A combined report of several data sets.</summary>
    public class ComboReport : ReportDataSet
    {
    }
}
