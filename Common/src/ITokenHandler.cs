/*
 * Contract for an object that keeps an access token with an expiry, a refresh token, a primary
 * domain and secondary domains, with Reset.
 */
using Common.ShareDtos;
using System;
using System.Collections.Generic;

namespace Common
{
    public interface ITokenHandler
    {
        string PrimaryDomain { get; set; }

        string GetAccessToken(bool skipCache = false);

        void SetAccessToken(string token, DateTime expirationDate);

        string RefreshToken { get; set; }

        List<string> SecondaryDomains { get; set; }

        void Reset();
    }
}
