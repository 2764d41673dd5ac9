/*
 * Records user actions in a CefSharp WPF browser as a list of replayable commands and tidies the
 * stream as it comes in. RecordCommand is the single entry point: it seeds an empty list with a
 * navigate and a window-size command, adds timing waits, then routes key and mouse events to
 * helpers. Typed characters are collected into one text command, and a mouse-down on a select
 * element is merged with its mouse-up or Return key into one selectbox command. Buffers and flags
 * are shared between these paths, so they expect calls on the UI thread.
 */
namespace Cef.Replay.Engine.Wpf
{
    using CefSharp;
    using CefSharp.Wpf;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using Cef.Replay.Model;

    public sealed class WpfRecordEngine : RecordEngine, IDisposable
    {
        /// <summary>
        /// Seeds the engine's Parameters with defaults; the typed properties below read and write
        /// these same keys, so a key renamed here must be renamed there too.
        /// </summary>
        public WpfRecordEngine() : base()
        {
            Parameters.Add("AutoAppendWaitCommands", true);
            Parameters.Add("NavigateWaitDelay", 1000);
            Parameters.Add("AggregateTypeCharCommands", true);
            Parameters.Add("AggregateMouseCommandToSelectCommand", true);
            Parameters.Add("DownloadDirectory", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            Parameters.Add("FindImageCommandTimeout", 3000);
        }

        ~WpfRecordEngine()
        {
            // Passes false, and Dispose(bool) does nothing in that case, so finalization leaves
            // state as is.
            this.Dispose(false);
        }

        public IWpfWebBrowser Browser { get; set; }

        protected IBrowserHost Host
        {
            get
            {
                // Yields null rather than throwing when no browser is attached.
                return this.Browser == null ? null : this.Browser.GetBrowser().GetHost();
            }
        }

        public bool AutoAppendWaitCommands
        {
            get
            {
                // The stored value is an object and goes through Convert, so a value stored as a
                // string such as "true" still reads correctly.
                return Convert.ToBoolean(this.Parameters["AutoAppendWaitCommands"]);
            }
            set
            {
                this.Parameters["AutoAppendWaitCommands"] = value;
            }
        }

        public bool AggregateTypeCharCommands
        {
            get
            {
                return Convert.ToBoolean(this.Parameters["AggregateTypeCharCommands"]);
            }
            set
            {
                this.Parameters["AggregateTypeCharCommands"] = value;
            }
        }

        public bool AggregateMouseCommandToSelectCommand
        {
            get
            {
                return Convert.ToBoolean(this.Parameters["AggregateMouseCommandToSelectCommand"]);
            }
            set
            {
                this.Parameters["AggregateMouseCommandToSelectCommand"] = value;
            }
        }

        public string DownloadDirectory
        {
            get
            {
                return Convert.ToString(this.Parameters["DownloadDirectory"]);
            }
            set
            {
                this.Parameters["DownloadDirectory"] = value;
            }
        }

        /// <summary>
        /// Packs the recorded commands into a record whose file path is built from the current date
        /// and time. Cast throws if any stored command is not a RecordCommand.
        /// </summary>
        public override IRecord CreateRecord()
        {
            return new Record()
            {
                Filepath = string.Format("Command_{0:yyyyMMdd}_{0:HHmmss}", DateTime.Now),
                CreationDate = DateTime.Now,
                Commands = this.Commands.Cast<RecordCommand>().ToList()
            };
        }

        /// <summary>
        /// Blocks the calling thread until the page script returns the tag name of the focused
        /// element, falling back to body when nothing is focused. It returns true only when that
        /// name, lowercased, is select.
        /// </summary>
        private bool IsActiveElementSelectElement()
        {
            if (this.Browser != null)
            {
                var task = this.Browser.EvaluateScriptAsync("(function() { return document.activeElement? document.activeElement.tagName : 'body'; })();");
                task.Wait();
                if (!task.IsFaulted)
                {
                    string tagName = task.Result.Success ? task.Result.Result.ToString() : task.Result.Message;
                    return tagName.ToLowerInvariant() == "select";
                }
            }

            return false;
        }

        /// <summary>
        /// Blocks the same way as IsActiveElementSelectElement, so it is called from a worker task
        /// when the UI thread must stay free.
        /// </summary>
        private string GetActiveElementValue()
        {
            if (this.Browser == null)
                return string.Empty;

            // Returns an empty string when the focused element has no value, and also when the
            // script fails, so no error message is recorded as a value.
            var task = this.Browser.EvaluateScriptAsync("(function() { return (document.activeElement && document.activeElement.value) ? document.activeElement.value : ''; })();");
            task.Wait();
            return (task.IsFaulted || !task.Result.Success) ? string.Empty : task.Result.Result.ToString();
        }

        /// <summary>
        /// Every command that should reset the wait clock goes through here; the stamp is what
        /// RecordCommand subtracts from the current time to size the next automatic wait.
        /// </summary>
        private void RecordCommandInternal(IRecordCommand command)
        {
            base.RecordCommand(command);
            this._lastCommandInsertedDate = DateTime.Now;
        }

        /// <summary>
        /// Stays at its default value until the first internal record, which RecordCommand always
        /// makes before it reads the value.
        /// </summary>
        DateTime _lastCommandInsertedDate;

        /// <summary>
        /// Holds characters typed in a run; it only reaches the command list when
        /// CheckAndAppendBufferedText flushes it.
        /// </summary>
        TypeTextCommand _charCommandBuffer;
        SelectboxCommand _selectboxBuffer;
        /// <summary>
        /// The command that finished the last selectbox; ProcessMouseCommand uses it once to drop a
        /// following mouse event that repeats the same spot.
        /// </summary>
        RecordCommand _selectboxProcessingLastCommand;
        bool _selectboxProcessing = false;

        /// <summary>
        /// Flushes the typed-text buffer, adding a fixed 500 ms wait after it when waits are
        /// automatic. It uses base.RecordCommand directly, so the wait clock is not reset. The
        /// buffer is cleared even when it held no text.
        /// </summary>
        private void CheckAndAppendBufferedText()
        {
            if (_charCommandBuffer != null && !string.IsNullOrEmpty(_charCommandBuffer.Text))
            {
                base.RecordCommand(_charCommandBuffer);
                if (this.AutoAppendWaitCommands)
                    base.RecordCommand(new WaitCommand() { Delay = 500 });
            }

            _charCommandBuffer = null;
        }

        private void ProcessTypeCharCommand(TypeCharCommand charCommand)
        {
            // While a selectbox is open, only Return completes it; every other key is dropped and
            // not recorded.
            if (_selectboxProcessing)
            {
                if (charCommand.KeyCode == (int)System.Windows.Forms.Keys.Return && _selectboxBuffer != null)
                {
                    // The buffer is taken on the UI thread, so a second Return or a mouse-up
                    // arriving before the value is read finds none and cannot complete it again.
                    var selectboxBuffer = _selectboxBuffer;
                    this._selectboxBuffer = null;

                    // The value is read on a worker task because GetActiveElementValue blocks, and
                    // the result is then recorded back on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        selectboxBuffer.Value = this.GetActiveElementValue();

                        // 무조건 RecordCommand는 UI쓰레드임
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this._selectboxProcessingLastCommand = charCommand;
                            this.RecordCommandInternal(selectboxBuffer);

                            this._selectboxProcessing = false;
                        });
                    });
                }
            }
            else
            {
                if (charCommand.ControlKeyPressed)
                {
                    if (charCommand.KeyCode == (int)System.Windows.Forms.Keys.C)
                    {
                        // The clipboard is read when the key event is handled, so the command
                        // stores whatever text is on the clipboard at that moment.
                        string text = System.Windows.Clipboard.GetText();
                        RecordCommandInternal(new CopyTextCommand() { Text = text });
                    }
                    else if (charCommand.KeyCode == (int)System.Windows.Forms.Keys.V)
                    {
                        string text = System.Windows.Clipboard.GetText();
                        RecordCommandInternal(new PasteTextCommand() { Text = text });
                    }
                    else
                    {
                        RecordCommandInternal(charCommand);
                    }
                }
                else if (charCommand.AltKeyPressed || charCommand.ShiftKeyPressed)
                {
                    RecordCommandInternal(charCommand);
                }
                else if (this.AggregateTypeCharCommands)
                {
                    if (_charCommandBuffer == null)
                    {
                        _charCommandBuffer = new TypeTextCommand();
                    }

                    // For example, typing a, b, then Enter gives a TypeText of "ab", a 500 ms wait
                    // if waits are automatic, and then the Enter key command.
                    if (charCommand.KeyCode.IsChar())
                    {
                        _charCommandBuffer.Text += charCommand.KeyCode.ToChar(charCommand.ShiftKeyPressed);
                    }
                    else
                    {
                        CheckAndAppendBufferedText();
                        RecordCommandInternal(charCommand);
                    }
                }
                else
                {
                    RecordCommandInternal(charCommand);
                }
            }
        }

        private void ProcessMouseCommand(MouseCommand mouseCommand)
        {
            if (this.AggregateMouseCommandToSelectCommand)
            {
                //'mousedown' 이벤트로 'select' 박스인지 검사하고, 'select' 박스라면 'mousedown','mousemove','mouseup'을 'selectbox' 하나의 명령으로 합침
                if (mouseCommand.Mode == MouseCommandKind.Down)
                {
                    // A second mouse-down while a selectbox is already open falls to the else
                    // branch and is recorded as a plain mouse command.
                    if (this.IsActiveElementSelectElement() && !_selectboxProcessing)
                    {
                        _selectboxProcessing = true;
                        _selectboxBuffer = new SelectboxCommand()
                        {
                            Button = mouseCommand.Button,
                            X = mouseCommand.X,
                            Y = mouseCommand.Y,
                            Value = this.GetActiveElementValue()
                        };
                    }
                    else
                    {
                        RecordCommandInternal(mouseCommand);
                    }
                }
                else
                {
                    // 진행중인 'selectbox'를 완료하기 위해서 좌표가 변경된 이동명령 'mousemove'가 발생하길 대기함
                    if (_selectboxProcessing)
                    {
                        // Both X and Y must differ from the mouse-down position: a down at (100,
                        // 200) with an up at (100, 250) leaves the selectbox open.
                        if (_selectboxBuffer != null
                            && mouseCommand.Mode == MouseCommandKind.Up
                            && mouseCommand.X != _selectboxBuffer.X && mouseCommand.Y != _selectboxBuffer.Y)
                        {
                            _selectboxProcessingLastCommand = mouseCommand;
                            _selectboxBuffer.Value = this.GetActiveElementValue();
                            RecordCommandInternal(_selectboxBuffer);

                            this._selectboxProcessing = false;
                            this._selectboxBuffer = null;
                        }
                    }
                    // 'select' 박스가 지나치게 많이 기록되지 않도록 연속으로 같은 좌표의 기록은 제외함
                    else
                    {
                        // The check runs once after a selectbox completes. The next mouse command
                        // is kept only if both coordinates changed, and the marker is then cleared
                        // either way.
                        if (this._selectboxProcessingLastCommand != null
                            && this._selectboxProcessingLastCommand is MouseCommand)
                        {
                            if ((this._selectboxProcessingLastCommand as MouseCommand).X != mouseCommand.X
                                && (this._selectboxProcessingLastCommand as MouseCommand).Y != mouseCommand.Y)
                            {
                                RecordCommandInternal(mouseCommand);
                            }

                            this._selectboxProcessingLastCommand = null;
                        }
                        else
                        {
                            RecordCommandInternal(mouseCommand);
                        }
                    }
                }
            }
            else
            {
                RecordCommandInternal(mouseCommand);
            }
        }

        public override void RecordCommand(IRecordCommand command)
        {
            // Waits passed in from outside are ignored, since this engine inserts its own.
            if (command is WaitCommand)
            {
                return;
            }

            // When the list is empty it always starts with a navigate to the current address (or
            // the given navigate) followed by the window size. The window-size command is then the
            // last command, so the first wait measures time since that navigate.
            if (this[0] == null) {
                if (!(command is NavigateCommand)) {
                    // Recorded internally so the first elapsed-time wait counts from here.
                    this.RecordCommandInternal(new NavigateCommand() { Url = Browser == null ? string.Empty : Browser.Address });
                }
                else {
                    this.RecordCommandInternal(command);
                }

                base.RecordCommand(this.Browser.CreateWindowSizeCommand());
            }

            // The index assumes the list is non-empty, which the seeding step above makes sure of.
            IRecordCommand lastCommand = this[this.CommandCount - 1];

            // Only one wait is added between real commands: while characters are buffered nothing
            // else is recorded, so the last command stays the wait and later keystrokes add none.
            if (this.AutoAppendWaitCommands && (lastCommand as WaitCommand) == null)
            {
                if (lastCommand is NavigateCommand)
                {
                    base.RecordCommand(new WaitCommand() { Delay = Convert.ToInt32(Parameters["NavigateWaitDelay"]) });
                }
                else
                {
                    // For example, if the last internal record was 750 ms ago, a 750 ms wait is
                    // added.
                    int delay = (int)(DateTime.Now - _lastCommandInsertedDate).TotalMilliseconds;
                    base.RecordCommand(new WaitCommand() { Delay = delay });
                }
            }

            if (command is TypeCharCommand)
            {
                ProcessTypeCharCommand(command as TypeCharCommand);
            }
            else if (command is MouseCommand)
            {
                CheckAndAppendBufferedText();
                ProcessMouseCommand(command as MouseCommand);
            }
            else if ((command is NavigateCommand) == false)
            {
                CheckAndAppendBufferedText();
                RecordCommandInternal(command);
            }
        }

        /// <summary>
        /// Also removes the wait just before the command, keeping the pairs that RecordCommand
        /// adds. For [Navigate, Wait, Click], removing Click leaves [Navigate]. A command at index
        /// 0 has no wait before it, so only the command is removed.
        /// </summary>
        public override void RemoveCommand(IRecordCommand command)
        {
            int index = this._commands.IndexOf(command);
            if (index != -1)
            {
                if (index > 0 && this._commands[index - 1] is WaitCommand)
                {
                    this._commands.RemoveAt(index - 1);
                }

                base.RemoveCommand(command);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the reference to the browser; it does not dispose the browser control.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Browser = null;
            }
        }

        #endregion
    }
}
