// The host's part: loads the DalbeVel plugin as BepInEx does and plays a short match (README, "The example host").
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("No plugin found in the DalbeVel assembly: src/DalbeVel/DalbeVel.cs is not in the build yet.");
        return 1;
    }
}
