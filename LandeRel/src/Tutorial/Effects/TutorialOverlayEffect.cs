/*
 * Only ToolTipId has a change callback, and the other attached properties are plain stored values
 * set and read through their static Get and Set pairs. The routing effect only marks the element,
 * and OnToolTipIdChanged keeps at most one of them per element by looking for an existing effect
 * before adding one.
 */
using System.Linq;
using Xamarin.Forms;

namespace LandeRel.Tutorial.Effects
{
    /// <summary>
    /// Attached properties that tag a control (or toolbar item) for the tutorial. Giving it a
    /// ToolTipId adds a TutorialOverlayRoutingEffect to its Effects, which is how TutorialManager
    /// finds the tagged controls; clearing the id removes it again.
    /// </summary>
    public static class TutorialOverlayEffect
    {
        /// <summary>
        /// Defaults to null, which leaves the control untagged; the change callback keeps the
        /// marker effect in step with the id.
        /// </summary>
        public static readonly BindableProperty ToolTipIdProperty = BindableProperty.CreateAttached(
            "ToolTipId", typeof(string), typeof(TutorialOverlayEffect), null, propertyChanged: OnToolTipIdChanged);

        /// <summary>
        /// Defaults to 0, so every control that never sets an order id shares the same value.
        /// </summary>
        public static readonly BindableProperty ToolTipOrderIdProperty = BindableProperty.CreateAttached(
            "ToolTipOrderId", typeof(int), typeof(TutorialOverlayEffect), 0);

        public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached(
            "Title", typeof(string), typeof(TutorialOverlayEffect), null);

        /// <summary>
        /// Text of the tip; parts may be coloured with &lt;font color='name'&gt;…&lt;/font&gt;.
        /// </summary>
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.CreateAttached(
            "FormattedText", typeof(string), typeof(TutorialOverlayEffect), null);

        /// <summary>
        /// A plain int with default 0; nothing here checks its sign or range.
        /// </summary>
        public static readonly BindableProperty ToolTipControlPaddingProperty = BindableProperty.CreateAttached(
            "ToolTipControlPadding", typeof(int), typeof(TutorialOverlayEffect), 0);

        /// <summary>
        /// Circle, unless a control sets another ToolTipControlShape.
        /// </summary>
        public static readonly BindableProperty ToolTipControlShapeProperty = BindableProperty.CreateAttached(
            "ToolTipControlShape", typeof(ToolTipControlShape), typeof(TutorialOverlayEffect), ToolTipControlShape.Circle);

        /// <summary>
        /// The Get and Set pairs follow the Forms naming pattern for attached properties, so XAML
        /// can set them as TutorialOverlayEffect.ToolTipId and so on.
        /// </summary>
        public static string GetToolTipId(BindableObject view) => (string)view.GetValue(ToolTipIdProperty);

        public static void SetToolTipId(BindableObject view, string value) => view.SetValue(ToolTipIdProperty, value);

        public static int GetToolTipOrderId(BindableObject view) => (int)view.GetValue(ToolTipOrderIdProperty);

        public static void SetToolTipOrderId(BindableObject view, int value) => view.SetValue(ToolTipOrderIdProperty, value);

        public static string GetTitle(BindableObject view) => (string)view.GetValue(TitleProperty);

        public static void SetTitle(BindableObject view, string value) => view.SetValue(TitleProperty, value);

        public static string GetFormattedText(BindableObject view) => (string)view.GetValue(FormattedTextProperty);

        public static void SetFormattedText(BindableObject view, string value) => view.SetValue(FormattedTextProperty, value);

        public static int GetToolTipControlPadding(BindableObject view) => (int)view.GetValue(ToolTipControlPaddingProperty);

        public static void SetToolTipControlPadding(BindableObject view, int value) => view.SetValue(ToolTipControlPaddingProperty, value);

        public static ToolTipControlShape GetToolTipControlShape(BindableObject view) => (ToolTipControlShape)view.GetValue(ToolTipControlShapeProperty);

        public static void SetToolTipControlShape(BindableObject view, ToolTipControlShape value) => view.SetValue(ToolTipControlShapeProperty, value);

        /// <summary>
        /// Runs only when ToolTipId actually changes; an object that is not an Element is skipped,
        /// because only Element has Effects.
        /// </summary>
        private static void OnToolTipIdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
            {
                return;
            }

            // Looking up an existing marker first means that setting one non-empty id after
            // another leaves a single effect; for example, changing "a" to "b" adds nothing.
            var effect = element.Effects.OfType<TutorialOverlayRoutingEffect>().FirstOrDefault();
            // Null and empty both clear the tag, while a string of spaces still counts as an id
            // and keeps the effect.
            if (string.IsNullOrEmpty(newValue as string))
            {
                if (effect != null)
                {
                    element.Effects.Remove(effect);
                }
            }
            else if (effect == null)
            {
                element.Effects.Add(new TutorialOverlayRoutingEffect());
            }
        }

        /// <summary>
        /// Marker effect; it needs no platform part, so it resolves to Forms' empty effect.
        /// </summary>
        public class TutorialOverlayRoutingEffect : RoutingEffect
        {
            public TutorialOverlayRoutingEffect() : base("LandeRel.TutorialOverlayEffect")
            {
            }
        }
    }
}
