/*
 * Seeds a project straight into the database that dynCompile.exe's own config points at, launches
 * the program under mono, and checks its standard output line by line. PutCase first deletes and
 * then inserts the rows in OleScriptTree, Script and BaseParameter. Run passes the project id, the
 * case id and the log flag, then collects the output. Logs keeps only the TQ log lines. Each test
 * uses its own project id, so they share no rows.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

namespace DynCompile.Tests
{
    /// <summary>
    /// Each test puts a project of its own into the database and runs dynCompile.exe from the
    /// output folder as the README's start command does.
    /// </summary>
    public class DynCompileTests
    {
        /// <summary>
        /// Every case gets Loop = 2 and Interval = 500. The first test therefore expects two passes
        /// and a gap of at least 490 ticks between the two steps.
        /// </summary>
        private const string LoopAndInterval = "<p type=\"System.Int32\" name=\"Loop\" value=\"2\"/><p type=\"System.Int32\" name=\"Interval\" value=\"500\"/>";
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void RunLoopsTheStepWithHelpersAndSharedVariables()
        {
            // After XML unescaping, Tail is t"\ and Path is C:\new". The expected line below
            // checks that the quote and backslashes come through into the printed step unchanged.
            PutCase(101, LoopAndInterval + "<p type=\"System.Int32\" name=\"Big\" value=\"40000\"/><p type=\"System.String\" name=\"Path\" value=\"C:\\new&quot;\"/>",
                "Console.WriteLine(\"step \" + Twice(Word) + Count + Tail + Big + Path + \" \" + Environment.TickCount);");
            string[] lines = Run(101, true);

            Assert.Contains("compile success", lines);
            string[] loop = lines.Where(l => l.StartsWith("||| MESSAGE |||") || l.StartsWith("step ")).ToArray();
            // The regex strips the trailing tick count so the step lines can be compared as exact
            // text.
            Assert.Equal(new[] { "||| MESSAGE ||| loop 1 start", "step abab70000t\"\\40000C:\\new\"", "||| MESSAGE ||| loop 2 start", "step abab70000t\"\\40000C:\\new\"" },
                loop.Select(l => Regex.Replace(l, " \\d+$", "")));
            // Split(' ')[2] is the tick count, because the step line is "step", then the joined
            // values with no spaces, then TickCount.
            int[] ticks = loop.Where(l => l.StartsWith("step ")).Select(l => int.Parse(l.Split(' ')[2])).ToArray();
            Assert.True(ticks[1] - ticks[0] >= 490, "no pause of Interval between loops");
            // There is no Video parameter here, so no recordstart line is expected, unlike the
            // third test.
            Assert.Equal(new[] { "switch_target_num BaseMo", "recordend", "DeviceClose" }, Logs(lines));
            // The last non-empty line is taken because output ending in a newline splits into a
            // trailing empty string.
            Assert.Equal("Run Success!", lines.Last(l => l != ""));
        }

        [Fact]
        public void CompileErrorPointsIntoTheSavedCopy()
        {
            PutCase(102, LoopAndInterval, "Console.WriteLine(undeclaredName);");
            // The old copy is deleted first, so the lines read below must have been written by
            // this run.
            string copyPath = Path.Combine(Dir, "Utility", "Script", "Project102", "Case102.txt");
            File.Delete(copyPath);
            string[] lines = Run(102, true);

            // The error line ends in a 1-based (line,column) pair. For example, (5,23) means
            // copy[4] from its 23rd character onward.
            Match error = Regex.Match(string.Join("\n", lines), "^compile error: .*undeclaredName.*\\((\\d+),(\\d+)\\)$", RegexOptions.Multiline);
            Assert.True(error.Success, string.Join("\n", lines));
            string[] copy = File.ReadAllLines(copyPath);
            string at = copy[int.Parse(error.Groups[1].Value) - 1].Substring(int.Parse(error.Groups[2].Value) - 1);
            Assert.StartsWith("undeclaredName", at);
            Assert.DoesNotContain("Run Success!", lines);
        }

        [Fact]
        public void VideoRecordsAndFunctionLogFollowsTheThirdArgument()
        {
            // The same case runs twice, with the log flag true and then false. With Video = Y,
            // "recordstart -1" is expected before the other logs.
            PutCase(40003, LoopAndInterval + "<p type=\"System.String\" name=\"Video\" value=\"Y\"/>", "Console.WriteLine(\"step\");");

            Assert.Equal(new[] { "recordstart -1", "switch_target_num BaseMo", "recordend", "DeviceClose" }, Logs(Run(40003, true)));
            string[] quiet = Run(40003, false);
            // With false, no LOG lines appear, yet the run still reports success.
            Assert.Empty(Logs(quiet));
            Assert.Contains("Run Success!", quiet);
        }

        private static string[] Logs(string[] lines)
        {
            // 12 is the length of the "||| LOG ||| " prefix that TQ.LOG_RESULT writes.
            return lines.Where(l => l.StartsWith("||| LOG ||| ")).Select(l => l.Substring(12)).ToArray();
        }

        private static string[] Run(int prj, bool showFuncLog)
        {
            // The arguments are the project id, the case id prj * 10 and the bool, which
            // string.Format writes as True or False.
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("dynCompile.exe {0} {1} {2}", prj, prj * 10, showFuncLog))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // This lets mono resolve paths written with backslashes or in a different letter case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables.Remove("DISPLAY");  // a message box then throws instead of waiting
            using (Process p = Process.Start(psi))
            {
                // All output is read before WaitForExit, so a child that fills the pipe buffer
                // cannot deadlock the test.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
        }

        /// <summary>
        /// Project prj: its node, one helper function Twice, the shared variables Count = 70000,
        /// Word = "ab" and Tail = t"\, and test case prj * 10 with the given parameter elements and step.
        /// </summary>
        private static void PutCase(int prj, string parameters, string step)
        {
            // Both ids derive from prj. For prj 101 they are 1010 and 1011.
            int caseId = prj * 10, helperId = caseId + 1;
            // Removing the project's earlier rows means each run starts from only the rows
            // inserted below.
            Exec("DELETE FROM OleScriptTree WHERE NODE_PIC_ID = @p0", prj);
            Exec("DELETE FROM Script WHERE SC_ID IN (@p0, @p1)", caseId, helperId);
            Exec("DELETE FROM BaseParameter WHERE PA_PRJID = @p0", prj);
            Exec("INSERT INTO OleScriptTree VALUES (@p0, @p1, 2, NULL, @p2), (@p3, @p1, 21, @p4, NULL)",
                caseId, prj, "Project" + prj, helperId, helperId.ToString());
            Exec("INSERT INTO Script VALUES (@p0, @p1, @p2, @p3), (@p4, 'string Twice(string s)', 'return s + s;', '<MyTQ/>')",
                caseId, "Case" + prj, step, "<MyTQ>" + parameters + "</MyTQ>", helperId);
            Exec("INSERT INTO BaseParameter VALUES (@p0, @p1)", prj,
                "<MyTQ><v type=\"System.Int32\" name=\"Count\" value=\"70000\"/><v type=\"System.string\" name=\"Word\" value=\"ab\"/>" +
                "<v type=\"System.String\" name=\"Tail\" value=\"t&quot;\\\"/></MyTQ>");
        }

        private static void Exec(string sql, params object[] values)
        {
            // The connection string is dynCompile.exe's own "SqlServer" entry, so the seeded rows
            // land in the database that the program reads.
            Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Dir, "dynCompile.exe"));
            using (NpgsqlConnection conn = new NpgsqlConnection(config.ConnectionStrings.ConnectionStrings["SqlServer"].ConnectionString))
            {
                conn.Open();
                NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
                // The values bind by position to @p0, @p1 and so on.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
