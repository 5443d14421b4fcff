namespace Zensaro.CytoIVD.QCHistory
{
    /// <summary>
    /// Numbering starts at 1, so an unset DataFrom (0) matches no member. Code that casts to or
    /// from int relies on these explicit numbers.
    /// </summary>
    public enum DataFrom
    {
        /// <summary>
        /// cych file
        /// </summary>
        ResultsFile = 1,
        /// <summary>
        /// arr file
        /// </summary>
        ARR = 2,
        /// <summary>
        /// qcconfig file
        /// </summary>
        QCCONFIG = 3,
        /// <summary>
        /// output path
        /// </summary>
        OutputPath = 4,
        /// <summary>
        /// Product name
        /// </summary>
        WorkflowName = 5,
        ResultsFileName=6,
        QCResult = 7,
        /// <summary>
        /// WorkStationName
        /// </summary>
        WorkStationName = 8,
        QCCONFIG_THRESHOLD = 9,
        QCCONFIG_OPERATOR = 10,
    }
}
