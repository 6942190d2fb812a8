// The start command: the phone's part, then each step given on the command line.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // The phone's local data: the isolated store, and beside it what the server stand-in was told.
            Phone.Start(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.IsolatedStorage.IsolatedStoragePath.Root.TrimEnd('/')), "server-state.json"));
            Phone.Launch();
            Console.Write(Phone.DescribeLaunch());
            Console.Write(Phone.DescribePage());
            for (int at = 0; at < args.Length && !System.Windows.PhoneRuntime.ExitRequested;)
            {
                int arity = Math.Min(args.Length - at, Phone.Arity(args[at]));
                Console.WriteLine("> " + string.Join(" ", args, at, arity));
                Phone.Step(args, at);
                at += arity;
                Console.Write(Phone.DescribePage());
            }
            Phone.Server.Dispose();
            return 0;
        }
    }
}
