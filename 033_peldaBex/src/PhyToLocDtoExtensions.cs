using System.Collections.Generic;

namespace peldaBex
{
    /// <summary>
    /// Writes physician-to-location links straight to the database through MySQLHelper (the
    /// connection read by readXML), for the tools that run without the query server.
    /// </summary>
    public static class PhyToLocDtoExtensions
    {
        /// <summary>
        /// Inserts every link of list_ into phytolocs and stores its new idx; the link it is called
        /// on only carries the call. Returns false at the first failed insert.
        /// </summary>
        public static bool Write(this PhyToLocDto dto_, List<PhyToLocDto> list_)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                foreach (PhyToLocDto phl in list_)
                {
                    MySQLHelper.clearParameters(dbSQL);
                    dbSQL.command.Parameters.AddWithValue("@DocId", phl.docId);
                    dbSQL.command.Parameters.AddWithValue("@locId", phl.locId);
                    phl.idx = dbSQL.InsertQuery("Insert Into phytolocs Set docId = @DocId, locId = @locId");
                    if (phl.idx == -1)
                    {
                        return false;
                    }
                }
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return true;
        }
    }
}
