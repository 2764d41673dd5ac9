extern alias browser;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Cef.MyRecorder.Pipe.Client;
using Cef.MyRecorder.Pipe.ComHelper;
using Xunit;
using BrowserComHelper = browser::Cef.MyRecorder.Pipe.ComHelper.RecorderComHelper;

public sealed class PipeClientTests : IDisposable
{
    const int T = 5000;
    const string NoApp = "No application found or created";

    // The recorder's side of the scripting pipe, written as RecorderPipeServer.PipeThread
    // writes it: each line "command|parameter" gets "command|parameter" back, or
    // "command|parameter|code|message" when the reply function gives "code|message"; an empty
    // line or "Close" ends the session.
    sealed class FakeRecorder
    {
        readonly List<string> _received = new List<string>();
        readonly Thread _thread;
        Exception _error;

        public FakeRecorder(Func<string> pipeName, Func<string, string, string> reply)
        {
            _thread = new Thread(() =>
            {
                try { Serve(pipeName(), reply); }
                catch (ObjectDisposedException) { } // the writer flushes a pipe its reader closed; the recorder logs it too
                catch (Exception ex) { _error = ex; }
            }) { IsBackground = true };
            _thread.Start();
        }

        void Serve(string pipeName, Func<string, string, string> reply)
        {
            using (var stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 8))
            {
                stream.WaitForConnection();
                using (var writer = new StreamWriter(stream) { AutoFlush = true })
                using (var reader = new StreamReader(stream))
                {
                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (string.IsNullOrWhiteSpace(line)) break;
                        lock (_received) _received.Add(line);
                        var command = line.Substring(0, line.IndexOf('|'));
                        var tail = reply(command, line.Substring(command.Length + 1));
                        writer.WriteLine(line + (tail == null ? "" : "|" + tail));
                        if (command.Equals("close", StringComparison.InvariantCultureIgnoreCase)) break;
                    }
                }
            }
        }

        // Waits for the session to end (the client closed the pipe or sent Close).
        public string[] Received()
        {
            Assert.True(_thread.Join(T), "the client did not end the session");
            Assert.Null(_error);
            return _received.ToArray();
        }
    }

    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pipe" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    // Attach mode looks for a process named like the app file: this test process stands in.
    string RunningApp()
    {
        var path = Path.Combine(_dir, Process.GetCurrentProcess().ProcessName + ".exe");
        File.WriteAllText(path, "");
        return path;
    }

    static string NewPipe() => "t" + Guid.NewGuid().ToString("N");

    // Announces "pid,pipe" as the last line of the temp file "pipenamesb", as the recorder does,
    // only while open runs; a stale line before it must be passed over.
    static T Announced<T>(string pipe, Func<T> open)
    {
        var file = Path.GetTempPath() + "pipenamesb";
        var lines = new[] { "1,stale" + pipe, Process.GetCurrentProcess().Id + "," + pipe };
        File.AppendAllLines(file, lines);
        try { return open(); }
        finally
        {
            var rest = File.ReadAllLines(file).Except(lines).ToArray();
            if (rest.Any()) File.WriteAllLines(file, rest); else File.Delete(file);
        }
    }

    [Fact]
    public void WithoutRecorder_EveryCallFailsWithNoApplicationFound()
    {
        using (var client = new RecorderPipeClient(Path.Combine(_dir, "missing.exe")))
        {
            var calls = new Func<bool>[]
            {
                () => client.Open(true, T),
                () => client.Echo("x"),
                () => client.SetVariable("k", "v"),
                () => client.Play("m.see"),
                () => client.SearchImage("a.png", 0.5f, out _),
                () => client.ExtractImage("a.png", 0.5f, 0, "TEXT", "EN", out _),
                () => client.GetExtractImageData() != null,
                () => client.Close(),
            };
            foreach (var call in calls)
            {
                Assert.False(call());
                Assert.Equal((-20, NoApp), (client.ErrorCode, client.GetLastError()));
            }
        }
    }

    [Fact]
    public void ComHelpers_BeforeOpen_AnswerMinusOne()
    {
        foreach (dynamic helper in new object[] { new RecorderComHelper(), new BrowserComHelper() })
        {
            helper.setRecorderAppPath(Path.Combine(_dir, "missing.exe"));
            var result = new StringBuilder();
            Assert.Equal(new[] { -1, -1, -1, -1, -1, -1, -1 }, new int[]
            {
                helper.echo("x"), helper.setVariable("k", "v"), helper.play("m.see"), helper.playCommand("m.see", 1),
                helper.searchImage("a.png", 0.5f), helper.extractImage("a.png", 0.5f, 0, "TEXT", "EN", ref result), helper.close(),
            });
            Assert.Equal("Application Path not defined", helper.getLastError());
            Assert.Equal("Application Path not defined", helper.getExtractImageData());

            // open makes the client, which finds no recorder at the path.
            Assert.Equal(-20, helper.open(true, 5));
            Assert.Equal(NoApp, helper.getLastError());
        }
        Assert.Equal(-1, new RecorderComHelper().getAPIVersion());
        Assert.Equal(-1, new BrowserComHelper().getAPIVersion());
    }

    // An app that cannot be started, or a started one that never serves its pipe (the connect
    // times out, the app is killed): Open fails as no application created.
    [Fact]
    public void NewInstance_ThatCannotStartOrWhosePipeNeverComes_OpenFails()
    {
        var app = Path.Combine(_dir, "empty.exe");
        File.WriteAllText(app, "");
        using (var client = new RecorderPipeClient(app))
        {
            Assert.False(client.Open(true, T));
            Assert.Equal((-20, NoApp), (client.ErrorCode, client.GetLastError()));
        }

        app = Path.Combine(_dir, "silent.sh");
        File.WriteAllText(app, "#!/bin/sh\necho $$ > \"$0.a\" && mv \"$0.a\" \"$0.pid\"\nexec sleep 30\n");
        Process.Start("chmod", "+x " + app).WaitForExit();

        using (var client = new RecorderPipeClient(app))
        {
            Assert.False(client.Open(true, T));
            Assert.Equal((-20, NoApp), (client.ErrorCode, client.GetLastError()));
            var pid = int.Parse(File.ReadAllText(app + ".pid").Trim());
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));
        }
    }

    // The app is started as "<app> -p <pipe> <cmdline>" and serves the pipe; Close is sent and the
    // started process is killed. The stand-in app is a POSIX shell script that stays alive.
    [Fact]
    public void NewInstance_StartsTheApp_AndPlaysTheScriptingCalls()
    {
        var app = Path.Combine(_dir, "recorder.sh");
        File.WriteAllText(app, "#!/bin/sh\necho $$ \"$@\" > \"$0.a\" && mv \"$0.a\" \"$0.args\"\nexec sleep 30\n");
        Process.Start("chmod", "+x " + app).WaitForExit();
        string[] args = null;
        var recorder = new FakeRecorder(() =>
        {
            while (!File.Exists(app + ".args")) Thread.Sleep(10);
            args = File.ReadAllText(app + ".args").Trim().Split(' ');
            return args[2];
        }, (command, parameter) =>
        {
            switch (command)
            {
                case "Play": return "1|OK";
                case "searchImage": return "3";
                case "extractImage": return "1|a{LF}b|1|0";
                // As RecorderPipeServer writes it: each item ends in [DATA], line breaks are [NEWLINE].
                case "getExtractImageData": return "1|c[NEWLINE]d[DATA]e[DATA]";
                default: return null;
            }
        });

        using (var client = new RecorderPipeClient(app))
        {
            Assert.True(client.Open(true, T, "--macro x"));
            var pipe = Assert.Single(client.OpenedInstanceIds);
            Assert.Equal(new[] { "-p", pipe, "--macro", "x" }, args.Skip(1));

            Assert.True(client.Echo("hi", timeout: T));
            Assert.True(client.SetVariable("city", "Oslo", timeout: T));
            Assert.True(client.Play("m.see", 2, true, timeout: T));
            Assert.Equal("OK", client.GetLastError());
            Assert.True(client.SearchImage("a.png", 0.5f, out var count, timeout: T));
            Assert.Equal(3, count);
            Assert.True(client.ExtractImage("a.png", 0.5f, 1, "TEXT", "EN", out var text, timeout: T));
            Assert.Equal("a\nb", text);
            Assert.Equal("c[NEWLINE]d[DATA]e[DATA]", client.GetExtractImageData(timeout: T));
            Assert.True(client.Close(timeout: T));

            Assert.Empty(client.OpenedInstanceIds);
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(int.Parse(args[0])));
        }
        var received = recorder.Received();
        Assert.Equal(8, received.Length);
        Assert.Equal(new[] { "Open|", "Echo|hi", "SetVariable|city\u0001Oslo" }, received.Take(3));
        // The script name carries 8 random characters that the recorder cuts off.
        Assert.Matches("^Play\\|m\\.see[0-9a-f]{8}\u00012\u0001True$", received[3]);
        Assert.Equal("searchImage|a.png\u0001" + 0.5f, received[4]);
        Assert.Equal("extractImage|a.png\u0001" + 0.5f + "\u00011\u0001TEXT\u0001EN", received[5]);
        Assert.StartsWith("getExtractImageData|", received[6]);
        Assert.Equal("Close|", received[7]);
    }

    // Attach mode takes the last line of "pipenamesb"; an attached recorder is not closed or
    // killed by Close. Negative codes become ErrorCode and GetLastError, and the next call clears them.
    [Fact]
    public void Attach_UsesTheAnnouncedPipe_AndReportsNegativeCodes()
    {
        var pipe = NewPipe();
        var recorder = new FakeRecorder(() => pipe, (command, parameter) =>
        {
            switch (command)
            {
                case "Play": return "-201|Unable to find a match for image";
                case "searchImage": return "-102|Image file not found";
                case "extractImage": return "-104|No green area found";
                case "getExtractImageData": return "-103|No data extracted";
                default: return null;
            }
        });

        using (var client = new RecorderPipeClient(RunningApp()))
        {
            Assert.True(Announced(pipe, () => client.Open(false, T)));
            Assert.Equal(pipe, Assert.Single(client.OpenedInstanceIds));

            Assert.False(client.Play("m.see", timeout: T));
            Assert.Equal((-201, "Unable to find a match for image"), (client.ErrorCode, client.GetLastError()));
            Assert.False(client.SearchImage("a.png", 0.5f, out var count, timeout: T));
            Assert.Equal((-102, "Image file not found", 0), (client.ErrorCode, client.GetLastError(), count));
            Assert.False(client.ExtractImage("a.png", 0.5f, 0, "TEXT", "EN", out var text, timeout: T));
            Assert.Equal((-104, "No green area found", (string)null), (client.ErrorCode, client.GetLastError(), text));
            Assert.Null(client.GetExtractImageData(timeout: T));
            Assert.Equal((-103, "No data extracted"), (client.ErrorCode, client.GetLastError()));
            Assert.True(client.Echo("again", timeout: T));
            Assert.Equal(0, client.ErrorCode);

            Assert.True(client.Close(timeout: T));
            Assert.Empty(client.OpenedInstanceIds);
        }
        Assert.Equal(6, recorder.Received().Length);
        Assert.DoesNotContain("Close|", recorder.Received());
    }

    // Both COM helpers pass the calls through to the client: 1 for success, the count for
    // searchImage (each call its own, though the request repeats), the pieces of the extracted
    // text, the client's code for a failed play.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ComHelper_PassesCallsThroughAnAttachedRecorder(bool browserHelper)
    {
        var pipe = NewPipe();
        var found = 2;
        var recorder = new FakeRecorder(() => pipe, (command, parameter) =>
        {
            if (command == "Play") return parameter.StartsWith("bad") ? "-201|Unable to find a match for image" : "1|OK";
            if (command == "searchImage") return (++found).ToString();
            if (command == "extractImage") return "1|x[DATA]y|1|1";
            return null;
        });
        dynamic helper = browserHelper ? (object)new BrowserComHelper() : new RecorderComHelper();
        helper.setRecorderAppPath(RunningApp());

        Assert.Equal(1, Announced(pipe, () => (int)helper.open(false, 5)));
        Assert.Equal(223002, helper.getAPIVersion());
        Assert.Equal(1, helper.playCommand("m.see", 4, true, 5));
        Assert.Equal(3, helper.searchImage("a.png", 0.7f, 5));
        Assert.Equal(4, helper.searchImage("a.png", 0.7f, 5));
        var result = new StringBuilder("<");
        Assert.Equal(2, helper.extractImage("a.png", 0.7f, 0, "TEXT", "EN", ref result, 5));
        Assert.Equal("<x[DATA]y", result.ToString());
        Assert.Equal(-201, helper.play("bad.see", 5));
        Assert.Equal("Unable to find a match for image", helper.getLastError());
        Assert.Equal(1, helper.close(5));

        var received = recorder.Received();
        Assert.Matches("^Play\\|m\\.see[0-9a-f]{8}\u00014\u0001True$", received[1]);
        Assert.Matches("^Play\\|bad\\.see[0-9a-f]{8}\u00010\u0001False$", received[5]);
    }
}
