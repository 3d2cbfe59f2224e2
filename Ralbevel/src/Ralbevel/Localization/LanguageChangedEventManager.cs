/*
 * Weak-event manager that lets listeners receive a TranslationManager's LanguageChanged event
 * without the source holding strong references to them. AddListener and RemoveListener go through
 * one shared manager instance. The base class calls StartListening when a source gets its first
 * listener and StopListening when it has none, and each raised event is forwarded to the listeners
 * through DeliverEvent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ralbevel.Localization
{
    public class LanguageChangedEventManager : WeakEventManager
    {
        public static void AddListener(TranslationManager source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(TranslationManager source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Fetches the manager registered for this type, creating and registering one on first
        /// access so later calls share it.
        /// </summary>
        private static LanguageChangedEventManager CurrentManager
        {
            get
            {

                Type managerType = typeof(LanguageChangedEventManager);

                LanguageChangedEventManager manager = (LanguageChangedEventManager)GetCurrentManager(managerType);
                // at first use, create and register a new manager


                if (manager == null)
                {
                    manager = new LanguageChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            DeliverEvent(sender, e);
        }

        protected override void StartListening(object source)
        {
            TranslationManager manager = (TranslationManager)source;
            manager.LanguageChanged += OnLanguageChanged;

        }

        protected override void StopListening(object source)
        {
            TranslationManager manager = (TranslationManager)source;
            manager.LanguageChanged -= OnLanguageChanged;
        }


    }
}
