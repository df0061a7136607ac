/*
 * Checks both sides of a notifier from NotifierFactory. Notify logs its message at Debug and
 * raises NotificationEvent, while Error logs at Error with the exception attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneDor.instrumentation.Logging;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;

namespace LorneDor.Tests
{
    public class NotifierTests
    {
        [Fact]
        public void NotifyLogsAndRaisesTheEventAndErrorLogsTheException()
        {
            INotifier notifier = NotifierFactory.GetProvider();
            var appender = new MemoryAppender();
            // Logging for the notifier's assembly goes to an in-memory appender, so the test can
            // read back what was logged.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Notifier).Assembly), appender);
            var told = new List<string>();
            notifier.NotificationEvent += (sender, notification) => told.Add(notification.Message);
            var failure = new InvalidOperationException("port closed");

            notifier.Notify(this, "Printer ready");
            notifier.Error("Upload failed", failure);

            // Only the Notify message is expected, so Error is shown not to raise the event.
            Assert.Equal(new[] { "Printer ready" }, told);
            LoggingEvent[] logged = appender.GetEvents();
            Assert.Contains(logged, e => e.Level == Level.Debug && e.RenderedMessage == "Printer ready");
            Assert.Contains(logged, e => e.Level == Level.Error && e.RenderedMessage == "Upload failed" && e.ExceptionObject == failure);
        }
    }
}
