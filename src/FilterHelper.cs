/*
 * Checks that a CyCHP result agrees with its companion files: its array type against a QC
 * configuration XML, and its barcode against an array-set file. Each check first requires both
 * paths to exist and throws an exception with a ConstResource message if either is missing. The
 * CyCHP values are then read by FilterIdentified from the CalvinData the caller passes in, so the
 * CyCHP path is only tested for existence. Each check returns both compared strings through its
 * out parameters.
 */
using System;
using System.Linq;
using System.IO;
using Zensaro.Data.Calvin;

namespace Zensaro.CytoIVD.QCHistory
{
    public class FilterHelper
    {
        /// <summary>
        /// 比较CHP和 qc config中arraytype 是否匹配
        /// </summary>
        public static bool CheckArrayTypeIsMatch(CalvinData _calvinData, string CYCHPFilePath, string ChasQCConfigFilePath, out string cychparrayType, out string arraytype)
        {
            //1.check whether there Cy CHP or CHAS QC config file
            cychparrayType = string.Empty;
            arraytype = string.Empty;
            if (!File.Exists(CYCHPFilePath))
            {
                throw new Exception(string.Format(ConstResource.DxchpFileNotexist, CYCHPFilePath));
            }
            if (!File.Exists(ChasQCConfigFilePath))
            {
                throw new Exception(string.Format(ConstResource.QCconfigFileNoteexist, ChasQCConfigFilePath));
            }
            //2.cychp arraytype
            cychparrayType = FilterIdentified(_calvinData, "zensaro-array-type");
            //3.qc config file arraytype
            arraytype = GetQCConfigArrayType(ChasQCConfigFilePath);
            //4.the arraytype should match
            if (arraytype != cychparrayType) return false;
            // The comparison is ordinal and case-sensitive, and a missing value on both sides
            // gives "" == "", which still returns true.
            return true;

        }
        /// <summary>
        /// Get the arraytype in the configuration file
        /// </summary>
        public static string GetQCConfigArrayType(string chasQCConfigFilePath)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(chasQCConfigFilePath);
            // This path matches only a root element named QCConfiguration; any other root gives an
            // empty array type, as does a root that lacks the arrayType attribute.
            System.Xml.XmlNode node = doc.SelectSingleNode("QCConfiguration");
            if (node != null)
            {
                System.Xml.XmlElement element = (System.Xml.XmlElement)node;
                return element.GetAttribute("arrayType");
            }
            return string.Empty;
          

        }
        /// <summary>
        /// 检查barcode是否一致
        /// </summary>
        public static bool CheckBarcodeIsMatch(CalvinData _calvinData, string CYCHPFilePath, string ArrFilePath, out string cychpbarcode, out string barcode)
        {
            //1.check CyCHP and QC Matrix file
            cychpbarcode = string.Empty;
            barcode = string.Empty;
            if (!File.Exists(CYCHPFilePath)) throw new Exception(string.Format(ConstResource.DxchpFileNotexist, CYCHPFilePath));
            if (!File.Exists(ArrFilePath)) throw new Exception(string.Format(ConstResource.ArrFileNotexist, ArrFilePath));
            //2. CyCHP barcode
            cychpbarcode = FilterIdentified(_calvinData, "zensaro-array-barcode");
            //3. Matrix file Barcode

            Zensaro.Calvin.ArraySetIO.ArraySetData arraySetData = new Zensaro.Calvin.ArraySetIO.ArraySetData();
            Zensaro.Calvin.ArraySetIO.ArraySetParser.Parse(ArrFilePath, arraySetData);

            // Every attribute is scanned and names are compared case-insensitively, so a later
            // affybarcode attribute overwrites an earlier one. Only the first value of each is
            // taken.
            for (int i = 0; i < arraySetData.UserAttrIterator.Count(); i++)
            {
                string userattrname = arraySetData.UserAttrIterator.ElementAt(i).Name;
                if (userattrname.ToLower().Equals("affybarcode"))
                {
                    if (arraySetData.UserAttrIterator.ElementAt(i).UserAttrValueIterator.Count() > 0)
                        barcode = arraySetData.UserAttrIterator.ElementAt(i).UserAttrValueIterator.ElementAt(0);
                }
            }
            // As with the array type, a barcode missing from both files counts as a match.
            if (barcode != cychpbarcode) return false;
            return true;

        }
        /// <summary>
        /// Looks for a parameter in the data header by case-insensitive exact name, then walks up
        /// parent headers. Returns the first value found, or an empty string.
        /// </summary>
        public static string FilterIdentified(CalvinData _calvinData, string filter)
        {
            var parameters = _calvinData.DataHeader.Parameters;
            foreach (var parameter in parameters)
            {
                if (parameter.Name.ToLower().Equals(filter.ToLower()))
                {
                    return parameter.ValueString;
                }
            }
            var parentHeaders = _calvinData.DataHeader.ParentDataHeaders;
            // Only the first parent is followed at each level, so parameters in sibling parents
            // are never searched.
            while (parentHeaders.Count > 0)
            {
                foreach (var parameter in parentHeaders[0].Parameters)
                {
                    // Parent headers match by substring, so the filter "zensaro-array-type" would
                    // also match a parameter named "zensaro-array-type-x".
                    if (parameter.Name.ToLower().Contains(filter.ToLower()))
                    {
                        return parameter.ValueString;
                    }
                }
                parentHeaders = parentHeaders[0].ParentDataHeaders;
            }
            return string.Empty;
        }
    }
}
