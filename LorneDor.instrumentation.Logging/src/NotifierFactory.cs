/*
 * Returns a new Notifier, reloading log4net configuration on every call.
 */
namespace LorneDor.instrumentation.Logging
{
    public class NotifierFactory
    {
        public static INotifier GetProvider()
        {
            return new Notifier();
        }
    }
}
