using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Byte, string and address helpers of the instrument messages.
    /// Numbers are sent high byte first (as the capture message writes the process id and the run
    /// time is read back), bit numbers count from 1 for the lowest bit, and text fields are UTF-8
    /// padded with zero bytes.
    /// </summary>
    public static class CommunicationUtility
    {
        /// <summary>
        /// Checksum of a frame: the two's complement of the sum of its bytes, so that a frame that
        /// carries it in its (zeroed) checksum slot sums to zero.
        /// </summary>
        /// <param name="data">frame bytes, checksum slot set to 0</param>
        /// <returns>checksum byte</returns>
        public static byte CalculateChecksum(byte[] data)
        {
            int sum = 0;
            foreach (byte value in data)
            {
                sum += value;
            }
            return (byte)(-sum);
        }

        /// <summary>
        /// Text of a zero padded byte field.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] data)
        {
            return RemoveStringTerminator(Encoding.UTF8.GetString(data));
        }

        /// <summary>
        /// Text of a zero padded byte field.
        /// </summary>
        public static string GetHexByteToString(byte[] data)
        {
            return ConvertByteArrayToString(data);
        }

        /// <summary>
        /// The lowest <paramref name="length"/> bytes of a value, high byte first.
        /// </summary>
        public static byte[] ConvertIntToByteArray(int value, int length)
        {
            byte[] result = new byte[length];
            for (int i = length - 1; i >= 0; i--)
            {
                result[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return result;
        }

        /// <summary>
        /// UTF-8 bytes of a text.
        /// </summary>
        public static byte[] ConvertStringToByteArray(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// UTF-8 bytes of a text in a field of fixed length, cut or padded with zero bytes.
        /// </summary>
        public static byte[] ConvertStringToByteArray(string text, int length)
        {
            byte[] result = new byte[length];
            byte[] textBytes = ConvertStringToByteArray(text);
            Array.Copy(textBytes, result, System.Math.Min(length, textBytes.Length));
            return result;
        }

        /// <summary>
        /// Removes the first <paramref name="length"/> bytes of the list and gives their ASCII text.
        /// </summary>
        public static string CutHexByteToAsciiString(List<byte> data, int length)
        {
            return RemoveStringTerminator(Encoding.ASCII.GetString(Cut(data, length)));
        }

        /// <summary>
        /// Removes the first <paramref name="length"/> bytes of the list and gives their text.
        /// </summary>
        public static string CutHexByteToString(List<byte> data, int length)
        {
            return ConvertByteArrayToString(Cut(data, length));
        }

        /// <summary>
        /// Removes the first <paramref name="length"/> bytes of the list and gives them as a dotted IP address.
        /// </summary>
        public static string CutHexByteToIPAddress(List<byte> data, int length)
        {
            return new IPAddress(Cut(data, length)).ToString();
        }

        /// <summary>
        /// Removes the first <paramref name="length"/> bytes of the list and gives them as a MAC address
        /// (the same text as a discovery reply gives).
        /// </summary>
        public static string CutHexByteToMACAddress(List<byte> data, int length)
        {
            return new PhysicalAddress(Cut(data, length)).ToString();
        }

        /// <summary>
        /// Number made of <paramref name="length"/> bytes, high byte first.
        /// </summary>
        public static long FromBigBendianBytesToLong(byte[] data, int startIndex, int length)
        {
            long result = 0;
            for (int i = startIndex; i < startIndex + length; i++)
            {
                result = (result << 8) | data[i];
            }
            return result;
        }

        /// <summary>
        /// IPv4 address of this PC as text (the loopback address when it has none).
        /// </summary>
        public static string GetHostIPAdd()
        {
            IPAddress address = LocalIPAddress();
            return (address ?? IPAddress.Loopback).ToString();
        }

        /// <summary>
        /// IPv4 address of this PC's network card, or null when there is none.
        /// </summary>
        public static IPAddress LocalIPAddress()
        {
            NetworkInterface card = GetNetworkCard();
            if (card == null)
            {
                return null;
            }
            return card.GetIPProperties().UnicastAddresses.Select(a => a.Address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>
        /// MAC address (6 bytes) of the card LocalIPAddress uses; zeros when there is none.
        /// </summary>
        public static byte[] GetMACAddress()
        {
            NetworkInterface card = GetNetworkCard();
            return card == null ? new byte[6] : card.GetPhysicalAddress().GetAddressBytes();
        }

        /// <summary>
        /// MAC address of the card LocalIPAddress uses, as text.
        /// </summary>
        public static string GetMACAddressInString()
        {
            return new PhysicalAddress(GetMACAddress()).ToString();
        }

        /// <summary>
        /// Dotted IP address of <paramref name="length"/> bytes of a reply.
        /// </summary>
        public static string GetIPAddressFormat(byte[] data, int startIndex, int length)
        {
            return new IPAddress(GetPortionOfBytesArray(data, startIndex, length)).ToString();
        }

        /// <summary>
        /// MAC address of <paramref name="length"/> bytes of a reply.
        /// </summary>
        public static PhysicalAddress GetPhysicalAddressFormat(byte[] data, int startIndex, int length)
        {
            return new PhysicalAddress(GetPortionOfBytesArray(data, startIndex, length));
        }

        /// <summary>
        /// Copy of part of a byte array.
        /// </summary>
        public static byte[] GetPortionOfBytesArray(byte[] data, int startIndex, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, startIndex, result, 0, length);
            return result;
        }

        /// <summary>
        /// High byte of a 16 bit value.
        /// </summary>
        public static byte HiByte(ushort value)
        {
            return (byte)(value >> 8);
        }

        /// <summary>
        /// Low byte of a 16 bit value.
        /// </summary>
        public static byte LoByte(ushort value)
        {
            return (byte)(value & 0xFF);
        }

        /// <summary>
        /// Whether bit number <paramref name="bitNumber"/> (1 = lowest bit) is set.
        /// </summary>
        public static bool IsBitSet(byte value, int bitNumber)
        {
            return (value & (1 << (bitNumber - 1))) != 0;
        }

        /// <summary>
        /// Sets or clears bit number <paramref name="bitNumber"/> (1 = lowest bit).
        /// </summary>
        public static byte SetBit(byte value, int bitNumber, bool isSet)
        {
            int mask = 1 << (bitNumber - 1);
            return (byte)(isSet ? value | mask : value & ~mask);
        }

        /// <summary>
        /// 16 bit value of two bytes sent high byte first.
        /// </summary>
        public static ushort MakeWord(byte hiByte, byte loByte)
        {
            return (ushort)((hiByte << 8) | loByte);
        }

        /// <summary>
        /// Number of two bytes sent high byte first.
        /// </summary>
        public static int MakeDword(byte hiByte, byte loByte)
        {
            return MakeWord(hiByte, loByte);
        }

        /// <summary>
        /// Text up to its first zero character.
        /// </summary>
        public static string RemoveStringTerminator(string text)
        {
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// Bits of a byte; index 0 is the lowest bit.
        /// </summary>
        public static BitArray ToBitArray(byte value)
        {
            return new BitArray(new byte[] { value });
        }

        /// <summary>
        /// Removes the first bytes of a list and gives them.
        /// </summary>
        private static byte[] Cut(List<byte> data, int length)
        {
            byte[] result = data.GetRange(0, length).ToArray();
            data.RemoveRange(0, length);
            return result;
        }

        /// <summary>
        /// First working network card (not loopback) with an IPv4 address, or null.
        /// </summary>
        private static NetworkInterface GetNetworkCard()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
        }
    }
}
