using System.Collections.ObjectModel;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The Network page's state and its capture lifecycle.
///
/// The graphs (<see cref="ThroughputPoints"/>, <see cref="ThroughputBars"/>,
/// <see cref="TopTalkers"/>, <see cref="ProtocolMix"/>, <see cref="ProtocolBars"/>)
/// are recomputed off a periodic timer, not on every captured packet. A busy link
/// can deliver thousands of packets a second; instead of updating bound collections
/// per packet, packets drain off the capture thread into a <see cref="TrafficAggregator"/>,
/// and on each tick (and once more on stop) its aggregated view is pushed into these
/// properties in bulk.
/// </summary>
public partial class NetworkViewModel : ObservableObject
{
    private readonly IPacketCaptureSource _realSource;
    private readonly IPacketCaptureSource _simulatedSource;
    // Drives the page's refresh cadence; ticks with nothing new are skipped.
    private readonly System.Threading.Timer _refreshTimer;

    // The source actually wired up for the current/last capture run. Null before the
    // first Start. Kept separately from _realSource/_simulatedSource so StopCapture()
    // knows *which* one to halt without re-deriving it from flags.
    private IPacketCaptureSource? _activeSource;
    // Set by the capture callback on every decoded packet; the refresh resets it.
    // Lets a tick skip the whole bulk re-snapshot when nothing new arrived since the
    // last tick.
    private int _pendingSinceRefresh;

    private readonly TrafficAggregator _aggregator = new(TimeSpan.FromSeconds(1));
    private readonly object _aggregatorLock = new();

    /// <summary>Recent decoded packets, for the page's packet list. Bounded to the
    /// newest 500 on each refresh - a glanceable view, not an unbounded history.</summary>
    public ObservableCollection<CapturedPacket> Packets { get; } = new();

    /// <summary>Throughput chart data - one <see cref="TrafficPoint"/> per second.
    /// Rebuilt wholesale each graph refresh, not appended per packet.</summary>
    public ObservableCollection<TrafficPoint> ThroughputPoints { get; } = new();

    /// <summary>Top talkers by bytes - the "Top talkers" tile's ledger.</summary>
    public ObservableCollection<TalkerRow> TopTalkers { get; } = new();

    /// <summary>Protocol breakdown - the "Protocol mix" tile's ledger.</summary>
    public ObservableCollection<ProtocolSlice> ProtocolMix { get; } = new();

    /// <summary>Adapters the real capture source reports, or an empty list if none.
    /// Populated by <see cref="ProbeSources"/>.</summary>
    public ObservableCollection<CaptureInterface> Interfaces { get; } = new();

    /// <summary>The throughput chart's per-second bars - bar height pre-normalised against
    /// the busiest second, so the busiest is <c>120</c> high, quieter seconds are smaller
    /// (at least 4), and an empty second is a 2-high stub.</summary>
    public ObservableCollection<ThroughputBar> ThroughputBars { get; } = new();

    /// <summary>The per-protocol breakdown bar's segments. <see cref="ProtocolBar.Width"/> is
    /// pre-normalised against the largest share, so the widest protocol is <c>180</c> wide.</summary>
    public ObservableCollection<ProtocolBar> ProtocolBars { get; } = new();

    /// <summary>One <see cref="ThroughputBars"/> entry: a second's byte count and its
    /// bar height, computed per graph refresh.</summary>
    public sealed class ThroughputBar
    {
        public long Bytes { get; init; }
        public double Height { get; init; }
    }

    /// <summary>One <see cref="ProtocolBars"/> segment: a protocol's identity (drives the
    /// color lookup), its byte count, and its width relative to the widest protocol's share,
    /// computed per graph refresh. A plain class rather than a tuple: property rows are what
    /// the collection binds (`{Binding Protocol}` instead of positional `{Binding Item1}`).</summary>
    public sealed class ProtocolBar
    {
        public string Protocol { get; init; } = string.Empty;
        public long Bytes { get; init; }
        public double Width { get; init; }
    }

    /// <summary>Whether a capture is currently running.</summary>
    [ObservableProperty]
    private bool _isCapturing;

