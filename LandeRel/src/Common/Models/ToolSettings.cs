/*
 * Configuration for one tool entry: id, ToolType, display text, URL and whether to show a header.
 */
using LandeRel.Common.Infrastructure;

namespace LandeRel.Common.Models
{
    public sealed class ToolSettings
    {
        public string Id { get; set; }

        public ToolType ToolType { get; set; }

        public string DisplayText { get; set; }

        public string Url { get; set; }

        public bool ShowHeader { get; set; }
    }
}
