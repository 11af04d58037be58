// Stand-in for the maker's UI-session library (Awesome.Iiko.ViewSession), which no registry serves:
// a UI session is not rebuilt, so opening and closing one is only noted in the terminal log.
using Resto.Front.Api;

namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static void Initialize() => PluginContext.Log.Info("View session opened.");

        public static void Shutdown() => PluginContext.Log.Info("View session closed.");
    }
}
