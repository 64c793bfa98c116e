using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace KCrp.Tests;

/// <summary>A stand-in of stubs/ run with Debian's python on 127.0.0.1; what it prints is kept.</summary>
public sealed class StandIn : IDisposable
{
    public static readonly string Root = FindRoot();

    private readonly Process _process;
    private readonly StringBuilder _output = new StringBuilder();

    public int Port { get; } = FreePort();
    public string Url => $"http://127.0.0.1:{Port}";
    public string Output { get { lock (_output) return _output.ToString(); } }

    public StandIn(string script, params string[] args)
    {
        var start = new ProcessStartInfo("/usr/bin/python3") { UseShellExecute = false, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(Root, "stubs", script));
        start.ArgumentList.Add(Port.ToString());
        foreach (var arg in args) start.ArgumentList.Add(arg);
        _process = Process.Start(start);
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
        Until(() => Listens(Port) || _process.HasExited, 30);
        Assert.False(_process.HasExited, script + " did not start: " + Output);
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static bool Listens(int port)
    {
        try { using var client = new TcpClient("127.0.0.1", port); return true; }
        catch (SocketException) { return false; }
    }

    public static void Until(Func<bool> done, int seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, $"not done within {seconds} s");
            Thread.Sleep(200);
        }
    }

    public static void Ffmpeg(params string[] args)
    {
        var start = new ProcessStartInfo("ffmpeg") { UseShellExecute = false, RedirectStandardError = true };
        foreach (var arg in new[] { "-y", "-loglevel", "error" }) start.ArgumentList.Add(arg);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
    }

    private static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "KCrp.slnx"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}
