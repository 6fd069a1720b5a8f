using System;

// The start: dotnet run --project example -- NAME [NAME...]
var host = new Host();
Console.Write(host.Screen());
host.Start(args.Length > 0 ? args : new[] { "Player" });
Console.Write(host.Screen());
bool running = true;
while (running)
{
    Console.Write("> ");
    string line = Console.ReadLine();
    if (line == null)
    {
        break;
    }
    running = host.Do(line);
    Console.Write(host.Screen());
}
