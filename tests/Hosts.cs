using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The server stand-in, in-process on a free loopback port, shared by every test.
public static class TestServer
{
    static readonly Lazy<int> port = new Lazy<int>(() => new GameServer.Server().Start(0));
    static int accounts;

    public static int Port { get { return port.Value; } }
    public static string NewAccount() { return "u" + Interlocked.Increment(ref accounts) + "_" + Environment.ProcessId; }
}

// The game as README starts it: example/ in its own process against the server stand-in, driven
// by its typed commands.
public sealed class Client : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    int seen;

    public Client(params string[] adds) : this(TestServer.Port, adds) { }
    public Client(int port, params string[] adds)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        psi.ArgumentList.Add("--server");
        psi.ArgumentList.Add("127.0.0.1:" + port);
        foreach (string add in adds)
        {
            psi.ArgumentList.Add("--add");
            psi.ArgumentList.Add(add);
        }
        process = Process.Start(psi);
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null) return;
            lock (lines)
            {
                lines.Add(e.Data);
                Monitor.PulseAll(lines);
            }
        };
        process.BeginOutputReadLine();
    }

    public List<string> Lines()
    {
        lock (lines) return new List<string>(lines);
    }

    public void Send(params string[] commands)
    {
        foreach (string c in commands) process.StandardInput.WriteLine(c);
        process.StandardInput.Flush();
    }

    // The next output line, after the last one taken, that contains text.
    public string Expect(string text, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        lock (lines)
        {
            while (true)
            {
                for (; seen < lines.Count; seen++)
                {
                    if (lines[seen].Contains(text)) return lines[seen++];
                }
                TimeSpan left = end - DateTime.Now;
                if (left <= TimeSpan.Zero || !Monitor.Wait(lines, left))
                {
                    throw new Xunit.Sdk.XunitException("no output line with '" + text + "'; last lines:\n" +
                        string.Join("\n", lines.GetRange(Math.Max(0, lines.Count - 25), Math.Min(25, lines.Count))));
                }
            }
        }
    }

    // What `show` prints, after waiting the given seconds.
    public string Show(float wait = 0.5f)
    {
        Send("wait " + wait, "show");
        Expect("-- screen");
        var sb = new StringBuilder();
        for (string line = Expect(""); line != "--"; line = Expect("")) sb.AppendLine(line);
        return sb.ToString();
    }

    // Waits until `show` lists text, up to the given seconds.
    public string ShowUntil(string text, int seconds = 10)
    {
        string screen = "";
        for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end;)
        {
            screen = Show();
            if (screen.Contains(text)) return screen;
        }
        throw new Xunit.Sdk.XunitException("screen never showed '" + text + "':\n" + screen);
    }

    // A new account registered from the login screen; its alert is up.
    public string Register(string account)
    {
        ShowUntil("LoginBox/RegisterBtn");
        Send("click LoginBox/RegisterBtn");
        ShowUntil("RegisterPanel(Clone)/RegisterBtn");
        Send("type RegisterPanel(Clone)/IdInput " + account, "type RegisterPanel(Clone)/PwInput pw", "type RegisterPanel(Clone)/RepInput pw",
            "click RegisterPanel(Clone)/RegisterBtn");
        ShowUntil("AlertPanel(Clone)/Text");
        return account;
    }

    // A client whose new account is logged in: the home screen is up.
    public static Client LoggedIn(params string[] adds)
    {
        var c = new Client(adds);
        string account = c.Register(TestServer.NewAccount());
        c.Send("click AlertPanel(Clone)/OkBtn");
        c.Login(account);
        c.ShowUntil("HomePanel(Clone)/PlayerBox/IDText");
        return c;
    }

    public void Login(string account, string pw = "pw")
    {
        Send("type LoginBox/IdInput " + account, "type LoginBox/PwInput " + pw, "click LoginBox/LoginBtn");
    }

    public void Dispose()
    {
        try
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(3000)) process.Kill();
        }
        catch (Exception) { }
    }
}

// The game in this process: Main booted once on example/'s scene, as the Unity player runs it, on
// a thread of its own. Main boots once a process, so the tests using it share it, in order.
public sealed class GameHost
{
    public static readonly Lazy<GameHost> Instance = new Lazy<GameHost>(() => new GameHost());
    readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    public UnityEngine.UI.Slider loadingBar;

    GameHost()
    {
        Global.serverUrl = "127.0.0.1:" + TestServer.Port;
        new Thread(() =>
        {
            foreach (Action a in work.GetConsumingEnumerable()) a();
        }) { IsBackground = true }.Start();
        Do(() => Player.BuildScene(new string[0]));
        // the loading bar, kept while its panel lives; the panel closes as the login screen opens
        Assert.True(Until(() =>
        {
            LoadingPanel loading = LoadingManager.panel;
            if (loading && loading.skin) loadingBar = loading.skin.transform.Find("Bar").GetComponent<UnityEngine.UI.Slider>();
            return PanelManager.GetPanel<LoginPanel>() != null && PanelManager.GetPanel<LoginPanel>().skin;
        }));
    }

    public T Call<T>(Func<T> f)
    {
        var done = new TaskCompletionSource<T>();
        work.Add(() =>
        {
            try { done.SetResult(f()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Do(Action a) { Call(() => { a(); return 0; }); }

    public bool Net(Func<bool> cond) { return Until(cond, 10, 33); }

    public void Frames(int n) { Do(() => { for (int i = 0; i < n; i++) PlayerLoop.Frame(Player.FrameTime); }); }

    // Frames until cond holds, at most the given seconds of game time. A short real pause a frame
    // lets socket replies in; Net waits in real time, for what the network brings.
    public bool Until(Func<bool> cond, float seconds = 10, int pauseMs = 5)
    {
        return Call(() =>
        {
            for (float t = 0; t < seconds; t += Player.FrameTime)
            {
                if (cond()) return true;
                PlayerLoop.Frame(Player.FrameTime);
                Thread.Sleep(pauseMs);
            }
            return cond();
        });
    }
}

[CollectionDefinition("game")]
public class GameCollection { }
