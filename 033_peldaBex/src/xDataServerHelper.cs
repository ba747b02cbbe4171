/*
 * Loads every row of the xdataserver table and turns each into an xDataServer with id, guid,
 * address, port, name and creation time, gathered in an xDataServers list. readxDataServers opens
 * a MySQLHelper, runs the query, disconnects in the finally block, then maps the rows through
 * setupDSClass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace peldaBex {
    public class xDataServerHelper {

        private xLogger logger = xLogger.Instance;

        public xDataServers readxDataServers()
        {
            xDataServers l = new xDataServers();

            MySQLHelper mh = null;
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                mh = new MySQLHelper();

                string sql = @"Select * from xdataserver";

                dt = mh.dtQuery( sql );
            } catch ( Exception q)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "xDataServerHelper", q.Message.ToString());
            } finally
            {
                // Checked because the constructor itself may be what threw, leaving mh null.
                if ( mh != null)
                    mh.Disconnect();
            }

            foreach (System.Data.DataRow dr in dt.Rows) {
                l.ListOfDataServers.Add(setupDSClass(dr));
            }

            return l;
        }


        private xDataServer setupDSClass(System.Data.DataRow dr)
        {
            xDataServer xS = new xDataServer();

            xS.xds_id.Set( dr["xds_id"] );
            xS.xds_guid.Set( dr["xds_guid"] );
            xS.xds_ip.Set( dr["xds_ip"] );
            xS.xds_port.Set( dr["xds_port"] );
            xS.xds_name.Set( dr["xds_name"] );
            xS.xds_dtcreated.Set( dr["xds_dtcreated"] );

            // Marks the object as loaded from the database, unlike the New status a
            // default-constructed xDataServer gets.
            xS.status = eStatus.Existing;

            return xS;
        }
    }

    public class xDataServer
    {
        public NullableInt32Container xds_id = new NullableInt32Container();
        public StringContainer xds_guid = new StringContainer();
        public StringContainer xds_ip = new StringContainer();
        public StringContainer xds_port = new StringContainer();
        public DateTimeContainer xds_dtcreated = new DateTimeContainer();
        public StringContainer xds_name = new StringContainer();

        public eStatus status;

        public xDataServer()
        {
            status = eStatus.New;
        }
    }

    public class xDataServers
    {
        public List<xDataServer> ListOfDataServers = new List<xDataServer>();

    }
}
