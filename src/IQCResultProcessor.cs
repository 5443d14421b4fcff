/*
 * Contract for checking one result file against a QC configuration file: export returns the QC
 * entries, passes the configuration's threshold nodes through an out parameter, and reports
 * success or failure through events.
 */
using System.Collections.Generic;
using System.Xml;

namespace Zensaro.CytoIVD.QCHistory
{
    public interface IQCResultProcessor
    {
        #region Property==Find

        string CYCHPFilePath { get; set; }

        string ResultCYCHPFilePath { set; }

        string ChasQCConfigFilePath { get; set; }

        #endregion

        #region Event

        event QCReportEventHandler Finished;

        event QCReportEventHandler Error;

        #endregion

        #region Function

        List<QCEntity> ExportQCResult(out XmlNodeList xmlList);

        #endregion
    }
}
