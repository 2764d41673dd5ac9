/*
 * Codes stored in ErrorCode; zero means success and each failure is negative.
 */
namespace Cef.MyRecorder.Pipe.Client
{
    internal enum RecorderPipeClientError
    {
        Success = 0,
        Failed = -1,
        ApplicationClosed = -10,
        NoApplicationFound = -20,
        ApplicationClosedByUser = -221
    }
}