    /// <summary>One line of status - idle hint, "capturing..." notice, or the result of
    /// the last capture ("Capture stopped. N packet(s), ...").</summary>
    [ObservableProperty]
    private string _statusText = "Capture is stopped. Press Start to watch traffic.";

    /// <summary>Case-insensitive substring match against each packet's protocol/source/
    /// destination - see <see cref="FilteredPackets"/>.</summary>
    [ObservableProperty]
    private string _filterText = string.Empty;

    /// <summary>Total bytes captured, as reported by the aggregator.</summary>
    [ObservableProperty]
    private long _totalBytes;

    /// <summary>Total packet count, as reported by the aggregator.</summary>
    [ObservableProperty]
    private long _totalPackets;

    /// <summary>True while feeding the page from the simulated source rather than a real
    /// adapter - so it's never mistaken for real traffic, and <see cref="StopCapture"/>'s
    /// status text mentions it.</summary>
    [ObservableProperty]
    private bool _isSimulated;

    /// <summary>Whether a genuine adapter capture is available on this machine right now.</summary>
    [ObservableProperty]
    private bool _isRealCaptureAvailable;

    /// <summary>Why real capture isn't available - shown verbatim rather than a generic
    /// "capture unavailable" - see <see cref="CaptureAvailability.Message"/>.</summary>
    [ObservableProperty]
    private string _captureUnavailableMessage = string.Empty;

    /// <summary>The remedy link the last probe reported, if any.</summary>
    [ObservableProperty]
    private string? _remedyUrl;

    /// <summary>The adapter the picker is showing - null until the first probe picks an
    /// up interface (or the first one).</summary>
    [ObservableProperty]
    private CaptureInterface? _selectedInterface;

    /// <summary>
    /// Builds a page with an unavailable real source and a simulated source unless
    /// pre-built sources are injected (tests do this). The refresh timer starts ticking
    /// every 400 ms right away; ticks with no new packets do nothing. Each tick runs on the
    /// thread that built the page (the UI thread, where the bound collections live).
    /// </summary>
    public NetworkViewModel(IPacketCaptureSource? realSource = null, IPacketCaptureSource? simulatedSource = null)
    {
        _realSource = realSource ?? new UnavailablePacketCaptureSource(kind: CaptureUnavailableReason.DriverMissing);
        _simulatedSource = simulatedSource ?? new SimulatedPacketCaptureSource(42);
        var pageThread = SynchronizationContext.Current;
        _refreshTimer = new System.Threading.Timer(_ =>
            {
                if (pageThread is null) RefreshGraphs();
                else pageThread.Post(__ => RefreshGraphs(), null);
            }, null,
            TimeSpan.FromMilliseconds(400), TimeSpan.FromMilliseconds(400));
    }

    /// <summary>True only while a genuine adapter capture is actually available.</summary>
    public bool CanUseRealCapture => IsRealCaptureAvailable;

    /// <summary>
    /// Called when the user navigates to the page - re-probes the source for a current
    /// adapter list/availability, but deliberately does NOT start a capture: inspecting
    /// traffic waits for an explicit Start press.
    /// </summary>
    public void OpenPage()
    {
        ProbeSources();
        // While capturing, the full status (incl. "Simulated") stays put rather than
        // flipping back to the idle hint on every revisit.
        if (!IsCapturing && Packets.Count == 0)
        {
            StatusText = IsRealCaptureAvailable
                ? "Capture is stopped. Press Start to watch real traffic from the selected adapter."
                : "Capture is stopped. " + CaptureUnavailableMessage;
        }
    }

