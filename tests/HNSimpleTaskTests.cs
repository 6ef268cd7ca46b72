/*
 * Checks that HNSimpleTask.StartTask runs a coroutine through every step before its finished
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using Tools;
using Xunit;

namespace HNNet.Tests
{
    public class HNSimpleTaskTests
    {
        private static IEnumerator Steps(List<string> done)
        {
            done.Add("first");
            yield return null;
            done.Add("second");
        }

        [Fact]
        public void CoroutineRunsThenFinishedCallback()
        {
            var done = new List<string>();

            HNSimpleTask.StartTask(Steps(done), () => done.Add("finished"));

            // Asserted right after StartTask, so the whole run, callback last, must be over by the
            // time it returns.
            Assert.Equal(new[] { "first", "second", "finished" }, done);
        }
    }
}
