/*
 * Read-only holder for the text delivered to NotificationEvent subscribers.
 */
namespace LorneDor.instrumentation.Logging
{
    public class Notification
    {
        public string Message { get; private set; }

        public Notification(string message)
        {
            Message = message;
        }
    }
}
