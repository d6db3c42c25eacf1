/*
 * Tests for RetryHelper.Execute: how many times an action runs while it keeps failing, that a
 * failed name lookup stops the retries at once, and that a result predicate can force a retry. The
 * expected counts mean a first run followed by at most three retries.
 */
using System;
using System.Net;
using Common;
using Xunit;

namespace IxreVex.Tests
{
    /// <summary>
    /// Each retry waits 3 seconds, so these are kept few.
    /// </summary>
    public class RetryHelperTests
    {
        [Fact]
        public void AnActionThatFailsTwiceRunsThreeTimes()
        {
            var runs = 0;

            RetryHelper.Execute(() =>
            {
                // Runs 1 and 2 throw and run 3 succeeds, so two retries are enough.
                if (++runs < 3)
                    throw new InvalidOperationException("not yet");
            });

            Assert.Equal(3, runs);
        }

        [Fact]
        public void AnActionThatAlwaysFailsThrowsAfterTheLastRetry()
        {
            var runs = 0;

            Assert.Throws<InvalidOperationException>(() => RetryHelper.Execute(() =>
            {
                runs++;
                throw new InvalidOperationException("never");
            }));

            // That is one first run plus three retries, after which the last exception escapes.
            Assert.Equal(4, runs);
        }

        [Fact]
        public void AFailedNameLookupIsNotRetried()
        {
            var runs = 0;

            Assert.Throws<WebException>(() => RetryHelper.Execute(() =>
            {
                runs++;
                throw new WebException("offline", WebExceptionStatus.NameResolutionFailure);
            }));

            // NameResolutionFailure is rethrown after a single run, and the generic overload does
            // the same.
            Assert.Equal(1, runs);
            Assert.Throws<WebException>(() => RetryHelper.Execute<int>(() =>
                throw new WebException("offline", WebExceptionStatus.NameResolutionFailure)));
        }

        [Fact]
        public void AResultThatIsHandledIsRetried()
        {
            var runs = 0;
            var retries = 0;

            // Each run returns its number. Results 1 and 2 meet r < 3, so each triggers the retry
            // callback, and 3 is returned, which leaves retries at 2.
            var result = RetryHelper.Execute(() => ++runs, e => retries++, handleResult: r => r < 3);

            Assert.Equal(3, result);
            Assert.Equal(2, retries);
            // With exceptionToHandle returning false, the exception passes straight through with
            // no retry.
            Assert.Throws<InvalidOperationException>(() => RetryHelper.Execute<int>(() => throw new InvalidOperationException("never"),
                e => retries++, exceptionToHandle: e => false));
        }
    }
}
