// Stand-in for the game's servers: the console program's start (options, listeners) and its console commands.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;
using Belvatix.Network;

namespace GameServer
{
    /// <summary>The command line: the ports and the protocol version the entry point advertises.</summary>
    class Options
    {
        public const string Usage = "usage: dotnet run --project stubs/GameServer -- [--http 8080] [--fe 7000] [--gs 7001] [--protocol 1.0]";

        public int Http = 8080, Fe = 7000, Gs = 7001;
        public string Protocol = "1.0";

        public static Options Parse(string[] args)
        {
            Options options = new Options();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                string value = null;
                int equals = name.IndexOf('=');
                if (equals > 0)
                {
                    value = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }
                else if (name != "--help" && name != "-h")
                {
                    if (i + 1 >= args.Length)
                    {
                        throw new ArgumentException(name + " needs a value");
                    }
                    value = args[++i];
                }
                switch (name)
                {
                    case "--http": options.Http = Port(value); break;
                    case "--fe": options.Fe = Port(value); break;
                    case "--gs": options.Gs = Port(value); break;
                    case "--protocol": options.Protocol = value; break;
                    case "--help":
                    case "-h": return null;
                    default: throw new ArgumentException("unknown option " + name);
                }
            }
            return options;
        }

        private static int Port(string value)
        {
            int port;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
            {
                throw new ArgumentException("not a port: " + value);
            }
            return port;
        }
    }

    static class Program
    {
        /// <summary>Listens on the options' ports and runs the rooms (in the background).</summary>
        internal static World Start(Options options)
        {
            SpCrc32.SetCrcType(SpCrc32.CrcType.Crc32c);
            World world = new World(options);
            EntryPoint entryPoint = new EntryPoint(options);
            Net.ListenTcp(options.Http, "entry point (HTTP, GET /PS_EntryPoint.xml, protocol " + options.Protocol + ")", entryPoint.Serve);
            Net.ListenTcp(options.Fe, "front-end (TCP)", new Frontend(world).Serve);
            new GameHost(world).Start(options.Gs);
            new Thread(world.RunRooms) { IsBackground = true }.Start();
            return world;
        }

        static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Options options;
            try
            {
                options = Options.Parse(args);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }
            if (options == null)
            {
                Console.WriteLine(Options.Usage);
                return 0;
            }

            World world;
            try
            {
                world = Start(options);
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("cannot listen: " + ex.Message);
                return 1;
            }
            Log.Line("ready; console commands: shutdown SECONDS | error | invite DEVICEID | tickrate N | status | quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                world.Command(line);
            }
            Thread.Sleep(Timeout.Infinite);   // no more input (e.g. started in the background): keep serving
            return 0;
        }
    }
}
