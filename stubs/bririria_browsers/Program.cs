// Stand-in: the Electron browser process (bririria_browsers.exe runs it). It serves the pipe that
// --bririria-pipe names, sends the password, answers pings, writes each message it receives to
// its output and to --bririria-logfile, and sends the actions that its user appends to the actions
// file (bririria_browsers.actions in the temp folder), one a line: an action name, then optional
// JSON data, such as: login {"username":"ann"}
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace BririRiaBrowsers
{
    public static class Program
    {
        private static readonly object writeLock = new object();
        private static StreamWriter writer;
        private static volatile bool ready;
        private static string logFile;

        public static int Main(string[] args)
        {
            var options = args.Where(a => a.StartsWith("--")).Select(a => a.Substring(2).Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1].Trim('"') : "");
            options.TryGetValue("bririria-logfile", out logFile);
            // Actions appended from now on are sent.
            string actions = Path.Combine(Path.GetTempPath(), "bririria_browsers.actions");
            long start = File.Exists(actions) ? new FileInfo(actions).Length : 0;
            new Thread(() => sendActions(actions, start)) { IsBackground = true }.Start();
            log("started with " + string.Join(" ", args));
            if (!options.TryGetValue("bririria-pipe", out string pipe))
            {
                log("no --bririria-pipe given");
                return 1;
            }
            string[] nameAndPassword = pipe.Split(',');

            using (var server = new NamedPipeServerStream(nameAndPassword[0], PipeDirection.InOut, 1))
            {
                server.WaitForConnection();
                writer = new StreamWriter(server, new UTF8Encoding(false)) { AutoFlush = true };
                send("password", nameAndPassword[1]);
                var reader = new StreamReader(server, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line == "ping")
                    {
                        write("pong");
                        ready = true;
                        continue;
                    }
                    log("received " + line);
                    if (JsonConvert.DeserializeObject<Dictionary<string, string>>(line)["action"] == "shutdown")
                    {
                        break;
                    }
                }
            }
            log("closed");
            return 0;
        }

        private static void sendActions(string path, long read)
        {
            while (true)
            {
                Thread.Sleep(200);
                // The user's actions wait until the plugin has its answer to the first ping.
                if (!ready)
                {
                    continue;
                }
                using (var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (file.Length < read)
                    {
                        read = 0;
                    }
                    file.Seek(read, SeekOrigin.Begin);
                    var reader = new StreamReader(file);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                        if (parts[0].Length > 0)
                        {
                            send(parts[0], parts.Length > 1 ? parts[1] : "");
                        }
                    }
                    read = file.Length;
                }
            }
        }

        private static void send(string action, string data)
        {
            write(JsonConvert.SerializeObject(new Dictionary<string, string> { { "action", action }, { "data", data }, { "requester", "browser" } }));
            if (action != "password")
            {
                log("sent " + action + " " + data);
            }
        }

        private static void write(string line)
        {
            lock (writeLock)
            {
                writer.WriteLine(line);
            }
        }

        private static void log(string text)
        {
            lock (writeLock)
            {
                Console.WriteLine("[browser] " + text);
                if (!string.IsNullOrEmpty(logFile))
                {
                    File.AppendAllText(logFile, text + Environment.NewLine);
                }
            }
        }
    }
}
