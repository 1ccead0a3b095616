using System.Collections.Generic;

namespace Events
{
    /// <summary>
    /// Static message hub: Publish calls Handle on every subscriber that implements IHandle of the
    /// message type. It iterates a copy, so handlers may subscribe or unsubscribe while it runs; a
    /// subscriber removed during a publish gets no further calls from it.
    /// </summary>
    public static class EventAggregator
    {
        private static readonly List<object> subscribers = new List<object>();

        public static void Subscribe(object subscriber)
        {
            if (!subscribers.Contains(subscriber))
            {
                subscribers.Add(subscriber);
            }
        }

        public static void Unsubscribe(object subscriber)
        {
            subscribers.Remove(subscriber);
        }

        public static void Publish<T>(T message)
        {
            foreach (object subscriber in subscribers.ToArray())
            {
                IHandle<T> handler = subscriber as IHandle<T>;
                if (handler != null && subscribers.Contains(subscriber))
                {
                    handler.Handle(message);
                }
            }
        }
    }
}
