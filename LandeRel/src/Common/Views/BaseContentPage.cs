/*
 * Base page for the app's views: it backs a bindable list of extended toolbar items, resolves
 * services for subclasses through Get, tells the binding context when the page appears and
 * disappears, and releases that binding context on disposal. Get special-cases the app and the
 * interaction context. The interaction context is pulled from the service container and pointed at
 * this page before it is returned.
 */
using System;
using System.Collections.Generic;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class BaseContentPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Backs ToolbarItemExs; the default is null, so the list stays null until a caller or a
        /// binding assigns one.
        /// </summary>
        public static readonly BindableProperty ToolbarItemExProperty = BindableProperty.Create(
            propertyName: nameof(ToolbarItemExs),
            returnType: typeof(List<ToolbarItemEx>),
            declaringType: typeof(BaseContentPage),
            defaultValue: null);

        public List<ToolbarItemEx> ToolbarItemExs
        {
            get => (List<ToolbarItemEx>) GetValue(ToolbarItemExProperty);
            set => SetValue(ToolbarItemExProperty, value);
        }

        private bool mIsDisposed;

        public BaseContentPage()
        {
            mIsDisposed = false;
            // A NavigationPage shows this title on the back button of the page pushed on top of
            // this one.
            NavigationPage.SetBackButtonTitle(this, Strings.Back);
        }

        protected T Get<T>() where T : class
        {
            if (typeof(T) == typeof(IApp))
            {
                return App.Current as T;
            }

            if (typeof(T) == typeof(IPageInteractionContext))
            {
                return GetPageInteractionContext() as T;
            }

            return App.Current.Services.GetService<T>();
        }

        private IPageInteractionContext GetPageInteractionContext()
        {
            var context = App.Current.Services.GetService<IPageInteractionContext>();
            // Each call through Get<IPageInteractionContext> re-targets whatever instance the
            // container returns at this page.
            context.SetNavigableElement(this);
            return context;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.BindingContextActivated();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.BindingContextDeactivated();
        }

        public void Dispose()
        {
            // Repeat calls return here, so the binding context is disposed at most once.
            if (mIsDisposed)
            {
                return;
            }

            mIsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            (BindingContext as IDisposable)?.Dispose();
            // Clearing it after disposal detaches the page's bindings from the released view
            // model.
            BindingContext = null;
        }
    }
}
