using System;
using System.IO;

/// <summary>
/// Writes timestamped lines to the console and to a daily file in the Logs folder beside the
/// program.
/// </summary>
public static class Logger
{
    public static void LogError(string message)
    {
        Write("ERROR", message);
    }

    public static void LogInfo(string message)
    {
        Write("INFO", message);
    }

    private static void Write(string level, string message)
    {
        string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, level, message);
        Console.WriteLine(line);
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(folder, DateTime.Today.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
    }
}
