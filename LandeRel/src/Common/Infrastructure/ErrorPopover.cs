using System.Windows.Input;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Content of the error bar (ErrorView): icon type, text and up to two buttons.
    /// </summary>
    public class ErrorPopover : BaseNotificationObject
    {
        private ICommand mPrimaryButtonCommand;
        private ICommand mSecondaryButtonCommand;

        public ErrorType ErrorType { get; set; }

        public FormattedString Description { get; set; }

        public string PrimaryButtonTitle { get; set; }

        public ICommand PrimaryButtonCommand
        {
            get => mPrimaryButtonCommand;
            set => SetValue(ref mPrimaryButtonCommand, value);
        }

        public string SecondaryButtonTitle { get; set; }

        /// <summary>
        /// The secondary button shows only when it has a command.
        /// </summary>
        public bool IsSecondaryButtonVisible => SecondaryButtonCommand != null;

        public ICommand SecondaryButtonCommand
        {
            get => mSecondaryButtonCommand;
            set => SetValue(ref mSecondaryButtonCommand, value, nameof(SecondaryButtonCommand), () => RaisePropertyChanged(nameof(IsSecondaryButtonVisible)));
        }

        /// <summary>
        /// No network: the connection error text and a retry button without a command yet.
        /// </summary>
        public static ErrorPopover GetNoConnectionPopover()
        {
            return new ErrorPopover
            {
                ErrorType = ErrorType.NoConnection,
                Description = Strings.ConnectionError,
                PrimaryButtonTitle = Strings.Retry
            };
        }

        /// <summary>
        /// The generic error text with one button running the command.
        /// </summary>
        public static ErrorPopover GetGenericErrorPopover(ICommand primaryButtonCommand)
        {
            return GetGeneralRetryPopover(Strings.GenericErrorText, primaryButtonCommand, Strings.OK);
        }

        /// <summary>
        /// A general error with the text, a primary button (Retry unless titled otherwise) and an
        /// optional secondary button.
        /// </summary>
        public static ErrorPopover GetGeneralRetryPopover(string text, ICommand primaryButtonCommand, string primaryButtonTitle = null,
            ICommand secondaryButtonCommand = null, string secondaryButtonTitle = null)
        {
            return new ErrorPopover
            {
                ErrorType = ErrorType.General,
                Description = text,
                PrimaryButtonTitle = primaryButtonTitle ?? Strings.Retry,
                PrimaryButtonCommand = primaryButtonCommand,
                SecondaryButtonTitle = secondaryButtonTitle,
                SecondaryButtonCommand = secondaryButtonCommand
            };
        }
    }
}
