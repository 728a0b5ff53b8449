/*
 * Reads and writes Configuration.xml in the application base directory, where each section is a
 * child of the root and each key is a child of its section. The constructor loads the file once,
 * and a missing or malformed file throws there. As a result, an instance sees only its own writes
 * until a new one is constructed.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace PluginInterface
{
    /// <summary>
    /// 宿主的配置文件：各节（如Systems）下的键元素，值为文本
    /// </summary>
    public class Configuration
    {
        public const string FileName = "Configuration.xml";

        private readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
        private readonly XmlDocument doc = new XmlDocument();

        public Configuration()
        {
            doc.Load(path);
        }

        public Hashtable getSection(string section)
        {
            Hashtable values = new Hashtable();
            foreach (XmlNode key in SectionNode(section).ChildNodes)
            {
                if (key is XmlElement)
                {
                    // Only element children count, with their text trimmed; a repeated key name
                    // keeps the last value.
                    values[key.Name] = key.InnerText.Trim();
                }
            }
            return values;
        }

        /// <summary>
        /// 修改一个值并写回配置文件，宿主下次启动时读到它
        /// </summary>
        public void updateValue(string section, string key, string value)
        {
            XmlNode node = SectionNode(section);
            // Section and key are used as XPath names relative to their parent; a missing key is
            // created, and the whole document is then saved.
            XmlNode keyNode = node.SelectSingleNode(key) ?? node.AppendChild(doc.CreateElement(key));
            keyNode.InnerText = value;
            doc.Save(path);
        }

        private XmlNode SectionNode(string section)
        {
            XmlElement root = doc.DocumentElement;
            // A missing section is appended in memory only, so getSection on it returns an empty
            // table.
            return root.SelectSingleNode(section) ?? root.AppendChild(doc.CreateElement(section));
        }
    }
}
