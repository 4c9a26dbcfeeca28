/*
 * Tests DataLoggingService and DataLogger by writing to a fresh TempFolder and reading the files
 * back. Session starts a service on the folder and runs a test body that creates loggers and
 * writes lines. It then always terminates the service, and the file assertions only run after
 * that. The tests cover time-stamped lines, the four modes across two sessions, the .csum checksum
 * while lines are being written, and loggers that share settings through a name match that ignores
 * case. The configuration test runs in the "UserPreference" collection, saves and loads through
 * UserPreference.UserOptions, and deletes its item afterwards.
 */
using System;
using System.IO;
using System.Threading;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class DataLoggingTests
    {
        /// <summary>
        /// Terminate sits in finally, so the service is stopped even when an assertion in the body
        /// throws. The tests read the log files only after Session returns.
        /// </summary>
        private static void Session(string directory, Action<DataLoggingService> write)
        {
            var service = new DataLoggingService(directory, true);
            try
            {
                write(service);
            }
            finally
            {
                service.Terminate();
            }
        }

        [Fact]
        public void LinesAreWrittenToTheLogFileWithTimeStamps()
        {
            using (var folder = new TempFolder())
            {
                Session(folder.Path, service =>
                {
                    // With TimeStamped set, each line is prefixed with a date and time and ", ".
                    // The format arguments give "value 42".
                    var logger = new DataLogger(service, "Trace", DataLoggerMode.AppendFile) { TimeStamped = true };
                    logger.WriteLine("started");
                    logger.WriteLine("value {0}", 42);
                });

                var lines = File.ReadAllLines(folder.File("Trace.log"));
                Assert.Equal(2, lines.Length);
                // The two separators between hour, minute and second are matched by "." as any
                // character. A literal dot comes before the three millisecond digits.
                Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}.\d{2}.\d{2}\.\d{3}, started$", lines[0]);
                Assert.EndsWith(", value 42", lines[1]);
            }
        }

        [Fact]
        public void ModesAppendRewriteSplitPerDayOrWriteNothing()
        {
            using (var folder = new TempFolder())
            {
                // Two sessions write to the same folder, so each mode's handling of an existing
                // file shows in the result.
                for (var session = 1; session <= 2; session++)
                {
                    var text = "session " + session;
                    Session(folder.Path, service =>
                    {
                        new DataLogger(service, "Appended", DataLoggerMode.AppendFile).WriteLine(text);
                        // The fourth argument changes the file extension from .log to .txt.
                        new DataLogger(service, "Rewritten", DataLoggerMode.RewriteFile, ".txt").WriteLine(text);
                        new DataLogger(service, "Daily", DataLoggerMode.FilePerDay).WriteLine(text);
                        // A logger created without a mode writes no file at all.
                        new DataLogger(service, "Off").WriteLine(text);
                    });
                }

                var day = DateTime.Now.ToString("yyyy_MM_dd");
                // AppendFile keeps both sessions, and RewriteFile keeps only the last one.
                // FilePerDay appends to "Daily_yyyy_MM_dd.log" within the day.
                Assert.Equal(new[] { "session 1", "session 2" }, File.ReadAllLines(folder.File("Appended.log")));
                Assert.Equal(new[] { "session 2" }, File.ReadAllLines(folder.File("Rewritten.txt")));
                Assert.Equal(new[] { "session 1", "session 2" }, File.ReadAllLines(folder.File("Daily_" + day + ".log")));
                Assert.False(File.Exists(folder.File("Off.log")));
            }
        }

        [Fact]
        public void ChecksumDetectsAChangedLogFile()
        {
            using (var folder = new TempFolder())
            {
                DataLogger logger = null;
                Session(folder.Path, service =>
                {
                    logger = new DataLogger(service, "Secure", DataLoggerMode.AppendFile) { Checksum = true };
                    logger.WriteLine("line one");
                    logger.WriteLine("line two");
                });
                // With Checksum set, a Secure.csum file is written next to the log.
                // ChecksumCompute still works on the logger after its service has terminated.
                Assert.True(File.Exists(folder.File("Secure.csum")));
                Assert.True(logger.ChecksumCompute());

                // Changing "two" to "2" in the log makes the stored sum no longer match.
                File.WriteAllText(folder.File("Secure.log"), File.ReadAllText(folder.File("Secure.log")).Replace("two", "2"));
                Assert.False(logger.ChecksumCompute());

                // A logger without Checksum set refuses ChecksumCompute with
                // NotSupportedException.
                Session(folder.Path, service => Assert.Throws<NotSupportedException>(() => new DataLogger(service, "Plain").ChecksumCompute()));
            }
        }

        [Fact]
        public void RewrittenLogWithChecksumKeepsTheLinesOfItsSessionAndItsSum()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("Rewritten.log");
                DataLogger logger = null;
                Session(folder.Path, service =>
                {
                    logger = new DataLogger(service, "Rewritten", DataLoggerMode.RewriteFile) { Checksum = true };
                    logger.WriteLine("first");
                    // The line is in the file, written by the flushing thread, before ChecksumCompute
                    // closes that file from this thread.
                    Assert.True(SpinWait.SpinUntil(() => ReadShared(file).Contains("first"), 5000));
                    // A checksum taken in the middle of a session must not drop the lines already
                    // written. "second" is appended after it, not written over.
                    logger.ChecksumCompute();
                    logger.WriteLine("second");
                });
                Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(file));

                Session(folder.Path, service =>
                {
                    logger = new DataLogger(service, "Rewritten", DataLoggerMode.RewriteFile) { Checksum = true };
                    // A new RewriteFile session replaces the file, and its checksum is expected to
                    // match the new content.
                    logger.WriteLine("next session");
                });
                Assert.Equal(new[] { "next session" }, File.ReadAllLines(file));
                Assert.True(logger.ChecksumCompute());
            }
        }

        [Fact]
        public void LinesWrittenWhileTheChecksumIsComputedAreKeptAndCounted()
        {
            using (var folder = new TempFolder())
            {
                var errors = 0;
                Session(folder.Path, service =>
                {
                    // The Error handler counts any failure the service reports while the threads
                    // write and compute at the same time.
                    service.Error += (sender, e) => errors++;
                    var logger = new DataLogger(service, "Busy", DataLoggerMode.AppendFile) { Checksum = true };
                    // Writes 500 lines, 1 ms apart, while the main thread computes the checksum
                    // again and again. Each of those checks must match, and no line may be lost.
                    var writer = new Thread(() =>
                    {
                        for (var i = 0; i < 500; i++)
                        {
                            logger.WriteLine("line " + i);
                            Thread.Sleep(1);
                        }
                    });
                    writer.Start();
                    while (writer.IsAlive)
                        Assert.True(logger.ChecksumCompute());
                    writer.Join();
                });
                Assert.Equal(500, File.ReadAllLines(folder.File("Busy.log")).Length);
                Assert.Equal(0, errors);
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets this read succeed while the logger still holds the file open
        /// for writing. A missing file gives an empty string, so SpinUntil keeps polling.
        /// </summary>
        private static string ReadShared(string file)
        {
            if (!File.Exists(file))
                return string.Empty;
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void LoggersOfTheSameNameShareTheirSettings()
        {
            using (var folder = new TempFolder())
            {
                Session(folder.Path, service =>
                {
                    var first = new DataLogger(service, "Shared", DataLoggerMode.AppendFile);
                    // "SHARED" matches "Shared" regardless of case, so this logger gets the
                    // existing settings and its Disabled argument is ignored. A change made
                    // through either logger shows in the other.
                    var second = new DataLogger(service, "SHARED", DataLoggerMode.Disabled);
                    Assert.Equal(DataLoggerMode.AppendFile, second.Mode);
                    second.Mode = DataLoggerMode.RewriteFile;
                    Assert.Equal(DataLoggerMode.RewriteFile, first.Mode);
                });
            }
        }
    }

    /// <summary>
    /// The logger configuration is kept in the user preferences.
    /// </summary>
    [Collection("UserPreference")]
    public class DataLoggingConfigurationTests
    {
        [Fact]
        public void ConfigurationIsSavedAndLoadedThroughUserPreferences()
        {
            using (var folder = new TempFolder())
            {
                var service = new DataLoggingService(folder.Path);
                try
                {
                    var logger = new DataLogger(service, "Tests.Configured", DataLoggerMode.FilePerDay) { Checksum = true, TimeStamped = true };
                    // Save stores the settings. The changes made after it are then undone by Load,
                    // which restores FilePerDay, Checksum and TimeStamped.
                    service.Save();
                    logger.Mode = DataLoggerMode.Disabled;
                    logger.Checksum = false;

                    service.Load();

                    Assert.Equal(DataLoggerMode.FilePerDay, logger.Mode);
                    Assert.True(logger.Checksum);
                    Assert.True(logger.TimeStamped);
                }
                finally
                {
                    service.Terminate();
                    // Removes the preference item named after this logger, so that the saved
                    // settings do not stay in the user preferences.
                    UserPreference.UserOptions.DeleteItem("DataLoggers.Tests.Configured");
                }
            }
        }
    }
}
