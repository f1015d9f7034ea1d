using System;
using System.Threading;
using Tortavia.MtcKit.BLL;

namespace TQOperate
{
    /// <summary>
    /// What the generated script holds as its tq field: the language texts, the pause between
    /// loops and the log lines of the device steps in function.csl.
    /// </summary>
    public class TQ
    {
        public LoadLanguage lg = new LoadLanguage();

        public TQ(int prjid, int testcaseid)
        {
        }

        public void pause(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public void LOG_RESULT(string log)
        {
            Console.WriteLine("||| LOG ||| {0}", log);
        }
    }
}
