/*
 * Base class that runs DoServiceWork repeatedly on a thread-pool task, waiting WorkInterval
 * between runs, until Stop is called. A run's loop ends when IsRunning is false or when a later
 * Start has replaced _tokenSource. CancelCurrentWork cancels the pending wait; the loop then
 * installs a fresh token source, skips one DoServiceWork call and waits again. Exceptions from the
 * work and from Start and Stop are swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    public abstract class WorkerService
    {
        private CancellationTokenSource _tokenSource;

        public bool IsRunning { get; private set; }

        protected TimeSpan WorkInterval { get; set; }

        public void Start(TimeSpan interval)
        {
            // A second Start while running is ignored, including its new interval.
            if (IsRunning) return;
            try
            {
                IsRunning = true;
                _tokenSource = new CancellationTokenSource();
                WorkInterval = interval;
                Task.Run(StartWorking, _tokenSource.Token);
            }
            catch
            {
                // Do nothing
            }
        }

        public void Stop()
        {
            try
            {
                IsRunning = false;
                // Before any Start, _tokenSource is null; the resulting exception is swallowed.
                _tokenSource.Cancel();
            }
            catch
            {
                // Do nothing
            }
        }

        protected abstract void DoServiceWork();

        private async Task StartWorking()
        {
            var canceledCurrentWork = false;
            // This run's own source: once Stop and a new Start have replaced it, this run ends.
            var tokenSource = _tokenSource;
            while (IsRunning && tokenSource == _tokenSource)
            {
                try
                {
                    // After a cancellation, one DoServiceWork call is skipped and the full
                    // interval is waited again, so a cancel during the wait restarts it from zero.
                    if (!canceledCurrentWork)
                    {
                        try
                        {
                            DoServiceWork();
                        }
                        catch
                        {
                            // The interval is still kept before the next run
                        }
                    }
                    else
                        canceledCurrentWork = false;
                    await Task.Delay(WorkInterval, tokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    canceledCurrentWork = true;
                    var renewed = new CancellationTokenSource();
                    // The fresh source is installed only if no later Start has replaced this run's
                    // source. If one has, tokenSource stays stale and the loop condition ends this
                    // run; after Stop, IsRunning is false and the loop ends either way.
                    if (Interlocked.CompareExchange(ref _tokenSource, renewed, tokenSource) == tokenSource)
                        tokenSource = renewed;
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// The token is never passed to DoServiceWork, so a call already running finishes. The
        /// following wait then ends at once and the next work call is skipped, which keeps one
        /// interval between runs.
        /// </summary>
        protected virtual void CancelCurrentWork()
        {
            _tokenSource.Cancel();
        }
    }
}
