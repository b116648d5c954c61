using System;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Runs the action only while its owner may navigate, and blocks the owner's other navigation
    /// commands meanwhile.
    /// </summary>
    public class CanNavigateCommand : Command
    {
        public CanNavigateCommand(BaseViewModel owner, Action execute)
            : base(() =>
            {
                if (!owner.CanNavigate)
                {
                    return;
                }

                owner.CanNavigate = false;
                try
                {
                    execute();
                }
                finally
                {
                    owner.CanNavigate = true;
                }
            })
        {
        }
    }
}
