/*
 * Generates fake capture traffic on a timer, in place of a real capture source. Start clears
 * earlier state and seeds Random with the fixed seed, so each run replays the same sequence of
 * random draws. A Timer then calls EmitBatch once per interval, 250 ms by default. Each batch
 * sends an ARP request on the first tick, then tries 2–6 frames built from the fixed address and
 * service tables. Each frame is passed to the callback with a UTC timestamp. The interfaceId
 * argument is not used.
 */
using System;
using System.Threading;

namespace Lorlato.Core.Models
{
    public sealed class SimulatedPacketCaptureSource : IPacketCaptureSource
    {
        private static readonly string[] Addresses =
        {
            "192.168.1.10", "192.168.1.20", "192.168.1.1", "10.0.0.5", "8.8.8.8", "1.1.1.1", "140.82.121.4"
        };

        /// <summary>
        /// "https" is listed twice, which doubles the chance of drawing port 443.
        /// </summary>
        private static readonly (string Service, int Port)[] Services =
        {
            ("https", 443), ("https", 443), ("dns", 53), ("ssh", 22), ("http", 80), ("ntp", 123)
        };

        private readonly int _seed;
        private readonly TimeSpan _interval;
        private Timer _timer;
        private Random _random;
        private Action<ReadOnlyMemory<byte>, DateTime> _onFrame;
        private long _tick;

        public SimulatedPacketCaptureSource(int seed = 42, TimeSpan? interval = null)
        {
            _seed = seed;
            _interval = interval ?? TimeSpan.FromMilliseconds(250);
        }

        public string DisplayName => "simulated traffic";
        public bool IsSimulated => true;
        /// <summary>
        /// Always reports available, with an empty interface list.
        /// </summary>
        public CaptureAvailability Probe() => CaptureAvailability.Available(System.Array.Empty<CaptureInterface>());

        public void Start(string interfaceId, Action<ReadOnlyMemory<byte>, DateTime> onFrame)
        {
            ArgumentNullException.ThrowIfNull(onFrame);
            // Stopping first means a repeated Start replaces the old timer instead of leaving it
            // running.
            Stop();
            _onFrame = onFrame;
            _random = new Random(_seed);
            _tick = 0;
            // Due time and period are both the interval, so the first batch arrives one interval
            // after Start.
            _timer = new Timer(_ => EmitBatch(), null, _interval, _interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
            _onFrame = null;
            _random = null;
        }

        private void EmitBatch()
        {
            // Copying the fields to locals means a concurrent Stop that nulls them cannot cause a
            // null dereference partway through a batch. A batch already running may still deliver
            // frames after Stop.
            Random random = _random;
            Action<ReadOnlyMemory<byte>, DateTime> onFrame = _onFrame;
            if (random == null || onFrame == null) return;

            // Overlapping timer callbacks share the same Random and tick counter, so each batch
            // runs under a lock on the Random instance.
            lock (random)
            {

            DateTime now = DateTime.UtcNow;
            _tick++;
            // The ARP appears once per Start, because Start resets _tick to 0.
            if (_tick == 1) onFrame(SimulatedFrames.ArpRequest("192.168.1.10", "192.168.1.1"), now);

            // The upper bound is exclusive, giving 2–6 attempts. Pairs where source equals
            // destination are skipped, so a batch can deliver fewer frames.
            int count = random.Next(2, 7);
            for (int i = 0; i < count; i++)
            {
                string src = Addresses[random.Next(Addresses.Length)];
                string dst = Addresses[random.Next(Addresses.Length)];
                if (src == dst) continue;

                // 0–7 (8%) gives ICMP, 8–29 (22%) gives UDP, and the remaining 70% gives TCP.
                int choice = random.Next(100);
                byte[] frame;
                if (choice < 8)
                {
                    frame = SimulatedFrames.IcmpEcho(src, dst, random.Next(16, 64));
                }
                else if (choice < 30)
                {
                    int udpPort = Services[random.Next(Services.Length)].Port;
                    // A UDP draw of 443 is sent to 53 instead. The source port is 1024–65534 and
                    // the payload 0–119 bytes.
                    frame = SimulatedFrames.Udp(src, dst, random.Next(1024, 65535), udpPort == 443 ? 53 : udpPort, random.Next(0, 120));
                }
                else
                {
                    // 15% of TCP frames are SYN-only, the rest PSH|ACK, with a payload of 0–1399
                    // bytes.
                    bool syn = random.Next(100) < 15;
                    int tcpPort = Services[random.Next(Services.Length)].Port;
                    frame = SimulatedFrames.Tcp(
                        src, dst,
                        random.Next(1024, 65535),
                        tcpPort,
                        syn ? TcpFlags.Syn : TcpFlags.Push | TcpFlags.Ack,
                        random.Next(0, 1400));
                }

                // Each frame gets its own timestamp, while the first-tick ARP uses the batch's
                // `now`.
                onFrame(frame, DateTime.UtcNow);
            }
            }
        }
    }
}
