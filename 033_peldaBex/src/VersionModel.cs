/*
 * Reads and appends rows of the versions table through a MySqlClientProxy opened per call. Read
 * maps every row into a VersionDto, newest first, and Insert writes one DTO with each column bound
 * as a parameter. Neither keeps state between calls, and the instance lDto list serves only as a
 * buffer inside Read.
 */
namespace peldaBex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using xEngine.Framework;
    using MySqlClient;

    public class VersionModel
    {
        public VersionModel()
        {

        }
        public VersionDto Dto { get; set; }
        public List<VersionDto> lDto = new List<VersionDto>();
		/// <summary>
		/// Rows come back ordered by ver_dt descending, with ties broken by the higher ver_id,
		/// though ver_id itself is not copied. An empty table yields an empty list, and any failure
		/// surfaces as an Exception carrying only the original message.
		/// </summary>
		public static List<VersionDto> Read()
		{
            try
            {
                using (MySqlClient.MySqlClientProxy dbSQL = new MySqlClient.MySqlClientProxy())
                {
                    VersionModel model = new VersionModel();

                    var dt = dbSQL.DtQuery(@"Select * from versions Order By ver_dt DESC, ver_id DESC");
                    if (dt.Rows.Count == 0)
                        return new List<VersionDto>();
                    foreach (DataRow dr in dt.Rows)
                    { 
                        model.lDto.Add(new VersionDto()
                        {
                            ver_dt = dr.DbToDateTime("ver_dt"),
                            ver_who = dr.ToDbString("ver_who"),
                            ver_major = dr.ToDbString("ver_major"),
							ver_minor = dr.ToDbString("ver_minor"),
							ver_build = dr.ToDbString("ver_build"),
							ver_revision = dr.ToDbString("ver_revision"),
                            ver_type = dr.ToInt("ver_type").Value
						
                        });

                    }
                   
                    return model.lDto;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Stores ver_dt as set on the DTO, which defaults to its creation time rather than the
        /// insert time. There is no catch, so database errors reach the caller.
        /// </summary>
        public static void Insert(VersionDto Dto_)
        {
            using (MySqlClient.MySqlClientProxy dbSQL = new MySqlClient.MySqlClientProxy())
            {
                string sQuery = @"Insert Into versions ";

                sQuery += @" Set ver_dt = " + dbSQL.SetAndAdd("@xGUID", Dto_.ver_dt,dbSQL);
                sQuery += @" ,ver_who = " + dbSQL.SetAndAdd("@xName", Dto_.ver_who,dbSQL);
                sQuery += @" ,ver_major = " + dbSQL.SetAndAdd("@xCode", Dto_.ver_major,dbSQL);
                sQuery += @" ,ver_minor = " + dbSQL.SetAndAdd("@xDTcreated", Dto_.ver_minor,dbSQL);
                sQuery += @" ,ver_build = " + dbSQL.SetAndAdd("@xLabelPrinter", Dto_.ver_build,dbSQL);
                sQuery += @" ,ver_revision = " + dbSQL.SetAndAdd("@xFlags", Dto_.ver_revision,dbSQL);
                sQuery += @" ,ver_type = " + dbSQL.SetAndAdd("@xVersionType", Dto_.ver_type, dbSQL);


                dbSQL.Insert(sQuery);
            }
        }
        public static VersionModel Create()
        {
            return new VersionModel();
        }
    }
}
