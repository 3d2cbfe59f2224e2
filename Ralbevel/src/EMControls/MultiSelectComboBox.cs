/*
 * Combo box whose drop-down entries are check boxes and whose text box shows the ticked items.
 * Each item container gets a CheckBox ticked from SelectedItemsText, and a click rebuilds that
 * text from all items and raises SelectedItemsChanged. Any change to SelectedItemsText, whether
 * from a click or a binding, copies it into Text and re-ticks the containers that already exist.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevel.Controls
{
    /// <summary>
    /// A combo box whose items are ticked several at a time; SelectedItemsText holds the ticked items
    /// as a comma-separated list (e.g. "1,15") and is shown in the box.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedItemsTextProperty =
            DependencyProperty.Register(nameof(SelectedItemsText), typeof(string), typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((MultiSelectComboBox)d).ShowSelectedItems()));

        public static readonly RoutedEvent SelectedItemsChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedItemsChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiSelectComboBox));

        public MultiSelectComboBox()
        {
            // Editable but read-only shows Text in the box without letting the user type. With
            // text search off, that Text is not matched against the items.
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }

        public string SelectedItemsText
        {
            get => (string)GetValue(SelectedItemsTextProperty);
            set => SetValue(SelectedItemsTextProperty, value);
        }

        public event RoutedEventHandler SelectedItemsChanged
        {
            add => AddHandler(SelectedItemsChangedEvent, value);
            remove => RemoveHandler(SelectedItemsChangedEvent, value);
        }

        /// <summary>
        /// Matches item.ToString() against the exact parts with no trimming, so "1, 15" ticks 1 but
        /// not 15. A null text counts as nothing ticked.
        /// </summary>
        private bool IsTicked(object item) => (SelectedItemsText ?? "").Split(',').Contains(item.ToString());

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var checkBox = new CheckBox { Content = item, IsChecked = IsTicked(item) };
            checkBox.Click += (s, e) =>
            {
                // The text follows item order: with items 1, 5, 15 and text "1,15", ticking 5
                // gives "1,5,15". Unticking everything gives an empty string.
                SelectedItemsText = string.Join(",", Items.Cast<object>().Where(i =>
                    Equals(i, item) ? checkBox.IsChecked == true : IsTicked(i)));
                RaiseEvent(new RoutedEventArgs(SelectedItemsChangedEvent, this));
            };
            var container = (ComboBoxItem)element;
            container.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            container.Content = checkBox;
        }

        private void ShowSelectedItems()
        {
            Text = SelectedItemsText;
            // Containers not yet generated are skipped; PrepareContainerForItemOverride ticks them
            // from the text when they are made.
            foreach (var item in Items)
                if (ItemContainerGenerator.ContainerFromItem(item) is ComboBoxItem container && container.Content is CheckBox checkBox)
                    checkBox.IsChecked = IsTicked(item);
        }
    }
}
