/*
 * Each test points the save, image and download folder settings at a fresh temporary folder and
 * changes any other settings it needs through Set. Dispose puts back the values found before the
 * test and deletes the folder. NewConfiguration creates a configuration service and registers it
 * in ServiceLocator, so tests call it after changing settings and before building the objects
 * under test. The tests cover opening a packed macro, resolving folders, saving settings, building
 * the startup address from registry values, renaming a macro file, parsing shortcut text, and
 * firing the hotkey service's private key-up handler by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Cef.MyRecorder.Properties;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.ViewModel;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using Gma.UserActivityMonitor;
using Microsoft.Win32;
using Xunit;
using Record = Cef.Replay.Model.Record;
using Keys = System.Windows.Forms.Keys;

// The recorder's services and view models that touch no WPF: saved macros, settings and folders,
// the startup address, and hotkeys. They share Settings.Default, so they do not run in parallel.
[Collection("Recorder settings")]
public class RecorderTests : IDisposable
{
    /// <summary>
    /// A unique temporary root; the configured Macros, Images and Downloads folders live under it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "rec_" + Guid.NewGuid().ToString("N"));
    private readonly Dictionary<string, object> _saved = new Dictionary<string, object>();

    public RecorderTests()
    {
        Directory.CreateDirectory(_dir);
        Set("SaveDirectory", Path.Combine(_dir, "Macros"));
        Set("ImageDirectory", Path.Combine(_dir, "Images"));
        Set("DownloadDirectory", Path.Combine(_dir, "Downloads"));
    }

    private void Set(string key, object value)
    {
        // Only the first original value is kept. A key set twice, as SaveDirectory is in the
        // folder test, is still restored to what it held before the test.
        if (!_saved.ContainsKey(key)) _saved[key] = Settings.Default[key];
        Settings.Default[key] = value;
    }

    private static ApplicationConfigurationService NewConfiguration()
    {
        var conf = new ApplicationConfigurationService();
        // Each call replaces the service held by ServiceLocator, so the newest instance is the
        // registered one.
        ServiceLocator.ApplicationConfigurationService = conf;
        return conf;
    }

    public void Dispose()
    {
        // Settings are put back before the folder they point at is deleted.
        foreach (var s in _saved) Settings.Default[s.Key] = s.Value;
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void OpeningSeeMacroPutsJsonAndImagesInTheirFoldersAndKeepsTheName()
    {
        var conf = NewConfiguration();
        // Creates the configured folders before the archive is opened.
        conf.CheckAndCreateDirectories();
        var content = Directory.CreateDirectory(Path.Combine(_dir, "content")).FullName;
        File.WriteAllBytes(Path.Combine(content, "button.png"), new byte[] { 1, 2, 3 });
        var record = new Record { CreationDate = DateTime.Today };
        record.Commands.Add(new NavigateCommand { Url = "https://example.com/" });
        record.Commands.Add(new ImageCommand { Mode = ImageCommandKind.Click, Image = "button.png", ConfidenceLevel = 0.8f });
        record.ToJsonFile(Path.Combine(content, "Login.json"));
        var see = Path.Combine(_dir, "Login.see");
        // The archive holds Login.json and button.png at its root.
        ZipFile.CreateFromDirectory(content, see);

        var loaded = ViewModelExtensions.FromCompressedFile(see);

        // The name is Login, while the stored JSON is a new file in the save folder whose name
        // starts with Login_.
        Assert.Equal("Login", loaded.Name);
        Assert.Equal(conf.GetSaveDirectory(true), Path.GetDirectoryName(loaded.Filepath));
        Assert.StartsWith("Login_", Path.GetFileName(loaded.Filepath));
        Assert.Equal("https://example.com/", ((NavigateCommand)loaded.Commands[0]).Url);
        Assert.Equal("button.png", ((ImageCommand)loaded.Commands[1]).Image);
        // The image is copied into a subfolder of the image folder named after the macro, while
        // the command keeps the bare file name.
        Assert.True(File.Exists(Path.Combine(conf.GetImageDirectory(true), "Login", "button.png")));
        Assert.Empty(Directory.GetDirectories(_dir, "Login_*")); // the extraction folder is removed
        // A blank path gives null instead of throwing.
        Assert.Null(ViewModelExtensions.FromCompressedFile(" "));
    }

    [Fact]
    public void FoldersComeFromRelativeAndRootedSettings()
    {
        var conf = NewConfiguration();
        // Rooted settings are returned as they are.
        Assert.Equal(Path.Combine(_dir, "Macros"), conf.GetSaveDirectory());
        Assert.Equal(Path.Combine(_dir, "Downloads"), conf.GetDownloadDirectory());
        // Globals.FolderDownload holds the same download folder as the service returns.
        Assert.Equal(Path.Combine(_dir, "Downloads"), Globals.FolderDownload);

        // The image folder gets a subfolder of this run, the same for every instance.
        var images = conf.GetImageDirectory();
        // The run's subfolder sits directly under the configured Images folder, joined with a
        // backslash.
        Assert.StartsWith(Path.Combine(_dir, "Images") + "\\", images);
        Assert.Equal(images, new ApplicationConfigurationService().GetImageDirectory());
        // GetImageDirectory(true, true) gives the configured folder itself, without the run's
        // subfolder.
        Assert.Equal(Path.Combine(_dir, "Images"), conf.GetImageDirectory(true, true));
        conf.CheckAndCreateDirectories();
        Assert.True(Directory.Exists(images) && Directory.Exists(conf.GetSaveDirectory()));

        Set("SaveDirectory", "Macros");
        // A relative setting is resolved against GetUserDocDirectory; passing false returns the
        // raw setting.
        Assert.Equal(Path.Combine(conf.GetUserDocDirectory(), "Macros"), NewConfiguration().GetSaveDirectory());
        Assert.Equal("Macros", NewConfiguration().GetSaveDirectory(false));
    }

    [Fact]
    public void SettingsAreSavedAndReadBackWithTheirDefaults()
    {
        var conf = NewConfiguration();
        // With no saved settings the defaults hold: the show/hide shortcut, ten macro shortcut
        // slots, medium replay speed and image recording.
        Assert.Equal("Ctrl+Shift+X", conf.GetShowHideAppShortcut().Shortcut);
        Assert.Equal(10, conf.GetMacroShortcuts().Count);
        Assert.Equal(Cef.Replay.Engine.Wpf.WpfReplayEngineReplaySpeed.Medium, conf.GetReplaySpeed());
        Assert.Equal(RecordRecordingMode.Image, conf.GetDefaultRecordingMode());

        try
        {
            // Reload rereads the stored settings, so the 7000 that a fresh service reads must have
            // been persisted by SaveSetting.
            conf.SaveSetting("FindImageTimeout", "7000");
            // An unknown key neither throws on save nor is returned on read.
            conf.SaveSetting("NoSuchSetting", "x");
            Settings.Default.Reload();
            var again = new ApplicationConfigurationService();
            Assert.Equal(7000, again.GetFindImageTimeout());
            Assert.Null(again.GetSetting("NoSuchSetting"));
        }
        finally
        {
            // The saved settings are the test run's own; they go back to their defaults.
            Settings.Default.Reset();
        }
    }

    [Fact]
    public void StartupAddressCarriesEditionInstallAgeAndApiUse()
    {
        var conf = NewConfiguration();
        try
        {
            // Without the registry values the address ends in its default suffix, and after the
            // call the current user's api value reads 0.
            Assert.EndsWith("B000CXX", conf.GetStartupPageUrl());
            Assert.Equal("0", Registry.CurrentUser.OpenSubKey(@"Software\SeeShell").GetValue("api"));

            // The edition values go under the local machine key; the API value goes under the
            // current user.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\SeeShell")) { key.SetValue("en", "PY"); key.SetValue("fa", "A"); }
            var installed = DateTime.Today.AddDays(-30);
            // The version value carries the install date's year, month and day between filler
            // letters. With a date 30 days back, DaysSinceInstall becomes 30.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\ODBCVer")) key.SetValue("ver", $"abcd{installed:yyyy}ef{installed:MM}gh{installed:dd}");
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\SeeShell")) key.SetValue("api", "10");

            // The new suffix follows from the values just written; the edition and the install age
            // also land in Globals.
            Assert.EndsWith("B140P1A", conf.GetStartupPageUrl());
            Assert.Equal(Globals.Edition.Pro, Globals.gEdition);
            Assert.Equal(30, Globals.DaysSinceInstall);
        }
        finally
        {
            // The false argument keeps the cleanup from throwing when a key was never created.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\SeeShell", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\ODBCVer", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\SeeShell", false);
            // gEdition is static and would otherwise stay Pro for later tests.
            Globals.gEdition = Globals.Edition.Free;
        }
    }

    [Fact]
    public void RecordIsRenamedOnDiskAndItsNameValidated()
    {
        var path = Path.Combine(_dir, "first.json");
        new Record { Commands = { new NavigateCommand { Url = "https://example.com/" } } }.ToJsonFile(path);
        var rec = new RecordViewModel(path);

        // Setting the name renames the file on disk and updates RecordFilePath; the indexer then
        // reports no error.
        rec.RecordFileName = "second";
        Assert.Equal(Path.Combine(_dir, "second.json"), rec.RecordFilePath);
        Assert.True(File.Exists(rec.RecordFilePath) && !File.Exists(path));
        Assert.Null(rec["RecordFileName"]);

        rec.RecordFileName = "a/b";
        // A rejected name leaves the file and the path as they were and puts the message in the
        // indexer.
        Assert.Equal(Path.Combine(_dir, "second.json"), rec.RecordFilePath);
        Assert.Equal("Characters <>\"\\/:#|?*&@ are not allowed", rec["RecordFileName"]);
        rec.RecordFileName = "";
        Assert.Equal("Please enter a Name", rec["RecordFileName"]);

        File.WriteAllText(Path.Combine(_dir, "broken.json"), "{ \"Commands\": [ { \"Type\": ");
        // A truncated JSON file does not make the constructor throw; the view model keeps the
        // failure instead.
        var broken = new RecordViewModel(Path.Combine(_dir, "broken.json"));
        Assert.Null(broken.Record);
        Assert.False(broken.IsValid);
        // The error text gives the line where parsing failed.
        Assert.StartsWith("Invalid or missing character found at line 1", broken.ErrorText);
    }

    [Fact]
    public void ShortcutTextIsParsedAndEdited()
    {
        var keys = "Ctrl+Shift+X".GetApplicationShortcutCommands();
        Assert.True(keys.ControlKey && keys.ShiftKey && !keys.AltKey);
        // The last part is the key: X gives 88, the Keys value for X.
        Assert.Equal(88, keys.KeyCode);
        // A numeric last part is taken as the key code itself.
        Assert.Equal(48, "Ctrl+Shift+48".GetApplicationShortcutCommands().KeyCode);
        // A trailing plus with no key throws ArgumentException.
        Assert.Throws<ArgumentException>(() => "Ctrl+".GetApplicationShortcutCommands());
        // A new modifier goes in front, and one already present, compared without case, is not
        // added again.
        Assert.Equal("Alt+Ctrl+A", "Ctrl+A".AddApplicationShortcutMod("Alt"));
        Assert.Equal("Ctrl+A", "Ctrl+A".AddApplicationShortcutMod("ctrl"));
        // Removal also ignores case.
        Assert.Equal("Ctrl+A", "Ctrl+Shift+A".RemoveApplicationShortcutMod("shift"));
        Assert.Equal(Keys.None, "".GetShortcutKey());

        var selector = new HotkeySelectorViewModel { HotkeyMacro = new HotkeyMacro { Shortcut = "Ctrl+Shift+48", MacroName = "Login" } };
        // Code 48 shows as Keys.D0.
        Assert.Equal(Keys.D0, selector.SelectedKey);
        selector.SelectedKey = Keys.F5;
        // Choosing another key rewrites only the key part, keeping the modifiers and the macro
        // name.
        Assert.Equal("Ctrl+Shift+F5", selector.HotkeyMacro.Shortcut);
        Assert.Equal("Login", selector.HotkeyMacro.MacroName);
        selector.SelectedMacro = null;
        // Clearing the macro stores an empty name, not null.
        Assert.Equal("", selector.HotkeyMacro.MacroName);
    }

    [Fact]
    public void HotkeyServicePicksTheMacroOfTheReleasedKeys()
    {
        // A shortcut left empty, or with a key name in lowercase, matches no key and stops no other.
        Set("MacroShortcuts", new HotkeyMacroList { Macros = new List<HotkeyMacro> { new HotkeyMacro { Shortcut = "", MacroName = "Empty" }, new HotkeyMacro { Shortcut = "Ctrl+Shift+D1", MacroName = "Login" }, new HotkeyMacro { Shortcut = "Alt+F2", MacroName = "A" }, new HotkeyMacro { Shortcut = "Alt+F2", MacroName = "B" }, new HotkeyMacro { Shortcut = "Ctrl+f3", MacroName = "Lower" } } });
        // The configuration and the service are built after Set, so both see this list.
        NewConfiguration();
        var service = new HotkeyService();
        var fired = new List<string>();
        service.HotkeyExecuted += (s, m) => fired.Add(m.Shortcut + "=" + m.MacroName);
        // HookManager_KeyUp is private, so it is found by reflection and called with a null
        // sender.
        var keyUp = typeof(HotkeyService).GetMethod("HookManager_KeyUp", BindingFlags.NonPublic | BindingFlags.Instance);
        Action<bool, bool, bool, int> press = (ctrl, shift, alt, code) => keyUp.Invoke(service, new object[] { null, new HookManagerKeyEventArgs { ControlKey = ctrl, ShiftKey = shift, AltKey = alt, KeyCode = code } });

        press(true, true, false, 49);   // Ctrl+Shift+1
        press(true, true, false, 88);   // Ctrl+Shift+X, the show/hide shortcut
        press(false, true, false, 49);  // no such shortcut
        press(false, false, true, 113); // Alt+F2 is given twice: nothing
        // The show/hide shortcut is reported with an empty macro name.
        Assert.Equal(new[] { "Ctrl+Shift+D1=Login", "Ctrl+Shift+X=" }, fired);
    }

    [Fact]
    public void DownloadStepTakesItsFileNameFromTheUrlPath()
    {
        NewConfiguration();
        var record = new Record { Commands = { new DownloadCommand { Url = "https://example.com/files/report.pdf?id=3" }, new DownloadCommand { Url = "" }, new DownloadCommand() } };
        var viewModel = new MultiInstanceRecordViewModel();

        viewModel.InitializeFromRecord(record);

        // The last path segment of the URL is taken without its query; an empty or missing URL
        // gives an empty name.
        Assert.Equal(new[] { "report.pdf", "", "" }, viewModel.RecordedCommands.Select(c => ((DownloadCommandViewModel)c).File));
    }

    [Fact]
    public void ImageStepResetRefreshesItsClickMode()
    {
        var step = new ImageCommandViewModel(new ImageCommand { Mode = ImageCommandKind.Click });
        var raised = new List<string>();
        step.PropertyChanged += (s, a) => raised.Add(a.PropertyName);

        // The command is changed directly rather than through the view model, and the test checks
        // that Reset raises ClickHowMode afterwards.
        step.Command.ClickHowMode = ClickHowModes.Double_Click;
        step.Reset();

        Assert.Contains("ClickHowMode", raised);
    }
}
