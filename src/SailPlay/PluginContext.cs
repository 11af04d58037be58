using System;
using System.Net.Http;

namespace Plugin.SailPlay
{
    /// <summary>
    /// The integration context: the HTTP client for the SailPlay CRM.
    /// </summary>
    public static class PluginContext
    {
        public static HttpClient Client { get; private set; }

        /// <summary>
        /// The CRM is at Consts.ElkUrl unless the environment variable SAILPLAY_URL names another address.
        /// </summary>
        public static void Initialize()
        {
            Client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("SAILPLAY_URL") ?? Consts.ElkUrl) };
        }
    }
}
