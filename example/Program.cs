// Does the terminal's part, as README.md tells.
using System;
using System.Globalization;
using Resto.Front.Api;

var terminal = new TerminalStandIn(Console.Out, args[0], args[1], args[2]);
// The terminal creates EntryPoint once its own licence check for module 21016318 has passed; no
// licence is made here, so the run starts behind that check.
var plugin = new Plugin.EntryPoint();
string line;
while ((line = Console.ReadLine()) != null)
{
    var order = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    terminal.CloseOrder(int.Parse(order[0]), decimal.Parse(order[1], CultureInfo.InvariantCulture));
}
plugin.Dispose();
