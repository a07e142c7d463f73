/*
 * Helpers shared by the timekeeping tests. Db rebuilds and queries the PostgreSQL database named
 * DbMain in App.config, Run calls Program.Main with console output captured and registers devices
 * in Dm_Time_Device, and SmtpSink records the mail the program sends. Parallel tests are turned
 * off because all tests share one database, the process-wide Console.Out and the sink's static
 * mail list. A test resets the database, starts the sink, seeds rows, runs the program, and then
 * reads tables and captured mail.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARRERIA.LorneDor.Tests
{
    /// <summary>
    /// The test database of App.config, laid anew from db/schema.sql for each test.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Dropping public with CASCADE removes every table and row, and schema.sql from the test
        /// output folder then recreates them in the same round trip. Each test therefore starts
        /// from only the rows that schema.sql inserts.
        /// </summary>
        public static void Reset()
        {
            Exec("DROP SCHEMA public CASCADE; CREATE SCHEMA public;" + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        /// <summary>
        /// Runs sql with values bound to @p0, @p1 and so on.
        /// </summary>
        public static void Exec(string sql, params object[] values)
        {
            // Reuses Rows and discards its result; ExecuteReader also runs statements that return
            // no rows, so inserts, updates and deletes go through it too.
            Rows(sql, values);
        }

        /// <summary>
        /// Opens a new connection for each call and copies every row into an object array in column
        /// order. A query with no rows gives an empty list, never null.
        /// </summary>
        public static List<object[]> Rows(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["DbMain"].ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameter names carry no @, yet Npgsql matches p0 to @p0 in the SQL. For
                    // example, Exec(sql, "D1", 5) binds p0 = "D1" and p1 = 5.
                    cmd.Parameters.AddWithValue("p" + i, values[i]);
                }
                List<object[]> rows = new List<object[]>();
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        // SQL NULL arrives as DBNull.Value, which prints as an empty string when a
                        // test joins row values.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }
    }

    /// <summary>
    /// Starts the program as a user does, with the console captured.
    /// </summary>
    public static class Run
    {
        /// <summary>
        /// Whatever Main writes to the console lands in the StringWriter and is returned as text.
        /// The finally restores the previous writer even when Main throws; in that case the
        /// exception propagates and no text is returned.
        /// </summary>
        public static string Program(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                GARRERIA.LorneDor.Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// A device stand-in serving the given records, registered in Dm_Time_Device.
        /// </summary>
        public static DeviceStandIn.Device Device(string id, params string[] records)
        {
            // Records go one per line into a temporary file handed to the device. The device
            // serves on a background thread so it never keeps the test process alive, and its Port
            // is the value that gets registered.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, records);
            DeviceStandIn.Device device = new DeviceStandIn.Device(0, file);
            new Thread(device.Serve) { IsBackground = true }.Start();
            Register(id, device.Port);
            return device;
        }

        /// <summary>
        /// A device registered on a port where nothing listens.
        /// </summary>
        public static void UnreachableDevice(string id)
        {
            // Binding to port 0 lets the OS pick a free loopback port. Stopping the listener at
            // once leaves that port closed, so a connection to it is refused, as the pull test
            // expects.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Register(id, port);
        }

        private static void Register(string id, int port)
        {
            // Values follow the table's column order: id, a display name made of "Thiết bị" plus
            // the id, the loopback address, and the port.
            Db.Exec("INSERT INTO Dm_Time_Device VALUES (@p0, @p1, '127.0.0.1', @p2)", id, "Thiết bị " + id, port);
        }
    }

    /// <summary>
    /// A small SMTP server on the port of App.config that keeps each mail's recipients and its
    /// decoded body.
    /// </summary>
    public static class SmtpSink
    {
        /// <summary>
        /// Each entry pairs the concatenated RCPT lines of one message with its body. Tests and the
        /// serving thread both lock the list itself before touching it.
        /// </summary>
        public static readonly List<KeyValuePair<string, string>> Mails = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Every call clears mail left by earlier tests, but the listener is bound only once per
        /// process. The static listener and its thread outlive each test instance, and a second
        /// bind on the same port would fail.
        /// </summary>
        public static void Start()
        {
            lock (Mails)
            {
                Mails.Clear();
                if (_listener != null)
                {
                    return;
                }
                SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                _listener = new TcpListener(IPAddress.Loopback, smtp.Network.Port);
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }
        }

        public static List<string> BodiesTo(string email)
        {
            lock (Mails)
            {
                // The match is a substring test on the raw RCPT text, so an address also matches
                // when it appears inside a longer one.
                return Mails.Where(m => m.Key.Contains(email)).Select(m => m.Value).ToList();
            }
        }

        private static TcpListener _listener;

        /// <summary>
        /// Serves one client at a time, forever, on a background thread. It answers 250 OK to every
        /// command except DATA, which gets 354, and QUIT, which gets 221.
        /// </summary>
        private static void Serve()
        {
            while (true)
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 sink");
                    string recipients = string.Empty;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("RCPT", StringComparison.OrdinalIgnoreCase))
                        {
                            recipients += line;
                        }
                        if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                        {
                            writer.WriteLine("354 go on");
                            List<string> data = new List<string>();
                            // Lines up to the lone dot form the message. The dot line itself then
                            // gets 250 OK from the reply at the end of the loop, which closes the
                            // DATA exchange.
                            while ((line = reader.ReadLine()) != ".")
                            {
                                data.Add(line);
                            }
                            // The first empty line separates headers from body. If any header
                            // mentions base64, the body lines are joined without breaks and
                            // decoded as UTF-8, which gives the readable text the tests search
                            // for.
                            int blank = data.IndexOf(string.Empty);
                            string body = string.Join("\n", data.Skip(blank + 1));
                            if (data.Take(blank).Any(h => h.Contains("base64")))
                            {
                                body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "")));
                            }
                            lock (Mails)
                            {
                                Mails.Add(new KeyValuePair<string, string>(recipients, body));
                            }
                            // Resetting here keeps the recipients of the next message on the same
                            // connection separate.
                            recipients = string.Empty;
                        }
                        // After QUIT the loop keeps reading until the client closes the stream.
                        writer.WriteLine(line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase) ? "221 bye" : "250 OK");
                    }
                }
            }
        }
    }
}
