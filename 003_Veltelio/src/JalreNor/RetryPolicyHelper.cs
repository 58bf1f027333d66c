using System;
using Polly;
using Polly.Retry;
using Veltelio.UnityWebService.Client;

namespace JalreNor
{
    public static class RetryPolicyHelper
    {
        /// <summary>
        /// Retries three times, after 2, 4 and 8 seconds, when the server cannot be reached or
        /// fails; an answer that refuses the request (a status below 500) is not retried.
        /// </summary>
        public static AsyncRetryPolicy SetupRetryPolicy { get; } = Policy
            .Handle<Exception>(e => !(e is ApiException apiException && apiException.StatusCode < 500))
            .WaitAndRetryAsync(3, attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)));
    }
}
