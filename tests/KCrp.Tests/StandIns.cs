using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace KCrp.Tests;

/// <summary>A stand-in server on 127.0.0.1 (stubs/ run with Debian's python, or ffmpeg); what it prints is kept.</summary>
public sealed class StandIn : IDisposable
{
    public static readonly string Root = FindRoot();

    private readonly Process _process;
    private readonly StringBuilder _output = new StringBuilder();

    /// <summary>
    /// Set in an initializer, so the port is known before the constructor body passes it to the
    /// command.
    /// </summary>
    public int Port { get; } = FreePort();
    public string Url => $"http://127.0.0.1:{Port}";
    public string Output { get { lock (_output) return _output.ToString(); } }

    /// <summary>Starts the command that <paramref name="command"/> gives for a free port, and waits until it listens.</summary>
    public StandIn(Func<int, string[]> command)
    {
        var argv = command(Port);
        var start = new ProcessStartInfo(argv[0]) { UseShellExecute = false, RedirectStandardError = true };
        foreach (var arg in argv[1..]) start.ArgumentList.Add(arg);
        _process = Process.Start(start);
        // The handler is attached before BeginErrorReadLine so no line is missed; the lock is
        // needed because the lines arrive on another thread while Output may be read.
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
        // Stops early if the process exits, so a failed start is reported at once with its stderr
        // rather than after 30 seconds.
        Until(() => Listens(Port) || _process.HasExited, 30);
        Assert.False(_process.HasExited, argv[0] + " did not start: " + Output);
    }

    public static StandIn Python(string script, params string[] args) =>
        new StandIn(port => ["/usr/bin/python3", Path.Combine(Root, "stubs", script), port.ToString(), .. args]);

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the OS pick an unused port; the listener is stopped so that the child can
        // bind it.
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Reads the listening sockets, so that a one-client server is not used up by the check.</summary>
    private static bool Listens(int port) =>
        File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Any(f => f[3] == "0A" && f[1].EndsWith($":{port:X4}"));

    /// <summary>
    /// Checks every 200 ms and fails once the deadline has passed, so 30 seconds allows about 150
    /// checks.
    /// </summary>
    public static void Until(Func<bool> done, int seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, $"not done within {seconds} s");
            Thread.Sleep(200);
        }
    }

    public static void Ffmpeg(params string[] args) => Run("ffmpeg", ["-y", "-loglevel", "error", .. args]);

    public static void Run(string command, params string[] args)
    {
        var start = new ProcessStartInfo(command) { UseShellExecute = false, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        // Stderr is read to the end before WaitForExit, so a child that writes more than the pipe
        // buffer holds cannot block forever.
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
    }

    private static string FindRoot()
    {
        // Walks up one parent at a time from the directory that holds the test binaries.
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "KCrp.slnx"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}
