// Stand-in for CrystalDecisions.CrystalReports.Engine (Crystal Reports runtime, not served; it
// has no Mono/Linux build). A plain renderer: ReportDocument loads a report file, takes a data
// set and parameter values, and exports them as a simple PDF - the report name, each parameter
// with its value, then every table of its data source and of each subreport's data source, each
// row as column names and values. The .rpt layout is not read. A report file that is plain text
// may name the report's parameter fields and subreports, one per line: "parameter <name>" or
// "subreport <name>".
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CrystalDecisions.Shared;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class CrystalReportsException : Exception
    {
        public CrystalReportsException(string message_) : base(message_)
        {
        }
    }

    public class ParameterFieldDefinition
    {
        public ParameterFieldDefinition(string name_)
        {
            ParameterFieldName = name_;
        }

        public string ParameterFieldName { get; }

        /// <summary>
        /// A copy of the values applied so far; ApplyCurrentValues makes a changed copy the field's.
        /// </summary>
        public ParameterValues CurrentValues
        {
            get
            {
                ParameterValues values = new ParameterValues();
                values.AddRange(m_values);
                return values;
            }
        }

        public void ApplyCurrentValues(ParameterValues values_)
        {
            m_values = new ParameterValues();
            m_values.AddRange(values_);
        }

        private ParameterValues m_values = new ParameterValues();
    }

    public class ParameterFieldDefinitions : List<ParameterFieldDefinition>
    {
    }

    public class DataDefinition
    {
        public ParameterFieldDefinitions ParameterFields { get; } = new ParameterFieldDefinitions();
    }

    public class Subreports : List<ReportDocument>
    {
    }

    public class ReportDocument
    {
        private DataSet m_data;

        public string Name { get; private set; } = string.Empty;
        public bool IsLoaded { get; private set; }
        public DataDefinition DataDefinition { get; private set; } = new DataDefinition();
        public Subreports Subreports { get; private set; } = new Subreports();

        public void Load(string filename_)
        {
            if (string.IsNullOrEmpty(filename_) || !File.Exists(filename_))
                throw new CrystalReportsException("Load report failed: " + filename_);
            Close();
            Name = Path.GetFileName(filename_);
            foreach (string line in ReadTemplateLines(filename_))
            {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                    continue;
                if (parts[0] == "parameter")
                    DataDefinition.ParameterFields.Add(new ParameterFieldDefinition(parts[1].Trim()));
                else if (parts[0] == "subreport")
                    Subreports.Add(new ReportDocument { Name = parts[1].Trim(), IsLoaded = true });
            }
            IsLoaded = true;
        }

        private static IEnumerable<string> ReadTemplateLines(string filename_)
        {
            byte[] bytes = File.ReadAllBytes(filename_);
            if (bytes.Any(b => b == 0))
                return new string[0];
            return System.Text.Encoding.UTF8.GetString(bytes).Split('\n');
        }

        public void SetDataSource(DataSet dataSet_)
        {
            if (!IsLoaded)
                throw new CrystalReportsException("Load report failed.");
            m_data = dataSet_;
        }

        public Stream ExportToStream(ExportFormatType formatType_)
        {
            if (!IsLoaded)
                throw new CrystalReportsException("Load report failed.");
            MemoryStream ms = new MemoryStream();
            Document doc = new Document(PageSize.Letter, 36, 36, 36, 36);
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);
            writer.CloseStream = false;
            doc.Open();
            doc.AddTitle(Name);
            Render(doc, 14);
            doc.Close();
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Sends the report to the printer: on this machine the PDF goes to the spool of the
        /// stubs/Printer stand-in, printer "default".
        /// </summary>
        public void PrintToPrinter(int nCopies_, bool collated_, int startPageN_, int endPageN_)
        {
            byte[] pdf;
            using (MemoryStream ms = (MemoryStream)ExportToStream(ExportFormatType.PortableDocFormat))
                pdf = ms.ToArray();
            for (int i = 0; i < Math.Max(1, nCopies_); i++)
            {
                if (Printer.Spooler.Write("default", Name, pdf) == null)
                    throw new CrystalReportsException("No printer available to print " + Name);
            }
        }

        public void Close()
        {
            m_data = null;
            IsLoaded = false;
            DataDefinition = new DataDefinition();
            Subreports = new Subreports();
        }

        private void Render(Document doc_, float titleSize_)
        {
            doc_.Add(new Paragraph(Name, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, titleSize_)));
            Font small = FontFactory.GetFont(FontFactory.HELVETICA, 8);
            foreach (ParameterFieldDefinition pfd in DataDefinition.ParameterFields)
            {
                string value = string.Join(", ", pfd.CurrentValues.OfType<ParameterDiscreteValue>().Select(v => Convert.ToString(v.Value)));
                doc_.Add(new Paragraph(pfd.ParameterFieldName + ": " + value, small));
            }
            if (m_data != null)
            {
                foreach (DataTable table in m_data.Tables)
                    RenderTable(doc_, table);
            }
            foreach (ReportDocument sub in Subreports)
                sub.Render(doc_, 11);
        }

        /// <summary>
        /// The table's name and row count, then each row as a two-column table of column name and
        /// value.
        /// </summary>
        private static void RenderTable(Document doc_, DataTable table_)
        {
            Font small = FontFactory.GetFont(FontFactory.HELVETICA, 7);
            doc_.Add(new Paragraph(table_.TableName + " (" + table_.Rows.Count + " rows)", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 9)));
            foreach (DataRow row in table_.Rows)
            {
                PdfPTable pt = new PdfPTable(new float[] { 1, 3 }) { WidthPercentage = 100, SpacingBefore = 4 };
                foreach (DataColumn col in table_.Columns)
                {
                    if (row.IsNull(col) || row[col] is byte[])
                        continue;
                    pt.AddCell(new Phrase(col.ColumnName, small));
                    pt.AddCell(new Phrase(Convert.ToString(row[col]), small));
                }
                if (pt.Rows.Count > 0)
                    doc_.Add(pt);
            }
        }
    }
}
