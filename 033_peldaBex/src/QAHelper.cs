/*
 * Reads and writes quality-control data through short-lived MySQLHelper connections: control
 * materials, per-test control definitions, cup-range maps, Westgard rule assignments, control cups
 * with their per-test results, and run history with comments. Each save method switches on the
 * object's eStatus. New rows get their generated id back and become Existing, Dirty rows are
 * updated, and some types also handle Delete. Parent-child saves (cup then results, result then
 * comments) reuse one connection and stamp the parent id onto each child before writing it.
 * Statistics methods compute population mean and SD from stored results. getViolationWG turns a
 * current deviation plus newest-first history into the list of Westgard codes that fire.
 */
namespace peldaBex {
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Windows.Forms;

  /// <summary>
  /// Holds no per-call state besides the logger and the status table, so every method opens and
  /// disconnects its own MySQLHelper unless a caller passes one in to share.
  /// </summary>
  public class QAHelper {
    xLogger logger = xLogger.Instance;

    /// <summary>
    /// Pairs each single-letter QC point status with its display label; readQCData treats the code
    /// "O" as an omitted point when excludeOmit is set.
    /// </summary>
    public string[,] qcStatus = new string[3, 2] { { "A", "Accept" }, { "O", "Omit" }, { "R", "Reinstate" } };

