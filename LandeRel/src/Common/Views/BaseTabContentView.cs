using LandeRel.Common.Infrastructure;
using System;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Base tab content view
    /// </summary>
    public abstract class BaseTabContentView : ContentView, IDisposable
    {
        private bool mIsDisposed;
        protected BaseTabContentView()
        {
            mIsDisposed = false;
            BackgroundColor = Color.White;
        }
        /// <summary>
        /// Frees resources
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            // Set before disposing, so a repeated call returns early and the binding context is
            // disposed only once.
            mIsDisposed = true;
            Dispose(true);
            // After explicit disposal the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~BaseTabContentView()
        {
            Dispose(false);
        }
        /// <summary>
        /// Returns service by required type
        /// </summary>
        /// <typeparam name="T">Service type</typeparam>
        /// <returns>Service instance</returns>
        protected T Get<T>() where T : class
        {
            if (typeof(T) == typeof(IApp))
            {
                // IApp comes from the running application, not from the service container.
                return App.Current as T;
            }

            if (typeof(T) == typeof(IPageInteractionContext))
            {
                return GetPageInteractionContext() as T;
            }

            return App.Current.Services.GetService<T>();
        }
        /// <summary>
        /// Returns new instance of IPageInteractionContext
        /// </summary>
        private IPageInteractionContext GetPageInteractionContext()
        {
            var interaction = App.Current.Services.GetService<IPageInteractionContext>();
            // Ties the resolved context to this view, so page interactions start from this tab
            // rather than from any other element.
            interaction.SetNavigableElement(this);
            return interaction;
        }
        /// <summary>
        /// Frees resources
        /// </summary>
        /// <param name="disposing">Is resource freeing required</param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path other managed objects may already be finalized, so the binding
            // context is left alone.
            if (!disposing)
            {
                return;
            }

            (BindingContext as IDisposable)?.Dispose();
            BindingContext = null;
        }
    }
}
