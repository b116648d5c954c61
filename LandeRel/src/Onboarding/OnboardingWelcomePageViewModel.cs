/*
 * Backs the onboarding welcome screen by building a two-colour uppercased title, one feature card
 * and a close command. Closing records the onboarding version in preferences and replaces the
 * navigation stack with a new root page, at most once per instance.
 */
using System.Windows.Input;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Onboarding
{
    public class OnboardingWelcomePageViewModel : BaseViewModel
    {
        bool mIsClosing;
        
        public OnboardingWelcomePageViewModel(IApp app, IPageInteractionContext context)
            : base(app, context)
        {
            CloseCommand = new Command(CloseOnboarding);
            FeatureOneViewModel = new FeatureOverviewViewModel(app, context)
            {
                FeatureTitle = Strings.OnboardingFeatureOneTitle,
                FeatureDescription = Strings.OnboardingFeatureOneDescription,
                ImageSource = "icon_onboarding_featureone"
            };
        }

        public ICommand CloseCommand { get; }

        public FormattedString FormattedTitle
        {
            get
            {
                var text = Strings.OnboardingWelcomeTitle;
                // For "Welcome to Weltavia Pro" this is 11. If the name is absent, IndexOf returns
                // -1 and Substring(0, -1) throws ArgumentOutOfRangeException.
                var boldNameStartPosition = text.IndexOf("Weltavia Pro", System.StringComparison.Ordinal);

                var formattedText = new FormattedString();

                // Text before the product name, e.g. "Welcome to " from "Welcome to Weltavia Pro",
                // shown uppercased in black.
                var normalSpan = new Span
                {
                    Text = text.Substring(0, boldNameStartPosition)
                            .ToUpper(),
                    TextColor = Color.Black
                };
                // Everything from the product name to the end forms the blue part, uppercased with
                // the current culture.
                var boldSpan = new Span
                {
                    Text = text.Substring(boldNameStartPosition)
                            .ToUpper(),
                    TextColor = Colors.WeltaviaBlue
                };


                formattedText.Spans.Add(normalSpan);
                // The line-break span puts the product name on its own line below the lead-in
                // text.
                formattedText.Spans.Add(new Span { Text = "\n" });
                formattedText.Spans.Add(boldSpan);

                return formattedText;
            }
        }

        public FeatureOverviewViewModel FeatureOneViewModel { get; }

        public FeatureOverviewViewModel FeatureTwoViewModel { get; }

        void CloseOnboarding()
        {
            // The flag is never reset, so taps after the first do nothing while the pop and push
            // run.
            if (mIsClosing)
            {
                return;    
            }
            
            mIsClosing = true;
            PreferencesProvider.SetCurrentVersion(PreferenceKeys.OnboardingVersion);
            App.PopToRootAndPush(App.CreateRootPage());
        }
    }
}
