/*
 * Converts a binary IBX document to XML. WriteXml checks the header and loads a string table and a
 * property-value table into fields. ProcessAndWriteClass then walks the nested class tree
 * recursively: each class becomes an element, and each property becomes a property element whose
 * name, type and value attributes are resolved through those tables. The tables must be loaded
 * before the class tree is read, because every name and value in the tree is an index into them.
 * Counts, lengths and most indices share one variable-length integer encoding, read by
 * ReadEncodedInt.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Sdk.IO;

namespace Editor.Lib.Legacy.BIG.IBX;

public sealed class IBXReader : FileReader
{
    private string[] _strings = Array.Empty<string>();
    private PropertyValueInfo[] _values = Array.Empty<PropertyValueInfo>();

    public IBXReader(Stream inStream) : base(inStream, false, false)
    {
    }

    public void WriteXml(Stream outputStream, XmlWriterSettings? customSettings = null)
    {
        // Create XML stream
        XmlWriterSettings settings = customSettings ?? new XmlWriterSettings
        {
            Indent = true,
            Encoding = Encoding.ASCII
        };

        // Read header
        // IBXs are usually compressed and contain a header, before the uncompressed header. Skip it if present
        if (ReadBytes(IBXFile.FileTypeUtf8.Length).AsSpan()
                .SequenceEqual(IBXFile.FileTypeUtf8) == false)
        {
            // The wrapped form keeps the plain IBX header at offset 16; if neither offset 0 nor
            // offset 16 starts with the tag, the input is rejected.
            Position = 0x10; // Jump to the uncompressed header
            if (ReadBytes(IBXFile.FileTypeUtf8.Length).AsSpan().SequenceEqual(IBXFile.FileTypeUtf8) == false)
            {
                throw new InvalidDataException("File is not IBX compressed.");
            }
        }

        // The version is stored as an ASCII digit after the tag, so '1' becomes 1; a non-digit
        // gives -1, which casts to 255 and fails the check.
        byte version = (byte)char.GetNumericValue((char)ReadByte());
        if (version is not IBXFile.Version)
        {
            throw new InvalidDataException($"Only IBX version {IBXFile.Version} is supported.");
        }

        // Read the string table
        int stringCount = ReadTableCount();
        _strings = new string[stringCount];
        for (int i = 0; i < stringCount; i++)
        {
            // The stored value is one less than the byte count to read, hence the increment below;
            // the bounds check runs before the increment.
            int length = ReadEncodedInt();
            if (length < 0 || length >= Length - Position)
            {
                throw new InvalidDataException("String length exceeds the file size.");
            }

            length++;
            // CR and LF become the literal text \r and \n, so they survive in attribute values.
            _strings[i] = SanitizeString(ReadSizedString(length));
        }

        // Read the property table
        int propertyCount = ReadTableCount();
        _values = new PropertyValueInfo[propertyCount];
        for (int i = 0; i < propertyCount; i++)
        {
            byte type = ReadByte();
            // The high nibble selects the kind. 0xE0, 0xD0 and 0xC0 reference the string table
            // through a two-byte, one-byte or in-byte index; 0xB0 is a 4-byte float; 0x30, 0x20
            // and 0x10 are integers of 4, 2 and 1 bytes; 0x40 is a bool held in the low nibble.
            // 0x00 and any unlisted nibble keep the type byte itself.
            int propType = type & 0xF0;
            byte[] data = propType switch
            {
                0xE0 => Encoding.UTF8.GetBytes(_strings[ReadUInt16BigEndian()]),
                0xD0 => Encoding.UTF8.GetBytes(_strings[ReadByte()]),
                0xC0 => Encoding.UTF8.GetBytes(_strings[type & 0x3F]),
                0xB0 => ReadBytes(4),
                0x40 => [(byte)(type & 0x0F)],
                0x30 => ReadBytes(4),
                0x20 => ReadBytes(2),
                0x10 => ReadBytes(1),
                0x00 => [type],
                _ => [type]
            };

            _values[i] = new PropertyValueInfo
            {
                Type = propType,
                Data = data
            };
        }

        // Read the class table and write XML
        // Pass and ignore 1 byte before reading the class table
        ReadByte();

        using XmlWriter writer = XmlWriter.Create(outputStream, settings);
        writer.WriteStartDocument();
        // The document has a single root class; nested classes are reached through recursion.
        ProcessAndWriteClass(writer);
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Reads one class header, then its properties, then its subclasses depth-first, so the element
    /// nesting follows the order of the binary data.
    /// </summary>
    private void ProcessAndWriteClass(XmlWriter writer)
    {
        // Deeply nested input throws InsufficientExecutionStackException here instead of
        // overflowing the stack.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        ReadByte(); // Skip one byte before the class body
        int nameIndex = ReadEncodedInt();
        string className = _strings[nameIndex];
        int propCount = ReadEncodedInt();
        int subclassCount = ReadEncodedInt();

        if (string.IsNullOrEmpty(className))
        {
            className = "import"; // File name was empty
        }

        writer.WriteStartElement(className);

        for (int i = 0; i < propCount; i++)
        {
            byte nameType = ReadByte();
            // By default the name index is the low 7 bits of the byte; a 0xC0 high nibble means a
            // two-byte index follows, and 0xA0 a one-byte index. For example, 0x05 names string 5,
            // while 0xA0 followed by 0xC8 names string 200.
            int propertyNameIndex = nameType & 0x7F;
            if ((nameType & 0xF0) == 0xC0)
            {
                propertyNameIndex = ReadUInt16BigEndian();
            }
            else if ((nameType & 0xF0) == 0xA0)
            {
                propertyNameIndex = ReadByte();
            }

            // An index outside _strings or _values throws IndexOutOfRangeException.
            int valueIndex = ReadEncodedInt();
            PropertyInfo property = new()
            {
                Name = _strings[propertyNameIndex],
                Value = _values[valueIndex]
            };

            // Type holds only the high nibble, so 0xD0 falls in the string range and 0x40 is the
            // only value that reaches the bool case.
            string propertyType = property.Value!.Type switch
            {
                >= 0xC0 and <= 0xE0 => "string",
                0xB0 => "float",
                >= 0x00 and <= 0x30 => "int",
                >= 0x40 and <= 0x4F => "bool",
                _ => "unknown"
            };

            writer.WriteStartElement("property");
            writer.WriteAttributeString("name", property.Name);
            writer.WriteAttributeString("type", propertyType);
            writer.WriteAttributeString("value", property.Value!.DataString);
            writer.WriteEndElement();
        }

        for (int i = 0; i < subclassCount; i++)
        {
            ProcessAndWriteClass(writer);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// The top two bits of the first byte choose the width. 0 keeps the low 6 bits as the value
    /// (0x25 gives 37), 0x40 reads one more byte, 0x80 a big-endian ushort, and 0xC0 a big-endian
    /// int that may be negative, which is why callers reject values below zero. The masked value is
    /// always one of these four, so the throwing arm is never reached.
    /// </summary>
    private int ReadEncodedInt()
    {
        byte initial = ReadByte();

        IBXFile.LengthId lengthId = (IBXFile.LengthId)(initial & 0xC0);
        return lengthId switch
        {
            IBXFile.LengthId.TypeAndDataInSameByte => initial & 0x3F,
            IBXFile.LengthId.OneByteDataLengthId => ReadByte(),
            IBXFile.LengthId.TwoByteDataLengthId => ReadUInt16BigEndian(),
            IBXFile.LengthId.FourByteDataLengthId => ReadInt32BigEndian(),
            _ => throw new InvalidOperationException("Unknown length identifier.")
        };
    }

    private int ReadTableCount()
    {
        // Every table entry takes at least one byte
        int count = ReadEncodedInt();
        // Bounding the count by the bytes left stops a corrupt count from forcing a huge array
        // allocation.
        if (count < 0 || count > Length - Position)
        {
            throw new InvalidDataException("Table count exceeds the file size.");
        }

        return count;
    }


    private static string SanitizeString(string inStr)
    {
        inStr = inStr.Replace("\r", "\\r", StringComparison.Ordinal);
        inStr = inStr.Replace("\n", "\\n", StringComparison.Ordinal);
        return inStr;
    }

    private sealed class ClassInfo
    {
        public string? Name { get; set; }
        public List<PropertyInfo> Properties { get; set; } = new List<PropertyInfo>();
        public List<ClassInfo> Children { get; set; } = new List<ClassInfo>();
    }

    private sealed class PropertyInfo
    {
        public string? Name { get; set; }
        public PropertyValueInfo? Value { get; set; }
    }

    /// <summary>
    /// One property-table value: strings are already resolved to UTF-8 bytes, and numbers are the
    /// raw bytes as read.
    /// </summary>
    public sealed class PropertyValueInfo
    {
        public string TypeName => Type switch
        {
            0xE0 => "string",
            0xD0 => "string",
            0xC0 => "string",
            0xB0 => "float",
            0x30 => "uint32",
            0x20 => "uint16",
            0x10 => "uint8",
            0x40 => "bool",
            0x00 => "uint8",
            _ => throw new NotImplementedException($"Unknown property type: {Type}")
        };

        /// <summary>
        /// Text for the XML value attribute, built with the invariant culture. The float goes
        /// through BitConverter and so uses the machine's byte order, while the 2- and 4-byte
        /// integers are read big-endian. Unlisted kinds fall back to dash-separated hex pairs such
        /// as 'A1-0F'.
        /// </summary>
        public string DataString => Type switch
        {
            0xE0 => Encoding.UTF8.GetString(Data),
            0xD0 => Encoding.UTF8.GetString(Data),
            0xC0 => Encoding.UTF8.GetString(Data),
            0xB0 => BitConverter.ToSingle(Data, 0).ToString(System.Globalization
                .CultureInfo.InvariantCulture),
            0x10 => Data[0].ToString(System.Globalization.CultureInfo
                .InvariantCulture),
            0x00 => Data[0].ToString(System.Globalization.CultureInfo
                .InvariantCulture),
            0x20 => BinaryPrimitives.ReadUInt16BigEndian(Data).ToString(System.Globalization
                .CultureInfo.InvariantCulture),
            0x30 => BinaryPrimitives.ReadInt32BigEndian(Data).ToString(System.Globalization
                .CultureInfo.InvariantCulture),
            0x40 => Data[0] == 1 ? "true" : "false",
            _ => BitConverter.ToString(Data)
        };

        /// <summary>
        /// Holds the high nibble of the type byte, not the full byte.
        /// </summary>
        public int Type { get; set; }
        public required byte[] Data { get; set; }
    }
}
