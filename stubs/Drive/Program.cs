// Console start of the drive stand-in (not the real drive): dotnet run --project stubs/Drive -- PORT
using System;

var port = args.Length > 0 ? args[0] : "COM2";
using var drive = new Stubs.DriveStandIn(port);
Console.WriteLine("Drive stand-in (slave 1) on " + port + "; press Enter to stop.");
Console.ReadLine();
