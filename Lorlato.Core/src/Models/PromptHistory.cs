using System.Collections.Generic;
using System.Linq;

namespace Lorlato.Core.Models;

/// <summary>
/// A bounded, prompt-previous-command history with console-style walking:
/// <see cref="Previous"/> moves back and <see cref="Next"/> forward, stopping
/// at the ends.
///
/// Submitting a command with <see cref="Add"/> leaves walking mode, so the
/// next <see cref="Previous"/> starts again from the newest entry.
/// <see cref="IsWalking"/> is true only while the caret sits on an entry.
/// </summary>
public sealed class PromptHistory
{
    /// <summary>
    /// Entries are ordered oldest to newest, so index 0 is the oldest and the walk starts at Count
    /// - 1.
    /// </summary>
    private readonly List<string> _entries = new();
    private int _index = -1;      // -1 = not walking
    private string _draft = string.Empty;

    /// <summary>Maximum retained entries; the oldest drop off the top.</summary>
    public int Capacity { get; init; } = 100;

    /// <summary>Number of cached commands, oldest → newest.</summary>
    public int Count => _entries.Count;

    /// <summary>
    /// True while the caret rides an entry; false when idle or when walking
    /// has run off the end (a draft then sits in the input).
    /// </summary>
    public bool IsWalking => _index >= 0;

    /// <summary>Records a submitted command and leaves walking mode.</summary>
    public void Add(string prompt)
    {
        // Reset runs before the blank and duplicate checks, so even an ignored submit ends walking
        // and drops the stashed draft.
        Reset();

        if (string.IsNullOrWhiteSpace(prompt)) return;

        // Collapse a consecutive duplicate so spammed Enter doesn't fill the cache.
        if (_entries.Count > 0 && _entries[^1] == prompt) return;

        _entries.Add(prompt);
        // A loop rather than a single removal; with a Capacity of 0 or less every entry is
        // removed, leaving the history empty.
        while (_entries.Count > Capacity)
            _entries.RemoveAt(0);
    }

    /// <summary>
    /// Steps to the previous (older) command. The first call stashes
    /// <paramref name="currentDraft"/> so <see cref="Next"/> can restore it;
    /// returns null when there is nothing older to walk to.
    /// </summary>
    public string? Previous(string currentDraft)
    {
        if (_entries.Count == 0) return null;

        // Only the first step stashes the draft; later steps keep the text that was in the input
        // before walking began.
        if (_index < 0)
        {
            _draft = currentDraft ?? string.Empty;
            _index = _entries.Count - 1;
        }
        else if (_index == 0)
        {
            // At the oldest entry the index stays put, so a following Next still moves forward
            // from there.
            return null;
        }
        else
        {
            _index--;
        }

        return _entries[_index];
    }

    /// <summary>
    /// Steps to the next (newer) command. Returns null when not walking
    /// (nothing to do) or when walking off the end — which restores the draft
    /// and exits walking mode.
    /// </summary>
    public string? Next()
    {
        if (_index < 0) return null;

        // Stepping past the newest entry hands back the stashed draft, which may be empty, rather
        // than null, so the caller can put it back in the input.
        if (_index == _entries.Count - 1)
        {
            var draft = _draft;
            Reset();
            return draft;
        }

        // Walking is undefined if entries change mid-walk, but Add always resets first, so _index
        // stays within range.
        _index++;
        return _entries[_index];
    }

    /// <summary>Leaves walking mode and forgets any stashed draft.</summary>
    public void Reset()
    {
        _index = -1;
        _draft = string.Empty;
    }
}
