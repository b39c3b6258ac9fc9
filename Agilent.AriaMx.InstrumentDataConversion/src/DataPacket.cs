/*
 * Converts instrument data packets to and from a compact binary form and wraps that form in XML.
 * BinarySerializer walks a type by reflection. Primitives and strings go straight through
 * BinaryWriter and BinaryReader, arrays go element by element, and other types go member by member
 * over their public fields and properties. DataPacket keeps one static BinarySerializer for its
 * own type and uses it in its byte-array constructor and in ReadXml. WriteXml emits the same bytes
 * as BinHex inside a Ramp or Plateau element. No lengths or counts are written, so reading fills
 * arrays that a parameterless constructor has already sized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.InstrumentDataConversion
{
    /// <summary>
    /// Its only state is the target type, so one instance can be reused for any number of Serialize
    /// and Deserialize calls on that type.
    /// </summary>
    public class BinarySerializer
    {
        private Type m_type;

        public BinarySerializer(Type type)
        {
            m_type = type;
        }

        public void Serialize(Stream stream, object obj)
        {
            Serialize(new BinaryWriter(stream), obj);
        }

        /// <summary>
        /// The encoding is chosen from the TypeCode of the configured type, not from the runtime
        /// type of obj. obj must therefore unbox to exactly that type; for example, a boxed int
        /// passed to a serializer built for long throws InvalidCastException.
        /// </summary>
        public void Serialize(BinaryWriter binaryWriter, object obj)
        {
            switch (Type.GetTypeCode(m_type))
            {
                case TypeCode.Boolean:
                    binaryWriter.Write((bool)obj);
                    break;
                case TypeCode.Byte:
                    binaryWriter.Write((byte)obj);
                    break;
                case TypeCode.Char:
                    binaryWriter.Write((char)obj);
                    break;
                case TypeCode.Decimal:
                    binaryWriter.Write((decimal)obj);
                    break;
                case TypeCode.Double:
                    binaryWriter.Write((double)obj);
                    break;
                case TypeCode.Int16:
                    binaryWriter.Write((short)obj);
                    break;
                case TypeCode.Int32:
                    binaryWriter.Write((int)obj);
                    break;
                case TypeCode.Int64:
                    binaryWriter.Write((long)obj);
                    break;
                case TypeCode.SByte:
                    binaryWriter.Write((sbyte)obj);
                    break;
                case TypeCode.Single:
                    binaryWriter.Write((float)obj);
                    break;
                // BinaryWriter prefixes the string with its length, so strings round-trip without
                // outside size information, unlike the array cases below.
                case TypeCode.String:
                    binaryWriter.Write((string)obj);
                    break;
                case TypeCode.UInt16:
                    binaryWriter.Write((ushort)obj);
                    break;
                case TypeCode.UInt32:
                    binaryWriter.Write((uint)obj);
                    break;
                case TypeCode.UInt64:
                    binaryWriter.Write((ulong)obj);
                    break;
                default:
                    // Arrays carry no length in the stream. Only the elements are written, in
                    // index order, so the reader must already know each array's size.
                    if (m_type.IsArray)
                    {
                        var array = (Array)obj;
                        var elementType = m_type.GetElementType();
                        // Jagged byte and char arrays write each inner array's contents back to
                        // back with no lengths. For example, two byte[3] elements become six bytes
                        // with no separators.
                        if (elementType == typeof(byte[]))
                        {
                            foreach (byte[] element in array)
                                binaryWriter.Write(element);
                        }
                        else if (elementType == typeof(char[]))
                        {
                            foreach (char[] element in array)
                                binaryWriter.Write(element);
                        }
                        else
                        {
                            // Any other element type, including inner arrays such as ushort[],
                            // gets its own serializer and recurses. A ushort[6][96] therefore
                            // becomes 576 consecutive two-byte values.
                            var binarySerializer = new BinarySerializer(elementType);
                            foreach (var element in array)
                                binarySerializer.Serialize(binaryWriter, element);
                        }
                    }
                    else if (!m_type.IsPrimitive)
                    {
                        // GetMembers() returns only public members, and the mask keeps the fields
                        // and properties among them. The byte layout follows the order of this
                        // enumeration, and Deserialize repeats the same query to read members
                        // back.
                        IEnumerable<MemberInfo> members = m_type.GetMembers().Where(member => (member.MemberType & (MemberTypes.Field | MemberTypes.Property)) > 0);

                        foreach (MemberInfo member in members)
                        {
                            if (member.MemberType == MemberTypes.Field)
                            {
                                var binarySerializer = new BinarySerializer(((FieldInfo)member).FieldType);
                                binarySerializer.Serialize(binaryWriter, m_type.GetField(member.Name).GetValue(obj));
                            }
                            else if (member.MemberType == MemberTypes.Property)
                            {
                                var binarySerializer = new BinarySerializer(((PropertyInfo)member).PropertyType);
                                binarySerializer.Serialize(binaryWriter, m_type.GetProperty(member.Name).GetValue(obj, null));
                            }
                        }
                    }
                    else
                        throw new NotSupportedException("BinarySerializer - \"" + m_type.Name + "\" type is not supported");
                    break;
            }
            // Every call flushes, nested ones included. This pushes the bytes into the underlying
            // stream before a caller such as WriteXml reads it back.
            binaryWriter.Flush();
        }

        public object Deserialize(Stream stream)
        {
            return Deserialize(new BinaryReader(stream), null);
        }

        public object Deserialize(BinaryReader binaryReader)
        {
            return Deserialize(binaryReader, null);
        }

        /// <summary>
        /// obj is the existing value to fill. For scalars and objects it is ignored and replaced.
        /// For arrays it must be an already allocated array whose length decides how many elements
        /// are read, and for byte[] or char[] elements, each inner length decides how much of each
        /// element is read.
        /// </summary>
        private object Deserialize(BinaryReader binaryReader, object obj)
        {
            switch (Type.GetTypeCode(m_type))
            {
                case TypeCode.Boolean:
                    obj = binaryReader.ReadBoolean();
                    break;
                case TypeCode.Byte:
                    obj = binaryReader.ReadByte();
                    break;
                case TypeCode.Char:
                    obj = binaryReader.ReadChar();
                    break;
                case TypeCode.Decimal:
                    obj = binaryReader.ReadDecimal();
                    break;
                case TypeCode.Double:
                    obj = binaryReader.ReadDouble();
                    break;
                case TypeCode.Int16:
                    obj = binaryReader.ReadInt16();
                    break;
                case TypeCode.Int32:
                    obj = binaryReader.ReadInt32();
                    break;
                case TypeCode.Int64:
                    obj = binaryReader.ReadInt64();
                    break;
                case TypeCode.SByte:
                    obj = binaryReader.ReadSByte();
                    break;
                case TypeCode.Single:
                    obj = binaryReader.ReadSingle();
                    break;
                case TypeCode.String:
                    obj = binaryReader.ReadString();
                    break;
                case TypeCode.UInt16:
                    obj = binaryReader.ReadUInt16();
                    break;
                case TypeCode.UInt32:
                    obj = binaryReader.ReadUInt32();
                    break;
                case TypeCode.UInt64:
                    obj = binaryReader.ReadUInt64();
                    break;
                default:
                    if (m_type.IsArray)
                    {
                        var array = (Array)obj;
                        var elementType = m_type.GetElementType();
                        if (elementType == typeof(byte[]))
                        {
                            for (int index = 0; index < array.Length; index++)
                            {
                                var element = (byte[])array.GetValue(index);
                                // Reads exactly as many bytes as the placeholder element holds and
                                // replaces the element, so a pre-sized byte[4] consumes four
                                // bytes.
                                array.SetValue(binaryReader.ReadBytes(element.Length), index);
                            }
                        }
                        else if (elementType == typeof(char[]))
                        {
                            for (int index = 0; index < array.Length; index++)
                            {
                                var element = (char[])array.GetValue(index);
                                array.SetValue(binaryReader.ReadChars(element.Length), index);
                            }
                        }
                        else
                        {
                            var binarySerializer = new BinarySerializer(elementType);
                            for (int index = 0; index < array.Length; index++)
                                array.SetValue(binarySerializer.Deserialize(binaryReader, array.GetValue(index)), index);
                        }
                    }
                    else if (!m_type.IsPrimitive)
                    {
                        // The object is created through its public parameterless constructor,
                        // which must exist. That constructor is what sizes array members before
                        // they are read.
                        obj = m_type.GetConstructor(new Type[0]).Invoke(null);
                        IEnumerable<MemberInfo> members = m_type.GetMembers().Where(member => (member.MemberType & (MemberTypes.Field | MemberTypes.Property)) > 0);
                        foreach (MemberInfo member in members)
                        {
                            if (member.MemberType == MemberTypes.Field)
                            {
                                var innerType = ((FieldInfo)member).FieldType;
                                var binarySerializer = new BinarySerializer(innerType);
                                // Array members are read into the instance the constructor just
                                // created rather than into a new array, then assigned back. Scalar
                                // members are read fresh.
                                if (innerType.IsArray)
                                    m_type.GetField(member.Name).SetValue(obj, binarySerializer.Deserialize(binaryReader, m_type.GetField(member.Name).GetValue(obj)));
                                else
                                    m_type.GetField(member.Name).SetValue(obj, binarySerializer.Deserialize(binaryReader));
                            }
                            else if (member.MemberType == MemberTypes.Property)
                            {
                                var innerType = ((PropertyInfo)member).PropertyType;
                                var binarySerializer = new BinarySerializer(innerType);
                                if (innerType.IsArray)
                                    m_type.GetProperty(member.Name).SetValue(obj, binarySerializer.Deserialize(binaryReader, m_type.GetProperty(member.Name).GetValue(obj, null)), null);
                                else
                                    m_type.GetProperty(member.Name).SetValue(obj, binarySerializer.Deserialize(binaryReader), null);
                            }
                        }
                    }
                    else
                        throw new NotSupportedException("BinarySerializer - \"" + m_type.Name + "\" type is not supported");
                    break;
            }
            return obj;
        }
    }

    public class DataPacket : System.Xml.Serialization.IXmlSerializable
    {
        private static BinarySerializer s_binarySerializer;

        /// <summary>
        /// One serializer for the whole DataPacket type is shared by every instance and by both the
        /// binary and the XML paths.
        /// </summary>
        static DataPacket()
        {
            s_binarySerializer = new BinarySerializer(typeof(DataPacket));
        }

        /// <summary>
        /// Sizes DyeWellData to 6 rows of 96 values, a shape the binary reader depends on. A
        /// packet's payload is 4 one-byte fields, 2 two-byte fields and 6 × 96 × 2 = 1152 bytes,
        /// 1160 bytes in all.
        /// </summary>
        public DataPacket()
        {
            DyeWellData = new ushort[6][];
            for (int index = 0; index < DyeWellData.Length; index++)
                DyeWellData[index] = new ushort[96];
        }

        /// <summary>
        /// Decodes into a temporary packet and copies its properties across, because a constructor
        /// cannot become another object. Trailing bytes beyond one packet are left unread. A
        /// shorter array ends in EndOfStreamException from BinaryReader.
        /// </summary>
        public DataPacket(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                stream.Seek(0, SeekOrigin.Begin);

                var dataPacket = ((DataPacket)s_binarySerializer.Deserialize(stream));
                SegmentNumber = dataPacket.SegmentNumber;
                ElementNumber = dataPacket.ElementNumber;
                PlateauMask = dataPacket.PlateauMask;
                CycleIndex = dataPacket.CycleIndex;
                RampStepIndex = dataPacket.RampStepIndex;
                Temperature = dataPacket.Temperature;
                DyeWellData = dataPacket.DyeWellData;
            }
        }

        public byte SegmentNumber { get; set; }

        public byte ElementNumber { get; set; }

        public byte PlateauMask { get; set; }

        public byte CycleIndex { get; set; }

        public ushort RampStepIndex { get; set; }

        public ushort Temperature { get; set; }

        public ushort[][] DyeWellData { get; set; }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the BinHex text between the start and end tags and ignores the Segment and Element
        /// attributes. Every field, those two included, is already inside the binary payload.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadStartElement();

            byte[] bytes = new byte[2048];
            int count = 0;

            using (var stream = new MemoryStream())
            {
                // ReadContentAsBinHex returns up to 2048 decoded bytes per call and 0 once the
                // text content is used up. A 1160-byte packet arrives as 2320 hex characters and
                // takes one call plus the final zero.
                while ((count = reader.ReadContentAsBinHex(bytes, 0, 2048)) > 0)
                {
                    stream.Write(bytes, 0, count);
                    stream.Flush();
                }

                stream.Seek(0, SeekOrigin.Begin);

                var dataPacket = ((DataPacket)s_binarySerializer.Deserialize(stream));

                SegmentNumber = dataPacket.SegmentNumber;
                ElementNumber = dataPacket.ElementNumber;
                PlateauMask = dataPacket.PlateauMask;
                CycleIndex = dataPacket.CycleIndex;
                RampStepIndex = dataPacket.RampStepIndex;
                Temperature = dataPacket.Temperature;
                DyeWellData = dataPacket.DyeWellData;
            }

            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // PlateauMask 128 marks a ramp step and gives a Ramp element; any other value, 0
            // included, gives Plateau. The element name and its two attributes can be read without
            // decoding, while the payload below repeats all fields.
            var element = PlateauMask == 128 ? SegmentElement.Ramp : SegmentElement.Plateau;
            writer.WriteStartElement(element.ToString("G"));

            writer.WriteAttributeString("Segment", SegmentNumber.ToString());
            writer.WriteAttributeString("Element", ElementNumber.ToString());

            using (var stream = new MemoryStream())
            {
                s_binarySerializer.Serialize(stream, this);
                // Writes every byte the stream holds as BinHex text, two hex digits per byte.
                writer.WriteBinHex(stream.ToArray(), 0, (int)stream.Length);
            }
            writer.WriteEndElement();
        }


    }
}
