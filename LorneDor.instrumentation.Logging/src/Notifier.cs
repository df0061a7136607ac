/*
 * Writes log entries through one log4net logger named "Default". Notify both logs the message and
 * raises NotificationEvent with it wrapped in a Notification. Fatal and Info exist only on this
 * class, not on INotifier.
 */
using System;
using log4net;

namespace LorneDor.instrumentation.Logging
{
    public delegate void NotificationEventHandler(object sender, Notification notification);

    public class Notifier : INotifier
    {
        /// <summary>
        /// Static, so each new instance replaces the logger that all instances use.
        /// </summary>
        private static ILog log;

        /// <summary>
        /// The empty starting handler lets OnNotify raise the event without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event NotificationEventHandler NotificationEvent = delegate { };

        public Notifier()
        {
            log4net.Config.XmlConfigurator.Configure();
            log = LogManager.GetLogger("Default");
        }

        private void OnNotify(object sender, string message)
        {
            NotificationEvent(sender, new Notification(message));
        }

        public void Debug(string message, params object[] ps)
        {
            // Example: message "Saved {0} of {1}" with ps 3 and 5 logs "Saved 3 of 5".
            log.Debug(String.Format(message, ps));
        }

        public void Debug(string message, Exception ex = null)
        {
            log.Debug(message, ex);
        }

        public void Error(string message, params object[] ps)
        {
            log.Error(String.Format(message,ps));
        }

        public void Error(string message, Exception ex = null)
        {
            log.Error(message, ex);
        }

        public void Fatal(string message, params object[] ps)
        {
            log.Fatal(String.Format(message, ps));
        }

        public void Fatal(string message, Exception ex = null)
        {
            log.Fatal(message, ex);
        }

        public void Info(string message, params object[] ps)
        {
            log.Info(String.Format(message, ps));
        }

        public void Notify(object sender, string message)
        {
            // The log entry is written before subscribers run, so it exists even if a subscriber
            // throws.
            Debug(message);
            OnNotify(sender, message);
        }
    }
}
