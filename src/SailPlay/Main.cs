using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Resto.Front.Api;
using Serilog;

namespace Plugin.SailPlay
{
    /// <summary>
    /// Sends the terminal's closed orders to SailPlay as purchases.
    /// </summary>
    public static class Main
    {
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion)
        {
            PluginContext.Client.DefaultRequestHeaders.UserAgent.ParseAdd($"{projectName}/{releaseVersion} ({releaseType})");
            subscriptions.Push(Resto.Front.Api.PluginContext.Notifications.OrderClosed.Subscribe(SendPurchase));
        }

        /// <summary>
        /// Releases the HTTP client, so nothing is sent once the plug-in stops.
        /// </summary>
        public static void Stop()
        {
            PluginContext.Client.Dispose();
        }

        // Errors are logged, not thrown into the terminal.
        private static void SendPurchase(Order order)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["order_num"] = order.Number.ToString(CultureInfo.InvariantCulture),
                ["price"] = order.ResultSum.ToString(CultureInfo.InvariantCulture),
            });
            try
            {
                PluginContext.Client.PostAsync("api/v2/purchases/new/", form).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                Log.Information("Order {OrderNumber} sent to SailPlay", order.Number);
            }
            // ReSharper disable once CatchAllClause
            catch (Exception exc)
            {
                Log.Error(exc, "Order {OrderNumber} was not sent to SailPlay", order.Number);
            }
        }
    }
}
