// Console start of the drive stand-in (not the real drive): dotnet run --project stubs/Drive -- PORT
// Each parameter register starts at the DefaultValue of the parameter table script (src/db/*.sql,
// copied beside this program), at the address ParaManage gives NUM Fxxyy: xx << 8 | yy; a 32-bit
// parameter low word first.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

var port = args.Length > 0 ? args[0] : "COM2";
using var drive = new Stubs.DriveStandIn(port);
foreach (var script in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "db"), "*.sql"))
{
    foreach (Match row in Regex.Matches(File.ReadAllText(script), @"^INSERT INTO Parameter \((.*?)\) VALUES \((.*)\);", RegexOptions.Multiline))
    {
        var columns = row.Groups[1].Value.Split(", ");
        var values = Regex.Matches(row.Groups[2].Value, @"'(?:[^']|'')*'|[^', ][^,]*").Select(v => v.Value).ToArray();
        string Value(string column) => values[Array.IndexOf(columns, column)].Trim('\'');
        string num = Value("NUM");
        int addr = int.Parse(num.Substring(1, 2)) << 8 | int.Parse(num.Substring(3, 2));
        long value = long.Parse(Value("DefaultValue"));
        drive.Set(addr, (ushort)value);
        if (Value("Width") == "2") drive.Set(addr + 1, (ushort)(value >> 16));
    }
}
Console.WriteLine("Drive stand-in (slave 1) on " + port + "; press Enter to stop.");
Console.ReadLine();
