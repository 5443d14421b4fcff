/*
 * Signature shared by the Finished and Error events, passing the sender and the QC event details.
 */
namespace Zensaro.CytoIVD.QCHistory
{
    public delegate void QCReportEventHandler(object sender, QCReportEventArgs args);
}
