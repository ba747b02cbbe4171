/*
 * Stores PDF files per sample id in the samplepdf table. Read loads every row for one Sid as
 * Sample_Pdf objects marked Existing, and InsertOrUpdate writes one object back according to its
 * Status. Each method opens its own MySQLHelper, clears the command's parameters, binds values as
 * named parameters and disconnects in finally.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;

namespace peldaBex;
public class Sample_Pdf
{
    #region Persistant
    /// <summary>
    /// Read all the PDFs stored for the Sid.
    /// </summary>
    public static List<Sample_Pdf> Read(int Sid_)
    {
        string squery = string.Empty;
        var resultpdfs = new List<Sample_Pdf>();
        Sample_Pdf resultpdf;
        MySQLHelper? dbSQL = null;
        try
        {
            dbSQL = new MySQLHelper();
            squery = "SELECT * FROM samplepdf Where Sid = @SID";
            clearParameters(dbSQL);
            dbSQL.command.Parameters.AddWithValue("@Sid", Sid_);
            var dataTable = dbSQL.dtQuery(squery);
            if (dataTable.Rows.Count == 0)
                return resultpdfs;
            foreach (System.Data.DataRow dataRow in dataTable.Rows)
            {
                resultpdf = new Sample_Pdf()
                {
                    Idx = dataRow.ToInt("Idx", true),
                    Sid = dataRow.ToInt("Sid", true),
                    file = dataRow.ToDbString("file"),
                    Status = eStatus.Existing
                };
                // Only a byte[] column value is copied, so a null blob leaves Data_ null. The copy
                // goes into a new array of the same length.
                if (dataRow["Data_"] is byte[] dbData)
                {
                    var fileLen = dbData.Length;
                    resultpdf.Data_ = new byte[fileLen];
                    System.Buffer.BlockCopy(dbData, 0, resultpdf.Data_, 0, fileLen);
                }
                resultpdfs.Add(resultpdf);
            }
        }
        catch (Exception)
        {
            // Read lets database errors reach the caller, while InsertOrUpdate turns them into
            // false.
            throw;
        }
        finally
        {
            dbSQL?.Disconnect();
        }
        return resultpdfs;
    }

    /// <summary>
    /// Insert, update or delete the Recordset according to its status
    /// </summary>
    public static bool InsertOrUpdate(Sample_Pdf result_pdf_)
    {
        string squery = string.Empty;
        MySQLHelper? dbSQL = null;

        try
        {
            dbSQL = new MySQLHelper();
            clearParameters(dbSQL);
            // New inserts the row and takes the returned id as Idx, failing when it is below 1;
            // Dirty updates the row and Delete removes it, both by Idx. A successful write sets
            // Status to Existing. Any other status writes nothing and returns true.
            switch (result_pdf_.Status)
            {
                case eStatus.New:
                    squery = @"
INSERT INTO samplepdf
Set Sid = @SID,
file = @FileName,
Data_ = @DATA";
                    dbSQL.command.Parameters.AddWithValue("@SID", result_pdf_.Sid);
                    dbSQL.command.Parameters.AddWithValue("@Filename", result_pdf_.file);
                    dbSQL.command.Parameters.AddWithValue("@DATA", result_pdf_.Data_);

                    result_pdf_.Idx = dbSQL.InsertQuery(squery);
                    if (result_pdf_.Idx < 1)
                        return false;
                    result_pdf_.Status = eStatus.Existing;
                    break;
                case eStatus.Dirty:
                    squery = @"
UPDATE samplepdf
Set Sid = @SID,
file = @FileName,
Data_ = @DATA
WHERE Idx = @IDX";
                    dbSQL.command.Parameters.AddWithValue("@SID", result_pdf_.Sid);
                    dbSQL.command.Parameters.AddWithValue("@Filename", result_pdf_.file);
                    dbSQL.command.Parameters.AddWithValue("@DATA", result_pdf_.Data_);
                    dbSQL.command.Parameters.AddWithValue("@IDX", result_pdf_.Idx);
                    if (dbSQL.NonQuery(squery))
                        result_pdf_.Status = eStatus.Existing;
                    else
                        return false;
                    break;
                case eStatus.Delete:
                    squery = @"
DELETE FROM  samplepdf
WHERE Idx = @IDX";
                    dbSQL.command.Parameters.AddWithValue("@IDX", result_pdf_.Idx);
                    if (dbSQL.NonQuery(squery))
                        result_pdf_.Status = eStatus.Existing;
                    else
                        return false;
                    break;
            }
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            dbSQL?.Disconnect();
        }
        return true;
    }
    private static void clearParameters(MySQLHelper dbSQL)
    {
        // Count is read once, and index 0 is removed that many times, so the command keeps only
        // the parameters bound after this call.
        int args = dbSQL.command.Parameters.Count;
        for (int idx = 0; idx < args; idx++)
            dbSQL.command.Parameters.RemoveAt(0);
    }
    #endregion
    #region Constructor
    public string file { get; set; } = string.Empty;
    /// <summary>
    /// Stays null until the row is read or inserted.
    /// </summary>
    public int? Idx { get; set; }
    public int? Sid { get; set; }
    public byte[]? Data_ { get; set; }
    public eStatus Status { get; set; }
    #endregion
}
