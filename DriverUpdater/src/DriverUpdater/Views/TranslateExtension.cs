/*
 * Markup extension that binds a XAML property to the Value of a new TranslationData for each use,
 * and Value calls Translate for the key on every read. Each TranslationData listens to the
 * translation manager's language-changed event through a weak event manager and then raises
 * PropertyChanged for Value, so the binding reads the translation again.
 */
using Ralbevel.Localization;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace DriverUpdater.Views
{
    /// <summary>
    /// {v:Translate KEY}: the translation of a resource key, renewed when the language changes.
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        public TranslateExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding("Value") { Source = new TranslationData(Key) }.ProvideValue(serviceProvider);
        }

        public class TranslationData : IWeakEventListener, INotifyPropertyChanged
        {
            private readonly string key;

            public TranslationData(string key)
            {
                this.key = key;
                // The weak listener keeps the long-lived manager from holding every
                // TranslationData alive.
                LanguageChangedEventManager.AddListener(TranslationManager.Instance, this);
            }

            public object Value => TranslationManager.Instance.Translate(key);

            public event PropertyChangedEventHandler PropertyChanged;

            public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                return true;
            }
        }
    }
}
