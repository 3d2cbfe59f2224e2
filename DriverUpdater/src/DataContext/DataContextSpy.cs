/*
 * Exposes the data context inherited by the holder of this Freezable as its own DataContext,
 * optionally swapped for a collection's current item. The constructor's binding feeds each new
 * context through the coerce callback.
 */
using System.ComponentModel;
using System.Windows.Data;

namespace DataContext
{
    using System.Windows;

    public class DataContextSpy : Freezable
    {
        public static readonly DependencyProperty DataContextProperty =
            FrameworkElement.DataContextProperty.AddOwner(typeof(DataContextSpy),
                new PropertyMetadata(null, null, OnCoerceDataContext));

        public DataContextSpy()
        {
            // A binding with no source or path takes the inherited data context as its value, so
            // each context change reaches the coerce callback.
            BindingOperations.SetBinding(this, DataContextProperty, new Binding());
            IsSynchronizedWithCurrentItem = true;
        }

        public bool IsSynchronizedWithCurrentItem { get; set; }

        public object DataContext
        {
            get => GetValue(DataContextProperty);
            set => SetValue(DataContextProperty, value);
        }

        private static object OnCoerceDataContext(DependencyObject depObj, object value)
        {
            if (!(depObj is DataContextSpy spy))
            {
                return value;
            }

            if (spy.IsSynchronizedWithCurrentItem)
            {
                // When the value has a default collection view, the spy holds that view's current
                // item instead of the collection itself.
                if (CollectionViewSource.GetDefaultView(value) is ICollectionView dataView)
                {
                    return dataView.CurrentItem;
                }
            }

            return value;
        }

        /// <summary>
        /// Freezable needs this factory to create copies and clones of the spy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DataContextSpy();
        }
    }
}
