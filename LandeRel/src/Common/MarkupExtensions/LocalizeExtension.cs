using System;
using LandeRel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.MarkupExtensions
{
    /// <summary>
    /// The localized text of a key in XAML: {markupExtensions:Localize Text=KEY} or
    /// {markupExtensions:Localize KEY}.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class LocalizeExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Strings.GetString(Text);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
