using System;
using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.LogEventSinks
{
    public class IikoSink: ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// Maps levels to the host log: Error and Fatal go to Error, keeping an exception, Information
        /// goes to Info, and every other level, including Debug, goes to Warn.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            var message = RenderLogEvent(logEvent);

            if (logEvent.Level >= LogEventLevel.Error && logEvent.Exception != null)
            {
                PluginContext.Log.Error(message, logEvent.Exception);
                return;
            }

            if (logEvent.Level >= LogEventLevel.Error)
            {
                PluginContext.Log.Error(message);
                return;
            }

            if (logEvent.Level == LogEventLevel.Information)
            {
                PluginContext.Log.Info(message);
                return;
            }

            PluginContext.Log.Warn(message);
        }

        private string RenderLogEvent(LogEvent logEvent)
        {
            // A null provider falls back to the current culture.
            return logEvent.RenderMessage(_formatProvider);
        }
    }
}
