/*
 * Wraps Polly retry policies: each operation runs once and is retried up to three more times with
 * a fixed three-second wait, and each failed attempt is logged through Serilog's static logger.
 * Any exception is retried unless it, or an exception in its InnerException chain, is a
 * WebException reporting a name-resolution failure or an HTTP 502; such an exception is rethrown
 * at once while SkipWebExceptions is true. The static constructor builds one shared synchronous
 * policy for the two single-argument Execute overloads. The other overloads build a fresh policy
 * per call, optionally narrowed by an exception filter and extended to retry on results that
 * handleResult accepts.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;

namespace Common
{
    public class RetryHelper
    {
        private const int RetryCount = 3;
        private const int RetryTimeFactor = 3;

        /// <summary>
        /// This flag is static, so every caller shares it. While it is false, offline WebExceptions
        /// are retried like any other error, and only Execute(Action) sets it back to true.
        /// </summary>
        public static bool SkipWebExceptions { get; set; } = true;

        private static readonly RetryPolicy _policy;

        static RetryHelper()
        {
            _policy = Policy
                .Handle<Exception>(e => !ExceptionOnSomeLevelSaysOffline(e))
                .WaitAndRetry(RetryCount, i => TimeSpan.FromSeconds(RetryTimeFactor), 
                    (exception, timeSpan, retryCount, context) =>
                    {
                        Log.Error(exception,
                            $"Error when doing operation with retry policy; Attempt # {retryCount}");
                    });

            // When Log.Logger is null, this sets up a file logger that rolls daily and also at 10
            // MB, writes unbuffered and unshared, and keeps 90 files.
            if (Log.Logger == null)
                Log.Logger = new LoggerConfiguration().WriteTo.File(
                        System.IO.Path.Combine("C:\\WebInstallerLogs", "RetryLog.txt"),
                        LogEventLevel.Verbose,
                        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        null,
                        10 * 1024 * 1024,
                        null,
                        false,
                        false,
                        null,
                        RollingInterval.Day,
                        true,
                        90)
                    .CreateLogger();
        }

        /// <summary>
        ///     The name resolution exception is thrown when there is no internet. We can't do the install becaue we don't have
        ///     internet.
        ///     The other thing we are looking at proxy server erros. Proxy servers can return 502 - BAD GATEWAY when there is no
        ///     internet.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static bool ExceptionOnSomeLevelSaysOffline(Exception e)
        {
            // The loop walks the InnerException chain, so an offline WebException wrapped in
            // another exception still stops retries. An AggregateException contributes only its
            // first inner exception this way.
            var currentException = e;

            while (currentException != null)
            {
                if (ExceptionSaysOffline(currentException)) return true;
                currentException = currentException.InnerException;
            }

            return false;
        }

        private static bool ExceptionSaysOffline(Exception e)
        {
            if (!SkipWebExceptions)
                return false;

            if (!(e is WebException we)) return false;

            // && binds tighter than ||, so the response is examined only when the status is not
            // NameResolutionFailure. For example, a WebException carrying a 502 response stops
            // retries, while one carrying a 503 is retried.
            return we.Status == WebExceptionStatus.NameResolutionFailure ||
                   we.Response is HttpWebResponse response &&
                   response.StatusCode == HttpStatusCode.BadGateway;
        }

        private static PolicyBuilder BuildPolicy(Func<Exception, bool> exceptionToHandle = null)
        {
            // With a filter, an exception is retried only when the filter accepts it and it is not
            // offline. Without one, every exception that is not offline is retried.
            return exceptionToHandle != null
                ? Policy.Handle<Exception>(e => exceptionToHandle.Invoke(e) && !ExceptionOnSomeLevelSaysOffline(e))
                : Policy.Handle<Exception>(e => !ExceptionOnSomeLevelSaysOffline(e));
        }

        /// <summary>
        /// Retries on the exceptions above and on each result that handleResult accepts.
        /// </summary>
        private static PolicyBuilder<TResult> BuildPolicy<TResult>(Func<TResult, bool> handleResult,
            Func<Exception, bool> exceptionToHandle)
        {
            // A null handleResult becomes a predicate that is always false, so only exceptions
            // trigger retries.
            return BuildPolicy(exceptionToHandle).OrResult(handleResult ?? (result => false));
        }

        public static Task ExecuteAsync(Func<Task> func, Action<Exception> onRetry,
            Func<Exception, bool> exceptionToHandle = null)
        {
            return BuildPolicy(exceptionToHandle)
                .WaitAndRetryAsync(RetryCount, i => TimeSpan.FromSeconds(RetryTimeFactor),
                    (ex, ts, retryCount, _) =>
                    {
                        Log.Error(ex, $"Error when doing operation with retry policy; Attempt # {retryCount}");
                        // onRetry runs after logging on each retry, not on the first attempt.
                        onRetry(ex);
                    })
                .ExecuteAsync(func);
        } 
        public static Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> func, Action<Exception> onRetry, Func<TResult, bool> handleResult = null, Func<Exception, bool> exceptionToHandle = null)
        {
            return BuildPolicy(handleResult, exceptionToHandle)
                .WaitAndRetryAsync(RetryCount, i => TimeSpan.FromSeconds(RetryTimeFactor), (ex, ts, retryCount, _) =>
                {
                    // ex is a DelegateResult. When a retry is caused by a result that handleResult
                    // accepted, ex.Exception is null and onRetry receives null. If every attempt
                    // yields such a result, the last result is returned rather than thrown.
                    Log.Error(ex.Exception, $"Error when doing operation with retry policy; Attempt # {retryCount}");
                    onRetry(ex.Exception);
                })
                .ExecuteAsync(func);
        }

        public static void Execute(Action action)
        {
            _policy.Execute(action);
            // This line is reached only when the action succeeds, so a throwing action leaves
            // SkipWebExceptions false for the next caller.
            if (!SkipWebExceptions)
                SkipWebExceptions = true;
        }

        public static TResult Execute<TResult>(Func<TResult> function)
        {
            // This uses the shared static policy, with no filter and no result check. Unlike
            // Execute(Action), it leaves SkipWebExceptions as it is.
            return _policy.Execute(function);
        }

        public static TResult Execute<TResult>(Func<TResult> function, Action<Exception> onRetry, Func<TResult, bool> handleResult = null, Func<Exception, bool> exceptionToHandle = null)
        {
            return BuildPolicy(handleResult, exceptionToHandle)
                .WaitAndRetry(RetryCount, i => TimeSpan.FromSeconds(RetryTimeFactor), (ex, ts, retryCount, _) =>
                    {
                        Log.Error(ex.Exception, $"Error when doing operation with retry policy; Attempt # {retryCount}");
                        onRetry(ex.Exception);
                    })
                .Execute(function);
        }
    }
}
