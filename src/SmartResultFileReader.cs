/*
 * Reads parameters from a result file. It first tries the HDF5 reader and falls back to parsing
 * the file as Calvin data. At most one of the two backends is set after Open, and ArrayType and
 * GetParameterValue query whichever one is present. When neither is set, both return an empty
 * string.
 */
using System;
using Zensaro.Data.Hdf5;
using Zensaro.Data.Calvin;

namespace Zensaro.CytoIVD.QCHistory
{
    /// <summary>
    /// Read the result file (CHP, CyCHP)
    /// </summary>
    public class SmartResultFileReader : IDisposable
    {
        /// <summary>
        /// 文件读取类
        /// </summary>
        private Hdf5ResultFileReader _hdfReader = null;
        /// <summary>
        /// Set only when the HDF5 reader could not open the file.
        /// </summary>
        private CalvinData _calvinData = null;
        public string ArrayType
        {
            get
            {
                if (_hdfReader != null)
                    return _hdfReader.ArrayType;
                else if (_calvinData != null)
                    return FilterHelper.FilterIdentified(_calvinData, "zensaro-array-type");
                else
                    return "";
            }
        }
        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool Open(string fileName)
        {
            try
            {
                _hdfReader = new Hdf5ResultFileReader();
                // A false return and an exception both discard the HDF5 reader, so the Calvin path
                // runs next.
                if (!_hdfReader.Open(fileName))
                {
                    _hdfReader.Dispose();
                    _hdfReader = null;
                }
            }
            catch
            {
                if (_hdfReader != null)
                {
                    _hdfReader.Dispose();
                    _hdfReader = null;
                }
            }

            if (_hdfReader == null)
            {
                try
                {
                    // The file is opened read-only and the stream is closed when the using block
                    // ends.
                    using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        CalvinProcessor.OpenCalvinData(fs, out _calvinData);
                }
                catch
                {
                    // Parse errors are swallowed. The only sign of failure is Open returning
                    // false.
                    _calvinData = null;
                }
            }

            if (_hdfReader == null && null == _calvinData) return false;

            return true;
        }
        /// <summary>
        /// 关闭文件
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // Close leaves _hdfReader set, so later calls still go to the closed reader. Only
            // Dispose clears it.
            if (_hdfReader != null)
                _hdfReader.Close();
            _calvinData = null;
            return true;

        }
        /// <summary>
        /// Release memory stream
        /// </summary>
        public void Dispose()
        {
            if (_hdfReader != null)
            {
                _hdfReader.Dispose();
                _hdfReader = null;
            }
            _calvinData = null;
        }
        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="grp"></param>
        /// <returns></returns>
        public string GetParameterValue(string key, string grp)
        {
            // grp is used only by the HDF5 backend. For Calvin data, the key is looked up through
            // FilterIdentified and the group is ignored.
            if (_hdfReader != null)
                return _hdfReader.GetParameterValue(key, grp);
            else if (_calvinData != null)
                return FilterHelper.FilterIdentified(_calvinData, key);
            else return "";
        }
    }
}
