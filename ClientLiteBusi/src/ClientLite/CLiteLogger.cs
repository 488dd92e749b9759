/*
 * Takes log messages from any thread into a concurrent queue, and a background task started in the
 * constructor drains it in order. For each message it first raises LogEvent on the dispatcher's
 * thread, then appends a record to the LLF file. The record is prefixed with a serial number and
 * the local time and is optionally transformed by an encoder. ConfigureLlf must run before file
 * writes can succeed; until then each write fails and is reported to the console. Dispose stops
 * the task after it finishes its current message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ClientLiteUtils;

namespace ClientLite
{
    public class CLiteLogger : ILogger
    {
        private readonly Task _logTask;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Volatile because SetClientId can replace the path on one thread while the background
        /// task reads it in WriteToLLF.
        /// </summary>
        private volatile string _llfFilePath;

        /// <summary>
        /// The unsuffixed path is kept so a client id change rebuilds from the base rather than
        /// appending a second suffix.
        /// </summary>
        private string _baseLlfFilePath;
        private long? _clientId;

        private Func<string> _serialProvider; // provides UnitSerial for prefix
        private Func<string, string> _encoder;  // provides encoding/encryption
        /// <summary>
        /// Passes a null client id, so the file path stays exactly as given.
        /// </summary>
        public void ConfigureLlf(string filePath, Func<string> serialProvider, Func<string, string> encoder) // Overload - back compatible
        {
            ConfigureLlf(filePath, serialProvider, encoder, null);
        }      

        public void ConfigureLlf(string filePath, Func<string> serialProvider, Func<string, string> encoder, long? clientId)
        {
            // Validation runs before any field changes, so a rejected path leaves the previous
            // configuration in place.
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentNullException(nameof(filePath));

            // keep track of the base file path and client id so we can create client-specific file paths.
            _baseLlfFilePath = filePath;
            _clientId = clientId;

            _llfFilePath = BuildFilePath(_baseLlfFilePath, _clientId);

            // A null serial provider is replaced with a fixed default; a null encoder is kept and
            // means records are written as plain text.
            _serialProvider = serialProvider ?? (() => "0000000");
            _encoder = encoder;
        }

        /// <summary>
        /// Inserts the client id before the extension, e.g. "logs\app.llf" with 42 gives
        /// "logs\app_42.llf", and "app.llf" with no directory gives "app_42.llf".
        /// </summary>
        private static string BuildFilePath(string basePath, long? clientId)
        {
            if (string.IsNullOrWhiteSpace(basePath)) throw new ArgumentNullException(nameof(basePath));

            if (!clientId.HasValue) return basePath; // no client id -> keep existing behavior

            string dir = Path.GetDirectoryName(basePath);
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(basePath);
            string ext = Path.GetExtension(basePath);

            var fileName = $"{fileNameWithoutExt}_{clientId}{ext}";
            return string.IsNullOrEmpty(dir) ? fileName : Path.Combine(dir, fileName);
        }

        /// <summary>
        /// Throws ArgumentNullException if ConfigureLlf has not set a base path yet; a null id
        /// switches back to the base path.
        /// </summary>
        public void SetClientId(long? clientId)
        {
            _clientId = clientId;
            _llfFilePath = BuildFilePath(_baseLlfFilePath, _clientId);
        }

        public event EventHandler<CLiteLogEventArgs> LogEvent;
        private readonly ConcurrentQueue<CLiteLogEventArgs> _logQueue = new ConcurrentQueue<CLiteLogEventArgs>();
        /// <summary>
        /// Auto-reset, so several Log calls before the task wakes collapse into one signal; the
        /// inner drain loop still empties the whole queue, so no entry is skipped.
        /// </summary>
        private readonly AutoResetEvent _logSignal = new AutoResetEvent(false);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly object _fileLock = new object();

        public CLiteLogger(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _logTask = Task.Run(ProcessLogQueue); // Start background task
        }

        public void Log(string message, LogLevel level)
        {
            // Queue the log event for processing
            _logQueue.Enqueue(new CLiteLogEventArgs(message, level));
            _logSignal.Set(); // Wake up the background task
        }

        private void ProcessLogQueue()
        {
            try
            {
                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    // Blocks until Log or Dispose sets the signal.
                    _logSignal.WaitOne(); // Wait for signal
                    while (_logQueue.TryDequeue(out var logEvent))
                    {
                        if (_cancellationTokenSource.Token.IsCancellationRequested)
                            return;

                        // Once the dispatcher is shutting down, the task exits, and queued entries
                        // are neither raised nor written.
                        if (_dispatcher.HasShutdownStarted || _dispatcher.HasShutdownFinished)
                            return;

                        try
                        {
                            // Invoke on the UI thread
                            _dispatcher.Invoke(() =>
                            {
                                LogEvent?.Invoke(this, logEvent);
                            }, DispatcherPriority.Normal, _cancellationTokenSource.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            return;
                        }
                        catch (OperationCanceledException)
                        {
                            return;
                        }

                        WriteToLLF(logEvent);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The order matters: cancel first, then set the signal so a blocked WaitOne returns, then
        /// wait for the task, and dispose the token source only after nothing reads it.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _logSignal.Set(); // Wake up the background task so it can exit
            _logTask.Wait(); // Wait for the logging task to finish
            _cancellationTokenSource.Dispose();
        }

        private void WriteToLLF(CLiteLogEventArgs logEvent)
        {
            lock (_fileLock)
            {
                try
                {
                    string directory = Path.GetDirectoryName(_llfFilePath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    using (StreamWriter writer = new StreamWriter(_llfFilePath, true))
                    {
                        // Each record ends with a NUL character instead of a line break.
                        writer.NewLine = "\0";
                        string txt = logEvent.Message;
                        // The provider is called on every write, so a serial change applies from
                        // the next record.
                        string serial = _serialProvider?.Invoke() ?? "0000000";
                        // The record is laid out as "serial - local time - message" before
                        // encoding, so the encoder transforms the whole line including the prefix.
                        txt = $"{serial} - {DateTime.Now} - {txt}";

                        if (_encoder != null)
                            txt = _encoder(txt);

                        writer.WriteLine(txt);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write loses that record from the file, although the UI has already
                    // received the event.
                    Console.WriteLine("Failed to write LLF: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Class to hold log event details.
        /// </summary>
        public class CLiteLogEventArgs : EventArgs
        {
            public string Message { get; }
            public LogLevel Level { get; }

            public CLiteLogEventArgs(string message, LogLevel level)
            {
                Message = message;
                Level = level;
            }

            public override string ToString()
            {
                // The timestamp is taken when ToString is called, not when the message was logged,
                // because the event args store no time.
                return $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{Level}] {Message}";
            }
        }
    }

}
