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
            while (IsRunning)
            {
                try
                {
                    if (!canceledCurrentWork)
                        DoServiceWork();
                    else
                        canceledCurrentWork = false;
                    await Task.Delay(WorkInterval, _tokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    canceledCurrentWork = true;
                    _tokenSource = new CancellationTokenSource();
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        protected virtual void CancelCurrentWork()
        {
            _tokenSource.Cancel();
        }
    }
}
