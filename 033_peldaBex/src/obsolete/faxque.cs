/*
 * Stores and loads fax queue records in MySQL, with each instance serving both as one row and as
 * the entry point for the data-access calls. Every method opens its own MySqlClientProxy in a
 * using block, builds SQL text with bound parameters and runs it. Reads turn each DataRow into a
 * new instance through setClass. Inserts and updates get their SET clause and all parameters from
 * setupQueQuery. The fax_data blob is copied into results only when fIncBlob is true.
 */
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;
using xLab.Common;

namespace peldaBex.Obsolete;

public class faxque
{
	public byte[] fax_data;

	private xLogger logger = xLogger.Instance;

	public int idx
	{
		get;
		set;
	}

	public string fax_status
	{
		get;
		set;
	}

	public kvPriority fax_priority
	{
		get;
		set;
	}

	public DateTime fax_dt
	{
		get;
		set;
	}

	public string fax_phone
	{
		get;
		set;
	}

	public int fax_sid
	{
		get;
		set;
	}

	public string fax_destdevice
	{
		get;
		set;
	}

	public string fax_message
	{
		get;
		set;
	}

	public string fax_messageUid
	{
		get;
		set;
	}

	/// <summary>
	/// These overloads pass DateTime.MinValue for both dates and null limits, which means no date
	/// filter and no LIMIT clause.
	/// </summary>
	public List<faxque> ReadAll(bool fIncBlob = false)
	{
		return ReadAll(null, DateTime.MinValue, DateTime.MinValue, null, fIncBlob);
	}

	public List<faxque> ReadAll(string status, bool fIncBlob = false)
	{
		return ReadAll(status, DateTime.MinValue, DateTime.MinValue, null, fIncBlob);
	}

	public List<faxque> ReadAll(string status, DSQueueLimit limits, bool fIncBlob = false)
	{
		return ReadAll(status, DateTime.MinValue, DateTime.MinValue, limits, fIncBlob);
	}

	public List<faxque> ReadAll(string status, DateTime start, DateTime end, bool fIncBlob = false)
	{
		return ReadAll(status, start, end, null, fIncBlob);
	}

