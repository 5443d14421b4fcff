/*
 * Contract for a QC report component: callers set the input paths, workflow name and array file
 * list, then export report or result entries, save or load a report file, and receive outcomes
 * through the Finished and Error events. The "Find" properties hold configuration file paths, and
 * ArrRequired is a flag callers can read or set.
 */
using System.Collections.Generic;


namespace Zensaro.CytoIVD.QCHistory
{
    public interface IQCReportProcessor
    {
        #region Property==Copy

        string ParamQCType { get; }

        FileFormat ParamFileFormat { get; }

        string ParamArrayType { get; }

        string CYCHPFilePath { get; set; }


        /// <summary>
        /// Write-only, unlike CYCHPFilePath, so implementations only receive this path.
        /// </summary>
        string ResultCYCHPFilePath { set; }

        string OutPutPath { get; set; }

        string WorkflowName { get; set; }

        /// <summary>
        /// Each pair ties an int key to a path string.
        /// </summary>
        List<KeyValuePair<int, string>> ArrFilePath { get; set; }

        #endregion

        #region Property==Find

        string ChasQCConfigFilePath { get; set; }

        string QCHistoryConfigFile { get; set; }

        #endregion

        event QCReportEventHandler Finished;
        event QCReportEventHandler Error;

        List<QCEntity> ExportQCReport();
        List<QCEntity> ExportQCResult();

        bool SaveQCReport(string qcPath, List<QCEntity> qcDataContent);
        string LoadQCReport(string qcPath);

        bool ArrRequired { get; set; }
    }
}
