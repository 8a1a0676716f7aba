/*
 * Checks core model logic with no UI. Chat replies are parsed into text, code and image segments,
 * and embedded question cards into numbered options. Other tests cover prompt history navigation,
 * a simulated packet capture source, and the aggregator that summarises captured packets. The rest
 * cover workspace restore planning, endpoint privacy and reasoning inheritance for fallback tiers,
 * bug report text, and font zoom. Inputs are built in memory, except in the capture test, which
 * waits for a background source to fill a list guarded by a lock.
 */
using Lorlato.Core.Models;
using Xunit;

namespace Lorlato.Tests.Core;

public class ChatAndWorkspaceTests
{
    [Fact]
    public void A_reply_splits_into_text_code_and_image_segments()
    {
        // Fourteen lines of code, enough for the block to be collapsed to a shorter preview.
        var code = string.Join("\n", Enumerable.Range(1, 14).Select(i => $"print({i})"));
        // The reply mixes an inline image, an untagged fence, a bare image url with a query
        // string, and a ~~~ fence tagged rust; the doubled braces are interpolation escapes for
        // literal braces.
        var segments = ChatContentParser.Parse($"Intro ![plot](https://x.test/p.png)\n```\n{code}\n```\nSee https://x.test/a.jpg?s=1 done\n~~~rust\nfn main() {{}}\n~~~");

        // The untagged block is labelled python by guessing from its content, and the text after
        // the bare image url becomes its own segment.
        Assert.Equal(
            ["Text:Intro ", "Image:https://x.test/p.png", "Code:python", "Text:See ", "Image:https://x.test/a.jpg?s=1", "Text: done", "Code:rust"],
            segments.Select(s => $"{s.Kind}:{(s.Kind == ChatSegmentKind.Code ? s.Language : s.Content)}"));
        // The 14-line block is collapsed, and its preview keeps 12 lines.
        Assert.Equal((true, 14, 12), (segments[2].IsCollapsed, segments[2].LineCount, segments[2].PreviewContent.Split('\n').Length));
        Assert.Empty(ChatContentParser.Parse(""));
    }

    /// <summary>
    /// Each row gives one clue to the guess: a using line, an import, a package line, a JSON
    /// object, a lower-case select, a shell prompt; anything else is text.
    /// </summary>
    [Theory]
    [InlineData("using System;\nclass A {}", "csharp")]
    [InlineData("import React from 'react'", "javascript")]
    [InlineData("package main\nfunc main() {}", "go")]
    [InlineData("{\n  \"a\": 1\n}", "json")]
    [InlineData("select * from t", "sql")]
    [InlineData("$ ls -la", "bash")]
    [InlineData("just words", "text")]
    public void Untagged_code_gets_a_guessed_language(string code, string language) =>
        Assert.Equal(language, ChatContentParser.GuessLanguage(code));

    [Fact]
    public void A_question_block_becomes_a_numbered_card_and_leaves_the_rest_of_the_reply()
    {
        // The card is a fenced block tagged lorlato-question holding JSON; parsing removes it and
        // leaves the text around it, joined by the fence's line breaks.
        var reply = "Before\n```lorlato-question\n{\"question\":\"Which db?\",\"options\":[{\"title\":\"Postgres\"},{\"title\":\"SQLite\",\"recommended\":true}]}\n```\nAfter";

        Assert.True(AgentQuestionParser.TryParse(reply, out var question, out var cleaned));
        Assert.Equal(("Which db?", "Before\n\nAfter"), (question!.Question, cleaned));
        // Options are numbered from 1 in their given order, and the recommended flag is kept.
        Assert.Equal([1, 2], question.Options.Select(o => o.Index));
        Assert.True(question.Options[1].Recommended);
    }