    /// <summary>Re-probes the real source so this page reflects the *current* machine -
    /// adapters come and go. The chosen adapter stays chosen while it is listed; else the
    /// picker defaults to an up adapter, then the first adapter outright.</summary>
    public void ProbeSources()
    {
        var availability = _realSource.Probe();
        IsRealCaptureAvailable = availability.IsAvailable;
        CaptureUnavailableMessage = availability.IsAvailable ? string.Empty : availability.Message;
        RemedyUrl = availability.RemedyUrl;
        OnPropertyChanged(nameof(CanUseRealCapture));

        // Clearing the list clears the picker's selection, so the chosen id is kept first.
        var chosenId = SelectedInterface?.Id;
        Interfaces.Clear();
        foreach (var iface in availability.Interfaces)
        {
            Interfaces.Add(iface);
        }

        if (Interfaces.Count > 0)
        {
            SelectedInterface = Interfaces.FirstOrDefault(i => i.Id == chosenId) ?? Interfaces.FirstOrDefault(i => i.IsUp) ?? Interfaces[0];
        }
    }

    /// <summary>Actually begins listening; a second call while already capturing is a
    /// no-op, so a double-click can't start two overlapping captures.</summary>
    [RelayCommand]
    public void StartCapture()
    {
        if (IsCapturing)
        {
            return;
        }

        ProbeSources(); // pick up adapter availability at the moment Start is pressed

        if (IsRealCaptureAvailable)
        {
            // Starting the real capture can throw synchronously; in that case fall back
            // to the simulated source below rather than tearing the page down.
            try
            {
                StartFrom(_realSource, selectedInterfaceId: SelectedInterface?.Id);
                IsSimulated = false;
                StatusText = "Capturing live traffic from " + _realSource.DisplayName
                    + (SelectedInterface is null ? "." : " (" + SelectedInterface.Description + ").");
                return;
            }
            catch (Exception ex)
            {
                CaptureUnavailableMessage = "Live capture could not start: " + ex.Message;
                StatusText = CaptureUnavailableMessage;
            }
        }

        StartFrom(_simulatedSource, selectedInterfaceId: null);
        IsSimulated = true;
        StatusText = string.IsNullOrWhiteSpace(CaptureUnavailableMessage)
            ? "Capturing simulated traffic. This machine cannot capture for real right now."
            : "Capturing simulated traffic. " + CaptureUnavailableMessage;
    }

    /// <summary>Forces the simulated source regardless of real-capture
    /// availability - useful for demos/developing against a predictable feed.</summary>
    [RelayCommand]
    public void StartSimulatedCapture()
    {
        if (IsCapturing)
        {
            StopCapture(); // switching mode mid-capture: stop the current run first.
        }

        StartFrom(_simulatedSource, selectedInterfaceId: null);
        IsSimulated = true;
        StatusText = "Capturing simulated traffic (invented packets, through the real parser). Nothing here came off a network adapter.";
    }

    /// <summary>Common wire-up for <see cref="StartCapture"/>/<see cref="StartSimulatedCapture"/>:
    /// resets the aggregator, hands the source a callback that decodes+aggregates each frame,
    /// and flips IsCapturing.</summary>
    private void StartFrom(IPacketCaptureSource source, string? selectedInterfaceId)
    {
        lock (_aggregatorLock)
        {
            _aggregator.Reset();
        }
        Interlocked.Exchange(ref _pendingSinceRefresh, 0); // a fresh capture starts with no backlog

        _activeSource = source;
        source.Start(selectedInterfaceId, (frame, timestamp) =>
        {
            // Parsed on the capture thread but NOT appended to a bound collection
            // here - that's what RefreshGraphs's bulk recompute is for.
            var packet = PacketParser.Parse(frame.Span, timestamp);
            lock (_aggregatorLock)
            {
                _aggregator.Add(packet);
            }
            Interlocked.Increment(ref _pendingSinceRefresh);
        });

        IsCapturing = true;
    }

    [RelayCommand]
    public void StopCapture()
    {
        if (!IsCapturing)
        {
            return;
        }

        try
        {
            _activeSource?.Stop();
        }
        catch (Exception)
        {
            // The page still stops cleanly.
        }
        _activeSource = null;

        IsCapturing = false;

        RefreshGraphs(force: true); // one final recompute so a <1-tick capture still gets graphed.
        StatusText = $"Capture stopped. {TotalPackets:N0} packet(s), {TotalBytes:N0} bytes captured." + (IsSimulated ? " (simulated traffic)" : string.Empty);
    }

