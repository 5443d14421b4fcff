/*
 * Exercises the QC history processors end to end against real files written by TestFiles into a
 * temporary folder. Each test builds a history configuration, a QC threshold configuration, an ARR
 * file and a Calvin or HDF5 result file. It then runs QCReportProcessor or QCResultProcessor and
 * checks the exported QCEntity names, values and pass/fail statuses. Messages raised through the
 * processors' Error events are gathered in one list, so a test can assert that none, or exactly
 * the expected ones, occurred. The expected rows are tied to the values TestFiles writes, so
 * changing either side means changing both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using Zensaro.Data.Calvin;

namespace Zensaro.CytoIVD.QCHistory.Tests
{
    public class QCHistoryTests
    {
        /// <summary>
        /// Expected column names in the order of the Parameter elements in TestFiles.HistoryConfig;
        /// report entities must come back in this same order.
        /// </summary>
        private static readonly string[] Columns =
        {
            "Result File", "Barcode", "Workflow", "Output", "Workstation", "Scan Date",
            "MAPD", "MAPD Operator", "MAPD Threshold", "SNPQC", "QC Result",
        };

        /// <summary>
        /// xUnit creates a new class instance for each test, so this list only holds the Error
        /// messages of the current test.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        /// <summary>
        /// Wires a report processor to one test folder: the history config from files, the given
        /// result, QC config and ARR paths, a fixed workflow name and the folder as output path,
        /// with every Error message routed into errors.
        /// </summary>
        private QCReportProcessor Processor(TestFiles files, string result, string qcConfig, string arr)
        {
            QCReportProcessor processor = new QCReportProcessor(files.HistoryConfig());
            processor.Error += (sender, e) => errors.Add(e.Message);
            processor.CYCHPFilePath = result;
            // Only the file name is set here, and the expected Result File column value is that
            // name, such as sample.cychp, not the full path.
            processor.ResultCYCHPFilePath = Path.GetFileName(result);
            processor.ChasQCConfigFilePath = qcConfig;
            processor.ArrFilePath = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, arr) };
            processor.WorkflowName = "Cyto";
            processor.OutPutPath = files.Dir;
            return processor;
        }

        private static QCEntity Find(List<QCEntity> entities, string name)
        {
            return entities.Single(e => e.Name == name);
        }

        /// <summary>
        /// Builds the expected report values in Columns order: Workstation is this machine's name,
        /// the operator and threshold come from the MAPD threshold in QCConfig, and SNPQC is fixed
        /// at 20 because the tests that use Row write snpqc 20 into the result file.
        /// </summary>
        private string[] Row(TestFiles files, string result, string scanDate, string mapd, string qcResult)
        {
            return new[] { result, "SB-0042", "Cyto", files.Dir, Environment.MachineName, scanDate, mapd, "less-than-equal", "0.25", "20", qcResult };
        }

        [Fact]
        public void Constructor_ReadsQCHistoryConfiguration()
        {
            using TestFiles files = new TestFiles();
            // The HDF5 format string is passed so the test sees fileFormat parsed into the
            // FileFormat enum instead of the Calvin default of HistoryConfig.
            QCReportProcessor processor = new QCReportProcessor(files.HistoryConfig("HDF5"));
            Assert.Equal("CytoScan", processor.ParamQCType);
            Assert.Equal(FileFormat.HDF5, processor.ParamFileFormat);
            Assert.Equal(TestFiles.ArrayType, processor.ParamArrayType);
        }

        [Theory]
        [InlineData(0.125f, "0.125", "PASS", "Pass")]
        [InlineData(0.5f, "0.5", "FAIL", "Failed")]
        public void ExportQCReport_Calvin_FillsColumnsAndChecksThresholds(float mapd, string mapdText, string qcResult, string status)
        {
            using TestFiles files = new TestFiles();
            // MAPD is checked against less-than-equal 0.25: 0.125 passes, giving PASS, while 0.5
            // exceeds it and yields Failed on the MAPD Threshold entity and FAIL overall, since
            // SNPQC 20 meets its greater-than-equal 15 threshold in both cases.
            QCReportProcessor processor = Processor(files, files.Calvin(mapd, 20), files.QCConfig(), files.Arr("SB-0042"));
            List<string> finished = new List<string>();
            processor.Finished += (sender, e) => finished.Add(e.Message);

            List<QCEntity> report = processor.ExportQCReport();

            Assert.Equal(Columns, report.Select(e => e.Name));
            // The scan date comes from the parent header of the Calvin file, and the float MAPD is
            // printed in invariant form, so 0.125 reads "0.125".
            Assert.Equal(Row(files, "sample.cychp", "2026-12-01", mapdText, qcResult), report.Select(e => e.Value));
            Assert.Equal(status, Find(report, "MAPD Threshold").Status);
            // A successful export raises Finished exactly once, with the fixed completion text.
            Assert.Equal("导出结果完成", Assert.Single(finished));
            Assert.Empty(errors);
        }

        [Fact]
        public void ExportQCReport_Hdf5_ReadsGroupAttributes()
        {
            using TestFiles files = new TestFiles();
            // In the HDF5 file the scan date sits in group Meta and the QC values in group QC,
            // matching the node attributes of the history and QC configs, so the row carries the
            // HDF5 file's own scan date.
            QCReportProcessor processor = Processor(files, files.Hdf5(0.125f, 20), files.QCConfig(), files.Arr("SB-0042"));

            List<QCEntity> report = processor.ExportQCReport();

            Assert.Equal(Row(files, "sample.h5", "2026-12-02", "0.125", "PASS"), report.Select(e => e.Value));
            Assert.Empty(errors);

            // snpqc is not in group Meta: the missing value fails its numeric threshold
            report = Processor(files, files.Hdf5(0.125f, 20), files.QCConfig("less-than", "30", snpqcNode: "Meta"), files.Arr("SB-0042")).ExportQCReport();
            // With operator less-than 30 the value 20 would pass, so the Failed status shows that
            // the empty value itself fails the comparison instead of being skipped.
            Assert.Equal(("", "Failed"), (Find(report, "SNPQC").Value, Find(report, "SNPQC").Status));
            Assert.Equal("FAIL", Find(report, "QC Result").Value);
        }

        [Fact]
        public void QCReportProcessor_ExportQCResult_ChecksThresholdsOnly()
        {
            using TestFiles files = new TestFiles();
            // Writes snpqc 10, below the default greater-than-equal 15 threshold, so the overall
            // result must be FAIL although MAPD passes.
            QCReportProcessor processor = Processor(files, files.Calvin(0.125f, 10), files.QCConfig(), files.Arr("SB-0042"));

            List<QCEntity> result = processor.ExportQCResult();

            // The test expects ExportQCResult to leave the ARR-sourced Barcode empty even though
            // an ARR file with a barcode is set.
            Assert.Equal("", Find(result, "Barcode").Value);
            Assert.Equal(("0.125", "Pass"), (Find(result, "MAPD").Value, Find(result, "MAPD").Status));
            Assert.Equal(("10", "Failed"), (Find(result, "SNPQC").Value, Find(result, "SNPQC").Status));
            Assert.Equal("FAIL", Find(result, "QC Result").Value);
        }

        [Fact]
        public void SaveQCReport_WritesHeaderOnceThenAppendsRows()
        {
            using TestFiles files = new TestFiles();
            QCReportProcessor processor = Processor(files, files.Calvin(0.125f, 20), files.QCConfig(), files.Arr("SB-0042"));
            List<QCEntity> report = processor.ExportQCReport();

            // The path holds a {0} placeholder, and the loaded file qc1.0.txt shows it is filled
            // with the history config's contentVersion 1.0. The null call must still return true
            // and adds no row.
            Assert.True(processor.SaveQCReport(files.Path("qc{0}.txt"), null));
            Assert.True(processor.SaveQCReport(files.Path("qc{0}.txt"), report));
            Assert.True(processor.SaveQCReport(files.Path("qc{0}.txt"), report));

            // Each saved row is tab-joined and ends with an extra tab and a CRLF; the column
            // header line is built the same way from Columns.
            string row = string.Join("\t", Row(files, "sample.cychp", "2026-12-01", "0.125", "PASS")) + "\t\r\n";
            // After three saves the file holds the version line and column header once, followed
            // by exactly two rows, one per non-null report, so repeated saves append instead of
            // rewriting.
            string expected = "QC History Service Version:1.0\r\n" + string.Join("\t", Columns) + "\t\r\n" + row + row;
            Assert.Equal(expected, processor.LoadQCReport(files.Path("qc1.0.txt")));
            Assert.Empty(errors);
        }

        [Fact]
        public void QCResultProcessor_ExportQCResult_AddsEntityPerThreshold()
        {
            using TestFiles files = new TestFiles();
            // This processor is built from only a result file and a QC config, with no history
            // config or ARR.
            QCResultProcessor processor = new QCResultProcessor { CYCHPFilePath = files.Calvin(0.125f, 10), ChasQCConfigFilePath = files.QCConfig() };
            processor.ResultCYCHPFilePath = "sample.cychp";

            List<QCEntity> result = processor.ExportQCResult(out XmlNodeList thresholds);

            // The out list holds the two threshold elements of QCConfig, mapd and snpqc.
            Assert.Equal(2, thresholds.Count);
            // After the filename and overall result, each threshold adds three entities: its
            // value, then names made from its ixmelorTag with -operator and -value appended.
            Assert.Equal(new[] { "Result Filename", "QC Result", "MAPD", "MAPD-operator", "MAPD-value", "SNPQC", "SNPQC-operator", "SNPQC-value" }, result.Select(e => e.Name));
            Assert.Equal(new[] { "sample.cychp", "FAIL", "0.125", "less-than-equal", "0.25", "10", "greater-than-equal", "15" }, result.Select(e => e.Value));
            // The two entities whose Id starts with the propertyURI prefix give Compare true for
            // MAPD (0.125 <= 0.25) and false for SNPQC (10 is not >= 15).
            Assert.Equal(new[] { true, false }, result.Where(e => e.Id.StartsWith("zensaro:qc/")).Select(e => e.Compare));
        }

        [Fact]
        public void CheckBarcodeIsMatch_ComparesResultFileAndArrBarcodes()
        {
            using TestFiles files = new TestFiles();
            string resultFile = files.Calvin(0.125f, 20);
            CalvinData data;
            using (FileStream stream = File.OpenRead(resultFile))
            {
                CalvinProcessor.OpenCalvinData(stream, out data);
            }

            // The result file's barcode is the parent header parameter written by
            // TestFiles.Calvin, compared with the AffyBarcode user attribute of the ARR; Arr
            // rewrites the same sample.ARR path, so the second call sees the new barcode.
            Assert.True(FilterHelper.CheckBarcodeIsMatch(data, resultFile, files.Arr("SB-0042"), out string resultBarcode, out string arrBarcode));
            Assert.False(FilterHelper.CheckBarcodeIsMatch(data, resultFile, files.Arr("SB-9999"), out resultBarcode, out arrBarcode));
            // The out values come from the failing call and hold both barcodes.
            Assert.Equal(("SB-0042", "SB-9999"), (resultBarcode, arrBarcode));
        }

        [Theory]
        [InlineData("equals", "20", true)]
        [InlineData("not-equals", "20", false)]
        [InlineData("greater-than", "20", false)]
        [InlineData("greater-than", "19", true)]
        [InlineData("greater-than-equal", "20", true)]
        [InlineData("greater-than-equals", "21", false)]
        [InlineData("less-than", "20", false)]
        [InlineData("less-than", "21", true)]
        [InlineData("less-than-equal", "20", true)]
        [InlineData("less-than-equals", "19", false)]
        public void ThresholdOperators_OfBothProcessors(string op, string threshold, bool passed)
        {
            using TestFiles files = new TestFiles();
            // The result file's snpqc is 20 in every case and only the snpqc operator and
            // threshold vary, so each data row is one comparison; for example, greater-than 19
            // passes because 20 > 19.
            string resultFile = files.Calvin(0.125f, 20);
            string qcConfig = files.QCConfig(op, threshold);
            string expected = passed ? "PASS" : "FAIL";

            // Both the plain and the trailing-s operator spellings are covered, and both
            // processors must reach the same PASS or FAIL; MAPD passes in all cases, so the SNPQC
            // comparison alone decides.
            List<QCEntity> report = Processor(files, resultFile, qcConfig, files.Arr("SB-0042")).ExportQCResult();
            List<QCEntity> result = new QCResultProcessor { CYCHPFilePath = resultFile, ChasQCConfigFilePath = qcConfig }.ExportQCResult(out XmlNodeList thresholds);

            Assert.Equal(expected, Find(report, "QC Result").Value);
            Assert.Equal(expected, Find(result, "QC Result").Value);
        }

        [Theory]
        [InlineData("result", "Dx CHP文件不存在", "DX CHP文件不存在")]
        [InlineData("qcconfig", "missing.xml CHP 文件不存在", "QC config文件不存在")]
        [InlineData("arraytype", "缺少文件的错误", "请先选择 QC config xml 文件。")]
        [InlineData("arr", "missing.ARR文件不存在", null)]
        public void Export_ReportsErrorAndReturnsNull(string fault, string reportError, string resultError)
        {
            using TestFiles files = new TestFiles();
            // Each fault replaces exactly one input: a missing result file, a missing QC config, a
            // QC config whose arrayType differs from the history config's, or a missing ARR.
            string resultFile = fault == "result" ? files.Path("missing.cychp") : files.Calvin(0.125f, 20);
            string qcConfig = fault == "qcconfig" ? files.Path("missing.xml") : files.QCConfig(arrayType: fault == "arraytype" ? "OtherArray" : TestFiles.ArrayType);
            QCReportProcessor processor = Processor(files, resultFile, qcConfig, fault == "arr" ? files.Path("missing.ARR") : files.Arr("SB-0042"));
            // With ArrRequired set, a missing ARR is an error;
            // ExportQCReport_MissingArrNotRequired_EmptiesArrColumns shows that without it the ARR
            // columns are only emptied.
            processor.ArrRequired = true;

            Assert.Null(processor.ExportQCReport());
            // Exactly one Error message is raised, with a fixed prefix and suffix around the
            // fault-specific text.
            string message = Assert.Single(errors);
            Assert.StartsWith("提取QC结果失败", message);
            Assert.Contains(reportError, message);
            Assert.EndsWith("请联系技术支持。", message);

            // The ARR case is skipped for QCResultProcessor, which is given no ARR path.
            if (resultError != null)
            {
                QCResultProcessor resultProcessor = new QCResultProcessor { CYCHPFilePath = resultFile, ChasQCConfigFilePath = qcConfig };
                resultProcessor.Error += (sender, e) => errors.Add(e.Message);
                Assert.Null(resultProcessor.ExportQCResult(out XmlNodeList thresholds));
                // errors still holds the report processor's message, so the last entry is the one
                // from QCResultProcessor.
                Assert.Contains(resultError, errors.Last());
            }
        }

        [Fact]
        public void ExportQCReport_MissingArrNotRequired_EmptiesArrColumns()
        {
            using TestFiles files = new TestFiles();
            QCReportProcessor processor = Processor(files, files.Calvin(0.125f, 20), files.QCConfig(), files.Arr("SB-0042"));
            // The first export with a valid ARR fills Barcode; the same processor is then exported
            // again after its ARR path changes.
            Assert.Equal("SB-0042", Find(processor.ExportQCReport(), "Barcode").Value);

            // ArrRequired is left at its default here, so the missing ARR must not raise an error.
            processor.ArrFilePath = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, files.Path("missing.ARR")) };
            List<QCEntity> report = processor.ExportQCReport();

            // Barcode is empty while the threshold checks still give PASS.
            Assert.Equal("", Find(report, "Barcode").Value);
            Assert.Equal("PASS", Find(report, "QC Result").Value);
            Assert.Empty(errors);
        }

        [Fact]
        public void SaveAndLoad_ReportMissingPaths()
        {
            using TestFiles files = new TestFiles();
            QCReportProcessor processor = Processor(files, files.Calvin(0.125f, 20), files.QCConfig(), files.Arr("SB-0042"));

            // Saving into a folder that does not exist returns false and raises an error naming
            // that folder instead of throwing.
            Assert.False(processor.SaveQCReport(files.Path("nodir/qc.txt"), processor.ExportQCReport()));
            // Loading a missing file returns an empty string.
            Assert.Equal("", processor.LoadQCReport(files.Path("missing.txt")));

            // The two messages come in call order: the save error built from the missing folder
            // path, then the load error.
            Assert.Equal(new[] { files.Path("nodir") + "文件不存在。请检查您的文件配置", "检查QC Histroy文件类型" }, errors);
        }
    }
}
