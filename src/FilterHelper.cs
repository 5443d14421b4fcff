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
            return true;

        }
        /// <summary>
        /// Get the arraytype in the configuration file
        /// </summary>
        public static string GetQCConfigArrayType(string chasQCConfigFilePath)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(chasQCConfigFilePath);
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

            Zensaro.Calvin.ArraySetIO.ArraySetData ad = new Zensaro.Calvin.ArraySetIO.ArraySetData();
            Zensaro.Calvin.ArraySetIO.ArraySetParser.Parse(ArrFilePath, ad);

            for (int i = 0; i < ad.UserAttrIterator.Count(); i++)
            {
                string userattrname = ad.UserAttrIterator.ElementAt(i).Name.ToString();
                if (userattrname.ToLower().Equals("affybarcode"))
                {
                    if (ad.UserAttrIterator.ElementAt(i).UserAttrValueIterator.Count() > 0)
                        barcode = ad.UserAttrIterator.ElementAt(i).UserAttrValueIterator.ElementAt(0);
                }
            }
            if (barcode != cychpbarcode) return false;
            return true;

        }
        public static string FilterIdentified(CalvinData _calvinData, string filter)
        {
            var par = _calvinData.DataHeader.Parameters;
            foreach (var mm in par)
            {
                if (mm.Name.ToLower().Equals(filter.ToLower()))
                {
                    return mm.ValueString;
                }
            }
            var store = _calvinData.DataHeader.ParentDataHeaders;
            while (store.Count > 0)
            {
                foreach (var mm in store[0].Parameters)
                {
                    if (mm.Name.ToLower().Contains(filter.ToLower()))
                    {
                        return mm.ValueString;
                    }
                }
                store = store[0].ParentDataHeaders;
            }
            return string.Empty;
        }
    }
}
