/*
 * Compile-time constants: the host license module id, the Sentry and log endpoints, and the
 * project, source and release values that become log properties and tags.
 */
namespace Plugin
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        public const string SentryDsn = @"https://PUBLIC_KEY_PLACEHOLDER@sentry.example/15";
        public const string ElkUrl = @"https://crm.elk.example";
        public const string ReleaseVersion = "10.11.20";
        public const string ReleaseType = "dev";

        public const string ProjectName = "iiko-sailplay";
        public const string SourceName = "plugin";
        public const string PluginName = "Plugin.SailPlayPlugin";
    }
}
