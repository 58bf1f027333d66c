/*
 * Wraps a failed HttpResponseMessage in an exception whose message reads "status (reason)", for
 * example "NotFound (Not Found)", and keeps the response so handlers can read its body.
 */
using System;
using System.Globalization;
using System.Net.Http;

namespace Veltelio
{
    public class HttpResponseException : Exception
    {
        /// <summary>
        /// responseMessage must not be null, because its StatusCode is read while building the base
        /// message.
        /// </summary>
        public HttpResponseException(HttpResponseMessage responseMessage) : base(string.Format(CultureInfo.InvariantCulture,
                "{0} ({1})",
                (object)responseMessage.StatusCode,
                (object)responseMessage.ReasonPhrase))
        {
            Response = responseMessage;
        }

        public HttpResponseMessage Response { get; protected set; }

        public string ContentAsString
        {
            get
            {
                // The first call blocks on the async read and caches the text, so later calls
                // return the cached string without reading again.
                if (_contentAsString == null)
                {
                    _contentAsString = Response.Content.ReadAsStringAsync().Result;
                }
                return _contentAsString;
            }
        }

        private string _contentAsString;
    }
}
