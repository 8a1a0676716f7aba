/*
 * Builds synthetic Ethernet frames as byte arrays: IPv4 carrying TCP, UDP or ICMP echo, or an ARP
 * request. Each public builder allocates one array sized for all headers plus the payload. It
 * writes the Ethernet header, then the IPv4 header through WriteIpv4Header, then the transport
 * header at offset 34. Bytes not written stay zero, including the checksums, TCP sequence numbers
 * and all payload bytes. An address that does not parse as IPv4 is left as four zero bytes instead
 * of raising an error.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Lorlato.Core.Models
{
    public static class SimulatedFrames
    {
        private const int EtherTypeIpv4 = 0x0800;
        private const int EtherTypeArp = 0x0806;
        private const byte ProtocolTcp = 6;
        private const byte ProtocolUdp = 17;
        private const byte ProtocolIcmp = 1;

        public static byte[] Tcp(string sourceIp, string destinationIp, int sourcePort, int destinationPort, TcpFlags flags = TcpFlags.Push | TcpFlags.Ack, int payloadLength = 0)
        {
            // 14-byte Ethernet + 20-byte IPv4 without options + 20-byte TCP without options, plus
            // the payload. A negative payload is clamped to 0, and payload 100 gives 154 bytes.
            var frame = new byte[14 + 20 + 20 + Math.Max(0, payloadLength)];
            WriteEthernet(frame, EtherTypeIpv4);
            int ipOffset = 14;
            // The length passed is the transport segment size; WriteIpv4Header adds its own 20, so
            // payload 100 yields an IPv4 total length of 140.
            WriteIpv4Header(frame, ipOffset, ProtocolTcp, sourceIp, destinationIp, 20 + Math.Max(0, payloadLength));
            int tcpOffset = ipOffset + 20;
            // Ports are cast to ushort, so values outside 0–65535 wrap instead of failing.
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(tcpOffset), (ushort)sourcePort);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(tcpOffset + 2), (ushort)destinationPort);
            // High nibble 5 is the data offset in 32-bit words: 5 × 4 = 20 bytes, matching the
            // space allocated.
            frame[tcpOffset + 12] = 0x50;
            // Only the low 8 bits of the flags survive the byte cast.
            frame[tcpOffset + 13] = (byte)flags;
            return frame;
        }

        public static byte[] Udp(string sourceIp, string destinationIp, int sourcePort, int destinationPort, int payloadLength = 0)
        {
            var frame = new byte[14 + 20 + 8 + Math.Max(0, payloadLength)];
            WriteEthernet(frame, EtherTypeIpv4);
            int ipOffset = 14;
            WriteIpv4Header(frame, ipOffset, ProtocolUdp, sourceIp, destinationIp, 8 + Math.Max(0, payloadLength));
            int udpOffset = ipOffset + 20;
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(udpOffset), (ushort)sourcePort);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(udpOffset + 2), (ushort)destinationPort);
            // The UDP length field includes its own 8-byte header: payload 50 gives 58.
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(udpOffset + 4), (ushort)(8 + Math.Max(0, payloadLength)));
            return frame;
        }

        public static byte[] IcmpEcho(string sourceIp, string destinationIp, int payloadLength = 32)
        {
            var frame = new byte[14 + 20 + 8 + Math.Max(0, payloadLength)];
            WriteEthernet(frame, EtherTypeIpv4);
            int ipOffset = 14;
            WriteIpv4Header(frame, ipOffset, ProtocolIcmp, sourceIp, destinationIp, 8 + Math.Max(0, payloadLength));
            int icmpOffset = ipOffset + 20;
            // Type 8 with code 0 is an echo request. The identifier, sequence and checksum stay
            // zero.
            frame[icmpOffset] = 8;
            frame[icmpOffset + 1] = 0;
            return frame;
        }

        public static byte[] ArpRequest(string senderIp, string targetIp)
        {
            // An ARP packet for Ethernet/IPv4 is 28 bytes.
            var frame = new byte[14 + 28];
            WriteEthernet(frame, EtherTypeArp, broadcastDestination: true);
            int off = 14;
            // Hardware type 1 (Ethernet), protocol 0x0800, address lengths 6 and 4, opcode 1
            // (request). The sender MAC at off+8 and target MAC at off+18 are left zero.
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(off), 1);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(off + 2), EtherTypeIpv4);
            frame[off + 4] = 6;
            frame[off + 5] = 4;
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(off + 6), 1);
            WriteIpv4(frame, off + 14, senderIp);
            WriteIpv4(frame, off + 24, targetIp);
            return frame;
        }

        private static void WriteEthernet(byte[] frame, int etherType, bool broadcastDestination = false)
        {
            // ARP goes to the broadcast MAC. Every other frame goes to a fixed, locally
            // administered address ending in 01.
            if (broadcastDestination)
                for (int i = 0; i < 6; i++) frame[i] = 0xFF;
            else
            {
                frame[0] = 0x02; frame[1] = 0x00; frame[2] = 0x00; frame[3] = 0x00; frame[4] = 0x00; frame[5] = 0x01;
            }

            // The source MAC is the same fixed address ending in 02 for every frame.
            frame[6] = 0x02; frame[7] = 0x00; frame[8] = 0x00; frame[9] = 0x00; frame[10] = 0x00; frame[11] = 0x02;
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(12), (ushort)etherType);
        }

        private static void WriteIpv4Header(byte[] frame, int offset, byte protocol, string sourceIp, string destinationIp, int payloadLength)
        {
            // 0x45 means version 4 with a header length of 5 words (20 bytes), and type-of-service
            // zero.
            frame[offset] = 0x45;
            frame[offset + 1] = 0;
            // The total length is cast to ushort, so a payload large enough to exceed 65535 wraps.
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(offset + 2), (ushort)(20 + payloadLength));
            // Every packet carries identification 1. Flags 0x4000 set Don't Fragment with fragment
            // offset 0, and TTL is 64.
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(offset + 4), 0x0001);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(offset + 6), 0x4000);
            frame[offset + 8] = 64;
            frame[offset + 9] = protocol;
            WriteIpv4(frame, offset + 12, sourceIp);
            WriteIpv4(frame, offset + 16, destinationIp);
        }

        private static void WriteIpv4(byte[] frame, int offset, string ip)
        {
            // IPv6 or unparsable input returns without writing, leaving whatever is at that
            // offset, which is zero in freshly allocated frames.
            if (!IPAddress.TryParse(ip, out var parsed) || parsed.AddressFamily != AddressFamily.InterNetwork) return;
            Array.Copy(parsed.GetAddressBytes(), 0, frame, offset, 4);
        }
    }
}