    /// <summary>
    /// Rejected: empty, null or null-element options, invalid JSON, a missing closing fence, or no
    /// fence at all; each time the question is null and the reply comes back unchanged.
    /// </summary>
    [Theory]
    [InlineData("```lorlato-question\n{\"question\":\"Q\",\"options\":[]}\n```")]
    [InlineData("```lorlato-question\n{\"question\":\"Q\",\"options\":null}\n```")]
    [InlineData("```lorlato-question\n{\"question\":\"Q\",\"options\":[null]}\n```")]
    [InlineData("```lorlato-question\n{not json}\n```")]
    [InlineData("```lorlato-question\n{\"question\":\"Q\",\"options\":[{\"title\":\"a\"}]}")]
    [InlineData("no card here")]
    public void An_incomplete_question_block_leaves_the_reply_as_it_was(string reply)
    {
        Assert.False(AgentQuestionParser.TryParse(reply, out var question, out var cleaned));
        Assert.Equal((null, reply), (question, cleaned));
    }

    [Fact]
    public void Prompt_history_walks_back_and_returns_the_draft_after_the_newest()
    {
        // With capacity 2, a repeat of the last prompt and a blank prompt are not added, so of
        // five adds only 'two' and 'three' remain.
        var history = new PromptHistory { Capacity = 2 };
        foreach (var prompt in new[] { "one", "two", "two", " ", "three" }) history.Add(prompt);

        Assert.Equal(2, history.Count);
        // Previous saves the draft passed on the first step back and walks to older prompts,
        // returning null past the oldest; drafts passed on later steps are not kept.
        Assert.Equal(new[] { "three", "two", null }, new[] { history.Previous("draft"), history.Previous("x"), history.Previous("y") });
        // Next walks forward again: after the newest prompt it returns the saved draft, then null.
        Assert.Equal(new[] { "three", "draft", null }, new[] { history.Next(), history.Next(), history.Next() });
    }

    [Fact]
    public void Simulated_capture_emits_well_formed_frames_and_an_unavailable_source_refuses_to_start()
    {
        var frames = new List<byte[]>();
        // A 5 ms interval lets 20 frames arrive well within the 10-second wait.
        var source = new SimulatedPacketCaptureSource(seed: 7, interval: TimeSpan.FromMilliseconds(5));
        using var enough = new ManualResetEventSlim();

        Assert.True(source.Probe().IsAvailable);
        // Each frame is copied with ToArray and added under the lock, which the read below also
        // takes; the event is set once 20 frames have arrived.
        source.Start("any", (frame, _) => { lock (frames) { frames.Add(frame.ToArray()); if (frames.Count >= 20) enough.Set(); } });
        // Fails instead of hanging if frames stop arriving.
        Assert.True(enough.Wait(TimeSpan.FromSeconds(10)));
        source.Stop();

        lock (frames)
        {
            // The first frame is 42 bytes long with 0x08 and 0x06 at offsets 12 and 13; every
            // later frame holds its length minus 14 as a big-endian value in bytes 16 and 17.
            Assert.Equal((0x08, 0x06, 42), (frames[0][12], frames[0][13], frames[0].Length));
            Assert.All(frames.Skip(1), f => Assert.Equal(f.Length - 14, f[16] << 8 | f[17]));
        }
        // A source with no driver reports that it is unavailable, gives its message, and throws
        // when started.
        var unavailable = new UnavailablePacketCaptureSource("no driver", CaptureUnavailableReason.Other);
        Assert.Equal((false, "no driver"), (unavailable.Probe().IsAvailable, unavailable.Probe().Message));
        Assert.Throws<InvalidOperationException>(() => unavailable.Start("any", (_, _) => { }));
    }

