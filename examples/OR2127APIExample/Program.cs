// Runs the OR2127API calls once against the reader at the host and port on the command line.
using System;
using System.Threading;
using OR2127API;

ReaderManager reader = new ReaderManager();
// args[0] is the host and args[1] the port. A missing argument throws IndexOutOfRangeException,
// and a port that is not a number makes int.Parse throw.
if (!reader.ConTCP(args[0], int.Parse(args[1]), out string error))
{
    Console.WriteLine("connect failed: " + error);
    return 1;
}
Console.WriteLine("power: " + string.Join(" ", reader.GetPower()));
Console.WriteLine("set power 20 20 20 20, status: " + string.Join(" ", reader.SetPower(new[] { 20, 20, 20, 20 })));
Console.WriteLine("network: " + string.Join(" ", reader.GetIP()));
Console.WriteLine("write status: " + string.Join(" ", reader.Write(1, 2, new[] { 0x12, 0x34 })));
Console.WriteLine("read status and data: " + string.Join(" ", reader.Read(1, 2, 2)));
reader.InventoryTag += tag => Console.WriteLine("tag " + tag.EPC + " antenna " + tag.AntId);
reader.StartInventory();
// Inventory runs for one second. Late reports then get 300 ms to print before CloseCon.
Thread.Sleep(1000);
reader.StopInventory();
Thread.Sleep(300);
reader.CloseCon();
return 0;
