/*
 * Tests HNReadFile.StartRead, which reports through a callback. A helper waits up to 5 s for that
 * callback and returns the result object and its data. The cases are an existing file, a missing
 * file and many simultaneous reads of one path.
 */
using System;
using System.IO;
using System.Threading;
using Tools;
using Xunit;

namespace HNNet.Tests
{
    public class HNReadFileTests
    {
        /// <summary>
        /// read and done are written in the callback and read only after called.Wait returns, so
        /// the event both bounds a lost callback and orders those writes before the reads.
        /// </summary>
        private static HNReadFile ReadAndWait(string path, out byte[] data)
        {
            byte[] read = null;
            HNReadFile done = null;
            using (var called = new ManualResetEventSlim())
            {
                HNReadFile.StartRead(path, r =>
                {
                    read = r.data;
                    done = r;
                    called.Set();
                });
                Assert.True(called.Wait(5000));
            }
            data = read;
            return done;
        }

        [Fact]
        public void ExistingFileBytesReachTheCallback()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });

            HNReadFile done = ReadAndWait(path, out byte[] data);

            Assert.False(done.haveError);
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
            File.Delete(path);
        }

        [Fact]
        public void ReadsOfOnePathStartingAndEndingAtOnceKeepTheTableWhole()
        {
            string path = Path.GetTempFileName();
            var starts = new Thread[2];
            Exception failed = null;
            for (int t = 0; t < starts.Length; t++)
            {
                starts[t] = new Thread(() =>
                {
                    try
                    {
                        for (int i = 0; i < 20000; i++) HNReadFile.StartRead(path, r => { });
                    }
                    catch (Exception e)
                    {
                        // An exception from either thread lands here and fails Assert.Null once
                        // both have ended.
                        failed = e;
                    }
                });
                starts[t].Start();
            }

            // Polls for as long as either starter thread is still running.
            while (starts[0].IsAlive || starts[1].IsAlive)
            {
                Assert.Equal(0.0f, HNReadFile.GetReadProcess(path));
            }

            Assert.Null(failed);
            File.Delete(path);
        }

        [Fact]
        public void MissingFileSetsErrorAndStillCallsBack()
        {
            // A random name in the temp folder that nothing here creates, so the file does not
            // exist.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            HNReadFile done = ReadAndWait(path, out byte[] data);

            // A missing file must still call back, with haveError set and data left null.
            Assert.True(done.haveError);
            Assert.Null(data);
        }
    }
}
