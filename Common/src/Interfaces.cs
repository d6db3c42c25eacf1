/*
 * Two small contracts: a start/stop pair and a publisher taking any object.
 */
namespace Common
{
    public interface IToastManager
    {
        void Start();

        void Stop();
    }
}

namespace Common.Events
{
    public interface IEventPublisher
    {
        void Publish(object message);
    }
}
