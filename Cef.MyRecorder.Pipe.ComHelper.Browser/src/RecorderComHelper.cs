/*
 * Exposes the recorder's named-pipe client to COM scripting clients through a single reusable pipe
 * connection. The recorder executable path is either set explicitly or read lazily from the
 * registry. open must run first because it creates the pipe client, and every other call reuses
 * that client. Calls take timeouts in seconds and pass them on in milliseconds. Most calls return
 * 1 on success, the client's ErrorCode on failure, and -1 when no path or client is available yet.
 */
using System.Runtime.InteropServices;
using System.Text;
using Cef.MyRecorder.Pipe.Client;
using Microsoft.Win32;

namespace Cef.MyRecorder.Pipe.ComHelper
{
    /// <summary>
    /// Helper allowing to use Cef.MyRecorder named pipe API from COM client written in VBScript, Powershell, VB6, etc.
    /// </summary>
    [ProgId("seeshell.browser")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BBB6EE8E-7B50-4106-82B2-01A2A4C74346")]
    [ComVisible(true)]
    public class RecorderComHelper
    {
        /// <summary>
        /// Stays null until it is set explicitly or read from the registry. While it is null or
        /// whitespace, every read of RecorderApplicationPath queries the registry again.
        /// </summary>
        private string _appPath = null;

        RecorderPipeClient _pipeClient = null;

        public string RecorderApplicationPath
        {
            get
            {
                // Each registry lookup uses HKLM\Software\seeshell and its value "appPathBrowser".
                // If that value is absent, the cast yields null and the path stays unresolved.
                if (string.IsNullOrWhiteSpace(_appPath))
                {
                    var key = Registry.LocalMachine.OpenSubKey(@"Software\seeshell");
                    // Falls back to the 32-bit registry view's key when the native key does not
                    // exist.
                    if (key == null)
                        key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\seeshell");

                    // The using block disposes the opened key right after its value is read.
                    if (key != null)
                        using (key)
                            _appPath = (string)key.GetValue("appPathBrowser");
                }

                return _appPath;
            }

            private set
            {
                _appPath = value;
            }
        }

        [ComVisible(true)]
        public void setRecorderAppPath(string path)
        {
            // Once open has created the client, a new path does not change it, because the client
            // is built only once with the path it was given.
            RecorderApplicationPath = path;
        }

        [ComVisible(true)]
        public int open(bool newInstance, int timeout = 60, string cmdline = "")
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath))
                return -1;

            // The client is created once and then reused by later open calls and by every other
            // method.
            if (_pipeClient == null)
                _pipeClient = new RecorderPipeClient(RecorderApplicationPath);

            // Converts the timeout from seconds to milliseconds, so the default 60 becomes 60000.
            if (!_pipeClient.Open(newInstance, timeout * 1000, cmdline))
                return _pipeClient.ErrorCode;
            else
                return 1;
        }

        [ComVisible(true)]
        public int close(int timeout = 60)
        {
            // Refuses with -1 until open has created the client. The same guard sits in front of
            // the later calls.
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            if (!_pipeClient.Close(null, timeout * 1000))
                return _pipeClient.ErrorCode;
            else
                return 1;
        }

        [ComVisible(true)]
        public int setVariable(string key, string value, int timeout = 60)
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            if (!_pipeClient.SetVariable(key, value, null, timeout * 1000))
                return _pipeClient.ErrorCode;
            else
                return 1;
        }

        [ComVisible(true)]
        public int play(string script, int timeout = 60)
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            // Plays the whole script from command index 0 without continuing a previous replay.
            if (!_pipeClient.Play(script, 0, false, null, timeout * 1000))
                return _pipeClient.ErrorCode;
            else
                return 1;
        }

        [ComVisible(true)]
        public int playCommand(string script, int commandIndex, bool continueReplayFromIndex = false, int timeout = 60)
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            if (!_pipeClient.Play(script, commandIndex, continueReplayFromIndex, null, timeout * 1000))
                return _pipeClient.ErrorCode;
            else
                return 1;
        }

        [ComVisible(true)]
        public int echo(string text, int timeout = 60)
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            if (!_pipeClient.Echo( text, null, timeout * 1000))
                return _pipeClient.ErrorCode;
            else
                return 1;
        }

        [ComVisible(true)]
        public int searchImage(string imageFilePath, float confidenceLevel, int timeout = 60)
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            int count;
            // On failure this returns -1 instead of the client's ErrorCode. On success it returns
            // the match count reported by the client.
            if (!_pipeClient.SearchImage(imageFilePath, confidenceLevel, out count, null, timeout * 1000))
                return -1;
            else
                return count;
        }

        [ComVisible(true)]
        public string getExtractImageData(int index = 0, int timeout = 60)
        {
            // Reports the missing path or client as a message string, because this method returns
            // text rather than a code.
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return "Application Path not defined";

            return _pipeClient.GetExtractImageData(index, null, timeout * 1000);
        }

        [ComVisible(true)]
        public int getAPIVersion()
        {
            // Checks only the client, not the path, since the version comes from an existing
            // connection.
            if (_pipeClient == null)
                return -1;

            return _pipeClient.GetAPIVersion();
        }

        [ComVisible(true)]
        public int extractImage(string imageFilePath, float confidenceLevel, int position, string type, string language, ref StringBuilder result, int timeout = 60)
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return -1;

            string extractResult;
            if (_pipeClient.ExtractImage(imageFilePath, confidenceLevel, position, type, language, out extractResult, null, timeout * 1000))
            {
                // Appends the extracted text to the caller's builder rather than replacing its
                // contents.
                result.Append(extractResult);
                // The count is the number of pieces left after splitting on '['. For example,
                // "[a][b]" splits into "", "a]", "b]", giving 3, while any non-blank text without
                // '[' gives 1.
                if (!string.IsNullOrWhiteSpace(extractResult))
                    return extractResult.Split('[').Length;
                else
                    return 0;
            }
            return -1;
        }

        [ComVisible(true)]
        public string getLastError()
        {
            if (string.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
                return "Application Path not defined";

            return _pipeClient.GetLastError();
        }
    }
}
