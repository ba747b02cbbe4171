/*
 * Maps rows of a per-client MySQL database onto plain data classes and writes some of them back.
 * Each read method opens its own MySQLHelper for the named client, runs a SELECT, builds new
 * instances through a private SetClass, and disconnects in a finally block. Writes use two helpers
 * on the same MySQLHelper: SetQuery appends a SET clause to a verb prefix, plus a WHERE on the key
 * unless it is building an insert, and SetParameters clears and binds every @name that clause
 * uses. Exceptions raised in the try blocks are caught, so a failure shows up only as null, a
 * partial or empty collection, a skipped write, or a false from ClientInfo.InsertOrUpdate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
  /// <summary>
  /// One row of the sample table. Read builds and returns new instances rather than filling the
  /// instance it is called on, and Update writes the WebSample passed in rather than this one.
  /// </summary>
  public class WebSample
  {
    public byte[] report = null;

    public int sid { get; set; }
    public string sample_id { get; set; }
    public int visit_id { get; set; }
    public int patient_id { get; set; }
    public string placer { get; set; }
    public string filler { get; set; }
    public bool fasting { get; set; }
    public string status { get; set; }
    public DateTime dtcollected { get; set; }
    public int collectedby { get; set; }
    public DateTime dtordered { get; set; }
    public int orderedby { get; set; }
    public DateTime dtsent { get; set; }
    public int ordering_provider { get; set; }

    /// <summary>
    /// Finds a sample by numeric sid and maps the first returned row. It returns null when no row
    /// matches or when any step throws, including a failed cast in SetClass.
    /// </summary>
    public WebSample Read(string client, int sid_)
    {
      MySQLHelper dbSQL = null;
      WebSample webSample_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        // sid_ is an int, so the formatted SQL text holds only digits and possibly a minus sign.
        DataTable dt_ = dbSQL.dtQuery(string.Format("Select * from sample Where sid = {0}", sid_));
        if (dt_.Rows.Count > 0)
        {
          webSample_ = SetClass(dt_.Rows[0]);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
          dbSQL.Disconnect();
      }

      return webSample_;
    }
    /// <summary>
    /// Finds a sample by placer. The value is escaped and wrapped in quotes, and a null placer is
    /// searched as the empty string. Because SetClass replaces a blank placer with sample_id, the
    /// returned object's placer can differ from the value searched for.
    /// </summary>
    public WebSample Read(string client, string placer_)
    {
      MySQLHelper dbSQL = null;
      WebSample webSample_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery("Select * from sample Where placer = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(placer_ ?? "") + "'");
        if (dt_.Rows.Count > 0)
        {
          webSample_ = SetClass(dt_.Rows[0]);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
          dbSQL.Disconnect();
      }

      return webSample_;
    }
    /// <summary>
    /// Writes every mapped column of sample_ except sid and sample_id, targeting the row whose sid
    /// equals sample_.sid. Nothing is returned, so the caller cannot tell a swallowed failure or a
    /// zero-row update from success.
    /// </summary>
    public void Update(string client,WebSample sample_)
    {
      MySQLHelper dbSQL = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        // The order matters: the text is built first, then SetParameters binds on dbSQL's command,
        // and only then does NonQuery run. The bound names must match the placeholders SetQuery
        // emitted.
        string sQuery = SetQuery("Update sample ");
        SetParameters(sample_, dbSQL);
        dbSQL.NonQuery(sQuery);
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
          dbSQL.Disconnect();
      }

      return;
    }

    private string SetQuery(string query,bool fNew = false)
    {
      query += " Set visit_id=@WebVisitId,patient_id=@WebPatientID,placer=@Placer,filler=@Filler,";
      query += " fasting=@Fasting,status=@Status,dtcollected=@DtCollected,collectedby=@CollectedBy,";
      query += " dtordered=@DtOrdered,orderedby=@OrderedBy,dtsent=@DtSent,ordering_provider=@OrderingProvider,";
      query += "report=@Report";
      if (!fNew)
        query += " Where sid=@Sid";
      return query;
    }

    private void SetParameters(WebSample sample_, MySQLHelper dbSQL)
    {
      MySQLHelper.clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@WebVisitId", sample_.visit_id);
      dbSQL.command.Parameters.AddWithValue("@WebPatientID", sample_.patient_id);
      dbSQL.command.Parameters.AddWithValue("@Placer", sample_.placer);
      dbSQL.command.Parameters.AddWithValue("@Filler", sample_.filler);
      dbSQL.command.Parameters.AddWithValue("@Fasting", sample_.fasting);
      dbSQL.command.Parameters.AddWithValue("@Status", sample_.status);
      dbSQL.command.Parameters.AddWithValue("@DtCollected", sample_.dtcollected);
      dbSQL.command.Parameters.AddWithValue("@CollectedBy", sample_.collectedby);
      dbSQL.command.Parameters.AddWithValue("@DtOrdered", sample_.dtordered);
      dbSQL.command.Parameters.AddWithValue("@OrderedBy", sample_.orderedby);
      dbSQL.command.Parameters.AddWithValue("@DtSent", sample_.dtsent);
      dbSQL.command.Parameters.AddWithValue("@OrderingProvider", sample_.ordering_provider);
      dbSQL.command.Parameters.AddWithValue("@Report", sample_.report);
      dbSQL.command.Parameters.AddWithValue("@Sid", sample_.sid);
    }


    /// <summary>
    /// Required integer columns are read with ToInt(...).Value, and Nullable.Value throws when
    /// ToInt yields null. fasting, dtcollected and dtordered are cast directly, so DBNull there
    /// throws InvalidCastException. Either exception ends up in Read's catch, and Read returns
    /// null.
    /// </summary>
    private WebSample SetClass(DataRow row_)
    {
      WebSample sample_ = new WebSample();
      sample_.sid = row_.ToInt("sid", true).Value;
      sample_.sample_id = row_.ToDbString("sample_id");
      sample_.visit_id = row_.ToInt("visit_id", true).Value;
      sample_.patient_id = row_.ToInt("patient_id", true).Value;
      sample_.placer = row_.ToDbString("placer");
      sample_.filler = row_.ToDbString("filler");
      sample_.fasting = (bool)row_["fasting"];
      sample_.status = row_.ToDbString("status");
      sample_.dtcollected = (DateTime)row_["dtcollected"];
      sample_.collectedby = row_.ToInt("collectedby", true).Value;
      sample_.dtordered = (DateTime)row_["dtordered"];
      // A null orderedby becomes -1. For example, NULL in the row yields orderedby = -1, while 12
      // yields 12.
      sample_.orderedby = (row_.ToInt("orderedby", true) != null)? row_.ToInt("orderedby", true).Value : -1;
      sample_.dtsent = row_.ToDbDateTime("dtsent");
      // This branch tests DBNull on the raw column rather than ToInt's result; a NULL
      // ordering_provider also gives -1.
      sample_.ordering_provider = (row_["ordering_provider"] != DBNull.Value) ?
                                   row_.ToInt("ordering_provider", true).Value : -1;
      sample_.report = row_.ToByte("report");
      WebSample webSample_ = sample_;
      // Null, empty or whitespace placer falls back to sample_id. For example, placer "" and
      // sample_id "S100" give placer "S100", and a later Update then writes "S100" into the placer
      // column.
      if (string.IsNullOrWhiteSpace(webSample_.placer))
        webSample_.placer = webSample_.sample_id;
      return webSample_;
    }

  }

  /// <summary>
  /// One row of order_icd, linking an order id to an icd value by integer keys.
  /// </summary>
  public class OrderIcd
  {

    public int order_icd_idx { get; set; }
    public int order_icd_oid { get; set; }
    public int order_icd_icd { get; set; }

    /// <summary>
    /// Returns every order_icd row for the order. The list is empty when none match, and if a
    /// mapping throws partway it holds only the rows added before the failure.
    /// </summary>
    public List<OrderIcd> Read(string client, int oid_)
    {
      MySQLHelper dbSQL = null;
      List<OrderIcd> icdList_ = new List<OrderIcd>();
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery(string.Format("Select * from order_icd Where order_icd_oid = {0}", oid_));
        foreach (DataRow row_ in dt_.Rows)
        {
          icdList_.Add(SetClass(row_));
        }
      }
      catch (Exception )
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return icdList_;
    }

    /// <summary>
    /// All three columns go through ToInt(...).Value, so a NULL in any of them throws and ends the
    /// loop in Read.
    /// </summary>
    private OrderIcd SetClass(DataRow row_)
    {
      OrderIcd icd_ = new OrderIcd
      {
        order_icd_icd = row_.ToInt("order_icd_icd", true).Value,
        order_icd_idx = row_.ToInt("order_icd_idx", true).Value,
        order_icd_oid = row_.ToInt("order_icd_oid", true).Value
      };

      return icd_;
    }
  }

  /// <summary>
  /// One row of sample_meds, holding integer keys for a sample, a med and an hours value.
  /// </summary>
  public class WebSampleMeds
  {
    public int smed_idx { get; set; }
    public int smed_sample_id { get; set; }
    public int smed_med { get; set; }
    public int smed_hrs { get; set; }
    
    /// <summary>
    /// Collects every sample_meds row whose smed_sample_id equals sid_. Rows are mapped inline
    /// rather than through a SetClass, and a throw partway returns the rows mapped so far.
    /// </summary>
    public List<WebSampleMeds> Read(string client, int sid_)
    {
      MySQLHelper dbSQL = null;
      List<WebSampleMeds> wd_ = new List<WebSampleMeds>();
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery(string.Format("Select * from sample_meds Where smed_sample_id = {0}", sid_));
        foreach (DataRow row_ in dt_.Rows)
        {
          WebSampleMeds wmeds_ = new WebSampleMeds
          {
            smed_idx = row_.ToInt("smed_idx", true).Value,
            smed_sample_id = row_.ToInt("smed_sample_id", true).Value,
            smed_med = row_.ToInt("smed_med", true).Value,
            smed_hrs = row_.ToInt("smed_hrs", true).Value
          }; 
          wd_.Add(wmeds_);
        }
      }
      catch (Exception )
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return wd_;
    }
  }

  /// <summary>
  /// One order row. Its mapping and write helpers follow the same SetClass, SetQuery and
  /// SetParameters pattern as the other classes.
  /// </summary>
  public class WebOrders
  {
    public int order_id { get; set; }
    public int sample_sid { get; set; }
    public int test { get; set; }
    public DateTime requested_timestamp { get; set; }
    public int requestor_identifier { get; set; }
    public DateTime collected_timestamp { get; set; }
    public int collector_identifier { get; set; }
    public DateTime received_timestamp { get; set; }
    public DateTime reported_timestamp { get; set; }
    public string specimen_source { get; set; }
    public int ordering_provider { get; set; }
    public string status { get; set; }
    public bool fasting { get; set; }

    /// <summary>
    /// order_id is read with ToInt(name, true) and the other integers with the one-argument ToInt;
    /// all use .Value, so a null result throws. Timestamps go through DbToDateTime, and fasting is
    /// cast directly, which throws on DBNull.
    /// </summary>
    private WebOrders SetClass(DataRow row_)
    {
      WebOrders web_ = new WebOrders
      {
        order_id = row_.ToInt("order_id", true).Value,
        sample_sid = row_.ToInt("sample_sid").Value,
        test = row_.ToInt("test").Value,
        received_timestamp = row_.DbToDateTime("received_timestamp"),
        requested_timestamp = row_.DbToDateTime("requested_timestamp"),
        collected_timestamp = row_.DbToDateTime("collected_timestamp"),
        reported_timestamp = row_.DbToDateTime("reported_timestamp"),
        requestor_identifier = row_.ToInt("requestor_identifier").Value,
        collector_identifier = row_.ToInt("collector_identifier").Value,
        specimen_source = row_.ToDbString("specimen_source"),
        ordering_provider = row_.ToInt("ordering_provider").Value,
        status = row_.ToDbString("status"),
        fasting = (bool)row_["fasting"]
      };

      return web_;
    }

    private string SetQuery(string query,bool fNew = false)
    {
      query += " Set test=@Test,";
      query += " requested_timestamp=@DtResuested,requestor_identifier=@RequestedBy,";
      query += " collected_timestamp=@DtCollected, collector_identifier =@CollectedBy,";
      query += " received_timestamp=@DtReceived,reported_timestamp=@DtReported,";
      query += " specimen_source=@Source,ordering_provider=@Provider,status=@Status,fasting=@Fasting";
      if (!fNew)
        query += " Where sid=@Sid";
      return query;
    }

    private void SetParameters(WebOrders order_, MySQLHelper dbSQL)
    {
      MySQLHelper.clearParameters(dbSQL);

      dbSQL.command.Parameters.AddWithValue("@Test", order_.test);
      dbSQL.command.Parameters.AddWithValue("@DtResuested", order_.requested_timestamp);
      dbSQL.command.Parameters.AddWithValue("@RequestedBy", order_.requestor_identifier);
      dbSQL.command.Parameters.AddWithValue("@DtCollected", order_.collected_timestamp);
      dbSQL.command.Parameters.AddWithValue("@CollectedBy", order_.collector_identifier);
      dbSQL.command.Parameters.AddWithValue("@DtReceived", order_.received_timestamp);
      dbSQL.command.Parameters.AddWithValue("@DtReported", order_.reported_timestamp);
      dbSQL.command.Parameters.AddWithValue("@Source", order_.specimen_source);
      dbSQL.command.Parameters.AddWithValue("@Provider", order_.ordering_provider);
      dbSQL.command.Parameters.AddWithValue("@Status", order_.status);
      dbSQL.command.Parameters.AddWithValue("@Fasting", order_.fasting);
      dbSQL.command.Parameters.AddWithValue("@Sid", order_.sample_sid);
    }
  }

  /// <summary>
  /// Plain data holder with no database code. The nullable ids can be left unset.
  /// </summary>
  public class OrderQue
  {
    public int? idx { get; set; }
    public int? sampleId { get; set; }
    public int? client { get; set; }
    public DateTime queddate { get; set; }
    public string status { get; set; }
    public string description { get; set; }
    public KeyLinks link { get; set; }
  }

  /// <summary>
  /// One row of the systests table, keyed by ts_id and also looked up and upserted by ts_code.
  /// </summary>
  public class SysTests
  {

    public int ts_id { get; set; }
    public int ts_order { get; set; }
    public string ts_name { get; set; }
    public string ts_code { get; set; }
    public string ts_container { get; set; }
    public string ts_instructions { get; set; }

    /// <summary>
    /// Loads the test whose ts_id equals testid_. The foreach overwrites sT_, so the last returned
    /// row wins, and null means no match or a failure.
    /// </summary>
    public SysTests Read(string client, int testid_)
    {
      MySQLHelper dbSQL = null;
      SysTests sT_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery(string.Format("Select * from systests where ts_id={0} ", testid_));
        foreach (DataRow row_ in dt_.Rows)
        {
          sT_ = SetClass(row_);
        }
      }
      catch (Exception e_)
      {
      }
      finally
      {
        if (dbSQL != null)
          dbSQL.Disconnect();
      }

      return sT_;
    }
    /// <summary>
    /// Same as the id lookup, but the escaped ts_code is matched as quoted text, and null is
    /// searched as the empty string.
    /// </summary>
    public SysTests Read(string client,string tcode_)
    {
      MySQLHelper dbSQL = null;
      SysTests sT_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery("Select * from systests where ts_code='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(tcode_ ?? "") + "' ");
        foreach (DataRow row_ in dt_.Rows)
        {
          sT_ = SetClass(row_);
        }
      }
      catch (Exception e_)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return sT_;
    }
    /// <summary>
    /// Loads the whole systests table. The list is empty on failure and partial if mapping throws
    /// partway.
    /// </summary>
    public List<SysTests> read(string client)
    {
      MySQLHelper dbSQL = null;
      List<SysTests> sTs_ = new List<SysTests>();
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery("Select * from systests ");
        foreach (DataRow row_ in dt_.Rows)
        {
          sTs_.Add(SetClass(row_));
        }
      }
      catch (Exception e_)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return sTs_;
    }

    /// <summary>
    /// Upserts by ts_code. A getScalarInt result of -1 is taken to mean no row has this code, so
    /// the test is inserted and the id from InsertQuery is stored in ts_.ts_id. Otherwise the found
    /// id is copied into ts_ and that row is updated. Example: code "CBC" found with id 7 sets
    /// ts_.ts_id = 7 and runs UPDATE ... WHERE ts_id=7.
    /// </summary>
    public void InsertOrUpdate(string client, SysTests ts_)
    {
      MySQLHelper dbSQL = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        int tid_ = dbSQL.getScalarInt("Select ts_id From systests Where ts_code='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(ts_.ts_code ?? "") + "'");
        if (tid_ == -1)
        { 
          // Insert form without a WHERE. SetParameters still binds @IDX, but this text does not
          // reference it.
          string strSQL = SetQuery("Insert Into systests ", true);
          SetParameters(ts_, dbSQL);
          ts_.ts_id = dbSQL.InsertQuery(strSQL);
        }
        else
        {
          // This assignment must come before SetParameters, because @IDX is read from ts_.ts_id
          // and decides which row the update touches.
          ts_.ts_id = tid_;
          string strSQL = SetQuery("Update systests ");
          SetParameters(ts_, dbSQL);
          dbSQL.NonQuery(strSQL);
        }
      }
      catch (Exception e_)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return;
    }
      
    /// <summary>
    /// ts_id and ts_order must be non-null, or .Value throws. The text columns go through
    /// ToDbString.
    /// </summary>
    private SysTests SetClass(DataRow row_)
    {
      SysTests ts_ = new SysTests
      {
        ts_id = row_.ToInt("ts_id", true).Value,
        ts_order = row_.ToInt("ts_order", true).Value,
        ts_name = row_.ToDbString("ts_name"),
        ts_code = row_.ToDbString("ts_code"),
        ts_container = row_.ToDbString("ts_container"),
        ts_instructions = row_.ToDbString("ts_instructions")
      };

      return ts_;
    }

    private string SetQuery(string query,bool fNew = false)
    {
      query += " set ts_order=@Order,ts_name=@Name,ts_code=@Code,";
      query += " ts_container=@Cont,ts_instructions=@Instruct";
      if (!fNew)
        query += " Where ts_id=@IDX";
      return query;
    }

    /// <summary>
    /// Clears the command first so parameters left by an earlier call on the same helper cannot
    /// collide with these names.
    /// </summary>
    private void SetParameters(SysTests ts_, MySQLHelper dbSQL)
    {
      MySQLHelper.clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Order", ts_.ts_order);
      dbSQL.command.Parameters.AddWithValue("@Name", ts_.ts_name);
      dbSQL.command.Parameters.AddWithValue("@Code", ts_.ts_code);
      dbSQL.command.Parameters.AddWithValue("@Cont", ts_.ts_container);
      dbSQL.command.Parameters.AddWithValue("@Instruct", ts_.ts_instructions);
      dbSQL.command.Parameters.AddWithValue("@IDX", ts_.ts_id);
    }
  }

  /// <summary>
  /// One row of billingtype: an id, a code and a description.
  /// </summary>
  public class WebBillingType
  {

    public int idx { get; set; }
    public string code { get; set; }
    public string desc { get; set; }

    /// <summary>
    /// Finds a billing type by escaped code. The last matching row wins, and null means no match or
    /// a failure.
    /// </summary>
    public WebBillingType Read(string client,string code_)
    {
      MySQLHelper dbSQL = null;
      WebBillingType bt_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery("Select * from billingtype Where `code` = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(code_ ?? "") + "'");
        foreach (DataRow row_ in dt_.Rows)
        {
          bt_ = SetClass(row_);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return bt_;
    }
    /// <summary>
    /// Finds a billing type by numeric idx, formatted directly into the SQL.
    /// </summary>
    public WebBillingType Read(string client, int idx_)
    {
      MySQLHelper dbSQL = null;
      WebBillingType bt_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery(string.Format("Select * from billingtype Where idx = {0}", idx_));
        foreach (DataRow row_ in dt_.Rows)
        {
          bt_ = SetClass(row_);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return bt_;
    }

    /// <summary>
    /// Upserts by code, following the same steps as SysTests.InsertOrUpdate. A -1 lookup inserts
    /// and stores the new idx, and any other id is copied into bt_.idx before SetParameters so the
    /// update targets that row.
    /// </summary>
    public void InsertOrUpdate(string client, WebBillingType bt_)
    {
      MySQLHelper dbSQL = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        int bid_ = dbSQL.getScalarInt("Select idx From billingtype Where `code`='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(bt_.code ?? "") + "'");
        if (bid_ == -1)
        {
          string strSQL = SetQuery("Insert Into billingtype ", true);
          SetParameters(bt_, dbSQL);
          bt_.idx = dbSQL.InsertQuery(strSQL);
        }
        else
        {
          bt_.idx = bid_;
          string strSQL = SetQuery("Update billingtype ");
          SetParameters(bt_, dbSQL);
          dbSQL.NonQuery(strSQL);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return;
    }

    /// <summary>
    /// idx must be non-null, or .Value throws. code and desc are read as strings.
    /// </summary>
    private WebBillingType SetClass(DataRow row_)
    {
      WebBillingType bt_ = new WebBillingType()
      {
        idx = row_.ToInt("idx", true).Value,
        code = row_.ToDbString("code"),
        desc = row_.ToDbString("desc")
      };

      return bt_;
    }

    private string SetQuery(string query, bool fNew = false)
    {
      // The backticks quote code and desc as identifiers; desc is a reserved word in MySQL and
      // would otherwise break the statement.
      query += " Set `code`=@Code,`desc`=@Desc";
      if (!fNew)
        query += " Where idx=@IDX";
      return query;
    }

    private void SetParameters(WebBillingType bt_, MySQLHelper dbSQL)
    {
      MySQLHelper.clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Code", bt_.code);
      dbSQL.command.Parameters.AddWithValue("@Desc", bt_.desc);
      dbSQL.command.Parameters.AddWithValue("@IDX", bt_.idx);
    }
  }

  /// <summary>
  /// Client details held in the clientinfo table of the client's own database. status decides what
  /// InsertOrUpdate does.
  /// </summary>
  public class ClientInfo
  {

    public int idx { get; set; }
    public string clientid { get; set; }
    public string clientname { get; set; }
    public string clientaddr1 { get; set; }
    public string clientaddr2 { get; set; }
    public string clientcity { get; set; }
    public string clientstate { get; set; }
    public string clientzip { get; set; }
    public string clientphone { get; set; }
    public string clientfax { get; set; }
    public string clientemail { get; set; }
    public eStatus status { get; set; }

    /// <summary>
    /// The query has no WHERE, so the first row returned is taken as the client's record. The
    /// result is null if the table is empty or the read fails.
    /// </summary>
    public ClientInfo Read(string client)
    {
      MySQLHelper dbSQL = null;
      ClientInfo info_ = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery("Select * from ClientInfo ");
        if (dt_.Rows.Count > 0)
        {
          info_ = SetClass(dt_.Rows[0]);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return info_;
    }

    /// <summary>
    /// status is not set here, so a freshly read ClientInfo keeps eStatus's default value.
    /// </summary>
    private ClientInfo SetClass(DataRow row_)
    {
      ClientInfo info_ = new ClientInfo()
      {
        idx = row_.ToInt("idx", true).Value,
        clientid = row_.ToDbString("clientid"),
        clientname = row_.ToDbString("clientname"),
        clientaddr1 = row_.ToDbString("clientaddr1"),
        clientaddr2 = row_.ToDbString("clientaddr2"),
        clientcity = row_.ToDbString("clientcity"),
        clientstate = row_.ToDbString("clientstate"),
        clientemail = row_.ToDbString("clientemail"),
        clientfax = row_.ToDbString("clientfax"),
        clientphone = row_.ToDbString("clientphone"),
        clientzip = row_.ToDbString("clientzip")
      };

            return info_;
    }


    /// <summary>
    /// The database is chosen from info_.clientid. New inserts the record and Dirty updates it by
    /// idx; any other status runs no statement and still returns true. A successful write sets
    /// status to Existing, so calling again does nothing. Returns from inside the try still pass
    /// through finally, which disconnects.
    /// </summary>
    public bool InsertOrUpdate(ClientInfo info_)
    { 
      MySQLHelper dbSQL = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(info_.clientid));
        switch (info_.status)
        {
            case eStatus.New:
                info_.idx = dbSQL.InsertQuery(SetQuery(info_, dbSQL, "Insert Into clientinfo ", true));
                // A negative id from InsertQuery is treated as a failed insert, and status stays
                // New.
                if (info_.idx < 0)
                    return false;
                else
                    info_.status = eStatus.Existing;
            break;

            case eStatus.Dirty:
                // NonQuery's bool result decides success. On false, status stays Dirty so the
                // write can be retried.
                bool bRet = dbSQL.NonQuery(SetQuery(info_, dbSQL, "update clientinfo ", false));
                if (!bRet)
                    return false;
                else
                    info_.status = eStatus.Existing;
            break;
        }
      }
      catch (Exception)
      {
        return false;
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return true;
    }

    /// <summary>
    /// Unlike the other classes, this one both builds the text and binds the parameters. It must be
    /// given the same dbSQL that then executes. The argument is evaluated before InsertQuery or
    /// NonQuery runs, so the binding happens first.
    /// </summary>
    private string SetQuery(ClientInfo info_, MySQLHelper dbSQL, string sQuery,
                               bool fNew)
    {
      sQuery += " Set clientid=@ClientId, clientname=@Name,";
      sQuery += " clientaddr1=@Addr1,clientaddr2=@Addr2,clientcity=@City,";
      sQuery += " clientstate=@State,clientzip=@Zip,clientphone=@Phone,";
      sQuery += " clientfax=@Fax,clientemail=@Email";
      if (!fNew)
        sQuery += " Where idx=@IDX";
      MySQLHelper.clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@ClientId", info_.clientid);
      dbSQL.command.Parameters.AddWithValue("@Name", info_.clientname);
      dbSQL.command.Parameters.AddWithValue("@Addr1", info_.clientaddr1);
      dbSQL.command.Parameters.AddWithValue("@Addr2", info_.clientaddr2);
      dbSQL.command.Parameters.AddWithValue("@City", info_.clientcity);
      dbSQL.command.Parameters.AddWithValue("@State", info_.clientstate);
      dbSQL.command.Parameters.AddWithValue("@Zip", info_.clientzip);
      dbSQL.command.Parameters.AddWithValue("@Phone", info_.clientphone);
      dbSQL.command.Parameters.AddWithValue("@Fax", info_.clientfax);
      dbSQL.command.Parameters.AddWithValue("@Email", info_.clientemail);
      dbSQL.command.Parameters.AddWithValue("@IDX", info_.idx);
      return sQuery;
    }
  }

  /// <summary>
  /// One row of the devices table. The uids are stored both as text and as parsed Guid values.
  /// </summary>
  public class Devices
  {
    public int device_id { get; set; }
    public string device_uid { get; set; }
    public string device_parent_uid { get; set; }
    public string device_name { get; set; }
    public string device_description { get; set; }
    public int device_type { get; set; }
    public Guid device_UID { get; set; }
    public Guid device_parent_UID { get; set; }

    /// <summary>
    /// Uses DatabaseXML.Get(client ?? "").connection rather than the client connection string. The
    /// uid is matched as escaped quoted text, and the last matching row wins.
    /// </summary>
    public Devices Read(string client,string uid_)
    {
      // read from server connection;
      MySQLHelper dbSQL = null;
      Devices device = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.Get(client ?? "").connection);
        DataTable dt_ = dbSQL.dtQuery("Select * from devices Where device_uid = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(uid_ ?? "") + "'");
        foreach(DataRow row_ in dt_.Rows)
        {
          device = SetClass(row_);
        }
      }
      catch (Exception)
      {
        // ignore
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }

      return device;
    }
    /// <summary>
    /// Guid.ToString() gives the lowercase 36-character form with hyphens, and the lookup matches
    /// on that text.
    /// </summary>
    public Devices Read(string client, Guid uid_)
    {
        return Read(client,uid_.ToString());
    }

    /// <summary>
    /// Inserts without a WHERE. Only the string uid fields are written; the Guid properties and
    /// device_id are not. No id or result is returned, and failures are swallowed.
    /// </summary>
    public void Insert(string client,Devices device)
    {
      MySQLHelper dbSQL = null;
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.Get(client ?? "").connection);
            string query = SetQuery("Insert Into devices ", true);
            SetParameters(device, dbSQL);
            dbSQL.NonQuery(query);
      }
      catch (Exception)
      {
        // ignore
      }
      finally
      {
        if (dbSQL != null)
            dbSQL.Disconnect();
      }
    }

    /// <summary>
    /// A null or empty parent uid, as a top-level device has, becomes Guid.Empty. Guid.Parse throws
    /// on a malformed uid. The exception then reaches Read's catch, and Read returns whatever was
    /// mapped before.
    /// </summary>
    private Devices SetClass(DataRow row_)
    {
      Devices device = new Devices
      {
        device_id = row_.ToInt("device_id", true).Value,
        device_uid = row_.ToDbString("device_uid"),
        device_parent_uid = row_.ToDbString("device_parent_uid"),
        device_name = row_.ToDbString("device_name"),
        device_description = row_.ToDbString("device_description"),
        device_type = row_.ToInt("device_type", true).Value,
        device_parent_UID = string.IsNullOrEmpty(row_.ToDbString("device_parent_uid")) ? Guid.Empty : Guid.Parse(row_.ToDbString("device_parent_uid")),
        device_UID = Guid.Parse(row_.ToDbString("device_uid"))     
      };

        return device;
    }

    /// <summary>
    /// The Where on device_id applies only when fNew is false; Insert always passes true.
    /// </summary>
    private string SetQuery(string query,bool fNew = false)
    {
      query += " Set device_uid=@DivUid, device_parent_uid=@DivParentUid,";
      query += " device_name=@Name,device_description=@Desc,device_type=@Type";
      if (!fNew)
        query += " Where device_id=@IDX";
      return query;
    }


    private void SetParameters(Devices device,MySQLHelper dbSQL)
    {
      MySQLHelper.clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@DivUid", device.device_uid);
      dbSQL.command.Parameters.AddWithValue("@DivParentUid", device.device_parent_uid);
      dbSQL.command.Parameters.AddWithValue("@Name", device.device_name);
      dbSQL.command.Parameters.AddWithValue("@Desc",device.device_description);
      dbSQL.command.Parameters.AddWithValue("@Type", device.device_type);
      dbSQL.command.Parameters.AddWithValue("@IDX", device.device_id);
    }

  }

  /// <summary>
  /// A name/value/description row of the info table. read returns a dictionary of these pairs
  /// rather than Info objects.
  /// </summary>
  public class Info
  {  
    public string name { get; set; }
    public string value { get; set; }
    public string description { get; set; }

    /// <summary>
    /// Adds each row's value under its name. The description column is not read. A failure partway
    /// returns the pairs added so far.
    /// </summary>
    public xParamDictionary read(string client)
    {
      MySQLHelper dbSQL = null;
      xParamDictionary dic_ = new xParamDictionary();
      try
      {
        dbSQL = new MySQLHelper(DatabaseXML.CreateClientConnectionString(client));
        DataTable dt_ = dbSQL.dtQuery("Select * from info");
        foreach (DataRow row_ in dt_.Rows)
        {
          dic_.Add(row_.ToDbString("name"),
                   row_.ToDbString("value"));
        }
      }
      catch (Exception)
      {
        // ignore
      }
      finally
      {
        if (dbSQL != null)
          dbSQL.Disconnect();
      }

      return dic_;
    }

  }
}