    [Fact]
    public void Traffic_is_bucketed_per_second_and_ranked_by_talker_and_protocol()
    {
        var start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // One-second buckets: the packets at 0 s and 0.9 s share the first bucket, the one at 2.5
        // s falls in the bucket starting at 2 s, and the empty bucket in between is not listed.
        var aggregator = new TrafficAggregator(TimeSpan.FromSeconds(1));
        aggregator.Add(new CapturedPacket { TimestampUtc = start.AddSeconds(2.5), Length = 100, Source = "a", Destination = "b", Protocol = "TCP" });
        // Addresses match regardless of case, so destination 'A' counts as 'a' receiving 40 bytes.
        aggregator.Add(new CapturedPacket { TimestampUtc = start, Length = 40, Source = "b", Destination = "A", Protocol = "udp" });
        // The blank destination adds nothing received, and the blank protocol is counted as Other;
        // c's 60 bytes sent leave it out of the top two.
        aggregator.Add(new CapturedPacket { TimestampUtc = start.AddSeconds(0.9), Length = 60, Source = "c", Destination = "", Protocol = "" });

        Assert.Equal([(start, 100L, 2L), (start.AddSeconds(2), 100L, 1L)], aggregator.Throughput().Select(p => (p.BucketStartUtc, p.Bytes, p.Packets)));
        Assert.Equal([("a", 100L, 40L), ("b", 40L, 100L)], aggregator.TopTalkers(2).Select(t => (t.Address, t.BytesSent, t.BytesReceived)));
        // Protocols are ranked by bytes, TCP 100, Other 60 and udp 40, with their case kept as
        // given.
        Assert.Equal(["TCP", "Other", "udp"], aggregator.ProtocolMix().Select(s => s.Protocol));
        Assert.Equal((200L, 3L), aggregator.Totals());
    }

    [Fact]
    public void A_workspace_restores_what_still_exists_and_says_what_is_missing()
    {
        var project = Path.GetFullPath("/proj");
        // The existence check is this set's Contains, so no disk is touched; only a.cs and
        // ui.design exist.
        var existing = new HashSet<string> { Path.Combine(project, "src", "a.cs"), Path.Combine(project, "ui.design") };
        var manifest = new WorkspaceManifest
        {
            WorkingDirectory = "gone", OpenFiles = ["src/a.cs", "b.cs"], ActiveFile = "b.cs", ActiveFileLine = 99, ActiveFileColumn = 0,
            OpenDesigns = [new() { Path = "ui.design" }, new() { Path = "old.design" }],
            Containers = [new() { Name = "pg" }, new() { Name = "redis" }],
        };

        // The only running container is 'PG', which matches 'pg' regardless of case and leaves
        // redis reported as not running.
        var report = WorkspaceManifestPlanner.Plan(manifest, project, existing.Contains, ["PG"]);

        // The saved folder 'gone' does not exist, so the project folder is used and flagged as a
        // fallback; the active file b.cs is missing, so no file becomes active.
        Assert.Equal((project, true, null), (report.WorkingDirectory, report.WorkingDirectoryWasFallback, report.ActiveFile));
        Assert.Equal(["b.cs"], report.FilesMissing);
        Assert.Equal("Restored 1 file and 1 design; the saved folder is not on this machine, using the project folder. Not running here: redis. 1 file(s) not found. 1 design(s) not found.", report.Summary);
        Assert.Equal(new CursorPosition(10, 1, 0), WorkspaceManifestPlanner.ResolveCursor(manifest, 10));
        // An empty manifest reports that nothing was saved, while a manifest holding only a
        // missing design reports that design.
        Assert.Equal("Opened the project (nothing was saved to restore).", WorkspaceManifestPlanner.Plan(new WorkspaceManifest(), project, _ => false, []).Summary);
        Assert.Equal("Opened the project. 1 design(s) not found.",
            WorkspaceManifestPlanner.Plan(new WorkspaceManifest { OpenDesigns = [new() { Path = "old.design" }] }, project, _ => false, []).Summary);
    }

    [Theory]
    [InlineData("http://localhost:11434/v1", true)]
    [InlineData("http://192.168.1.5:1234", true)]
    [InlineData("http://172.16.0.1/v1", true)]
    [InlineData("http://172.32.0.1", false)]
    [InlineData("http://[::1]:8080", true)]
    [InlineData("local://phi", true)]
    [InlineData("http://app.localhost", true)]
    [InlineData("https://api.openai.com/v1", false)]
    [InlineData("", false)]
    public void Only_loopback_and_private_ranges_count_as_a_local_endpoint(string url, bool isPrivate) =>
        Assert.Equal(isPrivate, FallbackTierItem.IsPrivateAddress(url));

