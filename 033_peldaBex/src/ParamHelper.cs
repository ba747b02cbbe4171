/*
 * Reads and writes name/value settings in the params table, with each row scoped by a module
 * string such as the constant in eParamsModule. ReadParams loads one module's rows into a
 * dictionary. The two write methods look up a row's idx by module and name, update the row when it
 * is found and insert a new one otherwise. Each method uses its own connection and logs errors
 * instead of throwing them.
 */
using System;
using System.Data;
using xEngine.Framework;

namespace peldaBex
{
    public class eParamsModule
    {
        public const string ePainManagement = "PainManagement";
    }

    public class ParamHelper
    {
        private xLogger logger = xLogger.Instance;

        /// <summary>
        /// Returns whatever rows were loaded before any error, so a failed query gives an empty
        /// dictionary rather than null.
        /// </summary>
        public xParamDictionary ReadParams(string module)
        {
            MySQLHelper dbSQL = null;
            xParamDictionary param_ = new xParamDictionary();
            try
            {
                dbSQL = new MySQLHelper();
                dbSQL.command.Parameters.AddWithValue("@Module", module);
                DataTable dt = dbSQL.dtQuery("Select * from params Where module=@Module");
                foreach (DataRow row in dt.Rows)
                {
                    param_.Add(row["name"].ToString(), row["value"].ToString());
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
            return param_;
        }

        public void InserOrReplaceParams(xParamDictionary params_, string module)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                foreach (var param_ in params_)
                {
                    // Clears the previous entry's parameters so that each lookup and write sees
                    // only this entry's module, name and value.
                    this.clearParameters(dbSQL);

                    dbSQL.command.Parameters.AddWithValue("@Module", module);
                    dbSQL.command.Parameters.AddWithValue("@Name", param_.Key);
                    dbSQL.command.Parameters.AddWithValue("@Value", param_.Value);
                    int iIDX = -1;
                    // The assignment inside the condition keeps the found idx for the update. A
                    // result that isn't positive takes the insert branch.
                    if ((iIDX = dbSQL.getScalarInt("Select idx from params Where module=@Module And name=@Name")) > 0)
                    {
                        // iIDX comes from the lookup as an int, so it is interpolated rather than
                        // bound; only the value column changes here.
                        dbSQL.NonQuery($"Update params Set value=@value Where idx={iIDX}");
                    }
                    else
                    {
                        dbSQL.InsertQuery("Insert Into params Set module = @Module, name=@name, value=@value");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
        }

        public void InsertOrReplaceParam(string module, string name, string value)
        {
            MySQLHelper dbSQL = null;
            try
            {
                dbSQL = new MySQLHelper();
                this.clearParameters(dbSQL);

                dbSQL.command.Parameters.AddWithValue("@Module", module);
                dbSQL.command.Parameters.AddWithValue("@Name", name);
                dbSQL.command.Parameters.AddWithValue("@Value", value);
                int iIDX = -1;
                if ((iIDX = dbSQL.getScalarInt("Select idx from params Where module=@Module And name=@Name")) > 0)
                {
                    // Unlike the batch method, this update rewrites module and name as well,
                    // though they equal the values just matched.
                    dbSQL.NonQuery($"Update params Set module = @Module, name=@name, value=@value Where idx={iIDX}");
                }
                else
                {
                    dbSQL.InsertQuery("Insert Into params Set module = @Module, name=@name, value=@value");
                }
            }
            catch (Exception ex)
            {
                logger.logEvnt(xLogger.ErrorType.Database, "CommentHelper", ex.Message);
            }
            finally
            {
                dbSQL?.Disconnect();
            }
        }
        private void clearParameters(MySQLHelper dbSQL)
        {
            // Counts down from the starting Count while always removing index 0, which empties the
            // collection.
            for (int i = dbSQL.command.Parameters.Count; i-- > 0; )
                dbSQL.command.Parameters.RemoveAt(0);
        }

    }
}
