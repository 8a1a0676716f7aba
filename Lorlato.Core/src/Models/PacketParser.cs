/*
 * Turns one raw Ethernet frame into a CapturedPacket for the traffic views. Parse reads the
 * EtherType at byte 12 and skips a single 802.1Q tag if there is one. It then takes the IP or ARP
 * addresses for the matching EtherType. A frame whose payload is too short for its type, or whose
 * type is not handled, keeps the MAC addresses and "Other". Length is always the whole frame's
 * byte count.
 */
using System.Buffers.Binary;
using System.Net;

namespace Lorlato.Core.Models;

/// <summary>
/// Decodes a raw Ethernet frame into the addresses and top protocol the traffic views show:
/// ARP, IPv4 with TCP, UDP or ICMP, and IPv6 by its next header.
/// </summary>
public static class PacketParser
{
    public static CapturedPacket Parse(ReadOnlySpan<byte> frame, DateTime timestampUtc)
    {
        // Fourteen bytes is the Ethernet header: two 6-byte MAC addresses and the 2-byte
        // EtherType. A shorter frame gets empty addresses.
        if (frame.Length < 14)
        {
            return new CapturedPacket { TimestampUtc = timestampUtc, Length = frame.Length, Protocol = "Other" };
        }

        var etherType = BinaryPrimitives.ReadUInt16BigEndian(frame[12..]);
        var payload = frame[14..];
        // An 802.1Q tag moves the real EtherType four bytes further on.
        if (etherType == 0x8100 && payload.Length >= 4)
        {
            etherType = BinaryPrimitives.ReadUInt16BigEndian(payload[2..]);
            payload = payload[4..];
        }

        string source = Mac(frame[6..12]), destination = Mac(frame[..6]), protocol = "Other";
        // In a 28-byte IPv4-over-Ethernet ARP body, the sender's IP address is at offset 14 and
        // the target's at offset 24.
        if (etherType == 0x0806 && payload.Length >= 28)
        {
            protocol = "ARP";
            source = new IPAddress(payload.Slice(14, 4)).ToString();
            destination = new IPAddress(payload.Slice(24, 4)).ToString();
        }
        else if (etherType == 0x0800 && payload.Length >= 20)
        {
            // Only the fixed IPv4 header is read: source at 12, destination at 16, protocol number
            // at byte 9. Options after byte 20 are never needed.
            source = new IPAddress(payload.Slice(12, 4)).ToString();
            destination = new IPAddress(payload.Slice(16, 4)).ToString();
            protocol = Transport(payload[9]);
        }
        else if (etherType == 0x86DD && payload.Length >= 40)
        {
            // Only the fixed 40-byte IPv6 header is read, so the first Next Header byte (offset 6)
            // decides the protocol. Value 58 is ICMPv6.
            source = new IPAddress(payload.Slice(8, 16)).ToString();
            destination = new IPAddress(payload.Slice(24, 16)).ToString();
            protocol = payload[6] == 58 ? "ICMPv6" : Transport(payload[6]);
        }

        return new CapturedPacket
        {
            TimestampUtc = timestampUtc,
            Length = frame.Length,
            Source = source,
            Destination = destination,
            Protocol = protocol,
        };
    }

    /// <summary>
    /// IP protocol numbers 1, 6 and 17; any other number shows as "IP".
    /// </summary>
    private static string Transport(byte protocol) => protocol switch
    {
        1 => "ICMP",
        6 => "TCP",
        17 => "UDP",
        _ => "IP",
    };

    /// <summary>
    /// Lower-case hex pairs joined by colons, e.g. bytes 00 1A 2B 3C 4D 5E give
    /// "00:1a:2b:3c:4d:5e".
    /// </summary>
    private static string Mac(ReadOnlySpan<byte> address) =>
        string.Join(':', address.ToArray().Select(b => b.ToString("x2")));
}
