// Stand-in for the messenger of the MvvmLightLibs package, which the package registry does not serve.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public class MessageBase
    {
    }

    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private readonly List<(Type MessageType, Delegate Action)> _registrations = new List<(Type, Delegate)>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            // The recipient is ignored and the action is held strongly, unlike MvvmLight, which
            // tracks recipients through weak references.
            _registrations.Add((typeof(TMessage), action));
        }

        public void Send<TMessage>(TMessage message)
        {
            foreach (var action in _registrations.Where(r => r.MessageType == typeof(TMessage)).ToList())
            {
                ((Action<TMessage>)action.Action)(message);
            }
        }
    }
}
