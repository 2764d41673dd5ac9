/*
 * Drives an external recorder program over named pipes, one context per program instance. Open
 * either starts the program with a new GUID pipe name or attaches to the instance named on the
 * last line of a temp file, then gives that context a background PipeThread. Each command selects
 * a context by guid (otherwise it keeps the current one), runs ContextCheck, enqueues a
 * RecorderPipeRequest and blocks in WaitProcessing until the pipe thread has emptied the queue.
 * Replies are found in the context's Responses by request equality and read as
 * "command|parameter|code|message". The caller learns the outcome from the return value, ErrorCode
 * and GetLastError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cef.MyRecorder.Pipe.Client
{
    public class RecorderPipeClient : IDisposable
    {
        /// <summary>
        /// The current context. Commands act on it when no known guid is passed. It is set by Open,
        /// by any call with a known guid, and by Close, which moves it to another open context or
        /// to null.
        /// </summary>
        private RecorderPipeContext _lastCreatedContext;
        /// <summary>
        /// Keyed by pipe name, which is also the guid that the public methods accept, so an unknown
        /// guid falls back to the current context.
        /// </summary>
        private ConcurrentDictionary<string, RecorderPipeContext> _openedContexts;
        /// <summary>
        /// Only failure paths and Play write this, so after a successful call it can still hold an
        /// earlier error, except after Play, which sets it to "OK".
        /// </summary>
        private string _lastError;

        #region Properties

        public string AppPath { get; private set; }
        /// <summary>
        /// Holds a RecorderPipeClientError value, or a negative code taken from a server reply by
        /// Play, SearchImage, GetExtractImageData or ExtractImage.
        /// </summary>
        public int ErrorCode { get; private set; }
        public IEnumerable<string> OpenedInstanceIds
        {
            get
            {
                return _openedContexts.Keys;
            }
        }
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Only stores the executable path; no process or pipe exists until Open.
        /// </summary>
        public RecorderPipeClient(string recorderApplicationPath)
        {
            _openedContexts = new ConcurrentDictionary<string, RecorderPipeContext>();
            AppPath = recorderApplicationPath;
        }

        /// <summary>
        /// Dispose(false) only sets IsDisposed, so the finalizer stops no server and closes no
        /// pipe.
        /// </summary>
        ~RecorderPipeClient()
        {
            // https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.80).aspx
            Dispose(false);
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Reads the last line of a file in the temp folder as "processId,pipeName". For example,
        /// the line "4120,abc" gives (4120, "abc"). The result is null when the file is missing or
        /// its last line is blank. A non-numeric id throws from int.Parse, and a line without a
        /// comma throws when parts[1] is read.
        /// </summary>
        private static Tuple<int, string> FindActiveInstanceInformation()
        {
            Tuple<int, string> result = null;

            // Path.GetTempPath returns a path ending in a separator, so plain concatenation gives
            // a valid file path.
            var file = Path.GetTempPath() + "pipenamesb";
            if (File.Exists(file))
            {
                var pipeNameInfo = File.ReadAllLines(file).LastOrDefault();
                if (!string.IsNullOrWhiteSpace(pipeNameInfo))
                {
                    var parts = pipeNameInfo.Split(',');
                    result = new Tuple<int, string>(int.Parse(parts[0]), parts[1]);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets ErrorCode to Success and then tests the current context (_lastCreatedContext), not
        /// the argument. It leaves NoApplicationFound when there is no context or no process, and
        /// ApplicationClosed when the process has exited. Callers abort on any non-zero code.
        /// </summary>
        private void ContextCheck(RecorderPipeContext context)
        {
            ErrorCode = (int)RecorderPipeClientError.Success;

            // add support for implicit default context
            if (_lastCreatedContext == null || _lastCreatedContext.ServerProcess == null)
            {
                ErrorCode = (int)RecorderPipeClientError.NoApplicationFound;
                _lastError = "No application found or created";
                return;
            }

            // have we asked to verify if the process died by others reasons
            if (_lastCreatedContext.ServerProcess != null && _lastCreatedContext.ServerProcess.HasExited)
            {
                ErrorCode = (int)RecorderPipeClientError.ApplicationClosed;
                _lastError = "Application closed";
                return;
            }
        }

        /// <summary>
        /// Starts the server only when no process is attached, passing "-p &lt;pipe&gt;
        /// &lt;cmdline&gt;", then connects the pipe with a 10 000 ms timeout. Does nothing if the
        /// pipe name is empty or AppPath is not an existing file. Failures are caught and the
        /// context is cleaned up in full (a server started here is killed), so it reads as not
        /// opened.
        /// </summary>
        private static void SetupContext(RecorderPipeContext context)
        {
            // When either test fails, nothing is set up. For a new instance ServerProcess stays
            // null, so the ContextCheck that Open runs next reports NoApplicationFound.
            if (!string.IsNullOrEmpty(context.PipeName) && File.Exists(context.AppPath))
            {
                try
                {
                    // When attaching, ServerProcess is null if no running process matched the
                    // recorded id, and then a new server is started on the recorded pipe name,
                    // owned by this client.
                    if (!context.IsOpened)
                    {
                        context.ServerProcess = new Process();
                        // Marks the server as owned, so CleanupContext may kill it and Close sends
                        // it a "Close" command.
                        context.WasServerProcessRunning = false;

                        context.ServerProcess.StartInfo.FileName = context.AppPath;
                        // For pipe "abc" and command line "-x", the arguments become "-p abc -x".
                        // An empty command line leaves a trailing space.
                        context.ServerProcess.StartInfo.Arguments = "-p " + context.PipeName;
                        context.ServerProcess.StartInfo.Arguments += " " + context.CmdLine;
                        context.ServerProcess.StartInfo.UseShellExecute = false;
                        context.ServerProcess.Start();
                    }

                    // The single-argument constructor targets a pipe of that name on the local
                    // machine.
                    context.PipeStream = new NamedPipeClientStream(context.PipeName);

                    // If no server accepts within 10 seconds, this throws and the catch below does
                    // a full cleanup.
                    context.PipeStream.Connect(1000 * 10);
                }
                catch (Exception)
                {
                    // The full cleanup nulls ServerProcess, so ContextCheck then reports
                    // NoApplicationFound rather than a timeout.
                    CleanupContext(context, true);
                }
            }
        }

        /// <summary>
        /// Closes the pipe and kills and waits for a server this client started. Any exception is
        /// swallowed. With full set, both references are nulled, which makes IsOpened false and
        /// ends the PipeThread loop. Without it, the references stay on the context.
        /// </summary>
        private static void CleanupContext(RecorderPipeContext context, bool full = false)
        {
            try
            {
                if (context.PipeStream != null)
                {
                    context.PipeStream.Close();
                    context.PipeStream.Dispose();
                }
                // An attached server (WasServerProcessRunning) is never killed here.
                if (!context.WasServerProcessRunning && context.ServerProcess != null && !context.ServerProcess.HasExited)
                {
                    context.ServerProcess.Kill();
                    context.ServerProcess.WaitForExit();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if (full)
                {
                    context.PipeStream = null;
                    context.ServerProcess = null;
                }
            }
        }
        
        /// <summary>
        /// One thread per context, run from Open. It polls every 10 ms and handles only the head of
        /// Requests: it writes one "command|parameter" line and blocks for one reply line, so
        /// requests run strictly one at a time. It ends when a full cleanup nulls the pipe or
        /// process, or when the server exits, and then does a non-full cleanup.
        /// </summary>
        private static void PipeThread(object state)
        {
            RecorderPipeContext context = state as RecorderPipeContext;
            // After a failed setup the thread exits at once, and anything enqueued later is never
            // removed, so WaitProcessing times out.
            if (context == null || context.PipeStream == null || context.ServerProcess == null)
            {
                return;
            }

            try
            {
                using (StreamWriter streamWriter = new StreamWriter(context.PipeStream))
                {
                    // Each line must reach the server before ReadLine blocks. Without flushing,
                    // both sides would wait on each other.
                    streamWriter.AutoFlush = true;

                    using (StreamReader streamReader = new StreamReader(context.PipeStream))
                    {
                        while (context.PipeStream != null && context.ServerProcess != null && !context.ServerProcess.HasExited)
                        {
                            Thread.Sleep(10);
                        
                            // The request is peeked, not dequeued, so it stays queued while being
                            // sent. This keeps WaitProcessing blocked until the reply has been
                            // stored.
                            if (context.Requests.Any())
                            {
                                RecorderPipeRequest found;
                                context.Requests.TryPeek(out found);

                                string command = found.Command;
                                string parameter = found.Parameter;

                                if (!string.IsNullOrWhiteSpace(command))
                                {
                                    // Echo with "hi" is sent as "Echo|hi". A null Parameter, as
                                    // for Open, gives "Open|".
                                    string dataToSendStr = command + "|" + parameter;
                                    var dataReceivedStr = string.Empty;
                                    try
                                    {
                                        streamWriter.WriteLine(dataToSendStr);
                                        // Blocks until the server writes a full line; null at end
                                        // of stream is stored as the reply.
                                        dataReceivedStr = streamReader.ReadLine();

                                        if (!string.IsNullOrEmpty(dataReceivedStr))
                                        {
                                            var responseArray = dataReceivedStr.Split('|');

                                            var commandReceived = responseArray[0];
                                            var paramReceived = responseArray[1];

                                            var match = command == commandReceived;
                                        }
                                    }
                                    catch (IOException)
                                    {
                                        // A broken pipe is turned into a reply in the normal
                                        // format with code -221, so callers that parse replies see
                                        // a negative code and a message. For example:
                                        // "Play|p|-221|App closed by user".
                                        dataReceivedStr = command + "|" + parameter + "|" + (int)RecorderPipeClientError.ApplicationClosedByUser + "|App closed by user";
                                    }
                                    finally
                                    {
                                        // A reply is always recorded and then dequeued, even an
                                        // empty one, so waiting callers are released and find it.
                                        // With a single consumer, this removes the request that
                                        // was peeked. It replaces the reply of an earlier equal
                                        // request.
                                        context.Responses[found] = dataReceivedStr;
                                        context.Requests.TryDequeue(out found);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Non-full, so the references stay on the context. Close later does the full
                // cleanup.
                CleanupContext(context);
            }
        }

        /// <summary>
        /// Returns true on timeout. A pool task polls every 100 ms while any request, not only the
        /// caller's, remains queued. Cancelling after the wait ends that loop. For example, with
        /// timeout 60000 and a queue that never drains, Wait returns false after 60 s and the
        /// method returns true.
        /// </summary>
        private static bool WaitProcessing(RecorderPipeContext context, int timeout)
        {
            using (var cancelationTokenSource = new CancellationTokenSource())
            {
                Task<bool> task = Task.Factory.StartNew(() =>
                {
                    RecorderPipeRequest found;
                    while (context.Requests.TryPeek(out found) && !cancelationTokenSource.IsCancellationRequested)
                    {
                        Task.Delay(100).Wait();
                    }                

                    return true;
                }, cancelationTokenSource.Token);

                var completed = task.Wait(timeout);

                cancelationTokenSource.Cancel();

                return !completed;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This method must be the first call to start new instance or to use an existing instance of EvneNo.Browser application
        /// </summary>
        /// <param name="newInstance">True to start a new instance, False to use an existing one</param>
        /// <param name="timeout"></param>
        /// <returns>True if EvneNo.Browser was successfully started or actived</returns>
        public bool Open(bool newInstance = true, int timeout = 60000, string cmdline = "")
        {
            // Set only when a context was newly created, so a reused context gets no second setup
            // or pipe thread.
            var mustStart = false;
            if (!newInstance)
            {
                var info = FindActiveInstanceInformation();
                // With no usable temp-file entry, the current context is left as it was and
                // ContextCheck decides the result.
                if (info != null && !string.IsNullOrWhiteSpace(info.Item2))
                {
                    // reuse context
                    if (_openedContexts.ContainsKey(info.Item2))
                    {
                        // A known pipe name reuses its context and thread; only the "Open" request
                        // below is sent.
                        _lastCreatedContext = _openedContexts[info.Item2];
                    }
                    else
                    {
                        // Finds a running process with the same executable name and the recorded
                        // id. If none matches, ServerProcess is null and SetupContext starts a new
                        // server on the recorded pipe.
                        Process[] processesByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(this.AppPath));

                        _lastCreatedContext = new RecorderPipeContext
                        {
                            AppPath = AppPath,
                            PipeName = info.Item2,
                            ServerProcess = processesByName.FirstOrDefault(r => r.Id == info.Item1),
                            WasServerProcessRunning = true
                        };

                        _openedContexts.TryAdd(_lastCreatedContext.PipeName, _lastCreatedContext);

                        mustStart = true;
                    }
                }
            }
            else
            {
                // A fresh GUID pipe name; WasServerProcessRunning keeps its default false, so the
                // server is owned.
                _lastCreatedContext = new RecorderPipeContext { AppPath = AppPath, PipeName = Guid.NewGuid().ToString() };
                _openedContexts.TryAdd(_lastCreatedContext.PipeName, _lastCreatedContext);

                mustStart = true;
            }

            if (mustStart)
            {
                _lastCreatedContext.CmdLine = cmdline;
                SetupContext(_lastCreatedContext);

                // A background thread, so it does not keep the host process alive. It is started
                // even after a failed setup, when it returns at once.
                new Thread(PipeThread) { IsBackground = true }.Start(_lastCreatedContext);
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success || _lastCreatedContext == null)
            {
                return false;
            }

            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "Open" });

            // The reply is not inspected. Success means only that the queue drained within the
            // timeout.
            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed; 
                _lastError = "Fail to start";
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }
        
        public bool Close(string guid = null, int timeout = 60000)
        {
            // A missing or unknown guid closes the current context instead.
            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return false;
            }

            // reused from other client must be close by other client
            if (!_lastCreatedContext.WasServerProcessRunning)
            {
                // Owned servers are asked to close before cleanup kills any that are still
                // running. A timeout sets Failed, but cleanup and removal still happen.
                _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "Close" });

                var timedOut = WaitProcessing(_lastCreatedContext, timeout);
                if (timedOut)
                {
                    ErrorCode = (int)RecorderPipeClientError.Failed;
                    _lastError = "Failed to close";
                }
            }

            // The pipe is released in every case; the server is killed only if this client started
            // it. The full cleanup also ends the pipe thread of a server left running.
            CleanupContext(_lastCreatedContext, true);

            RecorderPipeContext found;
            _openedContexts.TryRemove(_lastCreatedContext.PipeName, out found);

            // The new current context is the last one with an open pipe in the dictionary's
            // enumeration order, which follows no defined order.
            if (_openedContexts.Any(oc => oc.Value.PipeStream != null))
            {
                _lastCreatedContext = _openedContexts.LastOrDefault(oc => oc.Value.PipeStream != null).Value;
            }
            else
            {
                _lastCreatedContext = null;
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }

        public bool SetVariable(string key, string value, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return false;
            }

            // Key and value are joined by character 0x01. For example, key "a" and value "b" send
            // "SetVariable|a\x01b".
            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "SetVariable", Parameter = key + '\x01' + value });

            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed;
                _lastError = "SetVariable Timed out";
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }

        public int GetAPIVersion()
        {
            // A constant built from literals. No context or pipe is used.
            return 22300 * 10 + 2;
        }

        public bool Play(string script, int commandIndex = 0, bool continueReplayFromIndex = false, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return false;
            }

            // Eight hex characters from a new GUID, appended straight to the script, make each
            // Play request unequal to any earlier one. Its reply therefore gets its own Responses
            // entry. For example, script "s", id "1a2b3c4d", index 0 and false give
            // "s1a2b3c4d\x010\x01False".
            var internalId = Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 8);
            var request = new RecorderPipeRequest
            {
                Command = "Play",
                Parameter = script + internalId + '\x01' + commandIndex + '\x01' + continueReplayFromIndex.ToString()
            };

            _lastCreatedContext.Requests.Enqueue(request);

            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed;
                _lastError = "Play Timed out";
            }
            else
            {
                string responseStr;

                // Found by value equality with the enqueued request. Field 2 is the code and field
                // 3 the message; for example, "Play|…|-5|bad" sets ErrorCode -5 and _lastError
                // "bad". An empty reply leaves the Success set by ContextCheck.
                _lastCreatedContext.Responses.TryGetValue(request, out responseStr);
                if (!string.IsNullOrWhiteSpace(responseStr))
                {
                    var responseArray = responseStr.Split('|');
                    var responseCode = int.Parse(responseArray[2]);
                    if (responseCode < 0)
                    {
                        ErrorCode = responseCode;
                        _lastError = responseArray[3];
                    }
                    else
                    {
                        ErrorCode = (int)RecorderPipeClientError.Success;
                        _lastError = "OK";
                    }
                }
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }

        public bool Echo(string text, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return false;
            }

            // The reply is ignored; success only means the queue drained in time.
            _lastCreatedContext.Requests.Enqueue(new RecorderPipeRequest { Command = "Echo", Parameter = text });

            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed;
                _lastError = "Echo Timed out";
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }

        public bool SearchImage(string imageFilePath, float confidenceLevel, out int count, string guid = null, int timeout = 60000)
        {
            // Stays 0 on every failure path and on an empty reply.
            count = 0;

            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return false;
            }

            // The float is formatted with the current culture, so 0.8 may be sent as "0,8". There
            // is no unique id, so equal searches share one Responses entry and the newer reply
            // replaces the older one.
            var request = new RecorderPipeRequest { Command = "searchImage", Parameter = imageFilePath + '\x01' + confidenceLevel };

            _lastCreatedContext.Requests.Enqueue(request);

            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed;
                _lastError = "searchImage Timed out";
            }
            else
            {
                string responseStr;

                _lastCreatedContext.Responses.TryGetValue(request, out responseStr);
                if (!string.IsNullOrWhiteSpace(responseStr))
                {
                    var responseArray = responseStr.Split('|');
                    var responseCode = int.Parse(responseArray[2]);
                    if (responseCode < 0)
                    {
                        ErrorCode = responseCode;
                        _lastError = responseArray[3];
                    }
                    else
                    {
                        // A non-negative code is the match count, for example 3 in
                        // "searchImage|…|3".
                        count = responseCode;
                    }
                }
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }

        public string GetExtractImageData(int index = 0, string guid = null, int timeout = 60000)
        {
            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return null;
            }

            // The random id is the only parameter, so each call gets its own Responses entry.
            var internalId = Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 8);

            var request = new RecorderPipeRequest { Command = "getExtractImageData", Parameter = internalId };

            _lastCreatedContext.Requests.Enqueue(request);

            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed;
                _lastError = "getExtractImageData Timed out";
            }
            else
            {
                string responseStr;

                _lastCreatedContext.Responses.TryGetValue(request, out responseStr);
                if (!string.IsNullOrWhiteSpace(responseStr))
                {
                    var responseArray = responseStr.Split('|');
                    var responseCode = int.Parse(responseArray[2]);
                    if (responseCode < 0)
                    {
                        ErrorCode = responseCode;
                        _lastError = responseArray[3];
                    }
                    else
                    {
                        // Replies are read as one line, so "{LF}" stands for each newline and is
                        // turned back here.
                        return responseArray[3].Replace("{LF}", "\n");
                    }
                }
            }

            // Null covers timeout, an error code and an empty reply. In the last case ErrorCode is
            // still Success.
            return null;
        }

        public bool ExtractImage(string imageFilePath, float confidenceLevel, int position, string type, string language, out string result, string guid = null, int timeout = 60000)
        {
            result = null;

            if (!string.IsNullOrWhiteSpace(guid) && _openedContexts.ContainsKey(guid))
            {
                _lastCreatedContext = _openedContexts[guid];
            }

            this.ContextCheck(_lastCreatedContext);

            // Abort if problems
            if (ErrorCode != (int)RecorderPipeClientError.Success)
            {
                return false;
            }

            var request = new RecorderPipeRequest
            {
                Command = "extractImage",
                Parameter = imageFilePath + '\x01' + confidenceLevel + '\x01' + position + '\x01' + type + '\x01' + language,
            };

            _lastCreatedContext.Requests.Enqueue(request);

            var timedOut = WaitProcessing(_lastCreatedContext, timeout);
            if (timedOut)
            {
                ErrorCode = (int)RecorderPipeClientError.Failed;
                _lastError = "extractImage Timed out";
            }
            else
            {
                // The indexer is reached only after the queue drained, and PipeThread stores each
                // reply before dequeuing it, so the entry exists.
                var responseStr = _lastCreatedContext.Responses[request];
                if (!string.IsNullOrWhiteSpace(responseStr))
                {
                    var responseArray = responseStr.Split('|');
                    var responseCode = int.Parse(responseArray[2]);
                    if (responseCode < 0)
                    {
                        ErrorCode = responseCode;
                        _lastError = responseArray[3];
                    }
                    else
                    {
                        result = responseArray[3].Replace("{LF}", "\n");
                    }
                }
            }

            return ErrorCode == (int)RecorderPipeClientError.Success;
        }

        public string GetLastError()
        {
            // May still hold an earlier failure after a successful call; see _lastError.
            return _lastError;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Set by both Dispose paths; no public method checks it.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Releases resources (Files, system pipes, COM objects)
        /// </summary>
        public void Dispose()
        {
            // https://msdn.microsoft.com/pt-br/library/b1yfkh5e(v=vs.80).aspx
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases contexts; the finalizer path just sets the flag.
            if (disposing && !IsDisposed)
            {
                if (_openedContexts.Any())
                {
                    // force close all openeds context
                    foreach(var context in _openedContexts)
                    {
                        // Attached servers go through Close, which sends no command and does a
                        // full cleanup. If their process has already exited, Close returns early
                        // and Clear below just drops the context. Owned servers are killed by
                        // cleanup without a "Close" command.
                        if (context.Value.WasServerProcessRunning)
                        {
                            Close(context.Value.PipeName);
                        }
                        else
                        {
                            CleanupContext(context.Value, true);
                        }
                    }

                    _openedContexts.Clear();
                }
            }

            IsDisposed = true;
        }

        #endregion
    }
}
