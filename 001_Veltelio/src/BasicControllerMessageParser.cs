/*
 * Routes raw text lines from a controller connection to callbacks on ControllerClient.
 * ParseMessageAsync first moves to the thread pool. It then checks for a one-time profile-error
 * marker and for a firmware/server announcement. Otherwise it splits the text into an operation
 * word, an id and a trailing parameter. Connection, login, error and app announcements go straight
 * to the client. A fixed set of remote commands goes through OnCommandProcessing, which maps the
 * operation to a CommandType and may drop or reject it before calling OnCommandReceived. The only
 * state kept between messages is whether the profile error has already been reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Veltelio.Util;

namespace Veltelio
{
    public class BasicControllerMessageParser : IMessageParser
    {
        /// <summary>
        /// Set after the first message containing "magic" is reported, so OnProfileError fires at
        /// most once per parser instance. Later messages containing "magic" fall through to the
        /// other checks.
        /// </summary>
        protected bool ProfileErrorReported;
        ~BasicControllerMessageParser()
        {
        }

        public IMessageParser BaseMessageParser { get; set; }

        /// <summary>
        /// Converts each token to the most specific value it parses as. Double is tried first, and
        /// the int branch is reached only when the double attempt fails. A token matching neither
        /// is kept as the original string, so the result has the same length and order as the
        /// input.
        /// </summary>
        private static object[] TryParseIt(string[] inputs)
        {
            double outValue;
            int outIntValue;
            List<object> results = new List<object>();
            for (int i = 0; i < inputs.Count(); ++i)
            {
                if (inputs[i].TryParseInvariantDouble(out outValue))
                {
                    results.Add(outValue);
                }
                else if (inputs[i].TryParseInvariantInt(out outIntValue))
                {
                    results.Add(outIntValue);
                }
                else
                {
                    results.Add(inputs[i]);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// A negative iPos means the operation is the text before the first space. A non-negative
        /// iPos means the caller supplies the operation in strOperation and iPos is where it ends
        /// in the text.
        /// </summary>
        public virtual async Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPos) 
        {
            //Implicitly continue the execution in a thread-pool, as auto test requires it for "wait to connect" during class initialization
            await Task.Yield();

            if (message.Type == ControllerMessageType.Raw)
            {
                // Despite the name, this holds the unmodified text, so every operation match below
                // is case-sensitive.
                string messageUpper = message.Value;

                // The "magic" search ignores case. Once the flag is set, this branch is skipped
                // for good.
                if (!ProfileErrorReported && message.Value.IndexOf("magic", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    controllerClient.OnProfileError(message);
                    ProfileErrorReported = true;
                }
                else if (messageUpper.StartsWith("FW=") && messageUpper.IndexOf("http=", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // Requires both a leading "FW=" and an "http=" somewhere in the text.
                    controllerClient.OnServerDiscovered(message);
                }
                else
                {
                    // With no space and no supplied position, index stays -1 and the message is
                    // ignored. A single-word command such as "QuitApp" therefore does nothing.
                    int index = iPos < 0 ? messageUpper.IndexOf(' ') : iPos;
                    if (index != -1)
                    {
                        string operation = iPos < 0 ? messageUpper.Substring(0, index) : strOperation;

                        switch (operation)
                        {
                            case "PONG":
                                // Hands over everything after "PONG ", so the text is assumed to
                                // carry at least that prefix.
                                controllerClient.PingUpdate(message.Value.Substring("PONG ".Length));
                                break;
                            case "<connect":
                                controllerClient.OnConnectMessage();
                                break;
                            case "login-to":
                            case "login":
                                controllerClient.OnLoginResponseAnnouncement(message);
                                break;
                            case "ahc":
                                controllerClient.OnConnectionAnnouncement(message);
                                break;
                            case "err:":
                                controllerClient.OnErrorResponseAnnouncement(message);
                                break;
                            case "APP":
                                controllerClient.OnAppCommandsAnnouncement(message);
                                break;
                            case "sendlog":
                            case "SendLog":
                                OnSendlogProcessing(controllerClient, message);
                                break;
                            case "DebugLog":
                            case "LogState":
                            case "QuitApp":
                            case "UpdateProject":
                            case "UpdatePanelInfo":
                            case "UpdateZoneInfo":
                            case "UpdateSoftware":
                            case "SendFatalLog":
                            case "WriteLogLine":
                            case "ShowMessage":
                            case "GetStatus":
                                {
                                    // For "GetStatus 42 full now", index is 9. The id ends at the
                                    // space found from 10, which is 12, giving "42". The parameter
                                    // starts after that same space, giving "full now".
                                    string id = ExtractIdInCommand(messageUpper, index);
                                    string parameter = ExtractParameterInCommand(messageUpper, messageUpper.IndexOf(' ', index + 1));

                                    if (operation.Equals("UpdateProject", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The client is cleaned before the command is raised, so
                                        // handlers of UpdateProject see the cleaned state.
                                        controllerClient.CleanClientAfterRehash();
                                    }

                                    OnCommandProcessing(controllerClient, message, operation, id, parameter);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the token between fromPosition+1 and the next space, or the rest of the text
        /// when no space follows. For "QuitApp 7" with fromPosition 7 this gives "7".
        /// </summary>
        private string ExtractIdInCommand(string value, int fromPosition)
        {
            int commandFinalPosition = -1;
            if ((commandFinalPosition = value.IndexOf(' ', fromPosition + 1)) != -1)
            {
                return value.Substring(fromPosition + 1, commandFinalPosition - (fromPosition + 1));
            }

            return value.Substring(fromPosition + 1);
        }

        /// <summary>
        /// An input of -1 means no space follows the id, which yields an empty parameter instead of
        /// a substring.
        /// </summary>
        private string ExtractParameterInCommand(string value, int fromPosition)
        {
            if (fromPosition == -1)
            {
                return string.Empty;
            }

            return value.Substring(fromPosition + 1);
        }

        /// <summary>
        /// Only a non-null commandType reaches OnCommandReceived. Any return or unmatched case ends
        /// the command silently, apart from the DebugLog reply.
        /// </summary>
        private void OnCommandProcessing(ControllerClient controllerClient, ControllerMessage message, string operation, string id, string inCommandParameter)
        {
            //Guard to parse few CommandType enums to avoid very long blocks of code
            CommandType? commandType = default;
            switch (operation)
            {
                case "UpdateProject":
                    commandType = CommandType.UpdateProject;
                    break;
                case "UpdatePanelInfo":
                    commandType = CommandType.UpdatePanelInfo;
                    break;
                case "UpdateZoneInfo":
                    commandType = CommandType.UpdateZoneInfo;
                    break;
                case "QuitApp":
                    commandType = CommandType.QuitApp;
                    break;
                case "SendFatalLog":
                    // An id of "*" (any case) drops SendFatalLog entirely. LogState does the same.
                    if (id.Equals("*", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    else
                    {
                        commandType = CommandType.SendFatalLog;
                    }
                    break;
                case "DebugLog":
                    if (string.IsNullOrEmpty(inCommandParameter))
                    {
                        // DebugLog without a parameter is answered on the connection with an
                        // echoall notice instead of being raised.
                        controllerClient.WriteMessage("echoall \"DebugLog could not be completed as it missing value\"", true);
                        return;
                    }
                    else
                    {
                        commandType = CommandType.DebugLog;
                    }
                    break;
                case "ShowMessage":
                    commandType = CommandType.ShowMessage;
                    break;
                case "LogState":
                    if (id.Equals("*", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    else
                    {
                        commandType = CommandType.LogState;
                    }
                    break;
                case "WriteLogLine":
                    commandType = CommandType.WriteLogLine;
                    break;
                case "GetStatus":
                    commandType = CommandType.GetStatus;
                    break;
                case "UpdateSoftware":                    
                    commandType = CommandType.UpdateSoftware;
                    break;
                default:
                    break;
            }

            if (commandType.HasValue)
            {
                controllerClient.OnCommandReceived(message, commandType.Value, id, inCommandParameter);
            }
        }

        /// <summary>
        /// Sendlog bypasses CommandType mapping and id or parameter extraction and is passed to the
        /// client whole.
        /// </summary>
        private void OnSendlogProcessing(ControllerClient controllerClient, ControllerMessage message)
        {
            controllerClient.OnSendlog(message);
        }
    }
}
