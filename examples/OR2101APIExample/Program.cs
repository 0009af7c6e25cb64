// Runs the OR2101API calls once against the reader at the host and port on the command line.
using System;
using System.Threading;
using OR2101API;

ReaderManager reader = new ReaderManager();
if (!reader.ConTCP(args[0], int.Parse(args[1]), out string error))
{
    Console.WriteLine("connect failed: " + error);
    return 1;
}
Console.WriteLine("power: " + string.Join(" ", reader.GetPower()));
Console.WriteLine("set power 20 20 20 20, status: " + string.Join(" ", reader.SetPower(new[] { 20, 20, 20, 20 })));
Console.WriteLine("power: " + string.Join(" ", reader.GetPower()));
reader.InventoryTag += tag => Console.WriteLine("tag " + tag.EPC);
reader.StartInventory();
Thread.Sleep(1000);
reader.StopInventory();
Thread.Sleep(300);
reader.CloseCon();
return 0;
