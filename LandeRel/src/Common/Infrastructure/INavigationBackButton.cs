namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Handle the back button action in Android <see cref="BaseNavigationPage"/>
    /// </summary>
    public interface INavigationBackButton
    {
        /// <summary>
        /// Called when the Android back button is pressed on the navigation page.
        /// </summary>
        void BackButtonPressed();
    }
}
