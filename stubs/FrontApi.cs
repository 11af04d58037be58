// Stand-in for the iiko Front terminal's plug-in API (Resto.Front.Api), which no registry serves:
// only the members that the plug-in calls. The terminal fills PluginContext before it loads a plug-in.
using System;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception = null);
    }

    public interface IOperationService
    {
        Terminal GetHostTerminal();
        Restaurant GetHostRestaurant();
    }

    public interface INotificationService
    {
        IObservable<Order> OrderClosed { get; }
    }

    public class Terminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Restaurant
    {
        public string Name { get; set; }
        public string DepartmentCode { get; set; }
    }

    public class Order
    {
        public int Number { get; set; }
        public decimal ResultSum { get; set; }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute(int moduleId) : Attribute
    {
        public int ModuleId { get; } = moduleId;
    }
}
