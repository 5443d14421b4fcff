/*
 * Numbered codes for the two data file formats the QC code can name.
 */
namespace Zensaro.CytoIVD.QCHistory
{
    public enum FileFormat
    {
        HDF5=1,
        Calvin=2,
    }
}
