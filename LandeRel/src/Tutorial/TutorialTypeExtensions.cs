using System;
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Tutorial
{
    /// <summary>
    /// Preference keys and content versions of the tutorials.
    /// </summary>
    public static class TutorialTypeExtensions
    {
        /// <summary>
        /// Every tutorial type (without No).
        /// </summary>
        public static IEnumerable<TutorialType> ToList()
        {
            return Enum.GetValues(typeof(TutorialType)).Cast<TutorialType>().Where(tutorialType => tutorialType != TutorialType.No);
        }

        /// <summary>
        /// The preference key of what the user has seen of the tutorial, e.g. "TutorialHomePage".
        /// </summary>
        public static string GetTutorialPreferenceKey(this TutorialType tutorialType)
        {
            return "Tutorial" + tutorialType;
        }

        /// <summary>
        /// The version of the tutorial's content in this app; a higher one than the user has seen
        /// shows the tutorial again.
        /// </summary>
        public static Version GetAppTutorialVersion(this TutorialType tutorialType)
        {
            return new Version(1, 0);
        }
    }
}
