using System;
using System.IO;
using System.Xml;

namespace Tortavia.MtcKit.BLL
{
    /// <summary>
    /// Texts by key from Language.xml beside the program: each key is an element under the root.
    /// </summary>
    public class LoadLanguage
    {
        private readonly XmlDocument doc = new XmlDocument();

        public LoadLanguage()
        {
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language.xml"));
        }

        public string Language(string key)
        {
            return doc.DocumentElement[key].InnerText;
        }
    }
}
