/*
 * A DataBaseType member's name is the connection string key that DbHelper reads. ScriptInfo
 * carries one Script row's name and content.
 */
namespace Tortavia.MtcKit.Model
{
    public enum DataBaseType
    {
        SqlServer
    }

    public enum TreeViewType
    {
        ScriptTreeView
    }

    public class ScriptInfo
    {
        public string SC_NAME { get; set; }
        public string SC_CONTENT { get; set; }
    }

    public static class CommonInfo
    {
        public static string prjName;
    }
}
