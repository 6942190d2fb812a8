// The start command: the phone's part, then each step given on the command line.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Phone.Start();
            Phone.Launch();
            Console.Write(Phone.DescribeLaunch());
            Console.Write(Phone.DescribePage());
            for (int at = 0; at < args.Length && !System.Windows.PhoneRuntime.ExitRequested;)
            {
                Console.WriteLine("> " + string.Join(" ", args, at, Math.Min(args.Length - at, Phone.Arity(args[at]))));
                at += Phone.Step(args, at);
                Console.Write(Phone.DescribePage());
            }
            Phone.Server.Dispose();
            return 0;
        }
    }
}
