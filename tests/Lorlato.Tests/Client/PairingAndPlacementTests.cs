/*
 * Checks the client rules for pairing with a server and for placing sessions, all as pure calls
 * with no network. PairingOffer turns into a pairing string and back again, and TryParse refuses
 * anything but a pair offer that has both a url and a token. PairedDevice masks its token, and
 * PairedServersCodec stores, merges and removes servers keyed by url, ignoring case and a trailing
 * slash. SessionTarget builds the status and folder labels a session shows. SessionHandoffRules
 * decides whether a session may move between local and server placement and what it carries when
 * it does.
 */
using Lorlato.Client.Pairing;
using Lorlato.Client.Sessions;
using Lorlato.Server.Contracts;
using Xunit;

namespace Lorlato.Tests.Client;

public class PairingAndPlacementTests
{
    /// <summary>
    /// One paired device, shared by the tests that need a server to be present.
    /// </summary>
    private static readonly PairedDevice Mac = new() { ServerUrl = "http://127.0.0.1:5000", Token = "tok", Name = "Mac" };

    [Fact]
    public void A_pairing_string_round_trips_values_that_carry_query_characters()
    {
        // Each value holds characters that mean something in a query string, such as ?, & and =,
        // so the round trip only holds if the pairing string escapes them.
        var offer = new PairingOffer { ServerUrl = "http://127.0.0.1:5000/?a=b", Token = "x&y=z", Name = "Lab box" };

        var parsed = PairingOffer.TryParse(offer.ToPairingString());

        // SessionId is never set on the offer and comes back as an empty string.
        Assert.Equal((offer.ServerUrl, offer.Token, offer.Name, ""), (parsed!.ServerUrl, parsed.Token, parsed.Name, parsed.SessionId));
        // A device built from an offer with no name takes its server url as its name.
        Assert.Equal("http://127.0.0.1:5000/?a=b", PairedDevice.FromOffer(new PairingOffer { ServerUrl = offer.ServerUrl, Token = "t" }).Name);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("http://pair?url=a&token=b")]
    [InlineData("lorlato://invite?url=a&token=b")]
    [InlineData("lorlato://pair?url=a&token=")]
    [InlineData("lorlato://pair")]
    public void Anything_but_a_pair_offer_with_url_and_token_is_refused(string? text) =>
        Assert.Null(PairingOffer.TryParse(text));

    [Theory]
    [InlineData("", "")]
    [InlineData("abcd", "••••")]
    [InlineData("abcdef", "abcd••••••••")]
    public void A_token_shows_at_most_its_first_four_characters(string token, string masked) =>
        Assert.Equal(masked, new PairedDevice { Token = token }.MaskedToken);

    [Fact]
    public void Stored_servers_keep_the_newest_entry_per_url_and_drop_incomplete_or_malformed_ones()
    {
        var old = new PairedDevice { ServerUrl = "http://h/", Token = "old", PairedAtUtc = new DateTime(2020, 1, 1) };
        var json = PairedServersCodec.Serialize([old, new() { ServerUrl = "http://H", Token = "new" }, new() { ServerUrl = "http://x" }]);

        // The entry that survives is the newer one, the one carrying the token 'new'.
        Assert.Equal(["new"], PairedServersCodec.Deserialize(json).Select(d => d.Token));
        // Text that is not JSON gives an empty list rather than an exception.
        Assert.Empty(PairedServersCodec.Deserialize("{not json"));
        // Adding under an existing url replaces the old entry instead of adding a second one.
        Assert.Equal(["rotated"], PairedServersCodec.AddOrReplace([old], new() { ServerUrl = "http://h", Token = "rotated" }).Select(d => d.Token));
        // Removal matches the url in another case and without the trailing slash, which leaves
        // nothing.
        Assert.Empty(PairedServersCodec.Remove([old], "HTTP://h"));
    }

    /// <summary>
    /// Rows in order: no folder; sharing asked for with no server; plain local; shared from this
    /// device; server chosen and present; server asked for but none paired, which falls back to
    /// local.
    /// </summary>
    [Theory]
    [InlineData("", false, false, false, "Choose a working folder to start.")]
    [InlineData("/p", false, false, true, "Pair a server before sharing this session.")]
    [InlineData("/p", false, false, false, "Local session — this device only")]
    [InlineData("/p", false, true, true, "Shared from this device — reachable remotely")]
    [InlineData("/p", true, true, false, "Hosted on Mac — reachable remotely")]
    [InlineData("/p", true, false, false, "Local session — this device only")]
    public void A_session_target_says_what_it_still_needs_or_where_it_runs(string dir, bool useServer, bool withServer, bool share, string status) =>
        Assert.Equal(status, SessionTarget.From(dir, useServer, withServer ? Mac : null, share).StatusLine);

    /// <summary>
    /// Trailing separators are dropped and backslashes become forward slashes; a one-segment path
    /// keeps its leading slash, and a blank folder reads 'no folder'.
    /// </summary>
    [Theory]
    [InlineData(@"C:\a\b\c\", "b/c")]
    [InlineData("/home", "/home")]
    [InlineData(" ", "no folder")]
    public void The_folder_label_keeps_the_last_two_segments(string dir, string label) =>
        Assert.Equal(label, SessionTarget.From(dir, false, null, false).FolderLabel);

    /// <summary>
    /// An empty reason marks a move that is allowed; a session waiting for the user may move.
    /// </summary>
    [Theory]
    [InlineData(SessionState.Running, SessionPlacement.Local, SessionPlacement.Server, "Wait for the current run to finish before moving this session.")]
    [InlineData(SessionState.Idle, SessionPlacement.Server, SessionPlacement.Server, "This session is already on the server.")]
    [InlineData(SessionState.WaitingForUser, SessionPlacement.Local, SessionPlacement.Server, "")]
    public void Hand_off_refuses_a_running_session_or_a_move_to_where_it_already_is(SessionState state, SessionPlacement from, SessionPlacement to, string reason)
    {
        var decision = SessionHandoffRules.CanHandoff(new Session { State = state, Placement = from }, to);

        // The expected Allowed flag comes from whether the reason is empty, so each row states
        // both whether the move is allowed and why not.
        Assert.Equal((reason == "", reason), (decision.Allowed, decision.Reason));
    }

    /// <summary>
    /// Blocks come back sorted by sequence, and a blank checkpoint sha is skipped even though it is
    /// newer, so 'old' is chosen; a placement choice takes the device's name as its label and
    /// refuses null.
    /// </summary>
    [Fact]
    public void Hand_off_carries_blocks_in_sequence_and_the_newest_non_blank_checkpoint()
    {
        var session = new Session
        {
            Blocks = [new() { Sequence = 2 }, new() { Sequence = 1 }],
            Checkpoints = [new() { TakenAtUtc = new DateTime(2024, 1, 1), GitCheckpointSha = "old" }, new() { TakenAtUtc = new DateTime(2024, 1, 2), GitCheckpointSha = " " }],
        };

        Assert.Equal([1L, 2L], SessionHandoffRules.BlocksToCarry(session).Select(b => b.Sequence));
        Assert.Equal("old", SessionHandoffRules.LatestCheckpointSha(session));
        Assert.Equal("Mac", SessionPlacementChoice.On(Mac).Label);
        Assert.Throws<ArgumentNullException>(() => SessionPlacementChoice.On(null!));
    }
}
