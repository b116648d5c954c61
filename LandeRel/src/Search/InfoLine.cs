/*
 * Holds one icon-and-text row shown under a know-how search hit; instances come only from these
 * three factories, as both setters are private.
 */
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;

namespace LandeRel.Search
{
    public class InfoLine
    {
        public static InfoLine FromDocument(Document document)
        {
            return new InfoLine
            {
                ImageSource = "icon_pdf",
                Text = document.Description ?? Strings.TermKnowHowDocument
            };
        }

        public static InfoLine FromVideo()
        {
            return new InfoLine
            {
                ImageSource = "icon_video",
                Text = Strings.TermKnowHowVideo
            };
        }

        public static InfoLine FromText(string text)
        {
            // Rows from here carry no icon, unlike the document and video rows.
            return new InfoLine
            {
                ImageSource = null,
                Text = text
            };
        }

        public string ImageSource { get; private set; }

        public string Text { get; private set; }
    }
}
