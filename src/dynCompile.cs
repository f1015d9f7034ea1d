/*
 * Builds C# source for a test case stored in the database, compiles it in memory and runs it,
 * printing progress to the console. Main reads a project ID, a test case ID and a logging flag
 * from the arguments, and GenerateCode assembles the source. That source has helper text from a
 * local file, the project's functions from the script tree, shared project variables as fields,
 * and an OutPut method that declares the case parameters and repeats the case's step script in a
 * loop. GenerateCode also saves the source as a text file before returning it. Main then lists the
 * compile errors, or creates the class and prints what OutPut returns, and failures are shown in a
 * message box.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.CSharp;
using System.Reflection;
using System.CodeDom.Compiler;
using Tortavia.MtcKit.BLL;
using Tortavia.MtcKit.Model;

namespace DynCompile
{
    public class dynCompile   //runner可执行程序
    {
        public static void Main(string[] args)
        {

            LoadLanguage lg=new LoadLanguage();
            CSharpCodeProvider objCSharpCodePrivoder = new CSharpCodeProvider();
            CompilerParameters objCompilerParameters = new CompilerParameters();
            // These references must cover every namespace in the using directives that
            // GenerateCode emits, or the generated source fails to compile.
            objCompilerParameters.ReferencedAssemblies.Add("System.dll");
            objCompilerParameters.ReferencedAssemblies.Add("System.Drawing.dll");
            objCompilerParameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            objCompilerParameters.ReferencedAssemblies.Add("System.Xml.dll");
            objCompilerParameters.ReferencedAssemblies.Add("System.Data.dll");
            objCompilerParameters.ReferencedAssemblies.Add("TQOperate.dll");
            objCompilerParameters.ReferencedAssemblies.Add("Tortavia.MtcKit.BLL.dll");
            objCompilerParameters.GenerateExecutable = false;
            // The assembly is kept in memory and reached through cr.CompiledAssembly rather than
            // loaded from a file.
            objCompilerParameters.GenerateInMemory = true;
            try
            {
                // A missing argument throws IndexOutOfRangeException and a bad one FormatException
                // or OverflowException, all caught below.
                int prjid = Convert.ToInt32(args[0].ToString());
                int testcaseid = Convert.ToInt32(args[1].ToString());
                // Convert.ToBoolean accepts "True" or "False" in any letter case; any other text
                // throws and lands in the outer catch.
                bool showfunclog = Convert.ToBoolean(args[2].ToString());
                // GenerateCode runs inside this try, so database, XML and file errors raised while
                // building the source are also reported by the outer message box.
                CompilerResults cr = objCSharpCodePrivoder.CompileAssemblyFromSource(objCompilerParameters, GenerateCode(prjid, testcaseid, showfunclog));
                if (cr.Errors.HasErrors)
                {
                    // Only errors are printed; warnings are skipped, and nothing is run when any
                    // error exists.
                    foreach (CompilerError ce in cr.Errors)
                        if (ce.IsWarning == false)
                            Console.WriteLine(lg.Language("compileerror") + ce.ErrorText + "(" + ce.Line + "," + ce.Column + ")\n");
                }
                else
                {
                    Console.WriteLine(lg.Language("compilesuccess"));
                    Assembly objAssembly = cr.CompiledAssembly;
                    // The name must match the namespace and class emitted at 152 and 156. Creating
                    // the instance runs the field initializers, including the TQ constructor,
                    // outside the inner try.
                    object objDynamic = objAssembly.CreateInstance("DynamicCodeGenerate.dynamic");
                    // OutPut takes no parameters, so it is invoked with null arguments and returns
                    // the string built at 225.
                    MethodInfo objMI = objDynamic.GetType().GetMethod("OutPut");
                    try
                    {
                        Console.WriteLine(objMI.Invoke(objDynamic, null));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(lg.Language("runfailed"));
                        // An exception thrown by OutPut arrives wrapped in
                        // TargetInvocationException, so the message is the innermost one's text.
                        MessageBox.Show(ex.GetBaseException().Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private static string ReadFunc()//查找function文件
        {
            // OpenOrCreate creates an empty file when it is missing, so the class then gets no
            // helper text instead of failing.
            FileStream fs = File.Open(Application.StartupPath + "\\Utility\\function.csl", FileMode.OpenOrCreate);
            StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("GB2312"));
            string str = sr.ReadToEnd();
            // Closing the reader also closes the underlying FileStream.
            sr.Close();
            sr.Dispose();
            return str;
        }
        private static string GetStep(int ID)//得到脚本步骤
        {
            ScriptBLL sci = new ScriptBLL(DataBaseType.SqlServer);
            // The ID is an int, so the filter text is always numeric. If no row matches, Rows[0]
            // throws.
            DataSet sciDs = sci.GetList("SC_ID = " + ID.ToString());
            string scScript = sciDs.Tables[0].Rows[0]["SC_CONTENT"].ToString();
            return scScript;
        }
        private static XmlNodeList ReadCase(int ID)//读取到参数，参数为xml格式
        {
            ScriptBLL sci = new ScriptBLL(DataBaseType.SqlServer);
            DataSet sciDs = sci.GetList("SC_ID = " + ID.ToString());
            // SC_PARAMETER has to be XML with a MyTQ root. Each element's type, name and value
            // attributes are read in GenerateCode.
            string sPara = sciDs.Tables[0].Rows[0]["SC_PARAMETER"].ToString();
            XmlDocument dmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the stored XML are not
            // fetched.
            dmlDoc.XmlResolver = null;
            dmlDoc.LoadXml(sPara);
            // The descendant axis takes every element under the root at any depth, while the
            // shared variables in GenerateCode take only direct children. So nested parameter elements
            // become locals here but are ignored there.
            XmlNodeList xnList = dmlDoc.SelectNodes("/MyTQ//*");
            return xnList;
        }
        private static string LoadFuncs(int prjid)//加载方法
        {
            string funcstr = "";
            TreeNodeHelper<ScriptInfo> bbh = new TreeNodeHelper<ScriptInfo>("OleScriptTree", DataBaseType.SqlServer);
            ScriptBLL sbll = new ScriptBLL(DataBaseType.SqlServer);

            // The number 21 is passed as NODE_TYPE in the filter. Each matching row's Column5
            // gives the key of a script to fetch.
            DataSet ds = bbh.LodeNodesDataSet(TreeViewType.ScriptTreeView, string.Format("NODE_PIC_ID={0} and NODE_TYPE={1}", prjid, 21));
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                ScriptInfo si = sbll.GetItemInfo(row["Column5"].ToString());
                // Each script becomes a public class member wrapped in braces, so SC_NAME has to
                // read as a member header, such as a return type, a name and parameters. A project
                // with no matching rows yields an empty string.
                funcstr += "public ";
                funcstr += si.SC_NAME + "\r\n{\r\n";
                funcstr += si.SC_CONTENT;
                funcstr += "\r\n}\r\n";
            }
            return funcstr;
        }
        private static string GenerateCode(int PRJID, int TestCaseID, bool bShowFuncLog)//生成代码
        {
            BaseParameterBLL baseparbll = new BaseParameterBLL(DataBaseType.SqlServer);
            DataSet baseparDs = baseparbll.GetList("PA_PRJID = " + PRJID.ToString());
            XmlDocument commonparDoc = new XmlDocument();
            commonparDoc.XmlResolver = null;
            commonparDoc.LoadXml(baseparDs.Tables[0].Rows[0]["PA_COMMONVAR"].ToString());
            // Only direct children of MyTQ are taken, and they become fields of the generated
            // class.
            XmlNodeList commonparnodes = commonparDoc.SelectNodes("/MyTQ/*");

            ScriptBLL sci = new ScriptBLL(DataBaseType.SqlServer);
            DataSet sciDs = sci.GetList("SC_ID = " + TestCaseID.ToString());
            StringBuilder builder = new StringBuilder();
            string functionstr = ReadFunc();
            if (bShowFuncLog == false)
            {
                // Only text matching "tq.LOG_RESULT(Log);" exactly is commented out; any other
                // spacing is left running.
                functionstr = functionstr.Replace("tq.LOG_RESULT(Log);", "//tq.LOG_RESULT(Log);");
            }
            string scriptstr = LoadFuncs(PRJID);
            XmlNodeList xnList = ReadCase(TestCaseID);

            builder.Append("using System;");
            builder.Append(Environment.NewLine);
            builder.Append("using System.Drawing;");
            builder.Append(Environment.NewLine);
            builder.Append("using System.Windows.Forms;");
            builder.Append(Environment.NewLine);
            builder.Append("using System.Xml;");
            builder.Append(Environment.NewLine);
            builder.Append("using System.Data;");
            builder.Append(Environment.NewLine);
            builder.Append("using TQOperate;");
            builder.Append(Environment.NewLine);
            builder.Append("using System.Runtime.InteropServices;");
            builder.Append(Environment.NewLine);
            builder.Append("namespace DynamicCodeGenerate");
            builder.Append(Environment.NewLine);
            builder.Append("{");
            builder.Append(Environment.NewLine);
            builder.Append("     public class dynamic");
            builder.Append(Environment.NewLine);
            builder.Append("     {");
            builder.Append(Environment.NewLine);
            // For example, project 3 and case 17 give "public TQ tq = new TQ(3,17);".
            builder.Append(string.Format("public TQ tq = new TQ({0},{1});", PRJID, TestCaseID));
            builder.Append(Environment.NewLine);
            builder.Append(functionstr);
            builder.Append(Environment.NewLine);              //在此处加入方法
            builder.Append(scriptstr);
            builder.Append(Environment.NewLine);
            // A node without a type, name or value attribute throws NullReferenceException. Types
            // other than Int32 and String are skipped without output.
            foreach (XmlNode commonnode in commonparnodes)
            {
                if (commonnode.Attributes["type"].Value == "System.Int32")
                {
                    // Convert.ToInt32 checks the value before it is emitted, so "5" named Count
                    // gives "int Count = 5;" while "abc" throws FormatException.
                    builder.Append(string.Format("int {0} = {1};", commonnode.Attributes["name"].Value, Convert.ToInt32(commonnode.Attributes["value"].Value)));
                    builder.Append(Environment.NewLine); 
                }
                // Shared variables match "System.String" in any letter case, but case parameters
                // at 191 must match exactly.
                if (commonnode.Attributes["type"].Value.Equals("System.String", StringComparison.OrdinalIgnoreCase))
                {
                    builder.Append(string.Format("string {0} = @\"{1}\";", commonnode.Attributes["name"].Value, commonnode.Attributes["value"].Value.Replace("\"", "\"\"")));
                    builder.Append(Environment.NewLine); 
                }
            }
            builder.Append(Environment.NewLine);
            builder.Append("         public string OutPut()");
            builder.Append(Environment.NewLine);
            builder.Append("         {");
            builder.Append(Environment.NewLine);
            foreach (XmlNode node in xnList)
            {
                // These become locals of OutPut, so one with the same name as a shared field hides
                // that field inside OutPut.
                if (node.Attributes["type"].Value == "System.Int32")
                {
                    // No line break is appended here, unlike the string branch.
                    builder.Append(string.Format("int {0} = {1};", node.Attributes["name"].Value, Convert.ToInt32(node.Attributes["value"].Value)));
                }
                if (node.Attributes["type"].Value == "System.String")
                {
                    // The value goes into a verbatim literal with its quotes doubled, so it reaches
                    // the script as it is stored.
                    builder.Append(string.Format("string {0} = @\"{1}\";", node.Attributes["name"].Value, node.Attributes["value"].Value.Replace("\"", "\"\"")));
                    builder.Append(Environment.NewLine);
                    // Video set to Y starts recording right after its declaration, and recordend
                    // at 221 is emitted whatever the value.
                    if (node.Attributes["name"].Value == "Video" && node.Attributes["value"].Value == "Y")
                    {
                        builder.Append("recordstart(-1);");
                        builder.Append(Environment.NewLine);
                    }
                }
            }
            builder.Append(Environment.NewLine);
            builder.Append("switch_target_num(\"BaseMo\");");
            builder.Append(Environment.NewLine);
            // The generated code compiles only if Loop and Interval are declared somewhere in the
            // assembled text. A Loop of 0 skips the steps, but recordend and DeviceClose still
            // run.
            builder.Append("for (int _num = 0; _num < Loop;_num++ )");
            builder.Append(Environment.NewLine);
            builder.Append("{");
            builder.Append(Environment.NewLine);
            // The pass number is _num+1, so the first pass prints 1.
            builder.Append("Console.WriteLine(\"||| MESSAGE ||| {0}{1}{2}\",tq.lg.Language(\"lp\"),_num+1,tq.lg.Language(\"loopstart\"));");
            builder.Append(Environment.NewLine);
            // Copying the counter into a member named _num lets helper and project functions read
            // the current pass. A member named _num must therefore exist in the assembled text.
            builder.Append("this._num = _num;");
            builder.Append(Environment.NewLine);
            // The step script is pasted verbatim into the loop body, so it must be valid
            // statements in the scope of OutPut.
            builder.Append(GetStep(TestCaseID));
            builder.Append(Environment.NewLine);
            builder.Append("tq.pause(Interval);");
            builder.Append(Environment.NewLine);
            builder.Append("}");
            builder.Append(Environment.NewLine);
            builder.Append("recordend();");
            builder.Append(Environment.NewLine);
            builder.Append("DeviceClose();");
            builder.Append(Environment.NewLine);
            // This string is what Main prints after a successful run.
            builder.Append("              return \"Run Success!\";");
            builder.Append("              Console.ReadLine();");
            builder.Append(Environment.NewLine);
            builder.Append("         }");
            builder.Append(Environment.NewLine);
            builder.Append("     }");
            builder.Append(Environment.NewLine);
            builder.Append("}");

            TreeNodeHelper<ScriptInfo> tnh = new TreeNodeHelper<ScriptInfo>("OleScriptTree", DataBaseType.SqlServer);
            // Here the number 2 is passed as NODE_TYPE. Column7 of the first matching row gives
            // the project name used as the folder name.
            string where = string.Format("NODE_PIC_ID = {0} and NODE_TYPE = 2", PRJID.ToString());
            DataSet ds = tnh.LodeNodesDataSet(TreeViewType.ScriptTreeView, where);
            // CommonInfo.prjName is static, so this assignment also changes the value for any
            // other code reading it.
            CommonInfo.prjName = ds.Tables[0].Rows[0]["Column7"].ToString();
            if (Directory.Exists(Application.StartupPath + "\\Utility\\Script\\" + CommonInfo.prjName) == false)
            {
                Directory.CreateDirectory(Application.StartupPath + "\\Utility\\Script\\" + CommonInfo.prjName);
            }
            string ss = builder.ToString();
            // FileMode.Create overwrites an earlier file of the same case name. The source is
            // saved before compiling, so it is kept even when compilation fails.
            FileStream fs = File.Open(Application.StartupPath + "\\Utility\\Script\\" + CommonInfo.prjName + "\\" + sciDs.Tables[0].Rows[0]["SC_NAME"].ToString() + ".txt", FileMode.Create);
            StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
            sw.Write(ss);
            sw.Flush();
            sw.Close();
            fs.Close();
            // An empty line separates this output from the compile result that Main prints next.
            Console.WriteLine();
            return ss;
        }
    }
}
