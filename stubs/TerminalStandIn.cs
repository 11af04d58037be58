// Stand-in for the iiko Front terminal itself, which is not rebuilt: it fills PluginContext, writes
// the terminal log as lines to the writer it is given, and raises the orders that it closes.
using System;
using System.IO;
using System.Reactive.Subjects;

namespace Resto.Front.Api
{
    public sealed class TerminalStandIn : ILog, IOperationService, INotificationService
    {
        private readonly TextWriter log;
        private readonly Terminal terminal;
        private readonly Restaurant restaurant;
        private readonly Subject<Order> closedOrders = new();

        public TerminalStandIn(TextWriter log, string terminalName, string restaurantName, string departmentCode)
        {
            this.log = log;
            terminal = new Terminal { Id = Guid.NewGuid(), Name = terminalName };
            restaurant = new Restaurant { Name = restaurantName, DepartmentCode = departmentCode };
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
        }

        public IObservable<Order> OrderClosed => closedOrders;

        public void CloseOrder(int number, decimal sum) => closedOrders.OnNext(new Order { Number = number, ResultSum = sum });

        public Terminal GetHostTerminal() => terminal;

        public Restaurant GetHostRestaurant() => restaurant;

        public void Info(string message) => log.WriteLine("INFO  " + message);

        public void Warn(string message) => log.WriteLine("WARN  " + message);

        public void Error(string message, Exception exception = null) =>
            log.WriteLine("ERROR " + message + (exception == null ? "" : " " + exception));
    }
}
