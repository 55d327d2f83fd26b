/*
 * Keeps card read records and a key setting in XML files through one shared XmlDocument and file
 * name. One of the three Load methods has to run first: it records the file name, creates the file
 * with an XML declaration and the expected root element if the file is missing, and then loads it.
 * The Append methods add a Record element under that root and save the whole document back to the
 * recorded file on every call, while the Get methods search the loaded document in memory. Each
 * method looks up its own root element by name, so it expects the document loaded by the matching
 * Load call.
 */
using System;
using System.Xml;
using System.IO;

namespace solvilia
{
    class XmlHelper
    {
        /// <summary>
        /// Shared by every method; CreateXml writes into it before Load replaces its content from
        /// the file.
        /// </summary>
        private XmlDocument mXmlDoc = new XmlDocument();
        private string mXmlFileName;

        /// <summary>
        /// 创建最顶层节点
        /// </summary>
        /// <param name="xmlName"></param>
        /// <param name="root"></param>
        private void CreateXml(string xmlName, string root)
        {
            //创建类型声明节点  
            XmlDeclaration xmldecl;
            // The declaration comes first, then the single root element; the document has to still
            // be empty here, because XmlDocument rejects a second root element.
            xmldecl = mXmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            mXmlDoc.AppendChild(xmldecl);

            //创建根节点  
            XmlElement xmlelem = mXmlDoc.CreateElement(root);
            mXmlDoc.AppendChild(xmlelem);

            // Saving puts the skeleton on disk so that the Load call that follows finds a valid
            // file.
            mXmlDoc.Save(xmlName);
        }

        public bool LoadICXmlDocument(string xmlName)
        {
            // The file name is kept even when loading fails, so later Append calls still save to
            // it.
            mXmlFileName = xmlName;
            if (!File.Exists(xmlName))
            {
                CreateXml(xmlName, "ICCardRecord");
            }

            try
            {
                mXmlDoc.Load(xmlName);
            }
            catch (System.Exception ex)
            {
                // A load error such as malformed XML is reported as false rather than thrown, but
                // errors from creating a missing file are not caught.
                return false;
            }

            return true;
        }