	/// <summary>
	/// Status and a start date together filter on both; status alone ignores the dates; with no
	/// status the date range applies only when start is set, so an unset start of
	/// DateTime.MinValue returns every row.
	/// </summary>
	public List<faxque> ReadAll(string status, DateTime start, DateTime end, DSQueueLimit limits = null, bool fIncBlob = false)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		List<faxque> list = new List<faxque>();
		// The explicit column list keeps the blob out of the result set unless fIncBlob asks for
		// it, matching what setClass expects to read.
		string text = "Select idx, fax_status,fax_priority, fax_dt,fax_phone,fax_sid,fax_destdevice,fax_message,fax_messageUid";
		if (fIncBlob)
		{
			text += ",fax_data";
		}
		text += " From faxque";
		if (!string.IsNullOrEmpty(status) && start != DateTime.MinValue)
		{
			text = text + " Where fax_status = " + mySqlClientProxy.SetAndAdd("@Status", status, mySqlClientProxy) + " \r\nAND fax_dt >= " + mySqlClientProxy.SetAndAdd("@StartDate", start, mySqlClientProxy) + " \r\nAnd fax_dt <= " + mySqlClientProxy.SetAndAdd("@EndDate", end, mySqlClientProxy);
		}
		else if (!string.IsNullOrEmpty(status))
		{
			text = text + " Where fax_status = " + mySqlClientProxy.SetAndAdd("@Status", status, mySqlClientProxy);
		}
		else if (start != DateTime.MinValue)
		{
			// The end date is never defaulted, so a set start with end left at DateTime.MinValue
			// matches no rows.
			text = text + " Where \r\nfax_dt >= " + mySqlClientProxy.SetAndAdd("@StartDate", start, mySqlClientProxy) + " \r\nAnd fax_dt <= " + mySqlClientProxy.SetAndAdd("@EndDate", end, mySqlClientProxy);
		}
		text += " Order By fax_dt ASC";
		if (limits != null)
		{
			// Paging comes after the ascending date sort; for example, offset 20 and limit 10 give
			// "LIMIT 20,10", which skips 20 rows and returns the next 10.
			text = $"{text} \r\nLIMIT {limits.offset},{limits.limit};";
		}
		foreach (DataRow row in mySqlClientProxy.DtQuery(text).Rows)
		{
			list.Add(setClass(row, fIncBlob));
		}
		return list;
	}

	public faxque Read(int idx_, bool fIncBlob = false)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		// Select * always brings back fax_data, but setClass copies it only when fIncBlob is true.
		string text = "Select * from faxque Where idx = @IDX";
		mySqlClientProxy.AddWithValue("@IDX", idx_);
		DataTable dataTable = mySqlClientProxy.DtQuery(text);
		if (dataTable.Rows.Count < 1)
		{
			return null;
		}
		return setClass(dataTable.Rows[0], fIncBlob);
	}

	public faxque Read(string phone_, string messageUid, bool fIncBlob = false)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		// If several rows share this phone and message uid, only the first one returned is used.
		string text = "Select * from faxque Where fax_phone = @Phone And fax_messageUid = @MessageUid";
		mySqlClientProxy.AddWithValue("@Phone", phone_);
		mySqlClientProxy.AddWithValue("@MessageUid", messageUid);
		DataTable dataTable = mySqlClientProxy.DtQuery(text);
		if (dataTable.Rows.Count < 1)
		{
			return null;
		}
		return setClass(dataTable.Rows[0], fIncBlob);
	}

	public List<faxque> Read(DSQueueLimit limits, string[] status)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		List<faxque> list = new List<faxque>();
		string text = string.Empty;
		if (status.Length != 0)
		{
			string text2 = string.Empty;
			string[] array = status;
			int num = 0;
			foreach (string text3 in array)
			{
				string text4 = mySqlClientProxy.SetAndAdd("@Status" + num++, text3, mySqlClientProxy);
				// The first placeholder goes in without a leading comma, so {"a","b"} yields
				// "IN(p0,p1)".
				if (string.IsNullOrEmpty(text2))
				{
					text2 = text4;
				}
				else
				{
					text2 = text2 + "," + text4;
				}
			}
			text = "Where fax_status IN(" + text2 + ") ";
		}
		DataTable dataTable = mySqlClientProxy.DtQuery("SELECT * FROM faxque " + text + " " + $"ORDER BY fax_dt DESC LIMIT {limits.offset},{limits.limit} ");
		foreach (DataRow row in dataTable.Rows)
		{
			list.Add(setClass(row, fIncBlob: true));
		}
		return list;
	}

	public void InsertArchive(faxque que_)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		// Compresses the caller's object in place, so after this call its fax_data holds
		// compressed bytes and its idx holds the archive insert's return value.
		que_.fax_data = Compression.Compress(que_.fax_data);
		que_.idx = mySqlClientProxy.Insert(setupQueQuery(que_, mySqlClientProxy, "Insert Into archive_faxque "));
	}

	public void Write(faxque que_)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		que_.idx = mySqlClientProxy.Insert(setupQueQuery(que_, mySqlClientProxy, "Insert Into faxque "));
	}

	public void Update(faxque que_)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		// newflag false appends the idx condition so that only this record's row is updated.
		mySqlClientProxy.Update(setupQueQuery(que_, mySqlClientProxy, "Update faxque ", newflag: false));
	}

	public void Delete(faxque que_)
	{
		using MySqlClientProxy mySqlClientProxy = new MySqlClientProxy();
		mySqlClientProxy.Delete($"Delete From faxque Where idx = {que_.idx}");
	}

	private faxque setClass(DataRow row, bool fIncBlob = false)
	{
		// Each direct cast throws if the column holds DBNull or a different type; the priority is
		// read as int, then narrowed to byte before becoming kvPriority.
		faxque faxque = new faxque
		{
			idx = (int)row["idx"],
			fax_status = (string)row["fax_status"],
			fax_priority = (kvPriority)(byte)(int)row["fax_priority"],
			fax_dt = (DateTime)row["fax_dt"],
			fax_phone = (string)row["fax_phone"],
			fax_sid = (int)row["fax_sid"],
			fax_destdevice = (string)row["fax_destdevice"],
			fax_message = (string)row["fax_message"],
			fax_messageUid = (string)row["fax_messageUid"]
		};
		if (fIncBlob)
		{
			// Copies into a fresh array so the returned object does not share the DataRow's byte
			// array.
			int num = ((byte[])row["fax_data"]).Length;
			faxque.fax_data = new byte[num];
			Buffer.BlockCopy((byte[])row["fax_data"], 0, faxque.fax_data, 0, num);
		}
		return faxque;
	}

	private string setupQueQuery(faxque que_, MySqlClientProxy dbSQL, string sQuery, bool newflag = true)
	{
		// MySQL accepts the same "set col = value" form after both INSERT INTO and UPDATE, so one
		// builder serves Write, InsertArchive and Update.
		string text = sQuery + " set fax_status = @Status,fax_priority = @Priority,fax_dt = @DT,fax_phone = @Phone,fax_sid = @Sid,fax_destdevice = @DestDev,fax_message = @Message,fax_messageUid = @MessageUid,fax_data = @Data";
		if (!newflag)
		{
			text += " Where idx = @IDX";
		}
		dbSQL.AddWithValue("@Status", que_.fax_status);
		dbSQL.AddWithValue("@Priority", que_.fax_priority);
		dbSQL.AddWithValue("@DT", que_.fax_dt);
		dbSQL.AddWithValue("@Phone", que_.fax_phone);
		dbSQL.AddWithValue("@Sid", que_.fax_sid);
		dbSQL.AddWithValue("@DestDev", que_.fax_destdevice);
		dbSQL.AddWithValue("@Message", que_.fax_message);
		dbSQL.AddWithValue("@MessageUid", que_.fax_messageUid);
		dbSQL.AddWithValue("@Data", que_.fax_data);
		// @IDX is bound even for inserts, where the text never references it.
		dbSQL.AddWithValue("@IDX", que_.idx);
		return text;
	}
}
