/*
 * Builds the input files for one QC history test in its own temporary folder and deletes the
 * folder with everything in it on Dispose. Each writer method uses a fixed file name and returns
 * the full path, so a second call of the same method overwrites the earlier file. The Calvin
 * writer lays out bytes in the order CalvinProcessor reads them: a magic byte, nine bytes of file
 * header, then a generic data header with one nested parent header. The HDF5 writer uses PureHDF
 * to place attributes on the root and on groups QC and Meta.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PureHDF;

namespace Zensaro.CytoIVD.QCHistory.Tests
{
    /// <summary>
    /// Writes the configurations, ARR files and result files of a test into a temporary folder
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public const string ArrayType = "CytoScan750K_Array";

        /// <summary>
        /// Created once per instance with a unique name under the system temp folder, so tests do
        /// not share files.
        /// </summary>
        public string Dir { get; } = Directory.CreateTempSubdirectory("qchistory").FullName;

        public string Path(string name)
        {
            return System.IO.Path.Combine(Dir, name);
        }

        public string HistoryConfig(string fileFormat = "Calvin")
        {
            // The tests expect each column's value from the source its Type names: the result file
            // name, the ARR user attribute named by ixmelorTag, the processor's workflow, output
            // path or machine name, a result file parameter (node names the HDF5 group), or the QC
            // threshold's value, operator or threshold.
            return Write("hist.xml", "<QCHistoryParameters qcpType=\"CytoScan\" fileFormat=\"" + fileFormat + "\" arrayType=\"" + ArrayType + "\" contentVersion=\"1.0\"><ParameterSet>"
                + "<Parameter columnName=\"Result File\" ixmelorTag=\"Result_filename\" Type=\"ResultsFileName\"/>"
                + "<Parameter columnName=\"Barcode\" ixmelorTag=\"AffyBarcode\" Type=\"ARR\"/>"
                + "<Parameter columnName=\"Workflow\" Type=\"WorkflowName\"/>"
                + "<Parameter columnName=\"Output\" Type=\"OutputPath\"/>"
                + "<Parameter columnName=\"Workstation\" Type=\"WorkStationName\"/>"
                + "<Parameter columnName=\"Scan Date\" ixmelorTag=\"zensaro-scan-date\" Type=\"ResultsFile\" node=\"Meta\"/>"
                + "<Parameter columnName=\"MAPD\" ixmelorTag=\"mapd\" Type=\"QCCONFIG\"/>"
                + "<Parameter columnName=\"MAPD Operator\" ixmelorTag=\"mapd\" Type=\"QCCONFIG_OPERATOR\"/>"
                + "<Parameter columnName=\"MAPD Threshold\" ixmelorTag=\"mapd\" Type=\"QCCONFIG_THRESHOLD\"/>"
                + "<Parameter columnName=\"SNPQC\" ixmelorTag=\"snpqc\" Type=\"QCCONFIG\"/>"
                + "<Parameter columnName=\"QC Result\" ixmelorTag=\"QC-Result\" Type=\"QCCONFIG\"/>"
                + "</ParameterSet></QCHistoryParameters>");
        }

        /// <summary>
        /// A QC configuration with mapd &lt;= 0.25 and snpqc (HDF5 group snpqcNode) compared to snpqcValue by snpqcOperator
        /// </summary>
        public string QCConfig(string snpqcOperator = "greater-than-equal", string snpqcValue = "15", string arrayType = ArrayType, string snpqcNode = "QC")
        {
            // The arguments are spliced into the XML unescaped, so they must not contain quotes,
            // ampersands or angle brackets.
            return Write("qc.xml", "<QCConfiguration arrayType=\"" + arrayType + "\"><thresholds>"
                + "<threshold ixmelorTag=\"mapd\" propertyURI=\"zensaro:qc/MAPD\" operator=\"less-than-equal\" value=\"0.25\" node=\"QC\"/>"
                + "<threshold ixmelorTag=\"snpqc\" propertyURI=\"zensaro:qc/SNPQC\" operator=\"" + snpqcOperator + "\" value=\"" + snpqcValue + "\" node=\"" + snpqcNode + "\"/>"
                + "</thresholds></QCConfiguration>");
        }

        public string Arr(string barcode)
        {
            // The user attribute name AffyBarcode matches the ixmelorTag of the Barcode column;
            // ArraySetParser takes the Value child's text as its value.
            return Write("sample.ARR", "<ArraySetFile><UserAttributes><UserAttribute Name=\"AffyBarcode\" Type=\"Text\"><Value>" + barcode
                + "</Value></UserAttribute></UserAttributes></ArraySetFile>");
        }

        /// <summary>
        /// A Calvin result file: array type, mapd and snpqc in the top header, scan date and barcode in its parent header
        /// </summary>
        public string Calvin(float mapd, int snpqc)
        {
            // The parent header carries the scan date as UTF-16 with a trailing NUL, which
            // ValueString trims. It also carries the barcode as ASCII, whose MIME type falls to
            // the ASCII default branch when decoded.
            MemoryStream parent = Header(new List<(string, byte[], string)>
            {
                ("zensaro-scan-date", Encoding.BigEndianUnicode.GetBytes("2026-12-01\0"), "text/plain"),
                ("zensaro-array-barcode", Encoding.ASCII.GetBytes("SB-0042"), "text/ascii"),
            }, null);
            // Numbers are stored big-endian as the raw bytes their MIME type names: the float MAPD
            // as its 32-bit pattern, which HeaderParameter turns back with Int32BitsToSingle, and
            // snpqc as a signed 32-bit integer.
            MemoryStream top = Header(new List<(string, byte[], string)>
            {
                ("zensaro-array-type", Encoding.BigEndianUnicode.GetBytes(ArrayType), "text/plain"),
                ("mapd", BigEndian(BitConverter.SingleToInt32Bits(mapd)), "text/x-calvin-float"),
                ("snpqc", BigEndian(snpqc), "text/x-calvin-integer-32"),
            }, parent);
            MemoryStream file = new MemoryStream();
            // Magic byte 59 and version 1 come first; with the group count 1 and first group
            // position 0 they give the nine bytes CalvinProcessor skips after the magic (1 + 4 +
            // 4).
            file.Write(new byte[] { 59, 1 });
            file.Write(BigEndian(1));
            file.Write(BigEndian(0));
            // No data group follows the header, since the reader stops after the generic data
            // header.
            top.WriteTo(file);
            string path = Path("sample.cychp");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        /// <summary>
        /// An HDF5 result file: array type at the root, mapd and snpqc in group QC, scan date in group Meta
        /// </summary>
        public string Hdf5(float mapd, int snpqc)
        {
            // mapd is written as a float and snpqc as an int, so the reader formats them by their
            // floating-point and signed fixed-point types.
            H5File file = new H5File();
            file.Attributes["zensaro-array-type"] = ArrayType;
            file["QC"] = new H5Group { Attributes = { ["mapd"] = mapd, ["snpqc"] = snpqc } };
            file["Meta"] = new H5Group { Attributes = { ["zensaro-scan-date"] = "2026-12-02" } };
            string path = Path("sample.h5");
            file.Write(path);
            return path;
        }

        private string Write(string name, string content)
        {
            string path = Path(name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Writes one generic data header in ReadHeader's order: data type id and file id as
        /// length-prefixed ASCII, creation time and locale as length-prefixed UTF-16, the
        /// parameters, then the parent count and the parent's bytes.
        /// </summary>
        private static MemoryStream Header(List<(string Name, byte[] Value, string Mime)> parameters, MemoryStream parent)
        {
            MemoryStream header = new MemoryStream();
            foreach (string id in new[] { "zensaro-multi-data", "file-id" })
            {
                header.Write(BigEndian(id.Length));
                header.Write(Encoding.ASCII.GetBytes(id));
            }
            // The reader discards these strings; only their length prefixes must be right.
            WString(header, "2026-12-01T00:00:00Z");
            WString(header, "en-US");
            header.Write(BigEndian(parameters.Count));
            foreach ((string name, byte[] value, string mime) in parameters)
            {
                WString(header, name);
                header.Write(BigEndian(value.Length));
                header.Write(value);
                WString(header, mime);
            }
            // A header with a parent writes count 1 and appends the parent's full bytes, whose own
            // count of 0 ends the reader's recursion.
            header.Write(BigEndian(parent == null ? 0 : 1));
            parent?.WriteTo(header);
            return header;
        }

        private static void WString(Stream stream, string value)
        {
            // The prefix counts UTF-16 code units, not bytes, and the reader doubles it; for
            // example, "en-US" writes 5 followed by 10 bytes.
            stream.Write(BigEndian(value.Length));
            stream.Write(Encoding.BigEndianUnicode.GetBytes(value));
        }

        /// <summary>
        /// Most significant byte first, so 1 becomes 00 00 00 01, the order ReadInt reassembles.
        /// </summary>
        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public void Dispose()
        {
            // The recursive delete removes every file the test wrote, along with the folder.
            Directory.Delete(Dir, true);
        }
    }
}
