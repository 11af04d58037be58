// Replacement for Sentry.Serilog, which no registry serves: a Serilog sink that hands on to the
// Sentry SDK, which does the sending.
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        public LogEventLevel MinimumEventLevel { get; set; }
    }

    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration configuration, Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return configuration.Sink(new SentrySink(options));
        }
    }

    /// <summary> Starts the SDK with the options, and flushes and closes it when Serilog disposes the sink. </summary>
    public sealed class SentrySink(SentrySerilogOptions options) : ILogEventSink, IDisposable
    {
        private readonly IDisposable sdk = SentrySdk.Init(options);

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            var level = logEvent.Level switch
            {
                LogEventLevel.Fatal => SentryLevel.Fatal,
                LogEventLevel.Error => SentryLevel.Error,
                LogEventLevel.Warning => SentryLevel.Warning,
                LogEventLevel.Information => SentryLevel.Info,
                _ => SentryLevel.Debug,
            };
            if (logEvent.Level >= options.MinimumEventLevel)
            {
                SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception)
                {
                    Message = new SentryMessage { Message = logEvent.MessageTemplate.Text, Formatted = message },
                    Level = level,
                });
            }
            if (logEvent.Level >= options.MinimumBreadcrumbLevel)
            {
                // Breadcrumb levels bear the same names as event levels.
                SentrySdk.AddBreadcrumb(message, level: (BreadcrumbLevel)Enum.Parse(typeof(BreadcrumbLevel), level.ToString()));
            }
        }

        // Closing the SDK flushes the events that it still holds.
        public void Dispose() => sdk.Dispose();
    }
}
