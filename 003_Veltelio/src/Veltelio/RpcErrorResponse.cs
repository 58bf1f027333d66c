/*
 * Mutable error payload that holds an HTTP status code along with message and stack trace text.
 */
using System.Net;

namespace Veltelio {
    public class RpcErrorResponse {
        public HttpStatusCode StatusCode {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }
        public string StackTrace {
            get;
            set;
        }
    }
}
