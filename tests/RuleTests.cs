/*
 * Checks the rules the jobs depend on directly: ItemComparer and Sort.ShakerSort on stations that
 * carry only a name, cln and tims; the file names a Rec chooses; and DataWriter's warnings and
 * writing. Record runs one recording against Serve with a writer thread of its own. It waits for
 * RecEnd before ending that writer, so no test shares writer state with another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ねとラジカセ_ {
    /// <summary>The rules the jobs rest on: comparing, file names and the writer.</summary>
    public class RuleTests {
        /// <summary>
        /// Sets only nam, cln and tims; every other field keeps whatever the source constructor
        /// leaves.
        /// </summary>
        private static source Station(string nam, string cln = "", string tims = "") {
            source s = new source();
            s.nam = nam;
            s.cln = cln;
            s.tims = tims;
            return s;
        }

        private static string Names(source[] list) {
            return string.Join(",", list.Select(s => s.nam));
        }

        [Fact]
        public void ComparerColumns() {
            // A number that doesn't parse counts as 0.
            Assert.Equal(0, new ItemComparer(2, false).Compare(Station("a", "x"), Station("b", "0")));
            // The unparsable x counts as 0, so it sorts after -1.
            Assert.True(new ItemComparer(2, false).Compare(Station("a", "x"), Station("b", "-1")) > 0);
            // On a shared prefix the shorter name comes first.
            Assert.True(new ItemComparer(0, false).Compare(Station("ab"), Station("abc")) < 0);
            // A column outside 0 to 7 keeps the order.
            source[] list = { Station("c", "3"), Station("a", "1"), Station("b", "2") };
            Sort.ShakerSort(list, new ItemComparer(8, false));
            Assert.Equal("c,a,b", Names(list));
        }

        [Fact]
        public void StartTimeSortsNewestFirstAndKeepsEqualTimesInOrder() {
            source a = Station("a", "", "2026/12/13 10:00:00"), b = Station("b", "", "2026/12/13 10:00:00");
            // Repeated so that a tie result that varies between calls would show up; both
            // directions must give 0.
            for (int i = 0; i < 10000; i++) {
                Assert.Equal(0, new ItemComparer(4, false).Compare(a, b));
                Assert.Equal(0, new ItemComparer(4, true).Compare(a, b));
            }
            string old = "2026/12/12 09:00:00", now = "2026/12/13 11:00:00";
            source[] list = { Station("old1", "", old), Station("new1", "", now), Station("old2", "", old), Station("new2", "", now) };
            // Ascending on column 4 puts the newer time first. Equal times keep their input order,
            // so new1 stays before new2 and old1 before old2.
            Sort.ShakerSort(list, new ItemComparer(4, false));
            Assert.Equal("new1,new2,old1,old2", Names(list));
            // desc reverses the times but not the order of ties.
            Sort.ShakerSort(list, new ItemComparer(4, true));
            Assert.Equal("old1,old2,new1,new2", Names(list));
        }

        /// <summary>Records s from a server on this machine with a writer of its own, until the stream ends.</summary>
        private static void Record(string dir, source s) {
            DataWriter dw = new DataWriter();
            Thread writer = new Thread(dw.FileWrite);
            writer.Start();
            Rec r = new Rec(dir, s, BufferCapacity.Buffer512, dw);
            ManualResetEvent ended = new ManualResetEvent(false);
            r.RecEnd += delegate { ended.Set(); };
            r.StartRec();
            // Fails the test if the stream has not ended within 10 seconds.
            Assert.True(ended.WaitOne(10000));
            // Keeps calling End until the writer thread exits, checking every 100 ms.
            do { dw.End(); } while (!writer.Join(100));
        }

        [Fact]
        public void RecFileNames() {
            string dir = JobTests.NewDir();
            // Each of the characters / : * ? " < > | \ in the name is expected to become a space
            // in the file name.
            source s = Station("a/b:c*d?e\"f<g>h|i\\j", "", "2024/01/01 12:00:00");
            s.srv = "127.0.0.1";
            // Two connections, one for each Record call.
            s.prt = JobTests.Serve(new byte[] { 1, 2, 3 }, 2).ToString();
            s.mnt = "/";
            Record(dir, s);
            Record(dir, s);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "a b c d e f g h i j(20240101).mp3")));
            // A second recording of the same station on the same day gets a -1 suffix instead of
            // overwriting the first file.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "a b c d e f g h i j(20240101)-1.mp3")));
        }

        [Fact]
        public void WriterWarnsOnceAndRefusesFileWriteWhileDataWaits() {
            string file = Path.Combine(JobTests.NewDir(), "a.mp3");
            DataWriter dw = new DataWriter();
            int queueOver = 0, bufferOver = 0, nowWriting = 0;
            dw.QueueOver += delegate { queueOver++; };
            dw.BufferOver += delegate { bufferOver++; };
            dw.NowWriting += delegate { nowWriting++; };
            // QueueOver is expected once, when the 26th chunk is waiting, and not again for the
            // 27th.
            for (int i = 1; i <= 27; i++) {
                dw.Enqueue(new WriteQueue { FileName = file, Data = new byte[1] });
                Assert.Equal(i >= 26 ? 1 : 0, queueOver);
            }
            Assert.Equal(0, bufferOver);
            // A 10 MiB chunk plus one more chunk push the waiting data over the limit, and
            // BufferOver must have fired exactly once.
            dw.Enqueue(new WriteQueue { FileName = file, Data = new byte[1048576 * 10] });
            dw.Enqueue(new WriteQueue { FileName = file, Data = new byte[1] });
            Assert.Equal(1, bufferOver);
            // Called on this thread with 29 chunks waiting after the warnings, it must raise
            // NowWriting once and return without creating the file.
            dw.FileWrite();
            Assert.Equal(1, nowWriting);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void WriterAppendsChunksToAnExistingFile() {
            string file = Path.Combine(JobTests.NewDir(), "a.mp3");
            // The file exists beforehand, so the test checks appending rather than replacing.
            File.WriteAllBytes(file, new byte[] { 1, 2 });
            DataWriter dw = new DataWriter();
            dw.Enqueue(new WriteQueue { FileName = file, Data = new byte[] { 3 } });
            dw.Enqueue(new WriteQueue { FileName = file, Data = new byte[] { 4, 5 } });
            Thread writer = new Thread(dw.FileWrite);
            // Only two small chunks wait and no warning was raised, so this FileWrite writes them
            // in order after the existing bytes.
            writer.Start();
            do { dw.End(); } while (!writer.Join(100));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(file));
        }

        [Fact]
        public void WriterKeepsEveryChunkFromStationsRecordingAtOnce() {
            string dir = JobTests.NewDir();
            DataWriter dw = new DataWriter();
            Thread writer = new Thread(dw.FileWrite);
            writer.Start();
            // Waits until the writer runs, because a FileWrite that starts after a warning writes nothing.
            dw.Enqueue(new WriteQueue { FileName = Path.Combine(dir, "first.mp3"), Data = new byte[1] });
            while (!File.Exists(Path.Combine(dir, "first.mp3"))) { Thread.Sleep(10); }
            // Each thread gets its own n from Select, so thread n writes only to its own file;
            // four threads enqueue 20000 one-byte chunks each at the same time.
            Thread[] recs = Enumerable.Range(0, 4).Select(n => new Thread(delegate () {
                for (int i = 0; i < 20000; i++) { dw.Enqueue(new WriteQueue { FileName = Path.Combine(dir, n + ".mp3"), Data = new byte[1] }); }
            })).ToArray();
            foreach (Thread t in recs) { t.Start(); }
            foreach (Thread t in recs) { t.Join(); }
            do { dw.End(); } while (!writer.Join(100));
            // Every file must be exactly 20000 bytes long, so no chunk is lost or written twice
            // under concurrent Enqueue.
            Assert.All(recs.Select((t, n) => new FileInfo(Path.Combine(dir, n + ".mp3")).Length), length => Assert.Equal(20000, length));
        }
    }
}
