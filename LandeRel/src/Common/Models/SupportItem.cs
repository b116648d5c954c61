/*
 * Support entry: OrderId, title and message each with a key variant, plus a type, an icon and a
 * data string.
 */
namespace LandeRel.Common.Models
{
    public sealed class SupportItem
    {
        public int OrderId { get; set; }

        public string Title { get; set; }

        public string TitleKey { get; set; }

        public string Message { get; set; }

        public string MessageKey { get; set; }

        public string Type { get; set; }

        public string Icon { get; set; }

        public string Data { get; set; }
    }
}
