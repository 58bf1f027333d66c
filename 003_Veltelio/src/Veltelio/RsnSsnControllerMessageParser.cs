/*
 * Parses text lines from a controller: RSN and SSN lines update cached controller objects, and
 * every other message goes to the base parser. Both line kinds carry a short id, name, type,
 * enabled flag, state and then type-specific values, separated by spaces. The short id selects a
 * group of ControllerObject entries from the client, and each entry handled is set from the same
 * fields. SSN marks objects as Received, while RSN only updates objects that already carry that
 * flag. After an RSN or SSN line, the raw line may be recorded per short id in the client's
 * LatestFuncUpdates.
 */
using Veltelio.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
    /// <summary>
    /// Represents controller message parser.
    /// </summary>
    public class RsnSsnControllerMessageParser : BasicControllerMessageParser
    {
        /// <summary>
        /// Set when the current line is RSN or SSN. It is reset at the start of each call and read
        /// after the switch to decide whether the line goes into LatestFuncUpdates.
        /// </summary>
        private bool _isFuncUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="RsnSsnControllerMessageParser"/> class.
        /// </summary>
        public RsnSsnControllerMessageParser()
        { }

        /// <summary>
        /// Finalizes an instance of the <see cref="RsnSsnControllerMessageParser"/> class.
        /// </summary>
        ~RsnSsnControllerMessageParser()
        {
            Console.WriteLine($"{nameof(RsnSsnControllerMessageParser)} disposing");
        }

        /// <summary>
        /// Turns each token into a double if it parses as one, else an int, else keeps the string,
        /// preserving order. Because double is tried first, a token accepted by both parsers
        /// becomes a double; for example "21.5" gives 21.5 and "abc" stays "abc".
        /// </summary>
        private static object[] TryParseIt(string[] inputs)
        {
            var array = new List<object>();
            for (int index = 0; index < inputs.Count(); index++)
            {
                if (inputs[index].TryParseInvariantDouble(out var valueDouble))
                {
                    array.Add(valueDouble);
                    continue;
                }

                if (inputs[index].TryParseInvariantInt(out var valueInt))
                {
                    array.Add(valueInt);
                    continue;
                }

                array.Add(inputs[index]);
            }

            return array.ToArray();
        }

        /// <inheritdoc/>
        public override async Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPoss)
        {
            // The field is reset here because it lives on the instance, not the call.
            _isFuncUpdate = false;
            // These start at their nothing-parsed values and are filled in while an RSN or SSN
            // line is read, then used for the LatestFuncUpdates entry; funcShortId stays -1 if the
            // short id is never parsed.
            var funcShortId = -1;
            ControllerObjectType funcType = ControllerObjectType.NotDefined;
            string funcName = string.Empty;
            // Every message is logged here, lines or not, before any parsing.
            controllerClient.ControllerLogger?.LogDebug($"[{controllerClient.ClientHash}] >>>>> {message.Value}");
            // Yields, so the rest of the parse runs as a continuation and the caller gets control
            // back first.
            await Task.Yield();
            if (message.Type == MessageType.Line)
            {
                string myStr = message.Value;
                // A line with no space matches no keyword and is neither parsed here nor passed to
                // the base parser.
                int pos1 = myStr.IndexOf(' ');

                // Parse Result.
                if (pos1 != -1)
                {
                    // The first token is the keyword, for example "RSN" from "RSN 12 Heat 5 1 2
                    // 21.5"; the switch matches it case-sensitively.
                    string strResult = myStr[..pos1];

                    switch (strResult)
                    {
                        case "RSN":
                            // Counted as a function update even when the objects are missing or
                            // the id fails to parse, so the line can still be recorded after the
                            // switch.
                            _isFuncUpdate = true;
                            if (controllerClient.IsObjectsExist)
                            {
                                // Parse Number
                                int pos2 = myStr.IndexOf(' ', pos1 + 1);
                                // The short id lies between the first and second space. In "RSN 12
                                // Heat 5 1 2 21.5", pos1 is 3, pos2 is 6 and the id is 12.
                                if (pos2 != -1 && (myStr.Substring(pos1 + 1, pos2 - (pos1 + 1))).TryParseInvariantInt(out var itemShortID))
                                {
                                    funcShortId = itemShortID;
                                    var controllerObjects = controllerClient.TryToGetObjects(itemShortID);
                                    // With no group for this short id the call ends here, so the
                                    // line is not recorded in LatestFuncUpdates either.
                                    if (controllerObjects == null)
                                    {
                                        return;
                                    }

                                    // RSN only touches objects already flagged Received, which SSN
                                    // sets. The filter is lazy and is re-evaluated by Count and
                                    // ElementAt on every pass, but the data state passed to Set
                                    // keeps the Received bit, so the same objects are seen each
                                    // time.
                                    IEnumerable<ControllerObject> filteredControllerObjects = controllerObjects.Where(o => (o.DataState & ControllerObjectDataState.Received) == ControllerObjectDataState.Received);
                                    for (var idx = 0; idx < filteredControllerObjects.Count(); idx++)
                                    {
                                        ControllerObject controllerObject = filteredControllerObjects.ElementAt(idx);
                                        string strFuncName = controllerObject.Name;
                                        ControllerObjectType objectType = controllerObject.Type;
                                        bool enabled = controllerObject.Enabled;
                                        int curState = controllerObject.State;
                                        // pos1 and pos2 are saved here and restored at the end of
                                        // the pass. Every object in the group then re-reads the
                                        // same fields from the same positions and gets the same
                                        // name, type, enabled flag, state and values.
                                        int pos1s = pos1;
                                        int pos2s = pos2;
                                        // Each field is read between two spaces, with pos1 and
                                        // pos2 leapfrogging. In the example the name "Heat" lies
                                        // between 6 and 11, the type "5" between 11 and 13,
                                        // enabled "1" ends at 15 and state "2" ends at 17.
                                        pos1 = myStr.IndexOf(' ', pos2 + 1);
                                        if (pos1 != -1)
                                        {
                                            strFuncName = myStr.Substring(pos2 + 1, pos1 - (pos2 + 1));
                                            funcName = strFuncName;
                                            pos2 = myStr.IndexOf(' ', pos1 + 1);
                                            if (pos2 != -1)
                                            {
                                                // A type that fails to parse keeps the object's
                                                // current type.
                                                if ((myStr.Substring(pos1 + 1, pos2 - (pos1 + 1))).TryParseInvariantInt(out var parsingValue1))
                                                {
                                                    objectType = (ControllerObjectType)parsingValue1;
                                                    // The object's Type changes here, before Set, so the
                                                    // value branches below that test
                                                    // controllerObject.Type already see the new type.
                                                    controllerObject.Type = objectType;
                                                    funcType = objectType;
                                                }

                                                pos1 = myStr.IndexOf(' ', pos2 + 1);
                                                if (pos1 != -1)
                                                {
                                                    if ((myStr.Substring(pos2 + 1, pos1 - (pos2 + 1))).TryParseInvariantInt(out var parsingValue2))
                                                    {
                                                        // Any nonzero integer counts as enabled; a
                                                        // non-integer keeps the current flag.
                                                        enabled = parsingValue2 != 0;
                                                    }

                                                    pos2 = myStr.IndexOf(' ', pos1 + 1);
                                                    // The state must be followed by a space to reach
                                                    // value parsing; in the example state 2 is parsed
                                                    // and the values start right after pos2, at "21.5".
                                                    if (pos2 != -1 && (myStr.Substring(pos1 + 1, pos2 - (pos1 + 1))).TryParseInvariantInt(out var parsingValue3))
                                                    {
                                                        curState = parsingValue3;
                                                        // A Memory object takes a single value: only the
                                                        // first token after the state is read.
                                                        if (controllerObject.Type == ControllerObjectType.Memory)
                                                        {
                                                            bool valueSet = false;
                                                            // Steps past the space that ended the state; the
                                                            // loop then skips any further whitespace before the
                                                            // value.
                                                            pos2++;
                                                            for (; pos2 < myStr.Length && !valueSet; pos2++)
                                                            {
                                                                char cur_char = myStr[pos2];
                                                                if (!Char.IsWhiteSpace(cur_char))
                                                                {
                                                                    bool dotFound = false;
                                                                    // Setting valueSet makes the outer loop stop after
                                                                    // this token, whatever its kind.
                                                                    valueSet = true;
                                                                    switch (cur_char)
                                                                    {
                                                                        // A leading digit or minus starts a number token
                                                                        // that runs to the next whitespace. A dot anywhere
                                                                        // in it selects double parsing, otherwise int, so
                                                                        // "21.5" stores 21.5 and "-3" stores -3; a token
                                                                        // that fails its parse stores null.
                                                                        case '-':
                                                                        case '0':
                                                                        case '1':
                                                                        case '2':
                                                                        case '3':
                                                                        case '4':
                                                                        case '5':
                                                                        case '6':
                                                                        case '7':
                                                                        case '8':
                                                                        case '9':
                                                                            {
                                                                                // pos1 marks the token start and pos2 stops on the
                                                                                // whitespace or end of line after it, so the
                                                                                // substring is exactly the token.
                                                                                pos1 = pos2++;
                                                                                for (; pos2 < myStr.Length && !Char.IsWhiteSpace(myStr[pos2]); pos2++)
                                                                                {
                                                                                    if (myStr[pos2] == '.')
                                                                                    {
                                                                                        dotFound = true;
                                                                                    }
                                                                                }

                                                                                string strNumber = myStr.Substring(pos1, pos2 - pos1);

                                                                                if (dotFound)
                                                                                {
                                                                                    if (strNumber.TryParseInvariantDouble(out var parsedDouble))
                                                                                    {
                                                                                        // Every RSN update clears the NeedManuallyGet bit
                                                                                        // and keeps the other data-state bits.
                                                                                        controllerObject.Set( strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, parsedDouble);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, null);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (strNumber.TryParseInvariantInt(out var parsedInt))
                                                                                    {
                                                                                        controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, parsedInt);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, null);
                                                                                    }
                                                                                }

                                                                                break;
                                                                            }

                                                                        case '"':
                                                                            {
                                                                                // A quoted value runs to a quote that is followed by
                                                                                // a space or ends the line; any other quote is kept
                                                                                // as text. For example "a"b" x gives a"b, and with
                                                                                // no closing quote the rest of the line is taken.
                                                                                List<char> objText = [];
                                                                                pos2++;
                                                                                for (; pos2 < myStr.Length; pos2++)
                                                                                {
                                                                                    cur_char = myStr[pos2];
                                                                                    if (cur_char == '"')
                                                                                    {
                                                                                        if (pos2 + 1 >= myStr.Length || myStr[pos2 + 1] == ' ')
                                                                                        {
                                                                                            break;
                                                                                        }

                                                                                        objText.Add('"');
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        objText.Add(cur_char);
                                                                                    }
                                                                                }

                                                                                // The collected characters, without the enclosing
                                                                                // quotes, become the value.
                                                                                controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, new string(objText.ToArray()));
                                                                                break;
                                                                            }

                                                                        default:
                                                                            // Any other first character makes the token be
                                                                            // skipped and null stored as the value.
                                                                            pos2++;
                                                                            for (; pos2 < myStr.Length && !Char.IsWhiteSpace(myStr[pos2]); pos2++)
                                                                            {
                                                                            }

                                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, null);
                                                                            break;
                                                                    }
                                                                }
                                                            }

                                                            // Only whitespace, or nothing, followed the state,
                                                            // so Set is called without a value argument.
                                                            if (!valueSet)
                                                            {
                                                                controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet);
                                                            }
                                                        }
                                                        else if (controllerObject.Type == ControllerObjectType.ExternalThermostat
                                                        || controllerObject.Type == ControllerObjectType.Thermostat
                                                        || controllerObject.Type == ControllerObjectType.TemperatureSensor
                                                        || controllerObject.Type == ControllerObjectType.IO)
                                                        {
                                                            // For this group of types the values are the tokens
                                                            // from the seventh on, counted from the start of the
                                                            // line on single spaces, each converted by
                                                            // TryParseIt. "RSN 12 Heat 5 1 2 21.5 19" would
                                                            // yield 21.5 and 19 as numbers.
                                                            object[] array = TryParseIt(myStr.Split(' ').Skip(6).ToArray());
                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, [.. array]);
                                                        }
                                                        else if (controllerObject.Type == ControllerObjectType.Delay)
                                                        {
                                                            // Delay values are read the same way as the
                                                            // thermostat group above.
                                                            object[] array = TryParseIt(myStr.Split(' ').Skip(6).ToArray());
                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, [.. array]);
                                                        }
                                                        else if (controllerObject.Type == ControllerObjectType.MemoryString)
                                                        {
                                                            // MemoryString keeps the rest of the line as one raw
                                                            // string: tokens from the seventh on are rejoined
                                                            // with single spaces, and quotes are not stripped.
                                                            var array = myStr.Split(' ').Skip(6).ToArray();
                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, string.Join(" ", array));
                                                        }
                                                        else if (objectType == ControllerObjectType.Text)
                                                        {
                                                            // Text values are converted token by token with
                                                            // TryParseIt, as for the thermostat group.
                                                            var array = TryParseIt(myStr.Split(' ').Skip(6).ToArray());
                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, [.. array]);
                                                        }
                                                        else if (objectType == ControllerObjectType.Timer
                                                        && (pos2 + 2 < myStr.Length)
                                                        && myStr[pos2 + 1] == '7'
                                                        && myStr[pos2 + 2] == ' ')
                                                        {
                                                            // hextoint 7 x x x[week][start][stop]
                                                            IEnumerable<object> array = from s in myStr.Substring(pos2 + 3).Split(' ')
                                                                                        where !string.IsNullOrWhiteSpace(s)
                                                                                        select int.TryParse(s, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out int result) ? (object)result : null;
                                                            // A timer whose first value token is exactly 7 has
                                                            // the rest read as hexadecimal ints, with 7 put in
                                                            // front and non-hex tokens stored as null. For "7 1F
                                                            // 0 5A" the values are 7, 31, 0 and 90.
                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, [.. (new object[] { 7 }).Concat(array)]);
                                                        }
                                                        else if (objectType == ControllerObjectType.Timer
                                                        && (pos2 + 2 < myStr.Length)
                                                        && myStr[pos2 + 1] == '6'
                                                        && myStr[pos2 + 2] == ' ')
                                                        {
                                                            // hextoint 6 x x x[descr][num][state][reserved*3][con][a1][a2][shab][act][dis][sc]
                                                            var strTmp = myStr.Split('"');
                                                            // Splitting on quotes puts every quoted part at an
                                                            // odd index, and its spaces become '~' so a quoted
                                                            // description stays one token. The replacement keeps
                                                            // the length, so pos2 still points to the same place
                                                            // in strCopy.
                                                            for (var n = 0; n < strTmp.Count(); n++)
                                                            {
                                                                if (n % 2 == 1)
                                                                {
                                                                    strTmp[n] = strTmp[n].Replace(' ', '~');
                                                                }
                                                            }

                                                            // The quotes are put back; the '~' characters remain
                                                            // in the stored values.
                                                            var strCopy = String.Join("\"", strTmp);
                                                            var resultList = new List<string>();
                                                            var strValues = strCopy.Substring(pos2 + 3).Split(' ');
                                                            // The tokens are cut into 10 rows of 9 and each row
                                                            // is rejoined with spaces: tokens 0 to 8 form row 0,
                                                            // 9 to 17 row 1. Tokens past the 90th are dropped,
                                                            // and rows past the end become empty strings.
                                                            for (var r = 0; r < 10; r++)
                                                            {
                                                                resultList.Add(string.Join(" ", strValues.Skip(r * 9).Take(9).ToArray()));
                                                            }

                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet, resultList.ToArray());
                                                        }
                                                        else
                                                        {
                                                            // Any other type, or a timer with another mode, gets
                                                            // no values; only the fields before them are
                                                            // updated.
                                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The state was missing or not an int, so no values
                                                        // are read; a state that ends the line is still taken.
                                                        if (pos2 == -1 && myStr.Substring(pos1 + 1).TryParseInvariantInt(out var lastState))
                                                        {
                                                            curState = lastState;
                                                        }
                                                        controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet);
                                                    }
                                                }
                                                else
                                                {
                                                    // The enabled flag is the last token and is not
                                                    // parsed, because no space follows it; Set runs with
                                                    // the name and type read so far.
                                                    controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet);
                                                }
                                            }
                                            else
                                            {
                                                // The type is the last token and is not parsed, but
                                                // the name is still taken.
                                                controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet);
                                            }
                                        }
                                        else
                                        {
                                            // Only the short id, or the id and one final token, is
                                            // present. The name is not read, and the object is set
                                            // again with its current fields, which still clears
                                            // NeedManuallyGet.
                                            controllerObject.Set(strFuncName, objectType, enabled, curState, controllerObject.DataState & ~ControllerObjectDataState.NeedManuallyGet);
                                        }

                                        pos1 = pos1s;
                                        pos2 = pos2s;
                                    }
                                }
                            }

                            break;
                        case "SSN":
                            // SSN reads the same leading fields as RSN, but it updates every
                            // object in the group and marks each one Received instead of clearing
                            // NeedManuallyGet.
                            _isFuncUpdate = true;
                            if (controllerClient.IsObjectsExist)
                            {
                                // Parse Number
                                int pos2 = myStr.IndexOf(' ', pos1 + 1);
                                if (pos2 != -1 && (myStr.Substring(pos1 + 1, pos2 - (pos1 + 1))).TryParseInvariantInt(out var itemShortID))
                                {
                                    funcShortId = itemShortID;
                                    var controllerObjects = controllerClient.TryToGetObjects(itemShortID);
                                    if (controllerObjects == null)
                                    {
                                        return;
                                    }

                                    // There is no Received filter here, since SSN is what sets the
                                    // flag that RSN later requires.
                                    for (var idx = 0; idx < controllerObjects.Count; idx++)
                                    {
                                        ControllerObject controllerObject = controllerObjects.ElementAt(idx);
                                        string strFuncName = controllerObject.Name;
                                        ControllerObjectType objectType = controllerObject.Type;
                                        bool enabled = controllerObject.Enabled;
                                        int curState = controllerObject.State;
                                        int pos1s = pos1;
                                        int pos2s = pos2;
                                        pos1 = myStr.IndexOf(' ', pos2 + 1);
                                        if (pos1 != -1)
                                        {
                                            strFuncName = myStr.Substring(pos2 + 1, pos1 - (pos2 + 1));
                                            funcName = strFuncName;
                                            pos2 = myStr.IndexOf(' ', pos1 + 1);
                                            if (pos2 != -1)
                                            {
                                                if ((myStr.Substring(pos1 + 1, pos2 - (pos1 + 1))).TryParseInvariantInt(out var parsingValue1))
                                                {
                                                    // Only the local copy changes; the new type reaches
                                                    // the object through Set below.
                                                    objectType = (ControllerObjectType)parsingValue1;
                                                    funcType = objectType;
                                                }

                                                pos1 = myStr.IndexOf(' ', pos2 + 1);
                                                if (pos1 != -1)
                                                {
                                                    if ((myStr.Substring(pos2 + 1, pos1 - (pos2 + 1))).TryParseInvariantInt(out var parsingValue2))
                                                    {
                                                        enabled = parsingValue2 != 0;
                                                    }

                                                    pos2 = myStr.IndexOf(' ', pos1 + 1);
                                                    if (pos2 != -1)
                                                    {
                                                        // Unlike RSN, values are read even when the state
                                                        // does not parse; the state then stays as it was.
                                                        if ((myStr.Substring(pos1 + 1, pos2 - (pos1 + 1))).TryParseInvariantInt(out int parsingValue3))
                                                        {
                                                            curState = parsingValue3;
                                                        }

                                                        // Holds the values for the single Set call below; it
                                                        // may stay empty, and Set then gets an empty array.
                                                        var values = new List<object>();
                                                        if (objectType == ControllerObjectType.Timer
                                                        && (pos2 + 2 < myStr.Length)
                                                        && myStr[pos2 + 1] == '7'
                                                        && myStr[pos2 + 2] == ' ')
                                                        {
                                                            values.Add(7);
                                                            // Same hexadecimal timer layout as in RSN, with 7
                                                            // placed first.
                                                            values.AddRange(from s in myStr.Substring(pos2 + 3).Split(' ')
                                                                            where !string.IsNullOrWhiteSpace(s)
                                                                            select int.TryParse(s, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out int result) ? (object)result : null);
                                                        }
                                                        else if (objectType == ControllerObjectType.Timer
                                                        && (pos2 + 2 < myStr.Length)
                                                        && myStr[pos2 + 1] == '6'
                                                        && myStr[pos2 + 2] == ' ')
                                                        {
                                                            // Same quoted-description handling and 10 rows of 9
                                                            // tokens as the RSN timer mode 6 branch.
                                                            var strTmp = myStr.Split('"');
                                                            for (var n = 0; n < strTmp.Count(); n++)
                                                            {
                                                                if (n % 2 == 1)
                                                                {
                                                                    strTmp[n] = strTmp[n].Replace(' ', '~');
                                                                }
                                                            }

                                                            var strCopy = String.Join("\"", strTmp);
                                                            var strValues = strCopy.Substring(pos2 + 3).Split(' ');
                                                            for (var r = 0; r < 10; r++)
                                                            {
                                                                values.Add(string.Join(" ", strValues.Skip(r * 9).Take(9).ToArray()));
                                                            }
                                                        }
                                                        else if (objectType == ControllerObjectType.Text)
                                                        {
                                                            // Text is converted with TryParseIt. Types that RSN
                                                            // handles in their own branches, such as thermostats
                                                            // and MemoryString, fall to the general scan below.
                                                            object[] array = TryParseIt(myStr.Split(' ').Skip(6).ToArray());
                                                            values.AddRange(array);
                                                        }
                                                        else
                                                        {
                                                            // The general scan reads every remaining token, not
                                                            // just the first as RSN does for Memory, and each
                                                            // token adds one value: a number, a quoted string or
                                                            // null. For SSN 4 Fan 2 1 0 12 "on air" x 1.5 the
                                                            // values are 12, "on air", null and 1.5.
                                                            pos2++;
                                                            for (; pos2 < myStr.Length; pos2++)
                                                            {
                                                                char cur_char = myStr[pos2];
                                                                if (!Char.IsWhiteSpace(cur_char))
                                                                {
                                                                    bool dotFound = false;
                                                                    switch (cur_char)
                                                                    {
                                                                        case '-':
                                                                        case '0':
                                                                        case '1':
                                                                        case '2':
                                                                        case '3':
                                                                        case '4':
                                                                        case '5':
                                                            case '6':
                                                            case '7':
                                                            case '8':
                                                            case '9':
                                                                            {
                                                                                // After the token, pos2 sits on the following
                                                                                // whitespace, and the loop's own increment steps
                                                                                // over it.
                                                                                pos1 = pos2++;
                                                                                for (; pos2 < myStr.Length && !Char.IsWhiteSpace(myStr[pos2]); pos2++)
                                                                                {
                                                                                    if (myStr[pos2] == '.')
                                                                                    {
                                                                                        dotFound = true;
                                                                                    }
                                                                                }

                                                                                string strNumber = myStr.Substring(pos1, pos2 - pos1);

                                                                                if (dotFound)
                                                                                {
                                                                                    if (strNumber.TryParseInvariantDouble(out var parsedDouble))
                                                                                    {
                                                                                        values.Add(parsedDouble);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        values.Add(null);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (strNumber.TryParseInvariantInt(out int parsedInt))
                                                                                    {
                                                                                        values.Add(parsedInt);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        values.Add(null);
                                                                                    }
                                                                                }

                                                                                break;
                                                                            }

                                                                        // Quote handling matches the RSN branch; pos2 is
                                                                        // left on the closing quote and the loop increment
                                                                        // moves past it.
                                                                        case '"':
                                                                            {
                                                                                List<char> objText = [];
                                                                                pos2++;
                                                                                for (; pos2 < myStr.Length; pos2++)
                                                                                {
                                                                                    cur_char = myStr[pos2];
                                                                                    if (cur_char == '"')
                                                                                    {
                                                                                        if (pos2 + 1 >= myStr.Length || myStr[pos2 + 1] == ' ')
                                                                                        {
                                                                                            break;
                                                                                        }

                                                                                        objText.Add('"');
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        objText.Add(cur_char);
                                                                                    }
                                                                                }

                                                                                values.Add(new string(objText.ToArray()));
                                                                                break;
                                                                            }

                                                                        default:
                                                                            pos2++;
                                                                            for (; pos2 < myStr.Length && !Char.IsWhiteSpace(myStr[pos2]); pos2++)
                                                                            {
                                                                            }

                                                                            values.Add(null);
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // The Received bit is cleared and set again, so it
                                                        // always ends up set, and all other data-state bits
                                                        // are kept.
                                                        controllerObject.Set(strFuncName, objectType, enabled, curState, (controllerObject.DataState & ~ControllerObjectDataState.Received) | ControllerObjectDataState.Received, values.ToArray());
                                                    }
                                                    else
                                                    {
                                                        // Here pos2 is -1, so the state is the last token of
                                                        // the line; it is taken if it parses, and no values
                                                        // follow.
                                                        if (myStr.Substring(pos1 + 1).TryParseInvariantInt(out var lastState))
                                                        {
                                                            curState = lastState;
                                                        }
                                                        controllerObject.Set(strFuncName, objectType, enabled, curState, (controllerObject.DataState & ~ControllerObjectDataState.Received) | ControllerObjectDataState.Received);
                                                    }
                                                }
                                                else
                                                {
                                                    // The enabled flag ends the line and is not parsed;
                                                    // the object is still marked Received.
                                                    controllerObject.Set(strFuncName, objectType, enabled, curState, (controllerObject.DataState & ~ControllerObjectDataState.Received) | ControllerObjectDataState.Received);
                                                }
                                            }
                                            else
                                            {
                                                controllerObject.Set(strFuncName, objectType, enabled, curState, (controllerObject.DataState & ~ControllerObjectDataState.Received) | ControllerObjectDataState.Received);
                                            }
                                        }
                                        else
                                        {
                                            // Even a line holding only the short id marks every
                                            // object in the group Received.
                                            controllerObject.Set(strFuncName, objectType, enabled, curState, (controllerObject.DataState & ~ControllerObjectDataState.Received) | ControllerObjectDataState.Received);
                                        }

                                        pos1 = pos1s;
                                        pos2 = pos2s;
                                    }
                                }
                            }

                            break;
                        default:
                            // Other keywords go to the base parser with the keyword and the
                            // position of the space after it.
                            await base.ParseMessageAsync(controllerClient, message, strResult, pos1).ConfigureAwait(false);
                            break;
                    }

                    // Only RSN and SSN lines are recorded, and only when the client allows it; the
                    // key is the short id, or -1 when it was never parsed.
                    if (_isFuncUpdate && controllerClient.IsAllowLatestFuncUpdates)
                    {
                        controllerClient.LatestFuncUpdates.TryGetValue(funcShortId, out var currentValue);
                        // When no line is stored for the key, the new one is added with the last
                        // parsed type and name; an identical stored line is left untouched.
                        if (string.IsNullOrEmpty(currentValue.Value))
                        {
                            controllerClient.LatestFuncUpdates.TryAdd(funcShortId, new FuncStruc(funcType, funcName, message.Value));
                        }
                        else if (!message.Value.Equals(currentValue.Value))
                        {
                            // TryUpdate replaces the entry only if it still equals the value read
                            // above, so a change made by another thread in between is kept.
                            controllerClient.LatestFuncUpdates.TryUpdate(funcShortId, new FuncStruc(funcType, funcName, message.Value), currentValue);
                        }
                    }
                }
                else
                {
                    // Non-line messages go to the base parser with an empty operation and -2.
                    await base.ParseMessageAsync(controllerClient, message, string.Empty, -2).ConfigureAwait(false);
                }
            }
        }
    }
}