    [RelayCommand]
    public void ClearCapture()
    {
        if (IsCapturing)
        {
            StopCapture(); // "Clear" mid-capture stops the run first.
        }

        lock (_aggregatorLock)
        {
            _aggregator.Reset();
        }
        Interlocked.Exchange(ref _pendingSinceRefresh, 0);
        Packets.Clear();
        ThroughputPoints.Clear();
        ThroughputBars.Clear();
        TopTalkers.Clear();
        ProtocolMix.Clear();
        ProtocolBars.Clear();
        TotalBytes = 0;
        TotalPackets = 0;
        StatusText = "Capture cleared.";
    }

    /// <summary>
    /// <see cref="Packets"/> narrowed by <see cref="FilterText"/> - a
    /// case-insensitive substring match against each packet's protocol, source, or
    /// destination. Live-updated: <see cref="OnFilterTextChanged"/> re-raises this
    /// property on every keystroke, so the packet list re-evaluates immediately rather
    /// than waiting for the next refresh.
    /// </summary>
    public IEnumerable<CapturedPacket> FilteredPackets
    {
        get
        {
            if (string.IsNullOrWhiteSpace(FilterText))
            {
                return Packets;
            }

            return Packets.Where(p =>
                p.Protocol.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || p.Source.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
                || p.Destination.Contains(FilterText, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Recomputes every graph series from <see cref="TrafficAggregator"/>'s current
    /// state - never called per packet, only off the refresh timer plus once on stop
    /// (`force: true` skips the "anything new since last tick?" gate so the final
    /// recompute can't be skipped).
    /// </summary>
    private void RefreshGraphs(bool force = false)
    {
        // Timer-driven ticks only pay for the bulk re-snapshot when something actually
        // arrived since the last one.
        if (!force && Interlocked.Exchange(ref _pendingSinceRefresh, 0) == 0)
        {
            return;
        }
        Interlocked.Exchange(ref _pendingSinceRefresh, 0);

        IReadOnlyList<CapturedPacket> packets;
        lock (_aggregatorLock)
        {
            packets = _aggregator.Snapshot();
        }
        // Walk the snapshot from its tail, keeping at most 500 packets.
        Packets.Clear();
        for (int i = packets.Count - 1; i >= 0 && Packets.Count < 500; i--)
        {
            Packets.Add(packets[i]);
        }

        lock (_aggregatorLock)
        {
            (TotalBytes, TotalPackets) = _aggregator.Totals();

            ThroughputPoints.Clear();
            var throughput = _aggregator.Throughput();
            foreach (var point in throughput)
            {
                ThroughputPoints.Add(point);
            }

            // Bar heights scale against the busiest second.
            ThroughputBars.Clear();
            long busiest = throughput.Count == 0 ? 1 : throughput.Max(p => p.Bytes);
            foreach (var point in throughput)
            {
                ThroughputBars.Add(new ThroughputBar
                {
                    Bytes = point.Bytes,
                    Height = point.Bytes <= 0 ? 2 : Math.Max(4, 120d * point.Bytes / busiest),
                });
            }

            TopTalkers.Clear();
            foreach (var row in _aggregator.TopTalkers(8))
            {
                TopTalkers.Add(row);
            }

            ProtocolMix.Clear();
            var mix = _aggregator.ProtocolMix();
            foreach (var slice in mix)
            {
                ProtocolMix.Add(slice);
            }

            // One segment per protocol, width = its share of the widest protocol's bytes.
            ProtocolBars.Clear();
            long widest = mix.Count == 0 ? 1 : mix.Max(s => s.Bytes);
            foreach (var slice in mix)
            {
                ProtocolBars.Add(new ProtocolBar
                {
                    Protocol = slice.Protocol,
                    Bytes = slice.Bytes,
                    Width = slice.Bytes <= 0 ? 0 : Math.Max(4, 180d * slice.Bytes / widest),
                });
            }
        }

        OnPropertyChanged(nameof(FilteredPackets));
    }

    partial void OnFilterTextChanged(string value) => OnPropertyChanged(nameof(FilteredPackets));
}
