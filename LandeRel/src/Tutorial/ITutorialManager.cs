using System;
using System.Diagnostics.CodeAnalysis;

namespace LandeRel.Tutorial
{
    /// <summary>
    /// beforeShowAction runs before the tutorial is displayed.
    /// </summary>
    public interface ITutorialManager
    {
        /// <summary>
        /// Displays a tutorial of the specified type.
        /// </summary>
        /// <param name="tutorialType">The type of the tutorial to be shown.</param>
        void ShowTutorial(TutorialType tutorialType, [SuppressMessage("DesignPattern", "AS0013:Prevents nesting of lambdas and LocalFunctions", Justification = "Reviewed. Suppression is OK here.")]Action beforeShowAction);

        /// <summary>
        /// Requests to cance the tutorial that is currently displayed.
        /// </summary>
        void CancelTutorial();
    }
}
