// Stand-in for a time-clock device (a device is not rebuilt): it listens on 127.0.0.1, serves the
// attendance records of a text file ("Employee_Id,yyyy-MM-dd HH:mm:ss" a line, read afresh at
// each request) and takes a clock setting. Line protocol: "LOG <from> <to>" (dates yyyy-MM-dd) or
// "LOG ALL" answers the records, one a line, then "END"; "TIME yyyy-MM-dd HH:mm:ss" answers "OK".
// Start: DeviceStandIn.exe <port> <records file>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DeviceStandIn
{
    public class Device
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly TcpListener _listener;
        private readonly string _recordsFile;

        public Device(int port, string recordsFile)
        {
            _recordsFile = recordsFile;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The device clock: the local time moved by the last TIME command.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.Now + _clockOffset; }
        }

        private TimeSpan _clockOffset;

        /// <summary>
        /// Serves one connection after another.
        /// </summary>
        public void Serve()
        {
            while (true)
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                {
                    try
                    {
                        Handle(client.GetStream());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error: " + ex.Message);
                    }
                }
            }
        }

        private void Handle(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            string command = reader.ReadLine() ?? string.Empty;
            Console.WriteLine(command);
            string[] parts = command.Split(' ');
            if (parts[0] == "LOG")
            {
                foreach (string record in File.ReadAllLines(_recordsFile).Select(l => l.Trim()).Where(l => l != string.Empty))
                {
                    DateTime day = DateTime.ParseExact(record.Split(',')[1].Trim(), TimeFormat, CultureInfo.InvariantCulture).Date;
                    if (parts[1] == "ALL" || (day >= DateTime.ParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture) && day <= DateTime.ParseExact(parts[2], "yyyy-MM-dd", CultureInfo.InvariantCulture)))
                    {
                        writer.WriteLine(record);
                    }
                }
                writer.WriteLine("END");
            }
            else if (parts[0] == "TIME")
            {
                _clockOffset = DateTime.ParseExact(parts[1] + " " + parts[2], TimeFormat, CultureInfo.InvariantCulture) - DateTime.Now;
                writer.WriteLine("OK");
            }
            else
            {
                writer.WriteLine("ERROR unknown command");
            }
        }

        private static void Main(string[] args)
        {
            new Device(int.Parse(args[0]), args[1]).Serve();
        }
    }
}
