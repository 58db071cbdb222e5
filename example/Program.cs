/*
 * Runs one example chosen by the first argument and returns its exit code. With no argument or an
 * unknown word it prints usage to standard error and returns 2. Examples that take args receive
 * the whole array, mode word included.
 */
using System;

namespace Example
{
    /// <summary>
    /// One short example per library, chosen by the first argument (see the README).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "registry": return RegistryExample.Run();
                case "resources": return ResourcesExample.Run();
                case "watermark": return WatermarkExample.Run(args);
                case "cmdbar": return CmdBarExample.Run();
                case "courier": return CourierExample.Run(args);
                case "yousendit": return YouSendItExample.Run(args);
                default:
                    Console.Error.WriteLine("usage: Example.exe registry|resources|watermark|cmdbar|courier|yousendit ...");
                    return 2;
            }
        }
    }
}
