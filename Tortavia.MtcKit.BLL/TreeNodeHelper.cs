/*
 * Reads every row of the table fixed at construction that matches a caller's WHERE condition, from
 * the database chosen by dbType, through DbHelper.Select.
 */
using System.Data;
using Tortavia.MtcKit.Model;

namespace Tortavia.MtcKit.BLL
{
    public class TreeNodeHelper<T>
    {
        private readonly string tableName;
        private readonly DataBaseType dbType;

        public TreeNodeHelper(string tableName, DataBaseType dbType)
        {
            this.tableName = tableName;
            this.dbType = dbType;
        }

        public DataSet LodeNodesDataSet(TreeViewType treeViewType, string strWhere)
        {
            return DbHelper.Select(dbType, tableName, strWhere);
        }
    }
}
