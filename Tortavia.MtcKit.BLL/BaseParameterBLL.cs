/*
 * Returns the BaseParameter rows that match a caller-written WHERE condition, read through
 * DbHelper from the database chosen by dbType.
 */
using System.Data;
using Tortavia.MtcKit.Model;

namespace Tortavia.MtcKit.BLL
{
    public class BaseParameterBLL
    {
        private readonly DataBaseType dbType;

        public BaseParameterBLL(DataBaseType dbType)
        {
            this.dbType = dbType;
        }

        public DataSet GetList(string strWhere)
        {
            return DbHelper.Select(dbType, "BaseParameter", strWhere);
        }
    }
}
