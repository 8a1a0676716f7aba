using System.Collections.Concurrent;
using System.Net.Sockets;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Network;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Network;

public class PacketCaptureTests
{
    [Fact]
    public void The_parser_decodes_the_simulated_frames()
    {
        var now = DateTime.UtcNow;
        CapturedPacket Parse(byte[] frame) => PacketParser.Parse(frame, now);

        var tcp = Parse(SimulatedFrames.Tcp("10.0.0.5", "8.8.8.8", 50000, 443, payloadLength: 100));
        Assert.Equal(("TCP", "10.0.0.5", "8.8.8.8", 154, now), (tcp.Protocol, tcp.Source, tcp.Destination, tcp.Length, tcp.TimestampUtc));
        Assert.Equal("UDP", Parse(SimulatedFrames.Udp("192.168.1.10", "1.1.1.1", 40000, 53)).Protocol);
        Assert.Equal("ICMP", Parse(SimulatedFrames.IcmpEcho("192.168.1.10", "192.168.1.1")).Protocol);
        var arp = Parse(SimulatedFrames.ArpRequest("192.168.1.10", "192.168.1.1"));
        Assert.Equal(("ARP", "192.168.1.10", "192.168.1.1"), (arp.Protocol, arp.Source, arp.Destination));
        Assert.Equal("Other", Parse(new byte[10]).Protocol);
    }

    [Fact]
    public async Task Capture_on_loopback_sees_a_sent_datagram_or_probe_says_why_not()
    {
        var source = new NpcapPacketCaptureSource();
        var availability = source.Probe();
        if (!availability.IsAvailable)
        {
            Assert.Contains(availability.Reason, new[] { CaptureUnavailableReason.PermissionDenied, CaptureUnavailableReason.DriverMissing });
            Assert.NotEmpty(availability.Message);
            return;
        }

        var loopback = Assert.Single(availability.Interfaces, i => i.Id == "lo");
        var packets = new ConcurrentQueue<CapturedPacket>();
        source.Start(loopback.Id, (frame, at) => packets.Enqueue(PacketParser.Parse(frame.Span, at)));
        try
        {
            using var udp = new UdpClient();
            for (var i = 0; i < 50 && !packets.Any(p => p.Protocol == "UDP" && p.Destination == "127.0.0.1"); i++)
            {
                await udp.SendAsync(new byte[16], "127.0.0.1", 9);
                await Task.Delay(100);
            }
        }
        finally
        {
            source.Stop();
        }

        Assert.Contains(packets, p => p.Protocol == "UDP" && p.Source == "127.0.0.1" && p.Destination == "127.0.0.1");
    }
}
