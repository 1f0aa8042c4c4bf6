/*
 * Gives each test its own throwaway sandbox under a fresh temp folder: a copy of the built example
 * program, a python http.server serving the stub files on a free loopback port, and both configs
 * rewritten to point at that port. Tests may edit InternalConfig and ServerConfig after
 * construction. Run then writes them out, starts the program with dotnet and piped input, and
 * returns its output while keeping stderr in Log. Dispose kills the server and deletes the whole
 * folder, so each instance belongs in a using block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Runs the example program as a user does: a copy of its own with this case's internal config, its own local
// folder, and the stand-in server (python3 -m http.server) with this case's config on a free loopback port.
public sealed class Launcher : IDisposable
{
    /// <summary>
    /// Created once per instance; the program copy, the server folder and the fake home all live
    /// under it.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory().FullName;

    public readonly int Port = FreePort();

    public string InternalConfig;

    public string ServerConfig;

    public string Log;

    private Process mServer;

    public Launcher()
    {
        // Relies on the example's build output mirroring the tests' output path, with only the
        // /tests/bin/ segment swapped for /example/bin/.
        string program = AppContext.BaseDirectory.Replace("/tests/bin/", "/example/bin/");
        foreach (string file in Directory.GetFiles(program, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(Root, "program", Path.GetRelativePath(program, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        // BaseDirectory ends in tests/bin/<config>/<framework>/, so four levels up reaches the
        // folder holding tests, where stubs/server/ is found.
        string stubs = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/server/");
        Directory.CreateDirectory(Root + "/server");
        File.Copy(stubs + "UpdateScripts.dll.lzma", Root + "/server/UpdateScripts.dll.lzma");
        InternalConfig = File.ReadAllText(program + "Resources/config.txt").Replace("127.0.0.1:8000", "127.0.0.1:" + Port);
        ServerConfig = File.ReadAllText(stubs + "config.json").Replace("127.0.0.1:8000", "127.0.0.1:" + Port);
        Directory.CreateDirectory(LocalFolder);
        // The server serves Root/server, where config.json and UpdateScripts.dll.lzma are placed.
        // Its stderr is redirected, which keeps its request log out of the test output.
        mServer = Process.Start(new ProcessStartInfo("python3", string.Format("-m http.server {0} --bind 127.0.0.1 --directory {1}/server", Port, Root)) { RedirectStandardError = true });
        // Polls up to 100 times at 50 ms, about 5 seconds. The constructor returns even if the
        // server never answers.
        for (int i = 0; i < 100 && !Answers(Port); i++)
        {
            Thread.Sleep(50);
        }
    }

    public string LocalFolder
    {
        // Matches the XDG_CONFIG_HOME that Run sets to Root/home, so tests can seed or inspect the
        // program's local files here.
        get { return Root + "/home/unity3d/DefaultCompany/Launcher"; }
    }

    public static int FreePort()
    {
        // Binding to port 0 lets the OS pick a free port. Stopping the listener releases it for
        // the server.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static bool Answers(int port)
    {
        try
        {
            // A connect succeeds once the server listens. A refused connect throws
            // SocketException.
            new TcpClient("127.0.0.1", port).Dispose();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    // Starts the program, types input, and returns what the start screen printed; its log goes to Log.
    public string Run(string input)
    {
        File.WriteAllText(Root + "/program/Resources/config.txt", InternalConfig);
        File.WriteAllText(Root + "/server/config.json", ServerConfig);
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Root + "/program/example.dll");
        start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
        start.Environment["XDG_CONFIG_HOME"] = Root + "/home";
        Process p = Process.Start(start);
        // Both streams are drained asynchronously before input is written and the wait starts, so
        // a full pipe cannot stall the program.
        Task<string> output = p.StandardOutput.ReadToEndAsync();
        Task<string> log = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(input);
        // Closing stdin ends input after the given lines. For example, "ok\nok\n" answers exactly
        // two prompts.
        p.StandardInput.Close();
        bool exited = p.WaitForExit(60000);
        if (!exited)
        {
            // A run that has not exited after 60 seconds is killed, and the assert below then
            // fails with the output and log as its message.
            p.Kill();
        }
        Log = log.Result;
        Assert.True(exited, output.Result + Log);
        return output.Result;
    }

    public void Dispose()
    {
        mServer.Kill();
        Directory.Delete(Root, true);
    }
}
