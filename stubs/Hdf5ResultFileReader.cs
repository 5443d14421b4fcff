// Stand-in for the vendor's HDF5 result file reader (Zensaro.Data.Hdf5), which can't be had here.
// It hands on to the NuGet package PureHDF and reads only attributes of groups.
using System;
using System.Globalization;
using PureHDF;
using PureHDF.VOL.Native;

namespace Zensaro.Data.Hdf5
{
    /// <summary>
    /// Read the parameters (group attributes) of an HDF5 result file
    /// </summary>
    public class Hdf5ResultFileReader : IDisposable
    {
        private const string ArrayTypeAttribute = "zensaro-array-type";

        private NativeFile _file;

        /// <summary>
        /// The root attribute zensaro-array-type
        /// </summary>
        public string ArrayType
        {
            get { return GetParameterValue(ArrayTypeAttribute, ""); }
        }

        /// <summary>
        /// Open an HDF5 file; a file that is not HDF5 throws
        /// </summary>
        public bool Open(string fileName)
        {
            _file = H5File.OpenRead(fileName);
            return true;
        }

        /// <summary>
        /// The attribute key of the group at path grp (the root group when grp is empty), "" when either is absent
        /// </summary>
        public string GetParameterValue(string key, string grp)
        {
            IH5Group group = _file;
            if (!string.IsNullOrEmpty(grp))
            {
                if (!_file.LinkExists(grp))
                {
                    return "";
                }
                group = _file.Group(grp);
            }
            if (!group.AttributeExists(key))
            {
                return "";
            }
            IH5Attribute attribute = group.Attribute(key);
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (attribute.Type.Class)
            {
                case H5DataTypeClass.FloatingPoint:
                    return attribute.Type.Size == 4
                        ? attribute.Read<float>().ToString(invariant)
                        : attribute.Read<double>().ToString(invariant);
                case H5DataTypeClass.FixedPoint:
                    bool signed = attribute.Type.FixedPoint.IsSigned;
                    switch (attribute.Type.Size)
                    {
                        case 1:
                            return signed ? attribute.Read<sbyte>().ToString(invariant) : attribute.Read<byte>().ToString(invariant);
                        case 2:
                            return signed ? attribute.Read<short>().ToString(invariant) : attribute.Read<ushort>().ToString(invariant);
                        case 4:
                            return signed ? attribute.Read<int>().ToString(invariant) : attribute.Read<uint>().ToString(invariant);
                        default:
                            return signed ? attribute.Read<long>().ToString(invariant) : attribute.Read<ulong>().ToString(invariant);
                    }
                default:
                    return attribute.Read<string>();
            }
        }

        public void Close()
        {
            if (_file != null)
            {
                _file.Dispose();
                _file = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
