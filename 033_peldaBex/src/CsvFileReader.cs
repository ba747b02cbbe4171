using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace peldaBex
{
    /// <summary>
    /// Reads a CSV file one row at a time. Fields are split at Delimiter; a field that starts with
    /// Quote may hold delimiters, line breaks and doubled quotes. Empty lines are handled as the
    /// EmptyLineBehavior given to the constructor says.
    /// </summary>
    public class CsvFileReader : CsvFileCommon, IDisposable
    {
        private StreamReader Reader;
        private string CurrLine;
        private int CurrPos;
        private EmptyLineBehavior EmptyLineBehavior;

        public CsvFileReader(string path, EmptyLineBehavior emptyLineBehavior = EmptyLineBehavior.NoColumns)
        {
            Reader = new StreamReader(path);
            EmptyLineBehavior = emptyLineBehavior;
        }

        /// <summary>
        /// Replaces the content of columns with the fields of the next row. Returns false at the end
        /// of the file, or at an empty line when EmptyLineBehavior is EndOfFile.
        /// </summary>
        public bool ReadRow(List<string> columns)
        {
            columns.Clear();
            while (true)
            {
                CurrLine = Reader.ReadLine();
                CurrPos = 0;
                if (CurrLine == null)
                {
                    return false;
                }
                if (CurrLine.Length > 0)
                {
                    break;
                }
                switch (EmptyLineBehavior)
                {
                    case EmptyLineBehavior.NoColumns:
                        return true;
                    case EmptyLineBehavior.EmptyColumn:
                        columns.Add(string.Empty);
                        return true;
                    case EmptyLineBehavior.EndOfFile:
                        return false;
                }
            }

            while (true)
            {
                if (CurrPos < CurrLine.Length && CurrLine[CurrPos] == Quote)
                {
                    columns.Add(ReadQuotedColumn());
                }
                else
                {
                    columns.Add(ReadUnquotedColumn());
                }
                if (CurrPos >= CurrLine.Length)
                {
                    break;
                }
                // CurrPos is on the delimiter that ends the column.
                CurrPos++;
            }
            return true;
        }

        /// <summary>
        /// Reads from the opening quote to the closing one, going on to the next lines while the
        /// quote is open; text after the closing quote up to the delimiter is kept.
        /// </summary>
        private string ReadQuotedColumn()
        {
            StringBuilder column = new StringBuilder();
            CurrPos++;
            while (true)
            {
                if (CurrPos >= CurrLine.Length)
                {
                    string next = Reader.ReadLine();
                    if (next == null)
                    {
                        return column.ToString();
                    }
                    column.Append(Environment.NewLine);
                    CurrLine = next;
                    CurrPos = 0;
                    continue;
                }
                if (CurrLine[CurrPos] == Quote)
                {
                    if (CurrPos + 1 < CurrLine.Length && CurrLine[CurrPos + 1] == Quote)
                    {
                        column.Append(Quote);
                        CurrPos += 2;
                        continue;
                    }
                    CurrPos++;
                    break;
                }
                column.Append(CurrLine[CurrPos++]);
            }
            column.Append(ReadUnquotedColumn());
            return column.ToString();
        }

        private string ReadUnquotedColumn()
        {
            int start = CurrPos;
            CurrPos = CurrLine.IndexOf(Delimiter, CurrPos);
            if (CurrPos < 0)
            {
                CurrPos = CurrLine.Length;
            }
            return CurrLine.Substring(start, CurrPos - start);
        }

        public void Dispose()
        {
            Reader.Dispose();
        }
    }
}
