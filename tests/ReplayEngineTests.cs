using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Cef.Replay.Engine;
using Cef.Replay.Model;
using Xunit;
using Record = Cef.Replay.Model.Record;

public sealed class ReplayEngineTests : IDisposable
{
    // Logs the engine's events as "playing:i", "played:i", "started", "paused", "stopped"
    // and the commands that reached the console engine's PlayNavigateCommand as "act:i".
    sealed class Engine : ConsoleReplayEngine
    {
        readonly List<string> _log = new List<string>();
        public readonly ManualResetEvent Stopped = new ManualResetEvent(false), Paused = new ManualResetEvent(false);
        public Action<int> OnPlaying = i => { };

        public Engine(Record record) : base(record)
        {
            PlayInterval = 0;
            int At(ReplayCommandEventArgs e) => record.Commands.IndexOf((RecordCommand)e.Command);
            PlayingCommand += (s, e) => { Log("playing:" + At(e)); OnPlaying(At(e)); };
            CommandPlayed += (s, e) => Log("played:" + At(e));
            ReplayStarted += (s, e) => Log("started");
            ReplayPaused += (s, e) => { Log("paused"); Paused.Set(); };
            ReplayStopped += (s, e) => { Log("stopped"); Stopped.Set(); };
        }

        void Log(string entry) { lock (_log) _log.Add(entry); }

        public string[] Entries(string prefix) { lock (_log) return _log.Where(e => e.StartsWith(prefix)).ToArray(); }

        public string Played => string.Join(",", Entries("played:").Select(e => e.Substring(7)));

        protected override void PlayNavigateCommand(NavigateCommand command)
        {
            if (command != null) Log("act:" + command.Url);
        }

        public void WaitStopped() => Assert.True(Stopped.WaitOne(5000), "ReplayStopped not raised");
    }

    readonly Record _record = new Record();
    Engine _engine;

    public ReplayEngineTests()
    {
        for (var i = 0; i < 4; i++) _record.Commands.Add(new NavigateCommand { Url = i.ToString() });
        _engine = new Engine(_record);
    }

    public void Dispose() => _engine.Dispose();

    [Fact]
    public void Start_PlaysEveryCommandInOrderThenStops()
    {
        _engine.Start();
        _engine.WaitStopped();

        // ReplayStarted comes from Start's thread, so only its presence is fixed.
        Assert.Single(_engine.Entries("started"));
        Assert.Equal(new[] { "playing:0", "played:0", "playing:1", "played:1", "playing:2", "played:2", "playing:3", "played:3", "stopped" },
            _engine.Entries("play").Concat(_engine.Entries("stopped")));
        Assert.Equal(new[] { "act:0", "act:1", "act:2", "act:3" }, _engine.Entries("act:"));
        Assert.False(_engine.IsPlaying);
    }

    [Theory]
    [InlineData(false, "2")]
    [InlineData(true, "2,3")]
    public void StartCommand_PlaysOneCommandOrTheRestFromIndex(bool continueFromIndex, string played)
    {
        _engine.StartCommand(2, continueFromIndex);
        _engine.WaitStopped();

        Assert.Equal(played, _engine.Played);
        Assert.Empty(_engine.Entries("started"));
    }

    // Pausing while command 1 plays lets it finish; nothing plays while paused. Continue() goes on
    // with command 2, Continue(command) with that command (-2: one not in the record, ignored).
    [Theory]
    [InlineData(-1, "0,1,2,3")]
    [InlineData(3, "0,1,3")]
    [InlineData(-2, "0,1,2,3")]
    public void PauseThenContinue_ResumesAtNextOrGivenCommand(int jumpTo, string played)
    {
        _engine.OnPlaying = i => { if (i == 1 && !_engine.Paused.WaitOne(0)) _engine.Pause(); };
        _engine.Start();
        Assert.True(_engine.Paused.WaitOne(5000));
        Thread.Sleep(150); // command 1 ends while paused and the timer stays off
        Assert.Equal("0,1", _engine.Played);
        Assert.True(_engine.IsPaused);

        _engine.Continue(jumpTo == -1 ? null : jumpTo == -2 ? new NavigateCommand() : _record.Commands[jumpTo]);
        _engine.WaitStopped();

        Assert.Equal(played, _engine.Played);
        Assert.Equal(2, _engine.Entries("started").Length);
    }

    [Fact]
    public void WaitCommand_WaitsItsDelayBeforeTheNextCommand()
    {
        _record.Commands.Insert(1, new WaitCommand { Delay = 300 });
        _engine.Record = _record;
        var watch = new Stopwatch();
        _engine.OnPlaying = i => { if (i == 1) watch.Start(); if (i == 2) watch.Stop(); };

        _engine.Start();
        _engine.WaitStopped();

        Assert.InRange(watch.ElapsedMilliseconds, 295, 2000);
        Assert.Equal("0,1,2,3,4", _engine.Played);
        Assert.Equal(new[] { "act:0", "act:1", "act:2", "act:3" }, _engine.Entries("act:"));
    }

    // A slow CommandPlayed handler (the recorder updates its view there) does not let the timer
    // play the same command again.
    [Fact]
    public void SlowCommandPlayedHandler_PlaysEachCommandOnce()
    {
        _engine.CommandPlayed += (s, e) => { if (e.Command == _record.Commands[0]) Thread.Sleep(1200); };
        _engine.Start();
        _engine.WaitStopped();

        Assert.Equal("0,1,2,3", _engine.Played);
    }

    // With nothing at the play index (an empty record, or a shorter record set while paused) the
    // replay stops instead of staying in play.
    [Fact]
    public void NothingLeftAtThePlayIndex_Stops()
    {
        using (var empty = new Engine(new Record()))
        {
            empty.Start();
            empty.WaitStopped();
            Assert.False(empty.IsPlaying);
        }

        _engine.OnPlaying = i => { if (i == 1 && !_engine.Paused.WaitOne(0)) _engine.Pause(); };
        _engine.Start();
        Assert.True(_engine.Paused.WaitOne(5000));
        Thread.Sleep(150);
        _engine.Record = new Record { Commands = { _record.Commands[0] } };
        _engine.Continue();
        _engine.WaitStopped();

        Assert.False(_engine.IsPlaying);
        Assert.Equal("0,1", _engine.Played);
    }

    // Stop resets the play index so the next Start begins at the first command, though the
    // stopped command's handler ends after Stop.
    [Fact]
    public void StopDuringACommand_NextStartBeginsAtTheFirstCommand()
    {
        _engine.OnPlaying = i => { if (i == 1 && _engine.Entries("stopped").Length == 0) _engine.Stop(); };
        _engine.Start();
        _engine.WaitStopped();
        Thread.Sleep(100);
        _engine.Stopped.Reset();

        _engine.Start();
        _engine.WaitStopped();

        Assert.Equal("0,1,0,1,2,3", _engine.Played);
    }
}
