// Lists a BIG archive, prints its IBX entries as XML and, given a second path, saves the archive there.
// Usage: dotnet run --project examples/BigInfo -- <archive.big> [<saved.big>]
using Editor.Lib.Legacy.BIG;
using Editor.Lib.Legacy.BIG.IBX;

if (args.Length is < 1 or > 2)
{
    Console.Error.WriteLine("Usage: BigInfo <archive.big> [<saved.big>]");
    return 1;
}

BigFile bigFile;
using (FileStream stream = File.OpenRead(args[0]))
{
    bigFile = BigFile.Read(stream);
}

Console.WriteLine($"{bigFile.Version}, {bigFile.Entries.Count} entries");
foreach (BigFileEntry entry in bigFile.Entries)
{
    Console.WriteLine($"{entry.Name}\t{entry.InternalType}\t{entry.Data.Length} bytes");
}

using Stream output = Console.OpenStandardOutput();
foreach (BigFileEntry entry in bigFile.Entries.Where(e => e.Name.EndsWith(".ibx", StringComparison.OrdinalIgnoreCase)))
{
    Console.WriteLine($"--- {entry.Name}");
    using IBXReader reader = new(new MemoryStream(entry.Data));
    reader.WriteXml(output);
    output.Flush();
    Console.WriteLine();
}

if (args.Length == 2)
{
    File.WriteAllBytes(args[1], bigFile.Write());
    Console.WriteLine($"Saved to {args[1]}");
}

return 0;
