/*
 * EventAggregator.Publish delivers a message of type T only to subscribers implementing this.
 */
namespace Events
{
    public interface IHandle<T>
    {
        void Handle(T message);
    }
}
