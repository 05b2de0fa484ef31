/*
 * Logging that feeds two places. SpDebug writes each line to Unity's log and to SpLogger's queue,
 * and Log with a stream puts the stream name in brackets before the message. SpLogger keeps only
 * the latest 1000 lines. When a send address has been set, it zips them into one log.txt entry and
 * posts the bytes on a background task, so the caller does not wait on the network.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Belvatix.Global;
using ICSharpCode.SharpZipLib.Zip;

namespace Belvatix.Debug
{
    /// <summary>Log lines by stream, to Unity's log and to the log kept for upload.</summary>
    static class SpDebug
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log(message);
            SpLogger.sharedInstance.Add(message);
        }

        public static void Log(string stream, string message)
        {
            Log("[" + stream + "] " + message);
        }

        public static void LogWarning(string message)
        {
            UnityEngine.Debug.LogWarning(message);
            SpLogger.sharedInstance.Add(message);
        }

        public static void LogError(string message)
        {
            UnityEngine.Debug.LogError(message);
            SpLogger.sharedInstance.Add(message);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                // A passing condition logs nothing; a failing one is also kept for upload, marked
                // with assert.
                UnityEngine.Debug.Assert(false, message);
                SpLogger.sharedInstance.Add("assert: " + message);
            }
        }
    }

    /// <summary>Keeps the last log lines and uploads them, zipped, to the servers' log address.</summary>
    class SpLogger : SpScriptSingleton<SpLogger>
    {
        private const int MaxLines = 1000;
        private readonly Queue<string> _lines = new Queue<string>();
        private string _sendLogsUrl;

        public void SetSendLogsUrl(string url)
        {
            _sendLogsUrl = url;
        }

        public void Add(string line)
        {
            // Adds may come from several threads, and the same lock guards the copy of the lines
            // taken when sending.
            lock (_lines)
            {
                _lines.Enqueue(line);
                // With 1000 lines held, the 1001st add drops the oldest, so the queue never grows
                // past 1000.
                if (_lines.Count > MaxLines)
                {
                    _lines.Dequeue();
                }
            }
        }

        public void TrySendUdpNotSupportedZipLogToServer()
        {
            if (string.IsNullOrEmpty(_sendLogsUrl))
            {
                return;
            }
            string log;
            lock (_lines)
            {
                log = "udp not supported\n" + string.Join("\n", _lines);
            }

            MemoryStream zipped = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(zipped))
            {
                // Setting IsStreamOwner to false leaves the memory stream open when the zip stream
                // is disposed, so its bytes can still be read below.
                zip.IsStreamOwner = false;
                zip.PutNextEntry(new ZipEntry("log.txt"));
                byte[] bytes = Encoding.UTF8.GetBytes(log);
                zip.Write(bytes, 0, bytes.Length);
                zip.CloseEntry();
            }
            // The address and bytes are copied to locals before the background task starts, so the
            // task does not read the logger's fields later.
            string url = _sendLogsUrl;
            byte[] body = zipped.ToArray();
            Task.Run(async () =>
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        await client.PostAsync(url, new ByteArrayContent(body));
                    }
                }
                catch (HttpRequestException)
                {
                    // the log is lost; the game goes on
                }
            });
        }
    }
}
