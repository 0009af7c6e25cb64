// Runs the OR2127LIB calls once against the reader at the host and port on the command line.
using System;
using System.Threading;
using OR2127LIB;

ReaderManager reader = new ReaderManager();
if (!reader.ConTcp(args[0], int.Parse(args[1])))
{
    Console.WriteLine("connect failed");
    return 1;
}
reader.GetVersion(out string version);
Console.WriteLine("version: " + version);
Console.WriteLine("power: " + reader.GetPower(out string msg));
Console.WriteLine("set power 24: " + reader.SetPower(24, out msg));
reader.InventoryTag += tag => Console.WriteLine($"tag {tag.EPC} antenna {tag.ANT} rssi {tag.RSSI} tid {tag.TID}");
Console.WriteLine("inventory: " + reader.Inventory(out msg));
Thread.Sleep(1000);
reader.StopInventory();
Console.WriteLine("EPC bank: " + reader.ReadTag("00000000", 1, 0, 12, out msg) + " " + msg);
reader.DisCon();
return 0;