    [Fact]
    public void Presets_have_unique_names_and_a_tier_inherits_reasoning_unless_it_overrides_it()
    {
        // Names must be unique, and every Local preset must point at a private address; a failure
        // reports the preset's name.
        var names = FallbackProviderPreset.AllPresets.Select(p => p.Name).ToList();
        Assert.Equal(names.Count, names.Distinct().Count());
        Assert.All(FallbackProviderPreset.AllPresets.Where(p => p.Category == "Local"), p => Assert.True(FallbackTierItem.IsPrivateAddress(p.BaseUrl), p.Name));

        var appWide = new ReasoningSetting { Effort = ReasoningEffort.High };
        // A new tier has no reasoning of its own, so it inherits the app-wide setting as a
        // separate copy.
        var tier = new FallbackTierItem();
        var inherited = tier.EffectiveReasoning(appWide);
        Assert.Equal((ReasoningEffort.High, "Inherit"), (inherited.Effort, tier.ReasoningBadge));
        Assert.NotSame(appWide, inherited);
        // Index 2 maps to Low, which the badge shows; index 0 clears the override back to
        // inheriting.
        tier.ReasoningEffortIndex = 2;
        Assert.Equal((ReasoningEffort.Low, "Low"), (tier.EffectiveReasoning(appWide).Effort, tier.ReasoningBadge));
        tier.ReasoningEffortIndex = 0;
        Assert.Null(tier.Reasoning);
    }

    [Fact]
    public void A_bug_report_has_a_markdown_body_and_a_title_from_the_first_error_line()
    {
        // 95 x's followed by a CRLF stack line: the title takes only the first line and cuts it to
        // 90 characters plus an ellipsis.
        var report = new BugReport
        {
            ErrorDetails = new string('x', 95) + "\r\n   at Foo()", LorlatoVersion = "1.0", OperatingSystem = "Linux", DotNetVersion = "10",
            CapturedAt = new DateTime(2024, 5, 1, 13, 45, 0, DateTimeKind.Utc), IsAutomatic = true,
        };

        Assert.Equal("[Bug] " + new string('x', 90) + "…", report.BuildTitle());
        var body = report.BuildMarkdownBody().ReplaceLineEndings("\n");
        // With no description the body starts with a placeholder, and the error details go in a
        // text code block.
        Assert.StartsWith("### What happened\n_No description provided._\n\n### Error details\n```text\n", body);
        Assert.Contains("| Captured | 2024-05-01 13:45:00Z |", body);
        // IsAutomatic adds a closing note about an unhandled error, and with no workspace set the
        // table has no Workspace row.
        Assert.EndsWith("after an unhandled error._", body);
        Assert.DoesNotContain("| Workspace |", body);
        // A report with no error details falls back to a fixed title.
        Assert.Equal("[Bug] Issue report from Lorlato IDE", new BugReport().BuildTitle());
    }

    /// <summary>
    /// The size is multiplied by zoom/100, with zoom held between 70 and 200 and NaN treated as
    /// 100: 13 at 150 gives 19.5, 10 at 500 gives 20, and 9 at 70 gives 6.3, which is raised to 8.
    /// </summary>
    [Theory]
    [InlineData(12, 100, 12)]
    [InlineData(9, 70, 8)]
    [InlineData(13, 150, 19.5)]
    [InlineData(10, 500, 20)]
    [InlineData(10, double.NaN, 10)]
    public void Font_sizes_scale_with_the_clamped_zoom_and_never_drop_below_readable(int size, double zoom, double scaled) =>
        Assert.Equal(scaled, FontScale.Scaled(size, zoom));

    [Fact]
    public void Zoom_steps_stop_at_the_limits()
    {
        // Zooming in from 195 stops at the maximum of 200 and zooming out from 75 stops at 70;
        // Describe clamps too, so 10 reads as 70%.
        Assert.Equal((200, true), (FontScale.ZoomIn(195), FontScale.IsAtMaximum(FontScale.ZoomIn(195))));
        Assert.Equal((70, "70%"), (FontScale.ZoomOut(75), FontScale.Describe(10)));
    }
}
