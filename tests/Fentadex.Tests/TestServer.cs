using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Fentadex.Tests
{
    /// <summary>
    /// The stand-in server (stubs/Server) as a child process on a free loopback port; its console is
    /// kept so tests can read the codes the SMS gateway stand-in writes there.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        readonly Process process;
        readonly List<string> console = new List<string>();

        public string Url { get; }

        public TestServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;

            // Built beside the tests: in the same artifacts folder, or in the project's own bin.
            var folders = new List<string> { Path.Combine(AppContext.BaseDirectory, "..", "..", "Server") };
            for (var root = AppContext.BaseDirectory; root != null; root = Path.GetDirectoryName(root))
                folders.Add(Path.Combine(root, "stubs", "Server", "bin"));
            var dll = folders.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "Server.dll", SearchOption.AllDirectories))
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(dll) };
            foreach (var arg in new[] { dll, "--urls", Url })
                info.ArgumentList.Add(arg);
            process = Process.Start(info);
            var started = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (console) console.Add(e.Data);
                if (e.Data.Contains("Now listening")) started.Set();
            };
            process.BeginOutputReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(60)))
                throw new InvalidOperationException("the stand-in server did not start");
        }

        /// <summary>Whether the server's console has shown a line with the text.</summary>
        public bool Printed(string text)
        {
            lock (console) return console.Any(l => l.Contains(text));
        }

        /// <summary>The newest code the server's SMS gateway sent about the user (name or phone in the line).</summary>
        public string LastCodeFor(string who)
        {
            for (var i = 0; i < 50; i++)
            {
                lock (console)
                {
                    var line = console.LastOrDefault(l => l.StartsWith("SMS to") && l.Contains(who));
                    if (line != null)
                        return Regex.Match(line, @"code[= ](\d{6})").Groups[1].Value;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public void Dispose()
        {
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
