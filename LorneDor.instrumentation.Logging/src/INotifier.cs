/*
 * Contract for writing debug and error log entries and for broadcasting a message to
 * NotificationEvent subscribers through Notify.
 */
using System;

namespace LorneDor.instrumentation.Logging
{
    public interface INotifier
    {
        event NotificationEventHandler NotificationEvent;

        void Debug(string message, params object[] ps);
        void Debug(string message, Exception ex = null);
        void Error(string message, params object[] ps);
        void Error(string message, Exception ex = null);

        void Notify(object sender, string message);
    }
}
