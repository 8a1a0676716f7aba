/*
 * Holds one chat session's entry for the session list as a toolkit ObservableObject, though its
 * auto-property setters raise no change notifications; RelativeTime is worked out again from
 * LastUpdatedAt on each read.
 */
using System;

namespace Lorlato.Core.Models
{
    /// <summary>
    /// Conversation session metadata.
    /// </summary>
    public class ConversationSessionItem : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Title { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime LastUpdatedAt { get; set; } = DateTime.UtcNow;
        public int MessageCount { get; set; }
        public string PreviewSnippet { get; set; } = string.Empty;

        /// <summary>
        /// SHA of the checkpoint stash associated with this session, if any.
        /// </summary>
        public string? CheckpointStashSha { get; set; }

        public string RelativeTime
        {
            get
            {
                // Within 24 hours of the last update this shows the local clock time, e.g. "3:07
                // PM", and after that the month and day, e.g. "Mar 05"; a future LastUpdatedAt
                // gives a negative difference and so also shows the time.
                var diff = DateTime.UtcNow - LastUpdatedAt;
                if (diff.TotalHours < 24) return $"{LastUpdatedAt.ToLocalTime():h:mm tt}";
                return $"{LastUpdatedAt.ToLocalTime():MMM dd}";
            }
        }
    }
}
