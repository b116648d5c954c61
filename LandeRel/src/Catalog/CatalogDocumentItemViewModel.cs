using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using System.Windows.Input;

namespace LandeRel.Catalog
{
    /// <summary>
    /// Backs one catalogue document row; the row view binds Name and OpenDocumentCommand.
    /// </summary>
    public sealed class CatalogDocumentItemViewModel : BaseViewModel
    {
        #region Konstruktor
        /// <summary>
        /// Erstellt ein neues <see cref="CatalogDocumentItemViewModel"/>
        /// </summary>
        public CatalogDocumentItemViewModel(IApp app, IPageInteractionContext context,
            string name, string url)
            : base(app, context)
        {
            Name = name;
            // The url is captured once here and the command parameter is ignored, so changing Name
            // later never changes which document opens.
            OpenDocumentCommand = new CanNavigateAsyncCommand(this, o => BrowserEx.OpenExternalAsync(url));
        }
        #endregion

        #region Properties
        private string mName = null;
        /// <summary>
        /// Ruft den Namen des Dokuments ab oder legt ihn fest
        /// </summary>
        public string Name
        {
            get => mName;
            set => SetValue(ref mName, value);
        }

        /// <summary>
        /// Ruft den Befehl ab, der zum Öffnen des Dokuments verwendet wird
        /// </summary>
        public ICommand OpenDocumentCommand { get; }
        #endregion
    }
}
