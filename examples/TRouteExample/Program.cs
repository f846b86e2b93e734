using System;
using TRoute;

// Prints the hops for the hosts listed in the file "-traceroute" of the working directory.
class Program
{
    static void Main()
    {
        Console.Write(new TraceRoute().DoWork());
        Console.WriteLine();
    }
}
