/*
 * Wraps a pipe client in a COM-visible class so COM callers can drive the recorder application and
 * get integer status codes back. The recorder path comes from setRecorderAppPath or, when still
 * blank, from the "appPath" value in the HKLM registry. The native key is checked before the
 * Wow6432Node one. open builds the one shared pipe client on its first call, and the other
 * commands return -1 until that client exists. Every timeout arrives in seconds and is multiplied
 * by 1000 before it reaches the client.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Cef.MyRecorder.Pipe.Client;
using Microsoft.Win32;

namespace Cef.MyRecorder.Pipe.ComHelper
{
    [ProgId("seeshell")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DDD6EE8E-7B50-4106-82B2-01A2A4C74346")]
    [ComVisible(true)]
    public class RecorderComHelper
    {
        /// <summary>
        /// Cached path. While it is null or blank, each read of RecorderApplicationPath goes back
        /// to the registry.
        /// </summary>
        private String _appPath;
        private RecorderPipeClient _pipeClient;

        public String RecorderApplicationPath
        {
            get
            {
                // A path set to blank through setRecorderAppPath is replaced here by the registry
                // value whenever that key exists.
                if (String.IsNullOrWhiteSpace(_appPath))
                {
                    var rk = Registry.LocalMachine.OpenSubKey(@"Software\seeshell");
                    if (rk == null)
                    {
                        // Fallback to the 32-bit registry view, tried only when the native key is
                        // absent.
                        rk = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\seeshell");
                    }
                    if(rk != null)
                    {
                        using (rk)
                        {
                            // GetValue yields null when the value is missing, so the path stays
                            // blank. A value of a non-string type makes this cast throw.
                            _appPath = (String)rk.GetValue("appPath");
                        }
                    }

                }
                return _appPath;
            }
            private set { _appPath = value; }
        }
        [ComVisible(true)]
        public void setRecorderAppPath(String path)
        {
            RecorderApplicationPath = path;
        }

        [ComVisible(true)]
        public Int32 open(Boolean newInstance, Int32 timeout = 60, String cmdline = "")
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath))
            {
                return -1;
            }
            // The client captures the path current at this moment. Later calls to
            // setRecorderAppPath do not reach an existing client.
            if (_pipeClient == null)
            {
                _pipeClient = new RecorderPipeClient(RecorderApplicationPath);
            }
            // Seconds become milliseconds here, so the default of 60 is passed as 60000. On
            // failure, the client's ErrorCode is returned instead of 1.
            if (!_pipeClient.Open(newInstance, timeout*1000,cmdline))
            {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public Int32 close(Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            if (!_pipeClient.Close(timeout: timeout*1000))
            {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public Int32 setVariable(String key, String value, Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            if (!_pipeClient.SetVariable(key, value,timeout: timeout * 1000))
            {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public Int32 play(String script, Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            if (!_pipeClient.Play(script: script, timeout: timeout * 1000))
            {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public int playCommand(string script, int commandIndex, bool continueReplayFromIndex = false, int timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            if (!_pipeClient.Play(script: script, commandIndex: commandIndex, continueReplayFromIndex: continueReplayFromIndex, timeout: timeout * 1000))
            {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public Int32 echo(String text, Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            if (!_pipeClient.Echo(text: text, timeout: timeout * 1000))
            {
                return _pipeClient.ErrorCode;
            }
            return 1;
        }

        [ComVisible(true)]
        public Int32 searchImage(String imageFilePath, Single confidenceLevel, Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            Int32 count;
            // Unlike the other commands, a failed search returns -1 rather than ErrorCode. On
            // success, the match count is returned and may be 0.
            if (!_pipeClient.SearchImage(imageFilePath: imageFilePath, confidenceLevel: confidenceLevel, count: out count, timeout: timeout * 1000))
            {
                return -1;
            }
            return count;
        }

        [ComVisible(true)]
        public String getExtractImageData(Int32 index = 0, Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                // This message comes back as an ordinary string, the same type as real image data.
                return "Application Path not defined";
            }
            return _pipeClient.GetExtractImageData(index: index, timeout: timeout * 1000);
        }

        [ComVisible(true)]
        public Int32 getAPIVersion()
        {
            // Only the client is checked, not the path, because the version query does not need
            // the path.
            if (_pipeClient == null)
            {
                return -1;
            }
            return _pipeClient.GetAPIVersion();
        }

        [ComVisible(true)]
        public Int32 extractImage(String imageFilePath, Single confidenceLevel, Int32 position, String type, String language, ref StringBuilder result, Int32 timeout = 60)
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                return -1;
            }
            String extractResult;

            // A failed extraction returns -1 and leaves result untouched.
            if (_pipeClient.ExtractImage(imageFilePath, confidenceLevel, position, type, language, out extractResult, timeout: timeout*1000))
            {
                // The text is appended even when it is empty. A null result makes this call throw.
                result.Append(extractResult);
                if (!String.IsNullOrWhiteSpace(extractResult))
                {
                    // The count is the number of pieces after splitting on '['. For example,
                    // "[a][b]" splits into "", "a]" and "b]", so it returns 3.
                    return extractResult.Split('[').Length;
                }
                return 0;
            }
            return -1;
        }

        [ComVisible(true)]
        public String getLastError()
        {
            if (String.IsNullOrWhiteSpace(RecorderApplicationPath) || _pipeClient == null)
            {
                // The same placeholder message as getExtractImageData is returned when no client
                // or path is set.
                return "Application Path not defined";
            }
            return _pipeClient.GetLastError();
        }
    }
}
