/*
 * Keeps a process-wide cache of fax recipients and writes single recipients back. ReadPersistent
 * reloads only the rows changed since the DbLastModified watermark and merges them by idx through
 * FaxReceipentModelExtensions.Init. FromDataRow and MakeCbOptions only read the cached list.
 * InsertOrUpdate writes according to the DTO's Status, then changes the cache and broadcasts the
 * FAXRECIPENT key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlClient;
using static QSEnv;
using xEngine.Framework;
using xLogger = peldaBex.xLogger;

namespace peldaBex
{
    public class FaxReceipentModel
    {
        #region Persistent

        /// <summary>
        /// Newest lastmodified seen so far; MinValue makes the first read load every row.
        /// </summary>
        private static DateTime DbLastModified = DateTime.MinValue;

        public static List<FaxReceipentDto> Persistent = new List<FaxReceipentDto>();

        public static List<FaxReceipentDto> ReadPersistent( )
        {
            try
            {
                using (var dbSql = new MySqlClientProxy())
                {
                    var model_ = new FaxReceipentModel();

                    // Starting from a copy lets Init's replace-by-idx merge the changed rows into
                    // the cached ones, and the shared list is swapped only once the merge is done.
                    if ( Persistent.Count > 0 )
                        model_.lDto = Persistent.ToList( );               

                    // Rows with a NULL lastmodified match every time, and the >= comparison reads
                    // rows stamped exactly at the watermark again.
                    var dt_ = dbSql.DtQuery( "Select * from faxrecipients " +
                                        Environment.NewLine + "Where lastmodified IS NULL OR" +
                                        Environment.NewLine + "lastmodified >= '" + DbLastModified.ToMySqlDateTimeString( ) + "'" );
                    
                    if ( dt_.Rows.Count == 0 )
                        return ( Persistent );

                    if ( 0 < dt_.Rows.Count )
                    {
                        var maxDate = dt_.Compute( "MAX(lastmodified)", null );
                        // Example: rows stamped 9:00 and 9:30 move the watermark to 9:30; if all
                        // matched stamps are NULL, the local clock is used instead.
                        DbLastModified = maxDate == DBNull.Value ? DateTime.Now : ( DateTime )maxDate;

                        model_.Init( dt_ );
                    }

                    // Persistent gets a new list instance, so lists handed out earlier keep their
                    // old contents.
                    Persistent = model_.lDto.ToList( );
                    
                    return ( Persistent );
                }
            }
            catch ( Exception ex )
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "FaxReceipent-Persistent", ex.Message);
                // On error the cache keeps its old contents and the caller gets an empty list.
                return new List<FaxReceipentDto>();
            }
        }

        public static FaxReceipentDto FromDataRow(DataRow dr)
        {
            // Matches on the row's idx only; returns null when that recipient is not cached.
            return Persistent.Find(delegate (FaxReceipentDto p) { return p.idx == dr.ToInt("idx"); });
        }


        /// <summary>
        /// The combo lists the cached recipients plus extra option entries; Opts holds the extra
        /// entries' ids, which is Select's -2 when opts is null. Each dto in opts must have an idx,
        /// since the int cast throws on null. The string arguments replace the defaults only when
        /// they are non-empty.
        /// </summary>
        public static xWidgets.ExCb MakeCbOptions(int? facility, string DisplayMember = "", string DropDownColumns = "", string DropDownColumnsHeaders = "", List<FaxReceipentDto> opts = null)
        {

            var excb_ = new xWidgets.ExCb
            {
                DisplayMember = "FullName",
                ValueMember = "idx",
                DropDownColumns = "FullName,Company",
                DropDownColumnsHeaders = "Name" + Environment.NewLine + "Company",
                FacilityCol = "facility",
                FacilityId = facility,                
            };

            if (opts == null)
            {
                excb_.Opts = new List<int> { (int)FaxReceipentDto.Select.idx };
                excb_.Bs = xWidgets.ModelBs.MakeBs( Persistent, new List<FaxReceipentDto> { FaxReceipentDto.Select } );                
            }
            else
            {
                var ints = new List<int>();
                foreach (var dto in opts)
                    ints.Add((int)dto.idx);

                excb_.Opts = ints;
                excb_.Bs = xWidgets.ModelBs.MakeBs( Persistent, opts );
            }

            if ( !string.IsNullOrEmpty( DisplayMember ) )
                excb_.DisplayMember = DisplayMember;

            if ( !string.IsNullOrEmpty( DropDownColumns ) )
                excb_.DropDownColumns = DropDownColumns;

            if ( !string.IsNullOrEmpty( DropDownColumnsHeaders ) )
                excb_.DropDownColumnsHeaders = DropDownColumnsHeaders;

            return ( excb_ );
        }

        #endregion

        #region  Static Members (Insert,Data Handling and DBhelpers)

        /// <summary>
        /// Returns the id after an insert or update and 0 after a delete. Returns -1 when the
        /// insert gives a negative id or an exception is logged.
        /// </summary>
        public static int InsertOrUpdate(FaxReceipentDto dto_)
        {
            try
            {

                using (var dbSql = new MySqlClientProxy())
                {
                    switch (dto_.Status)
                    {
                        case eStatus.New:
                            // setQuery's fNew defaults to true, so this insert has no WHERE
                            // clause, and lastmodified keeps the time the DTO was created.
                            dto_.idx = dbSql.Insert( setQuery(dto_, dbSql, "Insert Into faxrecipients ") );
                            if (dto_.idx < 0)
                                return (-1);

                            AddPersistent(dto_);
                            break;
                        case eStatus.Dirty:
                            // A fresh stamp makes the changed row pass the watermark filter of
                            // later ReadPersistent calls.
                            dto_.lastmodified = DateTime.Now;
                            dbSql.Update( setQuery(dto_, dbSql, "Update faxrecipients ", false ));

                            UpdatePersistent(dto_);
                            break;
                        case eStatus.Delete:
                            dbSql.Delete(string.Format("Delete From faxrecipients Where idx={0}", dto_.idx));

                            DeletePersistent(dto_);
                            return (0);
                    }

                    return (dto_.idx.Value);

                }
            }
            catch (Exception ex)
            {
                xLog.logEvnt(xLogger.ErrorType.Database, "ReportPrinterModel-InsertOrUpdate", ex.Message);
                return ( -1 );
            }
        }

        /// <summary>
        /// Builds INSERT ... SET or UPDATE ... SET with every value added as a parameter through
        /// SetAndAdd; only an update adds WHERE idx.
        /// </summary>
        private static string setQuery(FaxReceipentDto Dto_, MySqlClientProxy dbSQL, string sQuery, bool fNew = true)
        {
            sQuery += " Set fname = " + dbSQL.SetAndAdd("@Fname", Dto_.fname, dbSQL );
            sQuery += " ,lname = " + dbSQL.SetAndAdd("@Lname", Dto_.lname, dbSQL );
            sQuery += " ,company = " + dbSQL.SetAndAdd("@Company", Dto_.company, dbSQL );
            sQuery += " ,faxnumber = " + dbSQL.SetAndAdd("@FaxNumber", Dto_.faxnumber, dbSQL );
            sQuery += " ,facility = " + dbSQL.SetAndAdd("@Facility", Dto_.facility, dbSQL );
            sQuery += " ,lastmodified = " + dbSQL.SetAndAdd("@DTlastmodified", Dto_.lastmodified, dbSQL );
            
            if ( !fNew )
                sQuery += " Where idx = " + dbSQL.SetAndAdd("@IDX", Dto_.idx, dbSQL );

            return ( sQuery );
        }
        

        #endregion

        #region Broadcast (Delete,Add,Update)

        private static void AddPersistent(FaxReceipentDto dto_)
        {
            Persistent.Add(dto_);
            // Every cache change is announced with the FAXRECIPENT key.
            PersistentBroadcast.Broadcast( kvPersistent.FAXRECIPENT );
        }

        private static void DeletePersistent(FaxReceipentDto dto_)
        {
            Persistent.Remove(dto_);
            PersistentBroadcast.Broadcast( kvPersistent.FAXRECIPENT );
        }

        private static void UpdatePersistent(FaxReceipentDto dto_)
        {
            // Remove followed by AddPersistent moves the entry to the end and broadcasts once; a
            // dto_ that is not cached is simply appended.
            Persistent.Remove(dto_);
            AddPersistent(dto_);
        }

        #endregion

        #region Public Members

        public FaxReceipentDto Dto { get; set; }
        /// <summary>
        /// The list that Init fills or merges into; ReadPersistent seeds it with a copy of the
        /// cache.
        /// </summary>
        public List<FaxReceipentDto> lDto { get; set; } = new List<FaxReceipentDto>( );
        
        #endregion

    }

}
