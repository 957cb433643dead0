/*
 * Callers on any thread format a line and add it to a bounded queue without waiting, and a single
 * long-running task moves the queue into numbered, dated log files. That task groups lines into
 * batches and writes a batch when it is full, when the flush interval has passed since the last
 * write, or when the queue stays empty for one interval. Each write checks the byte count against
 * the per-file limit and may open the next numbered file, which also prunes the oldest files.
 * Dispose cancels the task, which then writes whatever is still queued and closes the file.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelsaTro.FileApi
{
    // Background rolling-file logger. Hot path enqueues one formatted line (hot path must never block on file I/O);
    // a dedicated thread batches to disk, rolls by size, and cleans up old files.
    public sealed class RollingFileLogger : IDisposable
    {
        /// <summary>
        /// TryAdd on this bounded queue returns at once instead of waiting, so a line that arrives
        /// while boundedCapacity lines are waiting is dropped.
        /// </summary>
        private readonly BlockingCollection<string> _queue;
        private readonly Task _writerTask;
        private readonly string _logDir;
        private readonly string _baseFileName;
        private readonly int _flushIntervalMs;
        private readonly int _batchSize;
        private readonly long _maxBytesPerFile;
        private readonly int _maxFilesToKeep;

        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// The writer state below is touched only from the writer task, through WriterLoop and its
        /// helpers, so it needs no locking.
        /// </summary>
        private StreamWriter _writer;
        private string _currentPath;
        /// <summary>
        /// Starts at the existing file length because files open in append mode, so a restart
        /// continues counting from what is already on disk.
        /// </summary>
        private long _currentBytes;
        private int _currentIndex; // for multiple files on the same date

        public RollingFileLogger(
            string logDir,
            string baseFileName = "terminal",
            int flushIntervalMs = 250,
            int batchSize = 200,
            long maxBytesPerFile = 100L * 1024 * 1024, // 100 MB each file
            int maxFilesToKeep = 20,
            int boundedCapacity = 50000) // ~50k lines backlog
        {
            _logDir = logDir ?? throw new ArgumentNullException(nameof(logDir));
            _baseFileName = baseFileName ?? throw new ArgumentNullException(nameof(baseFileName));
            _flushIntervalMs = flushIntervalMs;
            _batchSize = batchSize;
            _maxBytesPerFile = maxBytesPerFile;
            _maxFilesToKeep = maxFilesToKeep;

            // The folder must exist before the writer task starts, because the task opens a file
            // inside it at once.
            Directory.CreateDirectory(_logDir);
            _queue = new BlockingCollection<string>(boundedCapacity);
            // Dedicated writer thread
            _writerTask = Task.Factory.StartNew(WriterLoop, _cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        // Enqueue a formatted line (timestamp + thread + message). 
        public void Log(string message)
        {
            if (message == null) return;
            var line = FormatLine(message);
            // A false result means the queue was full and the line is lost. The caller is not
            // told.
            if (!_queue.TryAdd(line))
            {
            }
        }

        public void LogRaw(string prefix, byte[] data, int count)
        {
            if (data == null || count <= 0) return;
            // For example, bytes 0x0A and 0xFF with count 2 give "0A-FF" from BitConverter, and
            // "0AFF" once the dashes are removed.
            var hex = BitConverter.ToString(data, 0, count).Replace("-", "");
            Log($"{prefix} len={count} hex={hex}");
        }

        // Logs a marker line; it is written with the next batch.
        public void FlushSoon() => Log("---- FLUSH_REQUEST ----");

        private string FormatLine(string message)
        {
            var ts = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture);
            // This is the id of the calling thread, not the writer thread, because formatting
            // happens before the line is enqueued.
            var tid = Thread.CurrentThread.ManagedThreadId;
            return $"{ts} [T{tid}] {message}";
        }

        private void EnsureWriter()
        {
            if (_writer != null) return;
            // A new run starts again at index 000. Because of append mode, it continues an
            // existing file of that name.
            _currentIndex = 0;
            OpenNewFile();
        }

        private void OpenNewFile()
        {
            CloseWriter();

            // The date is read each time a file opens, but files roll only by size. A file opened
            // on one day keeps taking lines on later days until it fills, and the index keeps
            // climbing across dates.
            var datePart = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            _currentPath = Path.Combine(_logDir, $"{_baseFileName}-{datePart}-{_currentIndex:D3}.log");

            // FileShare.Read lets other processes read the log while it is open.
            var fs = new FileStream(_currentPath, FileMode.Append, FileAccess.Write, FileShare.Read, 64 * 1024);
            _writer = new StreamWriter(fs, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false))
            {
                AutoFlush = false,
                NewLine = "\n"
            };
            _currentBytes = fs.Length;

            // Cleanup old logs to maximum backup amount
            CleanupOldFiles();
        }

        private void CleanupOldFiles()
        {
            try
            {
                var di = new DirectoryInfo(_logDir);
                var files = di.GetFiles(_baseFileName + "-*.log", SearchOption.TopDirectoryOnly);
                // Sorted oldest first by creation time, so the first files.Length -
                // _maxFilesToKeep entries are deleted. With 23 matching files and 20 to keep, the
                // three oldest go, and a negative count deletes nothing. The file just opened also
                // matches the pattern and counts toward the limit. Failed deletes are ignored.
                Array.Sort(files, (a, b) => a.CreationTimeUtc.CompareTo(b.CreationTimeUtc));
                int toDelete = files.Length - _maxFilesToKeep;
                for (int i = 0; i < toDelete; i++)
                {
                    try { files[i].Delete(); } catch {}
                }
            }
            catch { }
        }

        private void RotateIfNeeded(long bytesToAdd)
        {
            if (_writer == null) return;
            // The check runs before writing and uses >=. With a 100 MB limit, a file at 99 MB and
            // a 1 MB batch move to the next index first. A single batch larger than the limit
            // still goes whole into the new file.
            if (_currentBytes + bytesToAdd >= _maxBytesPerFile)
            {
                _currentIndex++;
                OpenNewFile();
            }
        }

        private void CloseWriter()
        {
            // Errors are ignored so the fields are always reset, letting EnsureWriter or
            // OpenNewFile open a fresh file afterwards.
            try { _writer?.Flush(); } catch { }
            try { _writer?.Dispose(); } catch { }
            _writer = null;
            _currentPath = null;
            _currentBytes = 0;
        }

        private void WriterLoop()
        {
            var ct = _cts.Token;
            // Times the period since the last write, so under steady traffic a partial batch is
            // still written once an interval has passed.
            var sw = Stopwatch.StartNew();
            var batch = new StringBuilder(64 * 1024);
            int batchCount = 0;

            try
            {
                EnsureWriter();

                while (!ct.IsCancellationRequested)
                {
                    // If nothing arrives for a while, time-slice a flush to commit buffered data
                    string item;
                    // Waits up to one interval. A false result means the queue stayed empty, so
                    // any partial batch is written at once. Cancellation makes TryTake throw
                    // OperationCanceledException, which ends the loop.
                    if (!_queue.TryTake(out item, _flushIntervalMs, ct))
                    {
                        if (batchCount > 0)
                        {
                            WriteBatch(batch, ref batchCount);
                            sw.Restart();
                        }
                        continue;
                    }

                    // Append line.
                    AppendLine(batch, item, ref batchCount);

                    // Pull more without blocking, up to batch size
                    string next;
                    // Lines that are already queued are taken without waiting until the batch is
                    // full. With a batch size of 200 and 500 lines waiting, one pass takes 200 and
                    // writes them straight away.
                    while (batchCount < _batchSize && _queue.TryTake(out next))
                    {
                        AppendLine(batch, next, ref batchCount);
                    }

                    // Flush if batch full or interval elapsed
                    if (batchCount >= _batchSize || sw.ElapsedMilliseconds >= _flushIntervalMs)
                    {
                        WriteBatch(batch, ref batchCount);
                        sw.Restart();
                    }
                }
            }
            catch (OperationCanceledException) { /* normal on dispose */ }
            catch { /* swallow to avoid tearing down process */ }
            finally
            {
                // Final drain to disk
                try
                {
                    // A batch still held when the loop ended is written before the queue.
                    if (batchCount > 0) WriteBatch(batch, ref batchCount);
                    // After cancellation only the lines queued at this moment are taken, and they
                    // are written in batches of _batchSize.
                    var remaining = new StringBuilder(64 * 1024);
                    int remCount = 0;
                    string item;
                    while (_queue.TryTake(out item))
                    {
                        AppendLine(remaining, item, ref remCount);
                        if (remCount >= _batchSize) WriteBatch(remaining, ref remCount);
                    }
                    if (remCount > 0) WriteBatch(remaining, ref remCount);
                }
                catch { }

                CloseWriter();
            }
        }

        private void AppendLine(StringBuilder batch, string line, ref int batchCount)
        {
            batch.AppendLine(line);
            batchCount++;
        }

        private void WriteBatch(StringBuilder batch, ref int batchCount)
        {
            if (batchCount == 0) return;
            EnsureWriter();
            var data = batch.ToString();
            // Bytes are counted as UTF-8, the same encoding the writer uses, so _currentBytes
            // follows the file size.
            var bytes = Encoding.UTF8.GetByteCount(data);

            RotateIfNeeded(bytes);

            _writer.Write(data);
            // Flushing every batch puts it on disk before the next batch is gathered, rather than
            // leaving it in the writer and stream buffers.
            _writer.Flush();         
            _currentBytes += bytes;

            batch.Clear();
            batchCount = 0;
        }

        public void Dispose()
        {
            // Cancelling wakes the writer task from TryTake so it can drain and close the file.
            // The wait is capped at 2 seconds, and the token source and queue are disposed whether
            // or not the task has finished.
            _cts.Cancel();
            try { _writerTask.Wait(2000); } catch { }
            _cts.Dispose();
            _queue.Dispose();
        }
    }
}
