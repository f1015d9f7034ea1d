/*
 * Reads Script rows for the database chosen by dbType: many rows by a raw condition, or one row by
 * id mapped into a ScriptInfo.
 */
using System;
using System.Data;
using Tortavia.MtcKit.Model;

namespace Tortavia.MtcKit.BLL
{
    public class ScriptBLL
    {
        private readonly DataBaseType dbType;

        public ScriptBLL(DataBaseType dbType)
        {
            this.dbType = dbType;
        }

        public DataSet GetList(string strWhere)
        {
            return DbHelper.Select(dbType, "Script", strWhere);
        }

        /// <summary>
        /// The id text goes through Convert.ToInt32, so non-numeric text throws FormatException. An
        /// id with no row throws at Rows[0] rather than returning null.
        /// </summary>
        public ScriptInfo GetItemInfo(string id)
        {
            DataSet ds = DbHelper.Query(dbType, "SELECT * FROM Script WHERE SC_ID = @id", "@id", Convert.ToInt32(id));
            DataRow row = ds.Tables[0].Rows[0];
            ScriptInfo info = new ScriptInfo();
            info.SC_NAME = row["SC_NAME"].ToString();
            info.SC_CONTENT = row["SC_CONTENT"].ToString();
            return info;
        }
    }
}