        public bool LoadIDXmlDocument(string xmlName)
        {
            mXmlFileName = xmlName;
            if (!File.Exists(xmlName))
            {
                CreateXml(xmlName, "IDCardRecord");
            }

            try
            {
                mXmlDoc.Load(xmlName);
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }
        public bool LoadDispersionKeyDocument(string xmlName)
        {
            mXmlFileName = xmlName;
            if (!File.Exists(xmlName))
            {
                // When the file is missing, a default DispersionFactor element is added and saved,
                // and the method returns false even though the in-memory document now holds that
                // default, so GetDispersionFactorKey already returns it.
                CreateXml(xmlName, "CpuCard");
                XmlNode root = mXmlDoc.SelectSingleNode("CpuCard");
                XmlElement cpu_key = mXmlDoc.CreateElement("DispersionFactor");
                cpu_key.SetAttribute("type", "key");
                cpu_key.SetAttribute("note", "分散密钥8字节，每个客户应该不同");
                cpu_key.InnerText = "FFFFFFFFFFFFFFFF";
                root.AppendChild(cpu_key);
                mXmlDoc.Save(mXmlFileName);
                return false;
            }

            try
            {
                mXmlDoc.Load(xmlName);
            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }

        public void AppendICRecordElement(int index, string time, string uid, string hex)
        {
            // Each record gets index, time, uid and hex child elements in that order; the index is
            // not checked against existing records, so duplicates can be stored.
            XmlNode root = mXmlDoc.SelectSingleNode("ICCardRecord");

            XmlElement recordBean = mXmlDoc.CreateElement("Record");
            recordBean.SetAttribute("type", "IC");

            XmlElement r_index = mXmlDoc.CreateElement("index");
            r_index.InnerText = index.ToString();

            XmlElement r_time = mXmlDoc.CreateElement("time");
            r_time.InnerText = time;

            XmlElement r_uid = mXmlDoc.CreateElement("uid");
            r_uid.InnerText = uid;

            XmlElement r_hex = mXmlDoc.CreateElement("hex");
            r_hex.InnerText = hex;

            recordBean.AppendChild(r_index);
            recordBean.AppendChild(r_time);
            recordBean.AppendChild(r_uid);
            recordBean.AppendChild(r_hex);

            root.AppendChild(recordBean);
            mXmlDoc.Save(mXmlFileName);
        }

        public void AppendIDRecordElement(int index, string time, string uid, string hex)
        {
            // Same layout as the IC record, but under IDCardRecord and with type ID.
            XmlNode root = mXmlDoc.SelectSingleNode("IDCardRecord");

            XmlElement recordBean = mXmlDoc.CreateElement("Record");
            recordBean.SetAttribute("type", "ID");

            XmlElement r_index = mXmlDoc.CreateElement("index");
            r_index.InnerText = index.ToString();

            XmlElement r_time = mXmlDoc.CreateElement("time");
            r_time.InnerText = time;

            XmlElement r_uid = mXmlDoc.CreateElement("uid");
            r_uid.InnerText = uid;

            XmlElement r_hex = mXmlDoc.CreateElement("hex");
            r_hex.InnerText = hex;

            recordBean.AppendChild(r_index);
            recordBean.AppendChild(r_time);
            recordBean.AppendChild(r_uid);
            recordBean.AppendChild(r_hex);

            root.AppendChild(recordBean);
            mXmlDoc.Save(mXmlFileName);
        }

        public int GetXmlICRecordCount()
        {
            XmlNode root = mXmlDoc.SelectSingleNode("ICCardRecord");

            // Counts every child node of the root, not only Record elements.
            return root.ChildNodes.Count;

        }

        public int GetXmlIDRecordCount()
        {
            XmlNode root = mXmlDoc.SelectSingleNode("IDCardRecord");
            
            return root.ChildNodes.Count;
        }

        public RecordBean GetICRecord(int index)
        {
            RecordBean recordBean = null;
            // A linear scan compares each record's index text with index.ToString() and returns
            // the first match, or null when none matches; the matched record's time, uid and hex
            // elements are read directly, so each must be present.
            XmlNodeList xmlNodeList = mXmlDoc.SelectSingleNode("ICCardRecord").ChildNodes;
            foreach (XmlNode node in xmlNodeList)
            {
                bool b = false;
                foreach (XmlNode xmlNode in node)
                {
                    XmlElement xmlElement = (XmlElement)xmlNode;

                    if (xmlElement.Name.Equals("index") && xmlElement.InnerText.Equals(index.ToString()))
                    {
                        b = true;
                        break;
                    }
                }

                if (b)
                {
                    recordBean = new RecordBean(node["index"].InnerText, node["time"].InnerText, node["uid"].InnerText, node["hex"].InnerText);
                    break;
                }
            }

            return recordBean;
        }
        public RecordBean GetIDRecord(int index)
        {
            RecordBean recordBean = null;
            // Same search over the IDCardRecord root.
            XmlNodeList xmlNodeList = mXmlDoc.SelectSingleNode("IDCardRecord").ChildNodes;
            foreach (XmlNode node in xmlNodeList)
            {
                bool b = false;
                foreach (XmlNode xmlNode in node)
                {
                    XmlElement xmlElement = (XmlElement)xmlNode;

                    if (xmlElement.Name.Equals("index") && xmlElement.InnerText.Equals(index.ToString()))
                    {
                        b = true;
                        break;
                    }
                }

                if (b)
                {
                    recordBean = new RecordBean(node["index"].InnerText, node["time"].InnerText, node["uid"].InnerText, node["hex"].InnerText);
                    break;
                }
            }

            return recordBean;
        }

        public string GetDispersionFactorKey()
        {
            // Returns the text of the first DispersionFactor child of CpuCard, or null if there is
            // none.
            XmlNodeList xmlNodeList = mXmlDoc.SelectSingleNode("CpuCard").ChildNodes;

            foreach (XmlNode item in xmlNodeList)
            {
                if (item.Name.Equals("DispersionFactor"))
                {                    
                    return item.InnerText;
                }                 
            }
            return null;
        }

        /// <summary>
        /// Plain holder for one record, with each field kept as the text read from the file.
        /// </summary>
        public class RecordBean
        {
            public RecordBean()
            { }
            public RecordBean(string index, string time, string uid, string hex)
            {
                this.index = index;
                this.time = time;
                this.uid = uid;
                this.hex = hex;
            }
            public string index;
            public string time;
            public string uid;
            public string hex;
        }
    }
}
