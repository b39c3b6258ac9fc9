/*
 * Checks the instrument message codec in both directions. A frame helper wraps a payload with
 * EncodeMessagePacket. DecodeRawMessage is expected to split a byte stream back into bare control
 * bytes and framed messages and to give the number of bytes it used. Payloads built by the
 * message-specific encoders are fed straight back to the matching decoders, and hand-built
 * payloads check how the run status, identification and discovery decoders read their fields.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using Xunit;

namespace Program.Tests
{
    public class CommunicatorServiceTests
    {
        /// <summary>
        /// Uses a new codec per call; GetByte gives the frame as bytes. A null payload is accepted
        /// and decodes as an empty message, as the run status request below shows.
        /// </summary>
        private static byte[] Frame(byte id, byte[] payload)
        {
            return new AriaMxMessageEncoderDecoder().EncodeMessagePacket(id, payload).GetByte();
        }

        [Fact]
        public void CfrLoginRequestIsFramedDecodedAndItsEchoedReplyGivesBackTheUser()
        {
            var codec = new AriaMxMessageEncoderDecoder();
            byte[] request = codec.EncodeRequestCFRUserLogin("analyst", 2, "ComplianceDb");
            byte[] frame = Frame(CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_REQUEST, request);

            // id, size (high byte first), payload, checksum, end marker; the frame sums to zero
            Assert.Equal(5 + request.Length, (frame[1] << 8) | frame[2]);
            // The 5 in the size above counts the id, the two size bytes, the checksum and the end
            // marker around the payload; the last byte is that end marker.
            Assert.Equal(0xFF, frame[frame.Length - 1]);
            Assert.Equal(0, frame.Sum(b => b) % 256);

            int decoded;
            List<AriaMxData> received = codec.DecodeRawMessage(frame, frame.Length, out decoded);
            // The whole frame is used, so no bytes are left waiting for a later read.
            Assert.Equal(frame.Length, decoded);
            Assert.Equal(CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_REQUEST, received.Single().ID);
            Assert.Equal(request, received[0].MessageString);

            // the instrument answers with the user type ahead of the fields it was sent
            byte[] reply = new byte[] { 1 }.Concat(received[0].MessageString).ToArray();
            byte[] replyFrame = Frame(CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_RESPONSE, reply);
            SocketUserLoginResponseEventArgs login = codec.DecodeCFRUserLoginResponse(codec.DecodeRawMessage(replyFrame, replyFrame.Length).Single(), "127.0.0.1");

            Assert.Equal("analyst", login.UserName);
            Assert.Equal("ComplianceDb", login.DatabaseName);
            Assert.Equal(2, login.UserLevel);
            Assert.Equal(1, login.LoginStatus);
        }

        [Fact]
        public void StreamIsSplitIntoControlBytesAndFrames()
        {
            var codec = new AriaMxMessageEncoderDecoder();
            // A status request carries no payload.
            byte[] statusRequest = Frame(CommunicatorConfiguration.REQUEST_RUN_TIME_STATUS, null);
            byte[] configuration = Frame(CommunicatorConfiguration.MSGID_SEND_CONFIGURATION, codec.EncodeSendConfigurationMessage("run.amxd", 3600));
            // One bare acknowledgement byte ahead of two whole frames, all in one buffer.
            byte[] stream = new byte[] { CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MATCH }.Concat(statusRequest).Concat(configuration).ToArray();

            int decoded;
            List<AriaMxData> received = codec.DecodeRawMessage(stream, stream.Length, out decoded);

            // The acknowledgement comes back as an entry of its own, ahead of the two frames.
            Assert.Equal(new byte[] { CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MATCH, CommunicatorConfiguration.REQUEST_RUN_TIME_STATUS, CommunicatorConfiguration.MSGID_SEND_CONFIGURATION },
                received.Select(m => m.ID).ToArray());
            Assert.Empty(received[1].MessageString);
            // The configuration payload starts with 3600 as four bytes, high byte first (0x0E10 =
            // 3600); the file name follows.
            Assert.Equal(new byte[] { 0, 0, 0x0E, 0x10 }, received[2].MessageString.Take(4).ToArray());
            Assert.Equal("run.amxd", CommunicationUtility.ConvertByteArrayToString(received[2].MessageString.Skip(4).ToArray()));
            Assert.Equal(stream.Length, decoded);
        }

        [Fact]
        public void FtpEnableRequestFlagsAndTheInstrumentSuccessBitAreRead()
        {
            var codec = new AriaMxMessageEncoderDecoder();
            byte[] request = codec.EncodeRequestFTPEnableMessage(2, "analyst", true);
            // The first byte is expected to be 0x42, that is 0x40 plus the FTP type 2.
            Assert.Equal(0x42, request[0]);

            byte[] accepted = request.ToArray();
            // The instrument marks success with the top bit. The request with 0x80 added (0xC2) is
            // read as success and the unchanged one as refused, and FTPType still comes out as 2.
            accepted[0] |= 0x80;
            SocketFTPEnableResponseEventArgs answer = codec.DecodeFTPEnableResponse(new AriaMxData { MessageString = accepted }, "127.0.0.1");
            SocketFTPEnableResponseEventArgs refused = codec.DecodeFTPEnableResponse(new AriaMxData { MessageString = request }, "127.0.0.1");

            Assert.True(answer.Success);
            Assert.False(refused.Success);
            Assert.Equal(2, answer.FTPType);
            // The user name is expected to be the given name with this process's id appended, cut
            // to 15 characters: "analyst" and a process id of 12345 give "analyst12345", which is
            // kept whole.
            Assert.Equal(new string(("analyst" + Process.GetCurrentProcess().Id).Take(15).ToArray()), answer.UserName);
        }

        [Fact]
        public void RunTimeStatusGivesTimeFlagsFileCountsAndTemperatures()
        {
            byte[] status = { 0x00, 0x00, 0x0E, 0x10, 0x03, 0x82, 0x00, 0x00, 0x00, 0x03, 0x01, 0x00, 2, 40, 0x83, 0x03, 0x84, 0x03, 0x98 };
            RuntimeStatusData data = new AriaMxMessageEncoderDecoder().DecodeRunTimeStatus(new AriaMxData { MessageString = status }, "127.0.0.1").RuntimeStatusData;

            // The first four bytes, 0x00000E10, read high byte first, give 3600.
            Assert.Equal(3600, data.RemainingRunTime);
            Assert.True(data.AcquiringData && data.DataAvailable);
            Assert.False(data.AccessDoorClosed);
            Assert.Equal(2, data.RunPauseStatus);
            Assert.True(data.PreRunWaiting);
            Assert.Equal(3, data.CFRFiles);
            // 256 is the two bytes 0x01 0x00 read high byte first.
            Assert.Equal(256, data.NonCFRFiles);
            Assert.True(data.IsRamp);
            Assert.Equal(3, data.Plateau);
            // The temperatures are the last two byte pairs read as tenths: 0x0384 = 900 gives 90.0
            // and 0x0398 = 920 gives 92.0.
            Assert.Equal(90.0, data.LeftTemperature, 6);
            Assert.Equal(92.0, data.RightTemperature, 6);
        }

        [Fact]
        public void IdentificationAndDiscoveryRepliesGiveTheSameInstrumentAddresses()
        {
            byte[] mac = { 0x00, 0x17, 0xA4, 0x00, 0x12, 0x34 };
            byte[] ip = { 192, 168, 0, 25 };
            byte[] subnet = { 255, 255, 252, 0 };
            byte[] gateway = { 192, 168, 0, 1 };
            // The name is padded with zeros to 15 bytes; the decoded name is expected without the
            // padding.
            byte[] name = Encoding.ASCII.GetBytes("AriaMx-Lab1".PadRight(15, '\0'));
            byte[] serial = Encoding.ASCII.GetBytes("MY12345678");

            var identification = new List<byte>();
            identification.AddRange(name);
            identification.AddRange(serial);
            identification.AddRange(mac);
            identification.AddRange(ip.Concat(subnet).Concat(gateway));
            identification.AddRange(Encoding.ASCII.GetBytes("AriaMx"));
            // Firmware and minimum PC versions, six bytes each: 1, 10, 0x05E2 = 1506, 0x000C = 12,
            // then 1, 9, 0x05DC = 1500, 0x0001 = 1, as the asserts below expect.
            identification.AddRange(new byte[] { 1, 10, 0x05, 0xE2, 0x00, 0x0C, 1, 9, 0x05, 0xDC, 0x00, 0x01 });

            // A temporary configuration file whose ApplicationVersion matches the model string
            // placed in the payload.
            string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            // Current is static, so the previous manager is put back in finally even if decoding
            // throws.
            AriaMxConfigurationManager previous = AriaMxConfigurationManager.Current;
            SocketInstrumentIdentificationEventArgs id;
            try
            {
                AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(config);
                id = new AriaMxMessageEncoderDecoder().DecodeInstrumentIdentification(new AriaMxData { MessageString = identification.ToArray() }, "192.168.0.25");
            }
            finally
            {
                AriaMxConfigurationManager.Current = previous;
            }

            Assert.Equal("192.168.0.25", id.ServerIPAddress);
            Assert.Equal("255.255.252.0", id.InstrumentSubnetMask);
            Assert.Equal("192.168.0.1", id.InstrumentGatewayIPAddress);
            // The MAC is expected as twelve upper-case hex digits with no separators.
            Assert.Equal("0017A4001234", id.InstrumentMACAddress);
            Assert.Equal("AriaMx-Lab1", id.InstrumentName);
            Assert.Equal("MY12345678", id.InstrumentSerialNumber);
            Assert.Equal(new[] { 1, 10, 1506, 12, 1, 9, 1500, 1 },
                new[] { id.FWMajorVersion, id.FwMinorVersion, id.FWYearMonthRelease, id.FWDateRevision, id.MinPCMajorVersion, id.MinPCMinorVersion, id.MinPCYearMonthRelease, id.MinPCDateRevision });

            // The discovery reply holds the same addresses in another order after the reply code:
            // IP, subnet, gateway, MAC, two bytes the test does not check, name, serial and a
            // closing zero.
            byte[] discovery = CommunicatorConfiguration.AUTHENTICATION_DISCOVERY_REPLY_CODE.Concat(ip).Concat(subnet).Concat(gateway).Concat(mac)
                .Concat(new byte[] { 0x7C, 0xCD }).Concat(name).Concat(serial).Concat(new byte[] { 0 }).ToArray();
            var reply = new DiscoveryBroadcastReplyData();
            new AriaMxMessageEncoderDecoder().DecodeDiscoveryBroadcastReplyData(reply, discovery, discovery.Length);

            // Both decoders must give the same strings for the same instrument.
            Assert.Equal(new[] { id.ServerIPAddress, id.InstrumentSubnetMask, id.InstrumentGatewayIPAddress, id.InstrumentMACAddress, id.InstrumentName, id.InstrumentSerialNumber },
                new[] { reply.InstrumentIPAddress, reply.InstrumentSubnetMask, reply.InstrumentGatewayMask, reply.InstrumentMACAddress, reply.InstrumentIdentificationString, reply.InstrumentSerialNumber });
        }
    }
}
