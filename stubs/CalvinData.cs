// Stand-in for the vendor's Calvin file SDK (Zensaro.Data.Calvin), which can't be had here.
// It reads only the file header and the generic data header (with its parameters and parent headers)
// of a Calvin (Command Console generic data) file, the format of CHP/CyCHP result files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// One name/value/MIME type parameter of a generic data header
    /// </summary>
    public class HeaderParameter
    {
        public string Name { get; set; }
        public byte[] Value { get; set; }
        public string MimeType { get; set; }

        /// <summary>
        /// The value decoded by its MIME type
        /// </summary>
        public string ValueString
        {
            get
            {
                switch (MimeType)
                {
                    case "text/plain":
                        return Encoding.BigEndianUnicode.GetString(Value).TrimEnd('\0');
                    case "text/x-calvin-integer-8":
                        return ((sbyte)Value[0]).ToString(CultureInfo.InvariantCulture);
                    case "text/x-calvin-unsigned-integer-8":
                        return Value[0].ToString(CultureInfo.InvariantCulture);
                    case "text/x-calvin-integer-16":
                        return ((short)ReadUInt(2)).ToString(CultureInfo.InvariantCulture);
                    case "text/x-calvin-unsigned-integer-16":
                        return ReadUInt(2).ToString(CultureInfo.InvariantCulture);
                    case "text/x-calvin-integer-32":
                        return ((int)ReadUInt(4)).ToString(CultureInfo.InvariantCulture);
                    case "text/x-calvin-unsigned-integer-32":
                        return ReadUInt(4).ToString(CultureInfo.InvariantCulture);
                    case "text/x-calvin-float":
                        return BitConverter.Int32BitsToSingle((int)ReadUInt(4)).ToString(CultureInfo.InvariantCulture);
                    default: // text/ascii
                        return Encoding.ASCII.GetString(Value).TrimEnd('\0');
                }
            }
        }

        private uint ReadUInt(int size)
        {
            uint result = 0;
            for (int i = 0; i < size; i++)
            {
                result = (result << 8) | Value[i];
            }
            return result;
        }
    }

    /// <summary>
    /// The generic data header of a Calvin file and its parent headers
    /// </summary>
    public class GenericDataHeader
    {
        public List<HeaderParameter> Parameters { get; } = new List<HeaderParameter>();
        public List<GenericDataHeader> ParentDataHeaders { get; } = new List<GenericDataHeader>();
    }

    /// <summary>
    /// The header part of a Calvin file
    /// </summary>
    public class CalvinData
    {
        public GenericDataHeader DataHeader { get; set; }
    }

    public static class CalvinProcessor
    {
        private const byte Magic = 59;

        /// <summary>
        /// Read the file header and the generic data header of a Calvin file; data groups are not read
        /// </summary>
        public static void OpenCalvinData(Stream stream, out CalvinData data)
        {
            BinaryReader reader = new BinaryReader(stream);
            if (reader.ReadByte() != Magic)
            {
                throw new InvalidDataException("Not a Calvin file");
            }
            // version, number of data groups, position of the first group: data groups are not read
            ReadBytes(reader, 9);
            data = new CalvinData();
            data.DataHeader = ReadHeader(reader);
        }

        private static GenericDataHeader ReadHeader(BinaryReader reader)
        {
            GenericDataHeader header = new GenericDataHeader();
            // data type id and file id (STRING), creation time and locale (WSTRING)
            ReadBytes(reader, ReadInt(reader));
            ReadBytes(reader, ReadInt(reader));
            ReadWString(reader);
            ReadWString(reader);
            int count = ReadInt(reader);
            for (int i = 0; i < count; i++)
            {
                HeaderParameter parameter = new HeaderParameter();
                parameter.Name = ReadWString(reader);
                parameter.Value = ReadBytes(reader, ReadInt(reader));
                parameter.MimeType = ReadWString(reader);
                header.Parameters.Add(parameter);
            }
            count = ReadInt(reader);
            for (int i = 0; i < count; i++)
            {
                header.ParentDataHeaders.Add(ReadHeader(reader));
            }
            return header;
        }

        private static int ReadInt(BinaryReader reader)
        {
            byte[] bytes = ReadBytes(reader, 4);
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }

        private static string ReadWString(BinaryReader reader)
        {
            return Encoding.BigEndianUnicode.GetString(ReadBytes(reader, ReadInt(reader) * 2));
        }

        private static byte[] ReadBytes(BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }
    }
}
