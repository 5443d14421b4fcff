/*
 * Event arguments carrying a message, an optional exception and a function-info string.
 */
using System;

namespace Zensaro.CytoIVD.QCHistory
{
    public class QCReportEventArgs : EventArgs
    {
        public string Message { get; set; }
        public Exception AppException { get; set; }
        public string FunctionInfo { get; set; }
    }
}
