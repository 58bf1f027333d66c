/*
 * Handles the text protocol of a traffic server connection: the encoding handshake, ping replies,
 * login outcomes and database event lines. Anything else goes to BaseMessageParser. Each call runs
 * inside an operation-id scope taken from the message header. Matching uses an
 * invariant-uppercased copy of the text, while event fields are read from the original text. Login
 * failures become OnConnectionProblem calls with a delay chosen per status. An event line is split
 * into fields, with timestamp fields converted to DateTime, before being delivered to
 * TrafficServerClient.OnEventReceived.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Veltelio;
using Veltelio.Util;

namespace Veltelio
{
    public class BasicTrafficMessageParser : IMessageParser
    {
        /// <summary>
        /// Event timestamps count seconds from 1980-01-01. One epoch has unspecified kind for
        /// local-style values, and the other is UTC for values marked with "U".
        /// </summary>
        private static DateTime _nineteenEighty = new DateTime(1980, 1, 1);
        private static DateTime _nineteenEightyUtc = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        ~BasicTrafficMessageParser()
        {
        }

        public IMessageParser BaseMessageParser { get; set; }

        public virtual async Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos) 
        {
            // The scope covers the whole call, including the awaited OnConnectionProblem calls and
            // the base parser.
            using (new Util.OperationContext.DisposableOperationId(message.Header.OperationId))
            {
                if (message.Type == ControllerMessageType.Raw)
                {
                    string messageUpper = message.Value.ToUpperInvariant();

                    if (messageUpper == "WELCOME")
                    {
                        // The server's WELCOME is answered with a request for unicode. The
                        // encoding changes only when the server sends back "UNICODE ON".
                        controllerClient.WriteMessage("unicode on", true);
                    }
                    else if (messageUpper == "UNICODE ON")
                    {
                        controllerClient.SetEncoding(Encoding.UTF8);
                    }
                    else if (messageUpper.StartsWith("PONG "))
                    {
                        controllerClient.PingUpdate(message.Value.Substring("PONG ".Length));
                    }
                    else if (messageUpper.StartsWith("LOGIN ") || messageUpper.StartsWith("LOGIN-TO "))
                    {
                        // "LOGIN-TO C7 OFFLINE 90" gives parts ["C7", "OFFLINE", "90"]. parts[0]
                        // names the controller and parts[1] is the status. All tokens are
                        // uppercased.
                        var parts = (messageUpper.StartsWith("LOGIN ")
                            ? messageUpper.Substring("LOGIN ".Length)
                            : messageUpper.Substring("LOGIN-TO ".Length)).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // A login line with fewer than two tokens, or with a status not listed
                        // below, produces no action.
                        if (parts.Length > 1)
                        {
                            switch (parts[1])
                            {
                                case "UNKNOWN":
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1));
                                    break;
                                case "GOTO":
                                    // The new host is taken from the uppercased text. It is set
                                    // before OnConnectionProblem so the one-second delay leads to
                                    // the new address.
                                    var addr = parts[2];
                                    controllerClient.Host = addr;
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromSeconds(1));
                                    break;
                                case "BAD-KARMA":
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1));
                                    break;
                                case "INVALID-TOKEN":
                                    // INVALID-TOKEN waits ten minutes. Every other failure status
                                    // here waits one minute, and GOTO waits one second.
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(10));
                                    break;
                                case "INSUFFICIENT-ACCESS":
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1));
                                    break;
                                case "INVALID-CREDENTIALS":
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1));
                                    break;
                                case "NOT-AN-ADMIN":
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1));
                                    break;
                                case "FAILED":
                                    // The reason text after "FAILED" is rebuilt with single spaces
                                    // and is in upper case.
                                    var errorMessage = String.Join(" ", parts.Skip(2));
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1), new Exception(errorMessage));
                                    break;
                                case "OFFLINE":
                                    int offlineSeconds = 0;
                                    if (parts.Length > 2)
                                    {
                                        // A missing or unparsable count leaves offlineSeconds at
                                        // 0, so the reported time is simply now.
                                        parts[2].TryParseInvariantInt(out offlineSeconds);
                                    }
                                    // With "OFFLINE 90" the message shows the UTC time 90 seconds
                                    // before now.
                                    await controllerClient.OnConnectionProblem(TimeSpan.FromMinutes(1), new Exception($"Controller {parts[0]} offline since {DateTime.UtcNow.AddSeconds(-offlineSeconds).ToMilitaryDateTime(true)}"));
                                    break;
                            }
                        }
                    }
                    else if (messageUpper.StartsWith("DB:EVENT,", StringComparison.Ordinal))
                    {
                        // "DB:EVENT,<t>100,'door','opened'" parses to 1980-01-01 00:01:40, "door"
                        // and "opened". The first field is unquoted, and the next two are quoted
                        // strings.
                        List<object> values = new List<object>();
                        int startPos = ("DB:EVENT,").Length;
                        while (startPos < message.Value.Length)
                        {
                            if (message.Value[startPos] == '\'')
                            {
                                // startPos moves past the opening quote, so the value excludes it.
                                int quotePos = ++startPos;
                                for (; quotePos < message.Value.Length; quotePos++)
                                {
                                    // A quote counts as closing only when a comma or the end of
                                    // text follows. Embedded quotes stay in the value, and an
                                    // unterminated value runs to the end.
                                    if (message.Value[quotePos] == '\'' && (quotePos + 1 >= message.Value.Length || message.Value[quotePos + 1] == ','))
                                    {
                                        break;
                                    }
                                }
                                values.Add(message.Value.Substring(startPos, quotePos - startPos));
                                // Skips the closing quote and the comma after it. At the end of
                                // text this pushes startPos past the length and ends the loop.
                                startPos = quotePos + 2; // skip on '
                            }
                            else
                            {
                                int commaPos = message.Value.IndexOf(',', startPos);
                                string elem = message.Value.Substring(startPos, (commaPos != -1 ? commaPos : message.Value.Length) - startPos);
                                // Only fields starting with "<t>" become values. Any other
                                // unquoted field is stored as null so later fields keep their
                                // positions.
                                if (elem.StartsWith("<t>"))
                                {
                                    // The "U" marker is checked on the original text, so a
                                    // lowercase "u" falls to the unmarked branch and its parse
                                    // fails to null.
                                    if (elem.Length > 3 && elem[3] == 'U')
                                    {
                                        if (long.TryParse(elem.Substring(("<t>U").Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out long unixSecs))
                                        {
                                            // UTC seconds are converted to local time. "<t>U60"
                                            // becomes 1980-01-01 00:01:00 UTC shown in local time.
                                            values.Add(_nineteenEightyUtc.AddSeconds(unixSecs).ToLocalTime());
                                        }
                                        else
                                        {
                                            values.Add(null);
                                        }
                                    }
                                    else
                                    {
                                        if (long.TryParse(elem.Substring(("<t>").Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out long th80Secs))
                                        {
                                            // Unmarked seconds are added to the unspecified-kind
                                            // epoch and left as they are.
                                            values.Add(_nineteenEighty.AddSeconds(th80Secs));
                                        }
                                        else
                                        {
                                            values.Add(null);
                                        }
                                    }
                                }
                                else
                                {
                                    values.Add(null);
                                }

                                // A field with no following comma is the last, so parsing stops.
                                if (commaPos == -1)
                                {
                                    break;
                                }
                                else
                                {
                                    startPos = commaPos + 1;
                                }
                            }
                        }

                        // The event is raised only when it starts with a date and two strings.
                        // Extra fields are ignored, and any other shape is dropped.
                        if (values.Count >= 3 && values[0] is DateTime eventDate && values[1] is string eventSource && values[2] is string eventData)
                        {
                            (controllerClient as TrafficServerClient).OnEventReceived(eventDate, eventSource, eventData);
                        }
                    }
                    else if (BaseMessageParser != null)
                    {
                        // The negative position tells a BasicControllerMessageParser to take the
                        // operation from the text itself.
                        await BaseMessageParser.ParseMessageAsync(controllerClient, message, string.Empty, -2).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
