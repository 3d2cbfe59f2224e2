using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralbevel.Mvvm
{
    /// <summary>
    /// Delivers a message to every action registered for its token that takes the message's type.
    /// Registrations last for the application's lifetime.
    /// </summary>
    public class Messenger
    {
        private readonly List<KeyValuePair<object, Delegate>> registrations = new List<KeyValuePair<object, Delegate>>();

        public static Messenger Instance { get; } = new Messenger();

        public void Register<T>(object recipient, object token, Action<T> action)
        {
            lock (registrations)
            {
                registrations.Add(new KeyValuePair<object, Delegate>(token, action));
            }
        }

        public void Send<T>(T message, object token)
        {
            Action<T>[] actions;
            lock (registrations)
            {
                actions = registrations.Where(r => Equals(r.Key, token)).Select(r => r.Value).OfType<Action<T>>().ToArray();
            }
            foreach (Action<T> action in actions)
            {
                action(message);
            }
        }
    }
}
