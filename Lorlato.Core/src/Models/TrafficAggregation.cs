/*
 * Keeps captured packets in memory and derives chart data on demand. It produces throughput per
 * fixed time bucket, per-address sent and received totals, and per-protocol totals. Add tracks the
 * earliest timestamp, which anchors the bucket boundaries. Each query re-scans the full list, so
 * results cover every packet added since construction or the last Reset. The three row classes are
 * mutable holders filled during that scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlato.Core.Models;

public sealed class TrafficPoint
{
    public DateTime BucketStartUtc { get; set; }

    public long Bytes { get; set; }

    public long Packets { get; set; }
}

public sealed class TalkerRow
{
    public string Address { get; set; } = string.Empty;

    public long BytesSent { get; set; }

    public long BytesReceived { get; set; }

    public long Packets { get; set; }
}

public sealed class ProtocolSlice
{
    public string Protocol { get; set; } = string.Empty;

    public long Bytes { get; set; }

    public long Packets { get; set; }
}

public sealed class TrafficAggregator
{
    private readonly TimeSpan _bucketSize;
    private readonly List<CapturedPacket> _packets = new();
    /// <summary>
    /// The earliest timestamp seen, not the first one added, since out-of-order packets move it
    /// back. It is reset by the first Add after the list becomes empty.
    /// </summary>
    private DateTime _captureStartUtc;

    public TrafficAggregator(TimeSpan bucketSize)
    {
        // Zero or negative sizes fall back to one second, which keeps the tick division in
        // Throughput from dividing by zero.
        _bucketSize = bucketSize <= TimeSpan.Zero ? TimeSpan.FromSeconds(1) : bucketSize;
    }

    public void Add(CapturedPacket packet)
    {
        if (packet is null)
        {
            return;
        }

        if (_packets.Count == 0)
        {
            _captureStartUtc = packet.TimestampUtc;
        }
        else
        {
            _captureStartUtc = packet.TimestampUtc < _captureStartUtc ? packet.TimestampUtc : _captureStartUtc;
        }

        _packets.Add(packet);
    }

    public IReadOnlyList<TrafficPoint> Throughput()
    {
        if (_packets.Count == 0)
        {
            return Array.Empty<TrafficPoint>();
        }

        var buckets = new Dictionary<long, TrafficPoint>();
        foreach (var packet in _packets)
        {
            // Offsets are never negative, so integer division floors. With a 1 s bucket, a packet
            // 2.5 s after the start lands in bucket 2, which starts 2 s in.
            var index = (packet.TimestampUtc - _captureStartUtc).Ticks / _bucketSize.Ticks;
            if (!buckets.TryGetValue(index, out var point))
            {
                point = new TrafficPoint
                {
                    BucketStartUtc = _captureStartUtc + TimeSpan.FromTicks(index * _bucketSize.Ticks),
                };
                buckets[index] = point;
            }

            point.Bytes += packet.Length;
            point.Packets++;
        }

        // Only buckets that received packets appear; idle intervals produce no zero-valued point.
        return buckets.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
    }

    public IReadOnlyList<TalkerRow> TopTalkers(int limit = 10)
    {
        if (_packets.Count == 0)
        {
            return Array.Empty<TalkerRow>();
        }

        var rows = new Dictionary<string, TalkerRow>(StringComparer.OrdinalIgnoreCase);
        foreach (var packet in _packets)
        {
            // Blank addresses are pooled under "n/a", and the dictionary is case-insensitive, so
            // addresses differing only in case share one row.
            var source = string.IsNullOrWhiteSpace(packet.Source) ? "n/a" : packet.Source;
            var destination = string.IsNullOrWhiteSpace(packet.Destination) ? "n/a" : packet.Destination;

            if (!rows.TryGetValue(source, out var sourceRow))
            {
                sourceRow = new TalkerRow { Address = source };
                rows[source] = sourceRow;
            }

            sourceRow.BytesSent += packet.Length;
            sourceRow.Packets++;

            if (!rows.TryGetValue(destination, out var destRow))
            {
                destRow = new TalkerRow { Address = destination };
                rows[destination] = destRow;
            }

            // A packet counts toward Packets on both its sender and receiver rows. A packet from
            // an address to itself adds to both byte totals of that one row and counts twice.
            destRow.BytesReceived += packet.Length;
            destRow.Packets++;
        }

        // Ranked by combined bytes, and a limit of zero or less still returns one row.
        return rows.Values
            .OrderByDescending(r => r.BytesSent + r.BytesReceived)
            .Take(Math.Max(1, limit))
            .ToList();
    }

    public IReadOnlyList<ProtocolSlice> ProtocolMix()
    {
        if (_packets.Count == 0)
        {
            return Array.Empty<ProtocolSlice>();
        }

        var slices = new Dictionary<string, ProtocolSlice>(StringComparer.OrdinalIgnoreCase);
        foreach (var packet in _packets)
        {
            // Blank protocols fall under "Other". Keys match case-insensitively, and the first
            // spelling seen becomes the slice name.
            var key = string.IsNullOrWhiteSpace(packet.Protocol) ? "Other" : packet.Protocol;
            if (!slices.TryGetValue(key, out var slice))
            {
                slice = new ProtocolSlice { Protocol = key };
                slices[key] = slice;
            }

            slice.Bytes += packet.Length;
            slice.Packets++;
        }

        return slices.Values.OrderByDescending(s => s.Bytes).ToList();
    }

    /// <summary>
    /// Returns (0, 0) when empty, since the loop simply does not run.
    /// </summary>
    public (long Bytes, long Packets) Totals()
    {
        long bytes = 0;
        long count = 0;
        foreach (var packet in _packets)
        {
            bytes += packet.Length;
            count++;
        }

        return (bytes, count);
    }

    public void Reset()
    {
        _packets.Clear();
    }

    public IReadOnlyList<CapturedPacket> Snapshot()
    {
        // ToList returns a new list, so callers can enumerate it while Add keeps appending. The
        // packet objects themselves are shared.
        return _packets.ToList();
    }
}
