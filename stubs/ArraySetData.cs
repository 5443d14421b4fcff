// Stand-in for the vendor's ARR file SDK (Zensaro.Calvin.ArraySetIO), which can't be had here.
// It reads only the user attributes of an ARR (XML) file.
using System.Collections.Generic;
using System.Xml;

namespace Zensaro.Calvin.ArraySetIO
{
    /// <summary>
    /// One user attribute of an ARR file with its values
    /// </summary>
    public class UserAttribute
    {
        public string Name { get; set; }
        public List<string> UserAttrValueIterator { get; } = new List<string>();
    }

    /// <summary>
    /// What is read from an ARR file
    /// </summary>
    public class ArraySetData
    {
        public List<UserAttribute> UserAttrIterator { get; } = new List<UserAttribute>();
    }

    public static class ArraySetParser
    {
        /// <summary>
        /// Read each UserAttribute element's Name and the text of its Value children into data
        /// </summary>
        public static void Parse(string path, ArraySetData data)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            foreach (XmlElement element in doc.GetElementsByTagName("UserAttribute"))
            {
                UserAttribute attribute = new UserAttribute { Name = element.GetAttribute("Name") };
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child.LocalName == "Value")
                    {
                        attribute.UserAttrValueIterator.Add(child.InnerText);
                    }
                }
                data.UserAttrIterator.Add(attribute);
            }
        }
    }
}
