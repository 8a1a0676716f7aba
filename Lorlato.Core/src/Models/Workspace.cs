/*
 * Stores a workspace record: an id made of 32 hex digits with no dashes, a name, a root folder, a
 * UTC last-opened time that defaults to the moment of creation, and settings as a JSON string.
 */
using System;

namespace Lorlato.Core.Models
{
    public class Workspace
    {
        public string Id
        {
            get; set;
        } = Guid.NewGuid().ToString("N");

        public string Name
        {
            get; set;
        } = string.Empty;

        public string RootPath
        {
            get; set;
        } = string.Empty;

        public DateTime LastOpenedAt
        {
            get; set;
        } = DateTime.UtcNow;

        /// <summary>
        /// Per-workspace settings kept as a raw JSON blob; defaults to "{}".
        /// </summary>
        public string SettingsJson
        {
            get; set;
        } = "{}";
    }
}
