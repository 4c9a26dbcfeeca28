/*
 * Exercises PersistenceService with Persistent stores. A value written through one Persistent is
 * seen at once by another Persistent whose name differs only in letter case. The service saves
 * that store in the background to "<name>.persist" in its directory, and a new service on the same
 * directory reads the value back without marking the store changed. Terminate is called in finally
 * blocks on every service and writes pending changes immediately. A file that cannot be parsed
 * loads as an empty store.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class PersistenceServiceTests
    {
        [Fact]
        public void ChangedStoreIsSavedInTheBackgroundAndLoadedByTheNextService()
        {
            using (var folder = new TempFolder())
            {
                var service = new PersistenceService(folder.File("persist"), true);
                // The file name is the store name as first given, followed by ".persist".
                var file = Path.Combine(service.PersistenceDirectory, "Counters.persist");
                try
                {
                    IDataStoreNode counters = new Persistent(service, "Counters");
                    counters.WriteInt("Runs", 3);
                    // The value is read back before the background save, so both names reach the
                    // same in-memory data.
                    Assert.Equal(3, ((IDataStoreNode)new Persistent(service, "COUNTERS")).ReadInt("Runs", 0));

                    var watch = Stopwatch.StartNew();
                    // The loop polls every 50 ms and gives up after 5 s.
                    while (!File.Exists(file) && watch.ElapsedMilliseconds < 5000)
                        Thread.Sleep(50);
                    Assert.True(File.Exists(file));
                    // The lower bound shows that the save is delayed: the file must not appear
                    // before 700 ms.
                    Assert.InRange(watch.ElapsedMilliseconds, 700, 5000);
                }
                finally
                {
                    service.Terminate();
                }

                // This one-argument service loads the file written by the first service.
                var next = new PersistenceService(service.PersistenceDirectory);
                try
                {
                    IDataStoreNode sameStore = new Persistent(next, "Counters");
                    Assert.Equal(3, sameStore.ReadInt("Runs", 0));
                    // A store just loaded from disk is not marked Changed, so it is not saved
                    // again needlessly.
                    Assert.False(next.GetInternalPersistent("counters").Changed);
                }
                finally
                {
                    next.Terminate();
                }
            }
        }

        [Fact]
        public void TerminateSavesPendingChangesAtOnce()
        {
            using (var folder = new TempFolder())
            {
                var service = new PersistenceService(folder.Path);
                IDataStoreNode store = new Persistent(service, "Pending");
                store.WriteString("Value", "kept");

                // Terminate writes the unsaved store without waiting for the background delay.
                service.Terminate();

                // The saved file is plain XmlDataStore content and is read here without any
                // service.
                var loaded = new XmlDataStore();
                loaded.LoadFromFile(folder.File("Pending.persist"));
                Assert.Equal("kept", ((IDataStoreNode)loaded).ReadString("Value"));
            }
        }

        [Fact]
        public void UnreadableFileGivesAnEmptyStore()
        {
            using (var folder = new TempFolder())
            {
                // The XML is truncated and cannot be parsed.
                File.WriteAllText(folder.File("Broken.persist"), "<Root><Value>");
                var service = new PersistenceService(folder.Path);
                try
                {
                    IDataStoreNode store = new Persistent(service, "Broken");
                    // Opening the broken store gives no entries and does not throw.
                    Assert.False(store.HasItem("Value"));
                }
                finally
                {
                    service.Terminate();
                }
            }
        }
    }
}
