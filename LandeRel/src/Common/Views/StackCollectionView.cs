/*
 * Renders every element of a bound sequence as a view built from ItemTemplate, laid out in a row.
 * Setting ItemsSource rebuilds all children. If the sequence raises collection-change
 * notifications, the view keeps listening, so later adds and removes edit the children instead of
 * rebuilding them. Each child's BindingContext is its item, which is how a removal finds the child
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class StackCollectionView : StackLayout
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(StackCollectionView));

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(StackCollectionView), null, BindingMode.OneWay,
            null, OnItemsSourceChanged);

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public StackCollectionView()
        {
            // Horizontal is only the default; Orientation can still be changed afterwards like any
            // StackLayout.
            Orientation = StackOrientation.Horizontal;
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as StackCollectionView)?.UpdateItemsSource(oldValue);
        }

        void CollectionChangeSubscribe(object list)
        {
            var collection = list as INotifyCollectionChanged;
            if (collection != null)
                collection.CollectionChanged += OnItemsSourceCollectionChanged;
        }

        void CollectionChangeUnsubscribe(object list)
        {
            var collection = list as INotifyCollectionChanged;
            if (collection != null)
                collection.CollectionChanged -= OnItemsSourceCollectionChanged;
        }

        void UpdateItemsSource(object oldCollection)
        {
            // Detaching from the old sequence first stops its later changes from editing this
            // view's children after it has been replaced.
            CollectionChangeUnsubscribe(oldCollection);

            Children.Clear();

            // A null source leaves the row empty and subscribes to nothing.
            if (ItemsSource == null)
                return;

            foreach (var itemsSourceItem in ItemsSource)
            {
                AddItem(itemsSourceItem);
            }

            CollectionChangeSubscribe(ItemsSource);
        }

        /// <summary>
        /// Additions run before removals and always append, whatever index the event gives. A reset,
        /// e.g. from Clear, gives no item lists and empties the row.
        /// </summary>
        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
                Children.Clear();

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddItem(item);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    RemoveItem(item);
                }
            }
        }

        void RemoveItem(object item)
        {
            // Removal is queued to the main thread while additions run at once, so within one
            // event a child being removed may still be present briefly after the new children are
            // appended.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Matching uses reference equality on BindingContext, so if one item appears twice
                // only the first matching child is removed; an item with no child is ignored.
                var childToRemove = Children.FirstOrDefault(x => x.BindingContext == item);

                if (childToRemove == null)
                    return;

                Children.Remove(childToRemove);
            });
        }

        void AddItem(object item)
        {
            // ItemTemplate must be set before any item arrives; a template whose content is not a
            // View, such as a cell, makes the item be skipped with no child created.
            if (!(ItemTemplate.CreateContent() is View view))
                return;

            view.BindingContext = item;
            Children.Add(view);
        }
    }
}