    /// <summary>
    /// Looks up one material name by id with a scalar query; a database error is logged and the
    /// empty string is returned instead.
    /// </summary>
    public string returnQCMName(int idx) {
      MySQLHelper dbSQL = null;
      string retVal = string.Empty;
      try {
        dbSQL = new MySQLHelper();
        retVal = dbSQL.getScalarString(string.Format("Select qcm_name from qcmaterial Where qcm_id={0}", idx));
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readCup4WS", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    #region QC Material

    /// <summary>
    /// Persists one QCM according to its status: New inserts and writes the generated id back,
    /// Dirty updates by qcm_id, and any other status does nothing and returns true.
    /// </summary>
    public bool saveQCM(QCM localQCM) {

      #region qcm

      bool retVal = true;
      MySQLHelper dbSQL;

      switch (localQCM.status) {
        case eStatus.New:
          ////1 - Add qcmaterial
          dbSQL = null;
          try {
            dbSQL = new MySQLHelper();
            string query = "Insert Into qcmaterial ";
            // Passing true omits the Where clause, giving the INSERT ... SET form; the same column
            // list then serves both insert and update.
            query = setQCMquery(query, true);
            setQCMParameters(dbSQL, localQCM);
            // InsertQuery reports failure as -1; any other value is taken as the new row's key.
            int retVID = dbSQL.InsertQuery(query);
            if (retVID == -1) {
              retVal = false;
            } else {
              // The id must be stored before the status flips to Existing so a later Dirty save
              // can find the row through @QCMID.
              localQCM.qcm_id.Set(retVID);
              localQCM.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }
          break;

        case eStatus.Dirty:
          //1 - Update qcmaterial
          dbSQL = null;
          try {
            dbSQL = new MySQLHelper();
            string query = "Update qcmaterial ";
            query = setQCMquery(query, false);
            setQCMParameters(dbSQL, localQCM);
            if (!dbSQL.NonQuery(query)) {
              retVal = false;
            } else {
              localQCM.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }

          break;
      }

      #endregion qcm

      return retVal;
    }

    /// <summary>
    /// Returns null both when no row matches and when the query fails, because a failed query
    /// leaves the empty DataTable created above.
    /// </summary>
    public QCM readQCM(int idx) {

      #region qcm

      string query = string.Format("Select * From qcmaterial Where qcm_id={0}", idx);
      DataTable dt = new DataTable();
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      // Exactly one row is required; zero or several both yield null.
      if (dt.Rows.Count != 1) {
        return null;
      }
      DataRow dr = dt.Rows[0];
      QCM localQCM = new QCM();
      setQCMClass(dr, localQCM);
      return localQCM;

      #endregion qcm
    }

    /// <summary>
    /// Builds one of three filters on qcm_dtend against today's date and hands the text to QCMRead;
    /// NotExpired uses &gt;= so a material ending today still counts as current.
    /// </summary>
    public ABList<QCM> readAllQCM(eQcmExpiredState expiredState=eQcmExpiredState.All) {

      #region qcm

      string query = string.Empty;
      switch (expiredState) {
        case eQcmExpiredState.All:
          query = "Select * From qcmaterial";
          break;
        case eQcmExpiredState.NotExpired:
          // The date is written as text in yyyy/MM/dd form and compared against the column inside
          // the query.
          query = "Select * From qcmaterial Where qcm_dtend >= '" + DateTime.Now.ToString("yyyy/MM/dd") + "'";
          break;
        case eQcmExpiredState.Expired:
          query = "Select * From qcmaterial Where qcm_dtend < '" + DateTime.Now.ToString("yyyy/MM/dd") + "'";
          break;
      }

      return QCMRead(query);

      #endregion qcm
    }

    /// <summary>
    /// Lists only materials that have at least one qcdef row for the given instrument, with the
    /// same three expiry filters as the overload above.
    /// </summary>
    public ABList<QCM> readAllQCM(int inst, eQcmExpiredState expiredState=eQcmExpiredState.All) {

      #region qcm

      string query = string.Empty;
      switch (expiredState) {
        case eQcmExpiredState.All:
          // The LEFT JOIN can yield qcdef rows with no matching material, so qcm_id IS NOT NULL
          // drops them; GROUP BY qcm_lotno then collapses the several definitions of one lot into
          // a single row.
          query = string.Format("SELECT qcmaterial.* FROM qcdef LEFT JOIN qcmaterial ON qcm_id = qcd_qcmid WHERE qcd_instid = {0}\r\nAND qcm_id IS NOT NULL GROUP BY qcm_lotno", inst);
          break;
        case eQcmExpiredState.NotExpired:
          query = string.Format("SELECT qcmaterial.* FROM qcdef LEFT JOIN qcmaterial ON qcm_id = qcd_qcmid WHERE qcd_instid = {0}\r\nAND qcm_id IS NOT NULL \r\nAND qcm_dtend >= '{1}'\r\nGROUP BY qcm_lotno", inst, DateTime.Now.ToString("yyyy/MM/dd"));
          break;
        case eQcmExpiredState.Expired:
          query = string.Format("SELECT qcmaterial.* FROM qcdef LEFT JOIN qcmaterial ON qcm_id = qcd_qcmid WHERE qcd_instid = {0}\r\nAND qcm_id IS NOT NULL \r\nAND qcm_dtend < '{1}'\r\nGROUP BY qcm_lotno", inst, DateTime.Now.ToString("yyyy/MM/dd"));
          break;
      }

      return QCMRead(query);

      #endregion qcm
    }

    /// <summary>
    /// True when at least one qcdef row links this instrument and material; on a database error the
    /// error is logged and false is returned.
    /// </summary>
    public bool HasQcValues(int? inst, int? qcm) {
      string query = string.Format("SELECT COUNT(*)\r\nFROM qcdef\r\nWHERE qcd_instid = {0}\r\nAND qcd_qcmid = {1}", inst, qcm);
      bool retVal = false;
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        retVal = dbSQL.getScalarInt(query) > 0;
      }
      catch(Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      }
      finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Shared reader for both readAllQCM overloads: runs the given text, then maps every row
    /// through setQCMClass. A failed query yields an empty list, not null.
    /// </summary>
    ABList<QCM> QCMRead(string query) {
      ABList<QCM> retVal = new ABList<QCM>();
      DataTable dt = new DataTable();
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      // Mapping happens after Disconnect because the DataTable already holds all rows in memory.
      foreach (DataRow dr in dt.Rows) {
        QCM localQCM = new QCM();
        setQCMClass(dr, localQCM);
        retVal.Add(localQCM);
      }
      return retVal;
    }

    /// <summary>
    /// Copies the five qcmaterial columns into the QCM's value holders; status is left as QCM sets
    /// it by default.
    /// </summary>
    void setQCMClass(DataRow dr, QCM localQCM) {
      localQCM.qcm_id.Set(dr["qcm_id"]);
      localQCM.qcm_name.Set(dr["qcm_name"]);
      localQCM.qcm_lotno.Set(dr["qcm_lotno"]);
      localQCM.qcm_dtstart.Set(dr["qcm_dtstart"]);
      localQCM.qcm_dtend.Set(dr["qcm_dtend"]);
    }

    string setQCMquery(string query, bool newflg) {
      query = string.Format("{0} Set qcm_name=@Name,", query);
      query = string.Format("{0}qcm_lotno=@Lot,", query);
      query = string.Format("{0} qcm_dtstart=@DTstart,", query);
      query = string.Format("{0} qcm_dtend=@DTend", query);
      if (!newflg) {
        query = string.Format("{0} Where qcm_id = @QCMID", query);
      }
      return query;
    }

    void setQCMParameters(MySQLHelper dbSQL, QCM thisQCM) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Name", thisQCM.qcm_name.Get());
      dbSQL.command.Parameters.AddWithValue("@Lot", thisQCM.qcm_lotno.Get());
      dbSQL.command.Parameters.AddWithValue("@DTstart", thisQCM.qcm_dtstart.Get());
      dbSQL.command.Parameters.AddWithValue("@DTend", thisQCM.qcm_dtend.Get());
      dbSQL.command.Parameters.AddWithValue("@QCMID", thisQCM.qcm_id.Get());
    }

    /// <summary>
    /// Empties the shared command's parameter list by removing the first entry once per original
    /// count. Every set-parameters method calls this first, because one MySQLHelper is reused
    /// across several statements and would otherwise keep the previous statement's names.
    /// </summary>
    void clearParameters(MySQLHelper dbSQL) {
      int maxCnt = dbSQL.command.Parameters.Count;
      for (int ii = 0; ii < maxCnt; ii++) {
        dbSQL.command.Parameters.RemoveAt(0);
      }
    }

    void debugParameters(MySQLHelper dbSQL) {
      int maxCnt = dbSQL.command.Parameters.Count;
      for (int ii = 0; ii < maxCnt; ii++) {
      }
    }

    #endregion QC Material

    #region QC Definition

    /// <summary>
    /// Same New and Dirty pattern as saveQCM for qcdef rows, keyed by qcd_id.
    /// </summary>
    public bool saveQCD(QCDEF localQCD) {

      #region qcd

      bool retVal = true;
      MySQLHelper dbSQL = null;
      switch (localQCD.status) {
        case eStatus.New:
          //1 - Add qcdef
          try {
            dbSQL = new MySQLHelper();
            string query = "Insert into qcdef ";
            // setQCDQuery appends its Where clause only when the flag is true, so the insert here
            // passes false and the update below passes true.
            query = setQCDQuery(query, false);
            setQCDParameters(dbSQL, localQCD);
            int retVID = dbSQL.InsertQuery(query);
            if (retVID == -1) {
              retVal = false;
            } else {
              localQCD.qcd_id.Set(retVID);
              localQCD.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }
          break;

        case eStatus.Dirty:
          //1 - Update qcdef
          try {
            dbSQL = new MySQLHelper();
            string query = "Update qcdef ";
            // True adds "Where qcd_id=@ID", which @ID from setQCDParameters fills.
            query = setQCDQuery(query, true);
            setQCDParameters(dbSQL, localQCD);
            if (!dbSQL.NonQuery(query)) {
              retVal = false;
            } else {
              localQCD.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }

          break;
      }

      #endregion qcd

      return retVal;
    }

    /// <summary>
    /// Appends the qcdef SET list; this method's flag works the opposite way from setQCMquery's,
    /// with true meaning add the Where on qcd_id.
    /// </summary>
    string setQCDQuery(string query, bool newflag) {
      query = string.Format("{0} Set qcd_qcmid = @Mid,", query);
      query = string.Format("{0} qcd_rsid = @Rsid,", query);
      query = string.Format("{0} qcd_instid = @InstId,", query);
      query = string.Format("{0} qcd_mean = @Mean,", query);
      query = string.Format("{0} qcd_2sd = @2sd,", query);
      query = string.Format("{0} qcd_amean = @Amean,", query);
      query = string.Format("{0} qcd_a2sd = @A2sd,", query);
      query = string.Format("{0} qcd_wid = @Wid,", query);
      query = string.Format("{0} qcd_dp = @DP", query);
      if (newflag) {
        query = string.Format("{0} Where qcd_id=@ID", query);
      }
      return query;
    }

    void setQCDParameters(MySQLHelper dbSQL, QCDEF thisQCD) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Mid", thisQCD.qcd_qcmid.Get());
      dbSQL.command.Parameters.AddWithValue("@Rsid", thisQCD.qcd_rsid.Get());
      dbSQL.command.Parameters.AddWithValue("@InstId", thisQCD.qcd_instid.Get());
      dbSQL.command.Parameters.AddWithValue("@Mean", thisQCD.qcd_mean.Get());
      dbSQL.command.Parameters.AddWithValue("@2sd", thisQCD.qcd_2sd.Get());
      dbSQL.command.Parameters.AddWithValue("@Amean", thisQCD.qcd_amean.Get());
      dbSQL.command.Parameters.AddWithValue("@A2sd", thisQCD.qcd_a2sd.Get());
      dbSQL.command.Parameters.AddWithValue("@Wid", thisQCD.qcd_wid.Get());
      dbSQL.command.Parameters.AddWithValue("@DP", thisQCD.qcd_dp.Get());
      dbSQL.command.Parameters.AddWithValue("@ID", thisQCD.qcd_id.Get());
    }

    /// <summary>
    /// Fetches the first qcdef row for a material, test and instrument. It never returns null: with
    /// no row, or after a query error, it returns a fresh QCDEF whose status is whatever QCDEF sets
    /// by default.
    /// </summary>
    public QCDEF getQCD(int? qcmid, int? qcrsid, int? qcinstid) {
      string query = string.Format("Select * from qcdef where qcd_qcmid={0} And qcd_rsid={1} And qcd_instid={2}", qcmid, qcrsid, qcinstid);
      MySQLHelper dbSQL = null;
      DataTable dt = new DataTable();
      try {
        dbSQL = new MySQLHelper();
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCDEF", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }

      // Callers such as sdIsOut and getViolationWG read fields straight off this object, so an
      // empty QCDEF is returned instead of null.
      QCDEF retVal = new QCDEF();

      if (dt.Rows.Count == 0) {
        return retVal;
      }

      DataRow dr = dt.Rows[0];
      retVal.qcd_id.Set(dr["qcd_id"]);
      retVal.qcd_qcmid.Set(dr["qcd_qcmid"]);
      retVal.qcd_rsid.Set(dr["qcd_rsid"]);
      retVal.qcd_instid.Set(dr["qcd_instid"]);
      retVal.qcd_mean.Set(dr["qcd_mean"]);
      retVal.qcd_2sd.Set(dr["qcd_2sd"]);
      retVal.qcd_amean.Set(dr["qcd_amean"]);
      retVal.qcd_a2sd.Set(dr["qcd_a2sd"]);
      retVal.qcd_wid.Set(dr["qcd_wid"]);
      retVal.qcd_dp.Set(dr["qcd_dp"]);
      // Only a row actually read from the table is marked Existing, so a caller can tell a found
      // definition from the empty placeholder.
      retVal.status = eStatus.Existing;
      return retVal;
    }

    #endregion QC Definition

    #region QC Map

    /// <summary>
    /// Finds the qcmap row for an instrument that covers a cup id. Rows with no upper bound need
    /// qcmap_cupl to equal the cup exactly. Other rows need qcmap_cupl &lt;= cup &lt;= qcmap_cuph.
    /// The first matching row in query order wins, and null means no match.
    /// </summary>
    public QCMAP readQCM(string cupid, int instid) {
      MySQLHelper dbSQL = null;
      DataTable dt = new DataTable();
      QCMAP retVal = null;
      string query = string.Format("Select * from qcmap Where qcmap_instid = {0}", instid);
      try {
        dbSQL = new MySQLHelper();
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      foreach (DataRow dr in dt.Rows) {
        // An empty qcmap_cuph marks a single-cup mapping rather than a range.
        if (dr["qcmap_cuph"].ToString() == string.Empty) {
          if (dr["qcmap_cupl"].ToString() != cupid) {
            continue;
          }
          retVal = setValues(dr);
          break;
        } else {
          // string.Compare(...) < 1 means the lower bound sorts at or before the cup. The
          // comparison is on text, not numbers: with range "100" to "199", cup "150" matches, and
          // so does "1000", because "1000" sorts between the two bounds.
          if ((string.Compare(dr["qcmap_cupl"].ToString(), cupid) < 1) && (string.Compare(dr["qcmap_cuph"].ToString(), cupid) >= 0)) {
            retVal = setValues(dr);
            break;
          }
        }
      }
      return retVal;
    }

    QCMAP setValues(DataRow row) {
      QCMAP retVal = new QCMAP();
      retVal.qcmap_id.Set(row["qcmap_id"]);
      retVal.qcmap_instid.Set(row["qcmap_instid"]);
      retVal.qcmap_qcmid.Set(row["qcmap_qcmid"]);
      retVal.qcmap_cuph.Set(row["qcmap_cuph"]);
      retVal.qcmap_cupl.Set(row["qcmap_cupl"]);
      return retVal;
    }

    /// <summary>
    /// Saves a QCMAP with the same New and Dirty pattern, writing the generated qcmap_id back on
    /// insert.
    /// </summary>
    public bool saveQCMap(QCMAP localQCMap) {

      #region qcmap

      bool retVal = true;
      MySQLHelper dbSQL = null;
      switch (localQCMap.status) {
        case eStatus.New:
          try {
            dbSQL = new MySQLHelper();
            string query = "Insert into qcmap ";
            query = setQCMapQuery(query, false);
            setQCMapParameters(dbSQL, localQCMap);
            int retVID = dbSQL.InsertQuery(query);
            if (retVID == -1) {
              retVal = false;
            } else {
              localQCMap.qcmap_id.Set(retVID);
              localQCMap.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }
          break;

        case eStatus.Dirty:
          try {
            dbSQL = new MySQLHelper();
            string query = "Update qcmap ";
            query = setQCMapQuery(query, true);
            setQCMapParameters(dbSQL, localQCMap);
            if (!dbSQL.NonQuery(query)) {
              retVal = false;
            } else {
              localQCMap.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }

          break;
      }

      #endregion qcmap

      return retVal;
    }

    /// <summary>
    /// As in setQCDQuery, true adds the Where on qcmap_id; saveQCMap passes false for insert and
    /// true for update.
    /// </summary>
    string setQCMapQuery(string query, bool newflag) {
      query = string.Format("{0} Set qcmap_instid = @InstId,", query);
      query = string.Format("{0} qcmap_cupl = @Cupl,", query);
      query = string.Format("{0} qcmap_cuph = @Cuph,", query);
      query = string.Format("{0} qcmap_qcmid = @Qcm", query);
      if (newflag) {
        query = string.Format("{0} Where qcmap_id = @ID", query);
      }

      return query;
    }

    void setQCMapParameters(MySQLHelper dbSQL, QCMAP thisQCMap) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@InstId", thisQCMap.qcmap_instid.Get());
      dbSQL.command.Parameters.AddWithValue("@Cupl", thisQCMap.qcmap_cupl.Get());
      dbSQL.command.Parameters.AddWithValue("@Cuph", thisQCMap.qcmap_cuph.Get());
      dbSQL.command.Parameters.AddWithValue("@ID", thisQCMap.qcmap_id.Get());
      dbSQL.command.Parameters.AddWithValue("@Qcm", thisQCMap.qcmap_qcmid.Get());
    }

    #endregion QC Map

    #region QC WestGard

    /// <summary>
    /// Saves one Westgard rule assignment. New and Dirty follow the pattern of the other save
    /// methods, and Delete removes the row by qcw_id.
    /// </summary>
    public bool saveQCWG(QCWG localQCWG) {

      #region qcwestgard

      bool retVal = true;
      MySQLHelper dbSQL = null;
      switch (localQCWG.status) {
        case eStatus.New:
          try {
            dbSQL = new MySQLHelper();
            string query = "Insert into qcwestgard ";
            query = setQCWGQuery(query, false);
            setQCWGParameters(dbSQL, localQCWG);
            int retVID = dbSQL.InsertQuery(query);
            if (retVID == -1) {
              retVal = false;
            } else {
              localQCWG.qcw_id.Set(retVID);
              localQCWG.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }
          break;

        case eStatus.Dirty:
          try {
            dbSQL = new MySQLHelper();
            string query = "Update qcwestgard ";
            query = setQCWGQuery(query, true);
            setQCWGParameters(dbSQL, localQCWG);
            if (!dbSQL.NonQuery(query)) {
              retVal = false;
            } else {
              localQCWG.status = eStatus.Existing;
            }
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
            retVal = false;
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }

          break;

        // Only this save method handles Delete; the id is formatted straight into the text and the
        // object's status is left unchanged.
        case eStatus.Delete:
          try {
            dbSQL = new MySQLHelper();
            string query = string.Format("Delete From qcwestgard Where qcw_id={0}", localQCWG.qcw_id.Get());
            dbSQL.NonQuery(query);
          } catch (Exception excp) {
            logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
          } finally {
            if (dbSQL != null) {
              dbSQL.Disconnect();
            }
          }
          break;
      }

      #endregion qcwestgard

      return retVal;
    }

    /// <summary>
    /// True adds the Where on qcw_id; saveQCWG uses true only for the update.
    /// </summary>
    string setQCWGQuery(string query, bool newflag) {
      query = string.Format("{0} Set qcw_wgid = @WGid,", query);
      query = string.Format("{0} qcw_instId=@Instid,", query);
      query = string.Format("{0} qcw_qcmid = @Qcm", query);
      if (newflag) {
        query = string.Format("{0} Where qcw_id = @ID", query);
      }
      return query;
    }

    void setQCWGParameters(MySQLHelper dbSQL, QCWG thisQCWG) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@WGid", thisQCWG.qcw_wgid.Get());
      dbSQL.command.Parameters.AddWithValue("@Instid", thisQCWG.qcw_instid.Get());
      dbSQL.command.Parameters.AddWithValue("@Qcm", thisQCWG.qcw_qcmid.Get());
      dbSQL.command.Parameters.AddWithValue("@ID", thisQCWG.qcw_id.Get());
    }

    #endregion QC WestGard

    #region READ CUP

    /// <summary>
    /// Returns a display-ready table of one workstation's cups, with columns aliased to headings
    /// and the control name joined from qcmaterial; a cup whose material is missing still appears,
    /// with an empty Control.
    /// </summary>
    public DataTable readQCCups4Workstation(Workstation ws_) {
      MySQLHelper dbSQL = null;
      DataTable dt = new DataTable();
      try {
        dbSQL = new MySQLHelper();
        TestHelper thisTestHelper = new TestHelper();
        string query = "SELECT qcc_id, qcc_cup AS 'CUP', qcm_name AS 'Control', qcc_status AS 'Status', "
          + "qcc_dtcreated AS 'Date Time' FROM qccup LEFT JOIN qcmaterial ON qcm_id = qcc_qcmid "
          + string.Format("WHERE qcc_wid = {0}", ws_.w_id.Get());
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readCup4WS", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return dt;
    }

    /// <summary>
    /// Loads a workstation's cups oldest first, both as objects and, through dtCups, as the raw
    /// table. Every cup is built on the same open connection because setupQCCupClass runs further
    /// queries on it.
    /// </summary>
    public ABList<QCCUP> readQCCups4Workstation(Workstation thisWorkstation, out DataTable dtCups) {
      MySQLHelper dbSQL = null;
      ABList<QCCUP> retVal = new ABList<QCCUP>();
      dtCups = new DataTable();
      try {
        dbSQL = new MySQLHelper();
        string query = string.Format("Select * From qccup Where qcc_wid={0} Order By qcc_dtCreated", thisWorkstation.w_id.Get());
        dtCups = dbSQL.dtQuery(query);
        // Adds an empty ResComposit text column to each row, which this method itself never fills.
        dtCups.Columns.Add("ResComposit", typeof(string));
        foreach (DataRow dr in dtCups.Rows) {
          // This must run before the finally block disconnects, since setupQCCupClass queries
          // qccresults through dbSQL.
          retVal.Add(setupQCCupClass(dr, dbSQL));
        }
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readCup4WS", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Finds a cup by its cup code on one instrument; null unless exactly one row matches, and also
    /// null on a database error.
    /// </summary>
    public QCCUP readQCCup(string cupid, int instid) {
      QCCUP retVal = null;
      DataTable dt = new DataTable();
      string query = string.Format("Select * from qccup Where qcc_cup=@Cup And qcc_instid = {0}", instid);
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        clearParameters(dbSQL);
        // The cup code is bound as a parameter while instid is formatted in; clearParameters
        // ensures @Cup is the only name bound.
        dbSQL.command.Parameters.AddWithValue("@Cup", cupid);
        dt = dbSQL.dtQuery(query);
        if (dt.Rows.Count == 1) {
          retVal = setupQCCupClass(dt.Rows[0], dbSQL);
        }
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readCup4WS", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Loads a cup by qcc_id. When no row exists, Rows[0] throws, the error is logged, and the
    /// empty QCCUP created above is returned rather than null.
    /// </summary>
    public QCCUP readQCCup(int cupid) {
      QCCUP retVal = new QCCUP();
      DataTable dt = new DataTable();
      string query = string.Format("Select * from qccup Where qcc_id={0}", cupid);
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        dt = dbSQL.dtQuery(query);
        // The catch keeps the initial empty QCCUP in that case, so callers cannot tell a missing
        // cup from an empty one by a null check.
        retVal = setupQCCupClass(dt.Rows[0], dbSQL);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readCup4WS", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Builds an unsaved cup in status "S" for a workstation. The instrument id and referenceby
    /// come from the workstation, the qcm argument sets the material, and nothing is written to the
    /// database.
    /// </summary>
    public QCCUP createNewQCCup(int qcm, int instid, string cup, Workstation workstation) {
      QCCUP retVal = new QCCUP();
      retVal.qcc_qcmid.Set(qcm);
      retVal.qcc_instid.Set(workstation.w_instrument.Get());
      retVal.qcc_referenceby = workstation.instrument.inst_referenceby;
      retVal.qcc_wid.Set(workstation.w_id.Get());
      retVal.qcc_status.Set("S");
      retVal.qcc_dtcreated.Set(DateTime.Now);
      retVal.status = eStatus.New;
      return retVal;
    }

    /// <summary>
    /// Creates and saves a cup in status "O" with one open result per test that is both defined for
    /// this material on the workstation's instrument and assigned to the workstation. Returns
    /// saveQCCup's outcome.
    /// </summary>
    public bool createNewCup(Workstation thisWorkstation, int qcm) {
      QCCUP localQCCup = new QCCUP();
      localQCCup.qcc_qcmid.Set(qcm);
      localQCCup.qcc_instid.Set(thisWorkstation.w_instrument.Get());
      localQCCup.qcc_referenceby = thisWorkstation.instrument.inst_referenceby;
      localQCCup.qcc_wid.Set(thisWorkstation.w_id.Get());
      localQCCup.qcc_status.Set("O");
      localQCCup.qcc_dtcreated.Set(DateTime.Now);
      localQCCup.status = eStatus.New;
      DataTable testList = new DataTable();
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        // The IN subquery limits the tests to rs ids reached from the workstation through
        // xref_wstotest and xtsrs. For example, if the material defines tests 5, 6 and 9 and the
        // workstation carries only 5 and 9, two result rows are created.
        string query = string.Format("Select qcd_rsid From qcdef where qcd_qcmid={0}"
          + " and qcd_instid={1}"
          + " And qcd_rsid IN("
          + "SELECT x_rs FROM xref_wstotest INNER JOIN xtsrs ON x_ts = x_testid WHERE x_wid = {2})"
          , qcm, thisWorkstation.w_instrument.Get(), thisWorkstation.w_id.Get());
        testList = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }

      // If the test query failed, testList is empty and the cup is still saved, just with no
      // results.
      foreach (DataRow dr in testList.Rows) {
        QCCRESULTS lqc = new QCCRESULTS();
        lqc.qccr_status.Set("O");
        lqc.qccr_rsid.Set(dr["qcd_rsid"]);
        lqc.status = eStatus.New;
        localQCCup.qcrlist.Add(lqc);
      }

      // saveQCCup inserts the cup first and then the results, because each result needs the cup's
      // new id.
      return saveQCCup(localQCCup);
    }

    /// <summary>
    /// Deletes only the qccup row; this method issues no statement against qccresults for that cup.
    /// </summary>
    public bool deleteQCCup(int? cupid) {
      bool retVal = true;
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        string query = string.Format("Delete From qccup Where qcc_id={0}", cupid);
        retVal = dbSQL.NonQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "deleteQCCup", excp.Message.ToString());
        retVal = false;
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Saves a cup and, for New and Dirty, all its results over one connection. The cup becomes
    /// Existing as soon as its own row is written, so if a result fails afterwards, false is
    /// returned while a later save of the cup would go through the update path.
    /// </summary>
    public bool saveQCCup(QCCUP thisQCCup) {
      bool retVal = true;
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        string query;

        switch (thisQCCup.status) {
          case eStatus.New:
            query = "Insert Into qccup ";
            query = setupQCCQuery(query, true);
            setupQCCParameters(dbSQL, thisQCCup);
            //2 -save the cup - get the cup id
            int retVid = dbSQL.InsertQuery(query);
            if (retVid != -1) {
              thisQCCup.qcc_id.Set(retVid);   //save the key
              thisQCCup.status = eStatus.Existing;
              // saveQCCR copies the freshly stored qcc_id into every result before inserting it.
              retVal = saveQCCR(thisQCCup, dbSQL);
            } else {
              retVal = false;
            }
            break;
          case eStatus.Dirty:
            query = "Update qccup ";
            query = setupQCCQuery(query, false);
            setupQCCParameters(dbSQL, thisQCCup);
            retVal = dbSQL.NonQuery(query);
            if (retVal) {
              thisQCCup.status = eStatus.Existing;
              // Results are written only when the cup update succeeded.
              retVal = saveQCCR(thisQCCup, dbSQL);
            }
            break;
          // Delete removes only the cup row; the results in qcrlist are not visited.
          case eStatus.Delete:
            query = string.Format("Delete From qccup Where qcc_id={0}", thisQCCup.qcc_id.Get());
            retVal = dbSQL.NonQuery(query);
            break;
        }
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
        retVal = false;
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Appends the qccup SET list; false adds the Where on qcc_id for updates, and true leaves it
    /// off for the INSERT ... SET form.
    /// </summary>
    string setupQCCQuery(string query, bool newflag) {
      query = string.Format("{0} Set qcc_qcmid = @Qcm,", query);
      query = string.Format("{0} qcc_instid = @Instid,", query);
      query = string.Format("{0} qcc_cup = @Cup,", query);
      query = string.Format("{0} qcc_seq = @Seq,", query);
      query = string.Format("{0} qcc_traycup = @Traycup,", query);
      query = string.Format("{0} qcc_wid = @Wid,", query);
      query = string.Format("{0} qcc_status = @Status,", query);
      query = string.Format("{0} qcc_dtcreated = @DTcreated,", query);
      query = string.Format("{0} qcc_referenceby = @Referenceby", query);
      if (!newflag) {
        query = string.Format("{0} Where qcc_id = @QCCID", query);
      }
      return query;
    }

    void setupQCCParameters(MySQLHelper dbSQL, QCCUP localCup) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Qcm", localCup.qcc_qcmid.Get());
      dbSQL.command.Parameters.AddWithValue("@Instid", localCup.qcc_instid.Get());
      dbSQL.command.Parameters.AddWithValue("@Cup", localCup.qcc_cup.Get());
      dbSQL.command.Parameters.AddWithValue("@Seq", localCup.qcc_seq.Get());
      dbSQL.command.Parameters.AddWithValue("@Traycup", localCup.qcc_traycup.Get());
      dbSQL.command.Parameters.AddWithValue("@Wid", localCup.qcc_wid.Get());
      dbSQL.command.Parameters.AddWithValue("@Status", localCup.qcc_status.Get());
      dbSQL.command.Parameters.AddWithValue("@DTcreated", localCup.qcc_dtcreated.Get());
      dbSQL.command.Parameters.AddWithValue("@Referenceby", localCup.qcc_referenceby);
      dbSQL.command.Parameters.AddWithValue("@QCCID", localCup.qcc_id.Get());
    }

    /// <summary>
    /// Saves results in list order and stops at the first failure, so later results are not
    /// attempted and false is returned.
    /// </summary>
    bool saveQCCR(QCCUP localCup, MySQLHelper dbSQL) {
      foreach (QCCRESULTS result in localCup.qcrlist) {
        // This overwrites any earlier parent id, so every result ends up pointing at the cup just
        // saved.
        result.qccr_qccid.Set(localCup.qcc_id.Get());
        if (!saveQCCResults(result, dbSQL)) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Writes one cup result on the caller's connection according to its status; Delete removes it
    /// by qccr_id and leaves its status unchanged.
    /// </summary>
    bool saveQCCResults(QCCRESULTS localResult, MySQLHelper dbSQL) {
      bool retVal = true;
      string query;
      switch (localResult.status) {
        case eStatus.New:
          query = "Insert Into qccresults ";
          query = setupQCCRQuery(query, true);
          setupQCCRParameters(dbSQL, localResult);
          int retVID = dbSQL.InsertQuery(query);
          if (retVID != -1) {
            localResult.qccr_id.Set(retVID);
            localResult.status = eStatus.Existing;
          } else {
            retVal = false;
          }
          break;
        case eStatus.Dirty:
          query = "Update qccresults ";
          query = setupQCCRQuery(query, false);
          setupQCCRParameters(dbSQL, localResult);
          if (dbSQL.NonQuery(query)) {
            localResult.status = eStatus.Existing;
          } else {
            retVal = false;
          }
          break;
        case eStatus.Delete:
          query = string.Format("Delete From qccresults Where qccr_id={0}", localResult.qccr_id.Get());
          retVal = dbSQL.NonQuery(query);
          break;
      }
      return retVal;
    }

    /// <summary>
    /// Saves one QC run result and then its comments on the same connection. New sets qcr_id from
    /// the insert before the comments are written. Dirty writes comments only if the update
    /// succeeded. Delete does nothing and returns true.
    /// </summary>
    public bool saveQCR(QCRESULTS localQCR) {
      MySQLHelper dbSQL = null;
      string query;
      bool retVal = true;
      try {
        dbSQL = new MySQLHelper();
        switch (localQCR.status) {
          case eStatus.New:
            query = "Insert Into qcresults ";
            query = setupQCRQuery(query, true);
            setupQCRParameters(dbSQL, localQCR);
            int rc = dbSQL.InsertQuery(query);

            if (rc != -1) {
              localQCR.status = eStatus.Existing;
              localQCR.qcr_id.Set(rc);
              // The comments need qcr_id, so they can only be written after the insert returns it.
              saveQCComments(localQCR, dbSQL);
            } else {
              retVal = false;
            }
            break;

          case eStatus.Dirty:
            query = "Update qcresults ";
            query = setupQCRQuery(query, false);
            setupQCRParameters(dbSQL, localQCR);
            retVal = dbSQL.NonQuery(query);

            if (retVal) {
              saveQCComments(localQCR, dbSQL);
            }

            break;

          case eStatus.Delete:

            break;
        }
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QSAHelper-saveQCR", excp.Message.ToString());
        retVal = false;
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Writes each new or changed comment of a result on the caller's connection, returning false
    /// at the first failure; comments marked Delete are passed over.
    /// </summary>
    bool saveQCComments(QCRESULTS localQCResults, MySQLHelper dbSQL) {
      string query = string.Empty;
      foreach (QCCOMMENTS thisComment in localQCResults.comments) {
        switch (thisComment.status) {
          case eStatus.New:
            // New comments take their parent id from the result here, so the result must already
            // have been saved.
            thisComment.qcc_qrcid.Set(localQCResults.qcr_id.Get());
            query = "Insert Into qccomments ";
            query = setQCCommentQuery(query, true);
            setQCCommentParameters(thisComment, dbSQL);
            int rc = dbSQL.InsertQuery(query);
            if (rc != -1) {
              thisComment.qcc_id.Set(rc);
              thisComment.status = eStatus.Existing;
            } else {
              return false;
            }
            break;
          case eStatus.Dirty:
            query = "Update qccomments ";
            query = setQCCommentQuery(query, false);
            setQCCommentParameters(thisComment, dbSQL);
            if (!dbSQL.NonQuery(query)) {
              return false;
            } else {
              thisComment.status = eStatus.Existing;
            }
            break;
          case eStatus.Delete:
            break;
        }
      }

      return true;
    }

    string setQCCommentQuery(string query, bool newflag) {
      query = string.Format("{0} Set qcc_qcrid=@QCRID,", query);
      query = string.Format("{0} qcc_user=@User,", query);
      query = string.Format("{0} qcc_status=@Status,", query);
      query = string.Format("{0} qcc_comment=@Comment,", query);
      query = string.Format("{0} qcc_dt=@DT,", query);
      query = string.Format("{0} qcc_type=@Type", query);

      if (!newflag) {
        query = string.Format("{0} Where qcc_id=@IDX", query);
      }
      return query;
    }

    void setQCCommentParameters(QCCOMMENTS thisComment, MySQLHelper dbSQL) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@QCRID", thisComment.qcc_qrcid.Get());
      dbSQL.command.Parameters.AddWithValue("@User", thisComment.qcc_user.Get());
      dbSQL.command.Parameters.AddWithValue("@Status", thisComment.qcc_status.Get());
      dbSQL.command.Parameters.AddWithValue("@Comment", thisComment.qcc_comment.Get());
      dbSQL.command.Parameters.AddWithValue("@DT", thisComment.qcc_dt.Get());
      dbSQL.command.Parameters.AddWithValue("@Type", thisComment.qcc_type);
      dbSQL.command.Parameters.AddWithValue("@IDX", thisComment.qcc_id.Get());
    }

    string setupQCRQuery(string query, bool newflag) {
      query = string.Format("{0} Set qcr_qcmid = @Qmid,", query);
      query = string.Format("{0} qcr_instid = @Instid,", query);
      query = string.Format("{0} qcr_rsid = @Rsid,", query);
      query = string.Format("{0} qcr_dtrun = @DTrun,", query);
      query = string.Format("{0} qcr_status = @Status,", query);
      query = string.Format("{0} qcr_result = @Result,", query);
      query = string.Format("{0} qcr_wgviol = @WGviol,", query);
      query = string.Format("{0} qcr_sd = @Sd,", query);
      query = string.Format("{0} qcr_user = @User", query);
      if (!newflag) {
        query = string.Format("{0} Where qcr_id = @QCRID", query);
      }
      return query;
    }

    void setupQCRParameters(MySQLHelper dbSQL, QCRESULTS thisQCR) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Qmid", thisQCR.qcr_qcmid.Get());
      dbSQL.command.Parameters.AddWithValue("@Instid", thisQCR.qcr_instid.Get());
      dbSQL.command.Parameters.AddWithValue("@Rsid", thisQCR.qcr_rsid.Get());
      dbSQL.command.Parameters.AddWithValue("@DTrun", thisQCR.qcr_dtrun.Get());
      dbSQL.command.Parameters.AddWithValue("@Status", thisQCR.qcr_status.Get());
      dbSQL.command.Parameters.AddWithValue("@Result", thisQCR.qcr_result.Get());
      dbSQL.command.Parameters.AddWithValue("@WGviol", thisQCR.qcr_wgviol.Get());
      dbSQL.command.Parameters.AddWithValue("@sd", thisQCR.qcr_sd.Get());
      dbSQL.command.Parameters.AddWithValue("@User", thisQCR.qcr_user.Get());
      dbSQL.command.Parameters.AddWithValue("@QCRID", thisQCR.qcr_id.Get());

      debugParameters(dbSQL);
    }

    string setupQCCRQuery(string query, bool newflag) {
      query = string.Format("{0} Set qccr_qccid = @Qccid,", query);
      query = string.Format("{0} qccr_rsid = @Rsid,", query);
      query = string.Format("{0} qccr_status = @Status,", query);
      query = string.Format("{0} qccr_result = @Result,", query);
      query = string.Format("{0} qccr_dtrun = @DTrun,", query);
      query = string.Format("{0} qccr_sd = @SD,", query);
      query = string.Format("{0} qccr_wg = @WG,", query);
      query = string.Format("{0} qccr_comments = @Cmt", query);
      if (!newflag) {
        query = string.Format("{0} Where qccr_id = @QCCRID", query);
      }
      return query;
    }

    void setupQCCRParameters(MySQLHelper dbSQL, QCCRESULTS localResult) {
      clearParameters(dbSQL);
      dbSQL.command.Parameters.AddWithValue("@Qccid", localResult.qccr_qccid.Get());
      dbSQL.command.Parameters.AddWithValue("@Rsid", localResult.qccr_rsid.Get());
      dbSQL.command.Parameters.AddWithValue("@Status", localResult.qccr_status.Get());
      dbSQL.command.Parameters.AddWithValue("@Result", localResult.qccr_result.Get());
      dbSQL.command.Parameters.AddWithValue("@DTrun", localResult.qccr_dtrun.Get());
      dbSQL.command.Parameters.AddWithValue("@SD", localResult.qccr_sd.Get());
      dbSQL.command.Parameters.AddWithValue("@WG", localResult.qccr_wg.Get());
      dbSQL.command.Parameters.AddWithValue("@QCCRID", localResult.qccr_id.Get());
      dbSQL.command.Parameters.AddWithValue("@Cmt", localResult.qccr_comments.Get());
    }

    /// <summary>
    /// Turns a qccup row into a QCCUP and loads its results through the caller's still-open
    /// connection. Each result also gets its decimal places from TestHelper.returnDP and an
    /// out-of-range flag from sdIsOut.
    /// </summary>
    QCCUP setupQCCupClass(DataRow dr, MySQLHelper dbSQL) {
      QCCUP retVal = setCupClass(dr);
      //3 - get cup's result
      DataTable dtCR = new DataTable();
      TestHelper localTestHelper = new TestHelper();
      // The cup id is read back from the object just built, so setCupClass must run first.
      string query = string.Format("Select * From qccresults Where qccr_qccid ={0}", retVal.qcc_id.Get());
      dtCR = dbSQL.dtQuery(query);
      //4 - create result class for each result
      foreach (DataRow dr2 in dtCR.Rows) {
        QCCRESULTS localQCC = new QCCRESULTS();
        localQCC.qccr_id.Set(dr2["qccr_id"]);
        localQCC.qccr_qccid.Set(dr2["qccr_qccid"]);
        localQCC.qccr_rsid.Set(dr2["qccr_rsid"]);
        localQCC.qccr_status.Set(dr2["qccr_status"]);
        localQCC.qccr_result.Set(dr2["qccr_result"]);
        localQCC.qccr_dtrun.Set(dr2["qccr_dtrun"]);
        localQCC.qccr_sd.Set(dr2["qccr_sd"]);
        localQCC.qccr_wg.Set(dr2["qccr_wg"]);
        localQCC.qccr_comments.Set(dr2["qccr_comments"]);
        // returnDP and the getQCD call inside sdIsOut are separate lookups for each result row,
        // outside the dbSQL connection passed in.
        localQCC.dp.Set(localTestHelper.returnDP(localQCC.qccr_rsid.Get()));
        localQCC.status = eStatus.Existing;

        // isOut is computed once at load time from the stored deviation; it is not recomputed
        // later.
        localQCC.isOut = sdIsOut(localQCC, retVal);

        retVal.qcrlist.Add(localQCC);
      }

      return retVal;
    }

    /// <summary>
    /// Flags a cup result when its stored deviation lies beyond the definition's 2 SD limit. For
    /// example, qccr_sd "-2.5" against qcd_2sd "2.0" gives 2.5 &gt; 2.0, so the flag is set. If
    /// either text does not parse, the result is false.
    /// </summary>
    bool sdIsOut(QCCRESULTS thisQCR, QCCUP cup) {
      double sd = 0.0D;
      double sdcalc = 0.0D;
      QCDEF thisQcd = getQCD(cup.qcc_qcmid.Get(), thisQCR.qccr_rsid.Get(), cup.qcc_instid.Get());
      if (double.TryParse(thisQCR.qccr_sd.Get(), out sd) && double.TryParse(thisQcd.qcd_2sd.Get(), out sdcalc) && (Math.Abs(sd) > sdcalc)) {
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Maps the qccup columns and marks the cup Existing; the qcrlist is filled afterwards by
    /// setupQCCupClass.
    /// </summary>
    QCCUP setCupClass(DataRow dr) {
      QCCUP retVal = new QCCUP();
      retVal.qcc_id.Set(dr["qcc_id"]);
      retVal.qcc_qcmid.Set(dr["qcc_qcmid"]);
      retVal.qcc_instid.Set(dr["qcc_instid"]);
      retVal.qcc_cup.Set(dr["qcc_cup"]);
      retVal.qcc_seq.Set(dr["qcc_seq"]);
      retVal.qcc_traycup.Set(dr["qcc_traycup"]);
      retVal.qcc_wid.Set(dr["qcc_wid"]);
      retVal.qcc_status.Set(dr["qcc_status"]);
      retVal.qcc_dtcreated.Set(dr["qcc_dtcreated"]);
      // This cast unboxes the column value, so it only works when the column comes back as the
      // enum's underlying integer type; a DBNull value throws.
      retVal.qcc_referenceby = (WorkstationRefBy)dr["qcc_referenceby"];
      retVal.status = eStatus.Existing;
      return retVal;
    }

    #endregion READ CUP

    #region READ QC HISTORY

    /// <summary>
    /// Loads run results for one material, instrument and test between two times, optionally drops
    /// omitted points, and attaches each point's Result comments. It then fills the count, the
    /// definition and the mean and SD of the kept points.
    /// </summary>
    public QCDATA readQCData(int qcmid, int instid, int rsid, DateTime dtStart, DateTime dtEnd, bool excludeOmit = false) {
      QCDATA retVal = new QCDATA();
      MySQLHelper dbSQL = null;
      DataTable dt = new DataTable();
      DateTimeHandler localTH = new DateTimeHandler();

      try {
        dbSQL = new MySQLHelper();
        // Both ends of the range are inclusive, and ordering by qcr_dtrun keeps qcdataList in
        // chronological order.
        string query = "Select * from qcresults Where qcr_qcmid=@Qcmid And qcr_instid=@Instid And qcr_rsid=@Rsid And (qcr_dtrun >=@Start And qcr_dtrun <= @End) Order By qcr_dtrun";

        clearParameters(dbSQL);
        dbSQL.command.Parameters.AddWithValue("@Qcmid", qcmid);
        dbSQL.command.Parameters.AddWithValue("@Instid", instid);
        dbSQL.command.Parameters.AddWithValue("@Rsid", rsid);
        dbSQL.command.Parameters.AddWithValue("@Start", dtStart);
        dbSQL.command.Parameters.AddWithValue("@End", dtEnd);
        dt = dbSQL.dtQuery(query);

      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readQCData", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }

      foreach (DataRow dr in dt.Rows) {
        // "O" is the Omit code in qcStatus; skipped points count toward neither n nor the
        // statistics.
        if (excludeOmit && dr["qcr_status"].ToString() == "O") {
          continue; //skip this qcsdata
        }

        QCRESULTS lqcr = new QCRESULTS();
        lqcr.qcr_id.Set(dr["qcr_id"]);
        lqcr.qcr_dtrun.Set(dr["qcr_dtrun"]);
        lqcr.qcr_result.Set(dr["qcr_result"]);
        lqcr.qcr_wgviol.Set(dr["qcr_wgviol"]);
        lqcr.qcr_user.Set(dr["qcr_user"]);
        lqcr.qcr_sd.Set(dr["qcr_sd"]);
        lqcr.qcr_status.Set(dr["qcr_status"]);
        lqcr.qcr_rsid.Set(dr["qcr_rsid"]);

        // Each point opens its own connection here, so N points cost N extra queries.
        DataTable dtComment = readComments(lqcr.qcr_id.Get(), QACommentType.Result, DateTime.Now);

        //create a comment class
        foreach (DataRow commentRow in dtComment.Rows) {
          QCCOMMENTS thisComment = new QCCOMMENTS();
          thisComment.qcc_id.Set(commentRow["qcc_id"]);
          thisComment.qcc_qrcid.Set(commentRow["qcc_qcrid"]);
          thisComment.qcc_user.Set(commentRow["qcc_user"]);
          thisComment.qcc_status.Set(commentRow["qcc_status"]);
          thisComment.qcc_comment.Set(commentRow["qcc_comment"]);
          thisComment.qcc_dt.Set(commentRow["qcc_dt"]);
          thisComment.qcc_type = (QACommentType)commentRow["qcc_type"];
          thisComment.status = eStatus.Existing;
          lqcr.comments.Add(thisComment);
        }
        retVal.qcdataList.Add(lqcr);   //add the qcresult
      }
      // n counts only the points kept after the omit filter.
      retVal.n = retVal.qcdataList.Count;
      // getQCD takes material, test, instrument in that order, so rsid goes second here.
      retVal.qcd = getQCD(qcmid, rsid, instid);
      calculateQCMean(retVal);
      calculateQCsd(retVal);
      return retVal;
    }

    /// <summary>
    /// Same comment mapping as readQCData, returned as a plain list; this method does not set
    /// status on the comments.
    /// </summary>
    public List<QCCOMMENTS> readCommentList(int? id, QACommentType type, DateTime rundt) {
      DataTable dtComment = new DataTable();
      List<QCCOMMENTS> retVal = new List<QCCOMMENTS>();
      dtComment = readComments(id, type, rundt);
      foreach (DataRow commentRow in dtComment.Rows) {
        QCCOMMENTS thisComment = new QCCOMMENTS();
        thisComment.qcc_id.Set(commentRow["qcc_id"]);
        thisComment.qcc_qrcid.Set(commentRow["qcc_qcrid"]);
        thisComment.qcc_user.Set(commentRow["qcc_user"]);
        thisComment.qcc_status.Set(commentRow["qcc_status"]);
        thisComment.qcc_comment.Set(commentRow["qcc_comment"]);
        thisComment.qcc_dt.Set(commentRow["qcc_dt"]);
        thisComment.qcc_type = (QACommentType)commentRow["qcc_type"];
        retVal.Add(thisComment);   //add the qcresult
      }

      return retVal;
    }

    /// <summary>
    /// For Result comments the match is on the owning result id. For any other type, id is ignored
    /// and the match is on type plus an exact qcc_dt equal to rundt, which is how run comments are
    /// keyed by run time.
    /// </summary>
    public DataTable readComments(int? id, QACommentType type, DateTime rundt) {
      MySQLHelper dbSQL = null;
      string query = string.Empty;
      DataTable dt = new DataTable();
      try {
        dbSQL = new MySQLHelper();
        // The enum is written as its integer value in both branches.
        if (type == QACommentType.Result) {
          query = string.Format("Select * from qccomments Where qcc_qcrid={0} And qcc_type={1} Order By qcc_dt DESC", id, (int)type);
        } else {
          query = "Select * from qccomments Where qcc_type=@Type And qcc_dt=@Rundt Order By qcc_dt DESC";
          clearParameters(dbSQL);
          dbSQL.command.Parameters.AddWithValue("@Type", (int)type);
          dbSQL.command.Parameters.AddWithValue("@Rundt", rundt);
        }

        dt = dbSQL.dtQuery(query);

      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readQCData", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }

      return dt;
    }

    /// <summary>
    /// Inserts only comments in status New, using each comment's qcc_qrcid as it stands, and marks
    /// them Existing. It returns false at the first failed insert.
    /// </summary>
    bool writeQCComment(List<QCCOMMENTS> thisCommentList, MySQLHelper dbSQL, QACommentType type) {
      string query = string.Empty;
      foreach (QCCOMMENTS lc in thisCommentList) {
        if (lc.status == eStatus.New) {
          query = "Insert Into qccomments ";
          query = setQCCommentQuery(query, true);
          setQCCommentParameters(lc, dbSQL);
          int newid = dbSQL.InsertQuery(query);
          if (newid == -1) {
            return false;
          } else {
            lc.qcc_id.Set(newid);
            lc.status = eStatus.Existing;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Builds a grid for one material and instrument over a time range: one column per defined test
    /// code and one row per distinct run time. Each run holds one value per code, in code order,
    /// plus the run's comments.
    /// </summary>
    public QCCONDENSED readQCDataCondensed(int qcmid, int instid, DateTime dtStart, DateTime dtEnd) {
      MySQLHelper dbSQL = null;
      DataTable dt = new DataTable();
      DataTable results = new DataTable();
      DataTable dtRuns = new DataTable();
      DateTimeHandler localTH = new DateTimeHandler();
      QCCONDENSED thisCondensed = new QCCONDENSED();
      // Each row gives a test's code and id; these become the grid's columns, in query order.
      string query = string.Format("SELECT rs_code, rs_id FROM qcdef LEFT JOIN resultstatic ON rs_id = qcd_rsid WHERE qcd_qcmid = {0} AND qcd_instid = {1}", qcmid, instid);

      try {
        dbSQL = new MySQLHelper();
        dt = dbSQL.dtQuery(query);
        // All three queries share one connection; this one brings back every result in range
        // together with its definition columns, for the in-memory lookups below.
        query = string.Format("SELECT * FROM qcdef LEFT JOIN resultstatic ON rs_id = qcd_rsid LEFT JOIN qcresults ON qcr_rsid = qcd_rsid AND qcr_qcmid = qcd_qcmid AND qcr_instid = qcd_instid WHERE qcd_qcmid = {0} AND qcd_instid = {1} "
          + "And qcr_dtrun >= '{2}' And qcr_dtrun <= '{3}' AND qcr_dtrun IS NOT NULL ORDER BY qcr_dtrun", qcmid, instid, localTH.returnDBDateTime(dtStart), localTH.returnDBDateTime(dtEnd));
        results = dbSQL.dtQuery(query);

        // GROUP BY qcr_dtrun leaves one row per distinct run time; each becomes a QCRUNS, numbered
        // from 1 in time order.
        query = string.Format("SELECT qcr_dtrun FROM qcdef LEFT JOIN resultstatic ON rs_id = qcd_rsid LEFT JOIN qcresults ON qcr_rsid = qcd_rsid AND qcr_qcmid = qcd_qcmid AND qcr_instid = qcd_instid WHERE qcd_qcmid = {0} AND qcd_instid = {1} "
          + "And qcr_dtrun >= '{2}' And qcr_dtrun <= '{3}' AND qcr_dtrun IS NOT NULL GROUP By qcr_dtrun ORDER BY qcr_dtrun", qcmid, instid, localTH.returnDBDateTime(dtStart), localTH.returnDBDateTime(dtEnd));
        dtRuns = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readQCData", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }

      //created codes list
      foreach (DataRow dr in dt.Rows) {
        QCCODES localCode = new QCCODES();
        localCode.code.Set(dr["rs_code"]);
        localCode.id.Set(dr["rs_id"]);
        thisCondensed.codes.Add(localCode);
      }

      //now created run class
      int runCNT = 1;
      TestHelper thisTestHelper = new TestHelper();
      // With 3 codes and 4 distinct run times, this builds 4 runs with 3 values each, 12 cells in
      // all, whether or not every cell has a stored result.
      foreach (DataRow rundt in dtRuns.Rows) {
        QCRUNS thisRun = new QCRUNS();
        thisRun.runDT.Set(rundt["qcr_dtRun"]);
        thisRun.runNum.Set(runCNT++);
        // Run comments are found by type Run and exact run time; the 0 id is not used on that
        // branch of readComments.
        DataTable dtCommentTable = readComments(0, QACommentType.Run, thisRun.runDT.Get());
        foreach (DataRow commentRow in dtCommentTable.Rows) {
          QCCOMMENTS newComment = new QCCOMMENTS();
          newComment.qcc_id.Set(commentRow["qcc_id"]);
          newComment.qcc_qrcid.Set(commentRow["qcc_qcrid"]);
          newComment.qcc_user.Set(commentRow["qcc_user"]);
          newComment.qcc_status.Set(commentRow["qcc_status"]);
          newComment.qcc_comment.Set(commentRow["qcc_comment"]);
          newComment.qcc_dt.Set(commentRow["qcc_dt"]);
          newComment.qcc_type = (QACommentType)commentRow["qcc_type"];
          newComment.status = eStatus.Existing;
          thisRun.comments.Add(newComment);
        }
        // Looping over codes keeps each run's values aligned with thisCondensed.codes by position.
        foreach (DataRow codeRow in dt.Rows) {
          // DataTable.Select filters the in-memory results by this run's time and this code's rs
          // id; if several rows match, only the first is used.
          string findString = string.Format("qcr_dtrun='{0}' AND qcr_rsid={1}", rundt["qcr_dtrun"], codeRow["rs_id"]);
          DataRow[] rows = results.Select(findString);
          QCRESULTS newResult = new QCRESULTS();

          // An empty result and status mark a cell with no measurement; the placeholder keeps the
          // grid rectangular and has no qcr_id.
          if (rows.Length == 0) {
            newResult.qcr_result.Set("");
            newResult.qcr_status.Set("");
          } else {
            newResult.qcr_id.Set(rows[0]["qcr_id"]);
            newResult.qcr_dtrun.Set(rows[0]["qcr_dtrun"]);
            // The raw result is converted into display text through TestHelper, which takes the
            // test id as int?.
            numericResult ldp = thisTestHelper.returnDisplayableResult(codeRow["rs_id"] as int?, rows[0]["qcr_result"].ToString(), " ");
            newResult.qcr_result.Set(ldp.sResult);
            newResult.qcr_wgviol.Set(rows[0]["qcr_wgviol"]);
            newResult.qcr_user.Set(rows[0]["qcr_user"]);
            newResult.qcr_sd.Set(rows[0]["qcr_sd"]);
            newResult.qcr_status.Set(rows[0]["qcr_status"]);
            newResult.status = eStatus.Existing;
          }

          newResult.code.Set(codeRow["rs_code"]);
          thisRun.values.Add(newResult);
        }

        thisCondensed.runs.Add(thisRun);
      }

      return thisCondensed;
    }

    /// <summary>
    /// Updates only the status of one stored point by qcr_id and, if that succeeds, inserts the
    /// point's new comments on the same connection.
    /// </summary>
    public bool writeQCPoint(QCRESULTS thispoint) {
      bool retVal = true;
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        string query = "Update qcresults set qcr_status = @Status Where qcr_id=@Idx";
        clearParameters(dbSQL);
        dbSQL.command.Parameters.AddWithValue("@Status", thispoint.qcr_status.Get());
        dbSQL.command.Parameters.AddWithValue("@Idx", thispoint.qcr_id.Get());
        if (!dbSQL.NonQuery(query)) {
          retVal = false;
        } else {
          //save the comments
          writeQCComment(thispoint.comments, dbSQL, QACommentType.Result);
        }
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
        retVal = false;
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Gives every point of a run the run's status, not each point's own, and writes the run's new
    /// comments.
    /// </summary>
    public bool writeQCValue(QCRUNS thisRun) {
      bool retVal = true;
      MySQLHelper dbSQL = null;
      try {
        dbSQL = new MySQLHelper();
        foreach (QCRESULTS thispoint in thisRun.values) {
          string query = "Update qcresults set qcr_status=@Status Where qcr_id=@Idx";
          clearParameters(dbSQL);
          // Comments are written inside the loop, but writeQCComment marks each inserted comment
          // Existing, so only the first pass inserts them and later passes find nothing New.
          dbSQL.command.Parameters.AddWithValue("@Status", thisRun.status.Get());
          dbSQL.command.Parameters.AddWithValue("@Idx", thispoint.qcr_id.Get());
          dbSQL.NonQuery(query);
          //now update the comments
          writeQCComment(thisRun.comments, dbSQL, QACommentType.Run);
        }
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readQCData", excp.Message.ToString());
        retVal = false;
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Returns the first result whose qccr_id equals id, or null when none does.
    /// </summary>
    public QCCRESULTS findQCCRbyId(List<QCCRESULTS> resultList, int id) {
      return resultList.Find(r => r.qccr_id.Get() == id);
    }

    #endregion READ QC HISTORY

    #region WestGard Violation

    /// <summary>
    /// Looks up a Westgard rule code by id; a database error is logged and the empty string is
    /// returned.
    /// </summary>
    public string returnWGCode(int wgid) {
      MySQLHelper dbSQL = null;
      string retVal = string.Empty;
      try {
        dbSQL = new MySQLHelper();
        retVal = dbSQL.getScalarString(string.Format("Select wg_code from wgrules Where wg_id={0}", wgid));
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "PatientHelper-readCup4WS", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      return retVal;
    }

    /// <summary>
    /// Sets the mean of the loaded points, skipping results that do not parse. For example, "10",
    /// "12" and "x" give 11. Fewer than two points, or none numeric, gives 0.
    /// </summary>
    private void calculateQCMean(QCDATA qcData) {
      if (qcData.qcdataList.Count < 2) {
        qcData.mean = 0.0;
        return;
      }

      List<double> values = new List<double>();
      double cval;
      foreach (QCRESULTS item in qcData.qcdataList) {
        if (double.TryParse(item.qcr_result.Get(), out cval)) {
          values.Add(cval);
        }
      }

      if (values.Count > 0) {
        qcData.mean = values.Average();
      } else {
        qcData.mean = 0.0;
      }
    }

    /// <summary>
    /// Averages every stored result for the material, instrument and test, plus the given value
    /// when it is numeric. For example, stored 10 and 12 with value "14" give 12. Returns false
    /// only when no stored rows exist.
    /// </summary>
    bool calculateQCMean(int qcm, int qcinst, int qcrsid, string value, out double mean) {
      DataTable dt = new DataTable();
      MySQLHelper dbSQL = null;
      mean = 0.0;
      try {
        dbSQL = new MySQLHelper();
        string query = string.Format("Select qcr_result From qcresults where qcr_qcmid={0} And qcr_instid = {1} and qcr_rsid={2}", qcm, qcinst, qcrsid);
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      if (dt.Rows.Count == 0) {
        return false;
      }
      List<double> vdble = new List<double>();
      double cval;
      foreach (DataRow dr in dt.Rows) {
        if (double.TryParse(dr["qcr_result"].ToString(), out cval)) {
          vdble.Add(cval);
        }
      }
      //add our value
      if ((value != string.Empty) && double.TryParse(value, out cval)) {
        vdble.Add(cval);
      }
      mean = vdble.Average();
      return true;
    }

    /// <summary>
    /// Returns the stored results and deviations for one material, instrument and test, newest
    /// first, keeping only rows where both parse. Index 0 is always the most recent stored point,
    /// which every rule in getViolationWG relies on.
    /// </summary>
    private List<WGRESULTS> getQCResults(int? qcm, int? qcinst, int? qcrsid) {
      DataTable dt = new DataTable();
      MySQLHelper dbSQL = null;
      List<WGRESULTS> retVal = new List<WGRESULTS>();
      double result, sd;
      try {
        dbSQL = new MySQLHelper();
        string query = string.Format("Select qcr_result, qcr_sd From qcresults where qcr_qcmid={0} And qcr_instid = {1} and qcr_rsid={2} Order By qcr_dtrun DESC", qcm, qcinst, qcrsid);
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      if (dt.Rows.Count == 0) {
        return retVal;
      }
      foreach (DataRow dr in dt.Rows) {
        if (double.TryParse(dr["qcr_result"].ToString(), out result) && double.TryParse(dr["qcr_sd"].ToString(), out sd)) {
          WGRESULTS wg = new WGRESULTS();
          wg.qcr_result = result;
          wg.qcr_sd = sd;
          retVal.Add(wg);
        }
      }

      return retVal;
    }

    /// <summary>
    /// Computes the current deviation as the raw difference from the definition's mean, not divided
    /// by any SD. For example, mean "100" and value "104" give 4. Returns false when the value does
    /// not parse.
    /// </summary>
    public bool getQCSD(int? qcm, int? qcinst, int? qcrsid, string value, out double sd, out QCDEF thisQCD) {
      thisQCD = getQCD(qcm, qcrsid, qcinst);
      sd = 0.0;
      if (thisQCD == null) {
        return false;
      }
      double currentDV = 0.0, mean = 0.0;
      if (!double.TryParse(value, out currentDV)) {
        return false;
      }

      double.TryParse(thisQCD.qcd_mean.Get(), out mean);
      // A mean that fails to parse stays 0, so the deviation then equals the value itself.
      sd = currentDV - mean;
      return true;
    }

    /// <summary>
    /// Sets the population SD of the loaded numeric results as sqrt(mean of squares − square of
    /// mean). For example, 10 and 12 give mean 11 and mean of squares 122, so the SD is sqrt(1) =
    /// 1.
    /// </summary>
    private void calculateQCsd(QCDATA qcData) {
      List<double> values = new List<double>();
      double cval, mean, mean2, sum2 = 0.0;
      if (qcData.qcdataList.Count == 0) {
        qcData.sd = 0.0;
        return;
      }
      foreach (QCRESULTS item in qcData.qcdataList) {
        if (double.TryParse(item.qcr_result.Get(), out cval)) {
          values.Add(cval);
        }
      }

      // With one numeric value or none, the SD is 0.
      if (values.Count > 1) {
        mean = values.Average();
        foreach (var i in values) {
          sum2 += i * i;
        }
        mean2 = sum2 / values.Count;
        // Dividing by the count rather than count − 1 gives the population SD, not the sample SD.
        qcData.sd = Math.Sqrt(mean2 - mean * mean);
        if (qcData.sd < 0.00001) {
          qcData.sd = 0.0;
        }
      } else {
        qcData.sd = 0.0;
      }
    }

    /// <summary>
    /// Population SD of all stored results for the material, instrument and test, plus the given
    /// value when it is numeric, using the same formula as the private overload. Returns false only
    /// when no stored rows exist.
    /// </summary>
    public bool calculateQCsd(int? qcm, int? qcinst, int? qcrsid, string value, out double sd) {
      DataTable dt = new DataTable();
      MySQLHelper dbSQL = null;
      sd = 0.0;
      try {
        dbSQL = new MySQLHelper();
        string query = string.Format("Select qcr_result From qcresults where qcr_qcmid={0} And qcr_instid = {1} and qcr_rsid={2} Order By qcr_dtrun", qcm, qcinst, qcrsid);
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      if (dt.Rows.Count == 0) {
        return false;
      }
      double cval, mean, mean2, sum = 0.0;
      List<double> values = new List<double>();
      foreach (DataRow dr in dt.Rows) {
        if (double.TryParse(dr["qcr_result"].ToString(), out cval)) {
          values.Add(cval);
        }
      }
      //add our current value
      if ((value != string.Empty) && double.TryParse(value, out cval)) {
        values.Add(cval);
      }
      //calculate the mean.
      mean = values.Average();
      foreach (var i in values) {
        sum += i * i;
      }
      mean2 = sum / values.Count;
      sd = Math.Sqrt(mean2 - mean * mean);
      return true;
    }

    /// <summary>
    /// Same population SD, but over the results stored for one test on one cup in qccresults, plus
    /// the given value when it is numeric.
    /// </summary>
    public bool calculateQCsd(int? cupId_, int? qcrsid, string value, out double sd) {
      DataTable dt = new DataTable();
      MySQLHelper dbSQL = null;
      sd = 0.0;
      try {
        dbSQL = new MySQLHelper();
        string query = string.Format("Select qccr_result From qccresults Where qccr_rsid = {0} and qccr_qccid = {1} ", qcrsid, cupId_);
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      if (dt.Rows.Count == 0) {
        return false;
      }
      double cval, mean, mean2, sum = 0.0;
      List<double> values = new List<double>();
      foreach (DataRow dr in dt.Rows) {
        if (double.TryParse(dr["qccr_result"].ToString(), out cval)) {
          values.Add(cval);
        }
      }
      //add our current value
      if ((value != string.Empty) && double.TryParse(value, out cval)) {
        values.Add(cval);
      }
      //calculate the mean.
      mean = values.Average();
      foreach (var i in values) {
        sum += i * i;
      }
      mean2 = sum / values.Count;
      sd = Math.Sqrt(mean2 - mean * mean);
      return true;
    }

    /// <summary>
    /// Returns the Westgard codes that fire for the current deviation oSD against the rules
    /// configured for this instrument and material. It uses the definition's 2 SD limit and the
    /// newest-first deviation history from getQCResults. Rules are checked in the order their rows
    /// arrive, and a rule's suppression only sees codes added earlier in that loop.
    /// </summary>
    public List<string> getViolationWG(int? qcm, int? qcinst, int? qcrsid, double oValue, double oSD) {
      MySQLHelper dbSQL = null;
      DataTable dt = new DataTable();
      List<string> retVAL = new List<string>();
      string von = string.Empty;
      QCDEF thisQCD = getQCD(qcm, qcrsid, qcinst);
      double mean = 0.0;
      double.TryParse(thisQCD.qcd_mean.Get(), out mean);
      double sdCalc = 0.0;
      double.TryParse(thisQCD.qcd_2sd.Get(), out sdCalc);
      // Halving the stored 2 SD value gives one SD. For example, qcd_2sd "4" makes sdCalc 2, so
      // the 2 SD, 3 SD and 1 SD thresholds below are 4, 6 and 2.
      sdCalc /= 2;

      //result list
      try {
        dbSQL = new MySQLHelper();
        // DISTINCT keeps a rule from being evaluated twice when it is assigned more than once.
        string query = string.Format("SELECT DISTINCT wg_id, wg_code FROM qcwestgard"
          + " INNER JOIN wgrules ON wg_id = qcw_wgid"
          + " WHERE qcw_instid = {0} AND qcw_qcmid = {1}", qcinst, qcm);
        dt = dbSQL.dtQuery(query);
      } catch (Exception excp) {
        logger.logEvnt(xLogger.ErrorType.Database, "QCMaterial", excp.Message.ToString());
      } finally {
        if (dbSQL != null) {
          dbSQL.Disconnect();
        }
      }
      // thissd is the deviation of the current, not yet stored, result; sdList holds only stored
      // results, so the current point is counted separately in every rule.
      double thissd = oSD;
      List<WGRESULTS> sdList = new List<WGRESULTS>();
      // The list is newest first, so index 0 is the point just before the current one.
      sdList = getQCResults(qcm, qcinst, qcrsid);

      // Inside this switch, continue moves straight to the next rule row, the same as break would.
      foreach (DataRow dr in dt.Rows) {
        von = dr["wg_code"].ToString();
        switch (von) {
          #region check 1-2-s

          // Fires beyond 2 SD unless 13S was already added. With the thresholds above, a deviation
          // of -4.5 fires 12S.
          case "12S":
            if (Math.Abs(thissd) > Math.Abs(sdCalc * 2)) {
              if (!retVAL.Contains("13S")) {
                retVAL.Add("12S");
              }
            }
            break;

          #endregion check 1-2-s

          #region check - 1-3s

          // Fires beyond 3 SD and replaces any 12S already added, so the two never appear together
          // whichever of them is checked first.
          case "13S":
            if (Math.Abs(thissd) > Math.Abs(sdCalc * 3)) {
              if (retVAL.Contains("12S")) {
                retVAL.Remove("12S");
              }
              retVAL.Add("13S");
            }

            break;

          #endregion check - 1-3s

          #region check - R-4s

          // Fires when the newest stored deviation and the current one lie on opposite sides, each
          // at least 2 SD out. Math.Sign of 0 is 0, so a zero deviation counts as a side of its
          // own.
          case "R4S":
            if (sdList.Count == 0) {
              continue;
            }
            double lastRef = sdList[0].qcr_sd;
            // For example, with a 2 SD limit of 4, a stored +4.2 followed by a current -4.1 fires
            // R4S.
            if ((Math.Sign(thissd) != Math.Sign(lastRef)) && (Math.Abs(thissd) >= Math.Abs(sdCalc * 2)) && (Math.Abs(lastRef) >= Math.Abs(sdCalc * 2))) {
              retVAL.Add("R4S");
            }
            break;

          #endregion check - R-4s

          #region checkX

          // Consecutive(11) needs the 11 newest stored deviations to share the current sign, which
          // with the current point makes 12 in a row; the 10X, 9X, 8X and 6X rules follow the same
          // pattern.
          case "12X":
            if (Consecutive(11, sdList, thissd)) {
              retVAL.Add("12X");
            }
            break;

          case "10X":
            // Each shorter run is skipped when a longer one was already added, which only works if
            // the longer rule's row came earlier in the loop.
            if (!retVAL.Contains("12X") && Consecutive(9, sdList, thissd)) {
              retVAL.Add("10X");
            }
            break;

          case "9X":
            if (!retVAL.Contains("12X") && !retVAL.Contains("10X") && Consecutive(8, sdList, thissd)) {
              retVAL.Add("9X");
            }
            break;

          case "8X":
            if (!retVAL.Contains("12X") && !retVAL.Contains("10X") && !retVAL.Contains("9X") && Consecutive(7, sdList, thissd)) {
              retVAL.Add("8X");
            }
            break;

          case "6X":
            if (!retVAL.Contains("12X") && !retVAL.Contains("10X") && !retVAL.Contains("9X") && !retVAL.Contains("8X") && Consecutive(5, sdList, thissd)) {
              retVAL.Add("6X");
            }
            break;

          #endregion checkX

          #region check 2-2s

          // Needs at least one stored point; only the newest stored deviation is compared with the
          // current one.
          case "22S":
            if (sdList.Count == 0) {
              continue;
            }
            string dirox = (Math.Sign(thissd) == 1 ? "+" : "-");
            double lastQC = sdList[0].qcr_sd;
            // The latest stored result and the current one both lie beyond 2 SD on the same side.
            if ((Math.Sign(lastQC) == Math.Sign(thissd)) && (Math.Abs(lastQC) > Math.Abs(sdCalc * 2)) && (Math.Abs(thissd) > Math.Abs(sdCalc * 2))) {
              retVAL.Add("22S");
            }

            break;

          #endregion check 2-2s

          #region check 4-1s

          case "41S":
            if (Math.Abs(thissd) < Math.Abs(sdCalc)) {
              continue;
            }
            // Three stored results at least 1 SD away on the same side plus the current one make
            // four.
            int cc = 3;
            // Each stored point must share the current sign and be at least 1 SD out; the first
            // one that does not ends the count, so only an unbroken newest-first streak counts.
            foreach (var lw in sdList) {
              if (Math.Sign(lw.qcr_sd) != Math.Sign(thissd) || Math.Abs(lw.qcr_sd) < Math.Abs(sdCalc)) {
                break;
              }
              cc--;
              // cc drops below zero on later points, so 41S is added at most once.
              if (cc == 0) {
                retVAL.Add("41S");
              }
            }
            break;

          #endregion check 4-1s

          #region 3-1s

          case "31S":
            // Skipped when 41S was already added, so a four-point streak is not reported again as
            // a three-point one.
            if (retVAL.Contains("41S") || Math.Abs(thissd) < Math.Abs(sdCalc)) {
              continue;
            }
            // Two stored results at least 1 SD away plus the current one make three.
            int cc2 = 2;
            foreach (var lw in sdList) {
              if (Math.Sign(lw.qcr_sd) != Math.Sign(thissd) || Math.Abs(lw.qcr_sd) < Math.Abs(sdCalc)) {
                break;
              }
              cc2--;
              if (cc2 == 0) {
                retVAL.Add("31S");
              }
            }
            break;

          #endregion 3-1s

          #region 7T

          // Needs seven stored points; together with the current point they form eight values to
          // compare.
          case "7T":
            if (sdList.Count < 7) {
              continue;
            }
            // The first walk passes when the values fall going back in time, so the series rises
            // steadily toward the current point. For example, current 3 with stored 2.5, 2, 1.5,
            // 1, 0.5, 0, -0.5 fires 7T.
            bool get7 = true;
            double oldValue = thissd;
            double firstValue = thissd;
            int last = 0;
            // The walk starts at index 0, the newest of the seven, and moves toward the oldest.
            // Each step compares a stored deviation with the value seen before it, starting from
            // the current deviation.
            while (last <= 6) {
              if (sdList[last].qcr_sd < oldValue) {
                oldValue = sdList[last].qcr_sd;
                last++;
              } else {
                get7 = false;
                break;
              }
            }

            if (get7) {
              retVAL.Add("7T");
              continue;
            }
            //check the other direction
            get7 = true;
            oldValue = thissd;
            // The second walk passes when the values rise going back in time, so the series falls
            // steadily toward the current point. Ties fail both walks because the comparisons are
            // strict.
            for (int i = 0; i <= 6; i++) {
              if (sdList[i].qcr_sd > oldValue) {
                oldValue = sdList[i].qcr_sd;
              } else {
                get7 = false;
                break;
              }
            }
            if (get7) {
              retVAL.Add("7T");
            }
            break;

          #endregion 7T

          #region 2 of 32s

          // Fires only when the current deviation is at least 2 SD out and one of the two newest
          // stored deviations on the same side is also at least 2 SD out.
          case "2Of32S":
            if (Math.Abs(thissd) < Math.Abs(sdCalc * 2)) {
              continue; //move to the next control
            }
            if (sdList.Count < 2) {
              continue;
            }
            List<WGRESULTS> newSDList;
            // FindAll keeps same-sign points from the whole history, so the two entries checked
            // below are the two newest on that side, not necessarily the last two runs.
            newSDList = sdList.FindAll(wgr => Math.Sign(wgr.qcr_sd) == Math.Sign(thissd));
            if (newSDList.Count >= 2) {
              if (Math.Abs(newSDList[1].qcr_sd) >= Math.Abs(sdCalc * 2) ||
                  Math.Abs(newSDList[0].qcr_sd) >= Math.Abs(sdCalc * 2)) {
                retVAL.Add("2Of32S");
              }
            }
            break;
            #endregion 2 of 32s

        }
      }
      return retVAL;
    }

    /// <summary>
    /// True when the first count_ stored deviations all share sd_'s sign. Returns false at the
    /// first mismatch, or when the list holds fewer than count_ entries.
    /// </summary>
    private bool Consecutive(int count_, List<WGRESULTS> doubleList_, double sd_) {
      foreach (var lw in doubleList_) {
        if (Math.Sign(lw.qcr_sd) != Math.Sign(sd_)) {
          return false;
        }
        if (--count_ == 0) {
          return true;
        }
      }
      return false;
    }

    #endregion WestGard Violation
  }
}
