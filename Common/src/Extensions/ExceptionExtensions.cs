/*
 * True only for a WebException that carries an HttpWebResponse with status 401 Unauthorized. Any
 * other exception, or one with no response, gives false.
 */
using System;
using System.Net;

namespace Common.Extensions
{
    public static class ExceptionExtensions
    {
        public static bool IsUnauthorizedStatusCode(this Exception ex)
        {
            return (ex as WebException)?.Response is HttpWebResponse res && res.StatusCode == HttpStatusCode.Unauthorized;
        }
    }
}
