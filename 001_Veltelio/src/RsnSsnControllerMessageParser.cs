/*
 * Parses type 1 controller lines whose first word is RSN or SSN. It copies the fields they carry
 * onto every object registered under the function ID given in the second word. Other first words,
 * and lines with no space, go to the base parser. The same message is re-read for each object from
 * saved positions, so all objects of the function get identical fields. RSN updates only objects
 * already marked Received. SSN updates all of them and marks them Received. Afterwards the
 * function's ID, type and name go to the objects handler when the client allows latest function
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio
{
	public class RsnSsnControllerMessageParser : BasicControllerMessageParser
	{
		/// <summary>
		/// Set for RSN and SSN lines and cleared at the start of every call. It is read after the
		/// switch to decide whether the handler gets the latest function update.
		/// </summary>
		bool _isFuncUpdate;

		/// <summary>
		/// Supplies the existence check, the object sets looked up by function ID, and the target
		/// for latest function updates.
		/// </summary>
		IObjectsHandler _objectsHandler { get; set; }

		public RsnSsnControllerMessageParser(IObjectsHandler objectsHandler)
			: base()
		{
			_objectsHandler = objectsHandler;
		}

		/// <summary>
		/// Only writes a console line when the instance is finalized; it releases nothing.
		/// </summary>
		~RsnSsnControllerMessageParser()
		{
			Console.WriteLine("RsnSsnControllerMessageParser disposing");
		}


		/// <summary>
		/// Converts each token in order: it tries a double first, then an int, and otherwise keeps
		/// the original string.
		/// </summary>
		static object[] TryParseIt(string[] inputs)
		{
			List<object> list = new List<object>();
			for (int i = 0; i < inputs.Count(); i++)
			{
				double valueAsDouble;
				if (inputs[i].TryParseInvariantDouble(out valueAsDouble))
				{
					list.Add(valueAsDouble);
					continue;
				}

				int valueAsInt;
				if (inputs[i].TryParseInvariantInt(out valueAsInt))
				{
					list.Add(valueAsInt);
					continue;
				}

				list.Add(inputs[i]);
			}
			return list.ToArray();
		}


		public async override Task ParseMessageAsync(ControllerClient controllerClient, ControllerMessage message, string strOperation, int iPoss)
		{
			// The flag is cleared per call so one from an earlier line cannot trigger an update
			// now. The locals keep -1, NotDefined and empty until tokens are parsed.
			_isFuncUpdate = false;
			int funcShortId = -1;
			ControllerObjectType funcType = ControllerObjectType.NotDefined;
			string funcName = string.Empty;

			controllerClient.ControllerLogger?.LogDebug($"[{controllerClient.ClientHash}] >>>>> {message.Value}");

			// Makes the rest of the method run as a continuation, so the caller gets the Task back
			// before any parsing starts.
			await Task.Yield();
			// Lines of any other type are dropped without reaching the base parser.
			if (message.Type == 1)
			{
				string value = message.Value;
				// The first space ends the operation word. After that, num is reused as a moving
				// position through the line.
				int num = value.IndexOf(' ');
				if (num != -1)
				{
					string text = value.Substring(0, num);
					switch (text)
					{
						case "RSN": // respond requested state for all objects for function
							{
								_isFuncUpdate = true;

								// With no objects, the loop is skipped, but the update call after
								// the switch still runs with ID -1, type NotDefined and an empty
								// name.
								if (!_objectsHandler.IsObjectsExist()) break;

								int id2 = value.IndexOf(' ', num + 1);
								// The second word must be an int followed by a space, as in RSN 12
								// Lamp giving 12. Otherwise nothing is updated, yet the flag is
								// already set, so the update call still runs with ID -1.
								if (id2 == -1 || !(value.Substring(num + 1, id2 - (num + 1))).TryParseInvariantInt(out int id3)) break;

								funcShortId = id3;

								HashSet<ControllerObject> hashSet2 = _objectsHandler.TryToGetObjects(id3);
								// A missing set returns at once, which also skips the update call
								// at the end.
								if (hashSet2 == null) return;

								// Only objects whose DataState has the Received bit take part.
								// This lazy query is re-evaluated by every Count and ElementAt
								// call. The Set calls below pass the Received bit through
								// unchanged.
								IEnumerable<ControllerObject> enumerable2 = hashSet2.Where((ControllerObject o) => (o.DataState & ControllerObjectDataState.Received) == ControllerObjectDataState.Received);
								for (int i = 0; i < enumerable2.Count(); i++)
								{
									ControllerObject controllerObject2 = enumerable2.ElementAt(i);
									string name2 = controllerObject2.Name;
									ControllerObjectType controllerObjectType2 = controllerObject2.Type;
									bool enabled2 = controllerObject2.Enabled;
									int state2 = controllerObject2.State;
									// The positions after the function ID are saved here and
									// restored at the end of the pass, so each object re-reads the
									// same tokens from the same place.
									int num2 = num;
									int num3 = id2;
									bool isSet = false;
									// The tokens after RSN are function ID, name, type, enabled,
									// state and values, split on single spaces. If the line stops
									// early, the object keeps its current values for the missing
									// fields.
									if ((num = value.IndexOf(' ', id2 + 1)) != -1)
									{
										name2 = (value.Substring(id2 + 1, num - (id2 + 1)));
										funcName = name2;
										if ((id2 = value.IndexOf(' ', num + 1)) != -1)
										{
											if ((value.Substring(num + 1, id2 - (num + 1))).TryParseInvariantInt(out id3))
											{
												controllerObjectType2 = (ControllerObjectType)id3;
												// RSN writes the parsed type onto the object
												// straight away, so the type checks below already
												// see the new type.
												controllerObject2.Type = controllerObjectType2;
												funcType = controllerObjectType2;
											}
											if ((num = value.IndexOf(' ', id2 + 1)) != -1)
											{
												if ((value.Substring(id2 + 1, num - (id2 + 1))).TryParseInvariantInt(out id3))
												{
													// Any non-zero number means enabled. A non-numeric
													// token keeps the current flag.
													enabled2 = id3 != 0;
												}
												int id4 = value.IndexOf(' ', num + 1);
												id2 = id4;
												// Values are read only when the state token is
												// followed by a space and parses as an int. A
												// non-numeric state there skips all value handling
												// and leads to the plain Set below.
												if (id4 != -1 && (value.Substring(num + 1, id2 - (num + 1))).TryParseInvariantInt(out id3))
												{
													state2 = id3;
													// For Memory objects only the first non-blank value
													// token counts. It goes through the single-value
													// Set, which writes it into Values at index state.
													if (controllerObject2.Type == ControllerObjectType.Memory)
													{
														id2++;
														while (id2 < value.Length)
														{
															char c = value[id2];
															if (!char.IsWhiteSpace(c))
															{
																switch (c)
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
																			bool flag9 = false;
																			// num marks where the token starts. A dot anywhere
																			// in the token selects double parsing, otherwise int
																			// parsing. For example, -2.5 takes the double path
																			// and 42 the int path.
																			num = id2++;
																			while (id2 < value.Length && !char.IsWhiteSpace(value[id2]))
																			{
																				if (value[id2] == '.')
																				{
																					flag9 = true;
																				}
																				id2++;
																			}
																			string text4 = value.Substring(num, id2 - num);
																			if (flag9)
																			{
																				if (!text4.TryParseInvariantDouble(out double value2))
																				{
																					// A number that fails to parse clears Values
																					// entirely through the array overload, instead of
																					// writing one slot.
																					controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, (object[])null);
																					break;
																				}
																				controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, value2);
																				break;
																			}
																			if (!text4.TryParseInvariantInt(out num))
																			{
																				controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, (object[])null);
																				break;
																			}
																			controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, num);
																		}
																		break;
																	case '"':
																		{
																			// A quoted token runs up to the first quote that is
																			// followed by a space or the end of the line, and
																			// inner quotes are kept. So "a"b" 5 yields a"b. An
																			// unclosed quote takes the rest of the line.
																			List<char> list12 = new List<char>();
																			id2++;
																			while (id2 < value.Length)
																			{
																				c = value[id2];
																				if (c == '"')
																				{
																					if (id2 + 1 >= value.Length || value[id2 + 1] == ' ')
																					{
																						break;
																					}
																					list12.Add('"');
																				}
																				else
																				{
																					list12.Add(c);
																				}
																				id2++;
																			}
																			controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, new string(list12.ToArray()));
																			break;
																		}
																	// A token that starts with any other character is
																	// skipped, and Values is cleared.
																	default:
																		id2++;
																		while (id2 < value.Length && !char.IsWhiteSpace(value[id2]))
																		{
																			id2++;
																		}
																		controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, (object[])null);
																		break;
																}
																// Reached after any kind of token, so the scan
																// always stops after the first value token.
																isSet = true;
																break;
															}
															id2++;
														}
													}
													else if (controllerObject2.Type == ControllerObjectType.ExternalThermostat || controllerObject2.Type == ControllerObjectType.Thermostat || controllerObject2.Type == ControllerObjectType.TemperatureSensor || controllerObject2.Type == ControllerObjectType.IO)
													{
														// These types take every token from the seventh
														// onward, counting RSN as the first, and store the
														// TryParseIt result as the whole Values array. For
														// example, RSN 3 T1 5 1 0 21.5 on passes 21.5 and
														// on.
														object[] values3 = TryParseIt(value.Split(' ').Skip(6).ToArray());
														controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, values3);
														isSet = true;
													}
													else if (controllerObject2.Type == ControllerObjectType.Delay)
													{
														// Delay objects are handled the same way as the
														// sensor and IO types above.
														object[] values4 = TryParseIt(value.Split(' ').Skip(6).ToArray());
														controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, values4);
														isSet = true;
													}
													else if (controllerObject2.Type == ControllerObjectType.MemoryString)
													{
														object[] obj6 = value.Split(' ').Skip(6).ToArray();
														// MemoryString joins the tokens back into a single
														// string, keeping each token's text as received.
														controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, string.Join(" ", obj6));
														isSet = true;
													}
													else if (controllerObjectType2 == ControllerObjectType.Text)
													{
														// This compares the parsed type, which RSN has
														// already written onto the object, so it matches the
														// object's type.
														object[] values5 = TryParseIt(value.Split(' ').Skip(6).ToArray());
														controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, values5);
														isSet = true;
													}
													else if (controllerObjectType2 == ControllerObjectType.Timer && id2 + 2 < value.Length && value[id2 + 1] == '7' && value[id2 + 2] == ' ')
													{
														// Applies when the first value token is exactly 7.
														// Each remaining non-blank token is read as hex, and
														// null is stored where that fails, all after a
														// leading 7. So 7 0A FF zz gives 7, 10, 255, null.
														IEnumerable<object> values6 = (from s in value.Substring(id2 + 3).Split(' ')
																					   where !string.IsNullOrWhiteSpace(s)
																					   select int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int hexValue) ? (object)hexValue : null);
														controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, new object[1] { 7 }.Concat(values6).ToArray());
														isSet = true;
													}
													else if (controllerObjectType2 == ControllerObjectType.Timer && id2 + 2 < value.Length && value[id2 + 1] == '6' && value[id2 + 2] == ' ')
													{
														// Applies when the first value is 6. Spaces inside
														// quoted stretches become tildes. Each space is
														// swapped for one character, so joined keeps the
														// same length and id2 still points to the same
														// place.
														string[] splitted = value.Split('\"');
														for (int k = 0; k < splitted.Count(); k++)
														{
															if ((k % 2) == 1)
															{
																splitted[k] = (splitted[k].Replace(' ', '~'));
															}
														}

														string joined = string.Join("\"", splitted);
														List<string> results = new List<string>();
														string[] ccc = (joined.Substring(id2 + 3)).Split(' ');
														// The tokens after 6 are cut into exactly ten
														// strings of nine space-joined tokens each. With 12
														// tokens, the first string holds tokens 1 to 9, the
														// second holds 10 to 12, and the other eight are
														// empty. Tokens beyond 90 are dropped.
														for (int j = 0; j < 10; j++)
														{
															results.Add(string.Join(" ", ccc.Skip(j * 9).Take(9).ToArray()));
														}
														controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues, results.ToArray());
														isSet = true;
													}
												}
												else if (id4 == -1 && (value.Substring(num + 1)).TryParseInvariantInt(out id3))
												{
													// A state that ends the line is still read, and the
													// object is then set without values.
													state2 = id3;
												}
											}
										}
									}
									// A line that produced no values sets only the scalar fields
									// and leaves Values as it was. RSN only removes the
									// ExtraMemoryStringValues bit from DataState.
									if (!isSet)
									{
										controllerObject2.Set(name2, controllerObjectType2, enabled2, state2, controllerObject2.DataState & ~ControllerObjectDataState.ExtraMemoryStringValues);
									}

									num = num2;
									id2 = num3;
								}
								break;
							}
						case "SSN": // respond spontaneous state for function objects
							{
								// SSN uses the same token layout, function ID check, early break
								// and early return as RSN.
								_isFuncUpdate = true;

								if (!_objectsHandler.IsObjectsExist()) break;

								int id2 = value.IndexOf(' ', num + 1);
								if (id2 == -1 || !(value.Substring(num + 1, id2 - (num + 1))).TryParseInvariantInt(out int id3)) break;

								funcShortId = id3;
								
								HashSet<ControllerObject> hashSet3 = _objectsHandler.TryToGetObjects(id3);
								if (hashSet3 == null) return;

								// Unlike RSN, every object in the set is updated. Because & binds
								// tighter than |, each Set stores DataState without Requested and
								// with Received added, leaving the other bits as they were.
								for (int i = 0; i < hashSet3.Count; i++)
								{
									ControllerObject controllerObject3 = hashSet3.ElementAt(i);
									string name3 = controllerObject3.Name;
									ControllerObjectType controllerObjectType3 = controllerObject3.Type;
									bool enabled3 = controllerObject3.Enabled;
									int state3 = controllerObject3.State;
									int num4 = num;
									int num5 = id2;
									bool isSet = false;
									if ((num = value.IndexOf(' ', id2 + 1)) != -1)
									{
										name3 = value.Substring(id2 + 1, num - (id2 + 1));
										funcName = name3;
										if ((id2 = value.IndexOf(' ', num + 1)) != -1)
										{
											if ((value.Substring(num + 1, id2 - (num + 1))).TryParseInvariantInt(out id3))
											{
												// SSN keeps the parsed type only locally. It reaches
												// the object through Set, so the checks below test
												// controllerObjectType3.
												controllerObjectType3 = (ControllerObjectType)id3;
												funcType = controllerObjectType3;
											}
											if ((num = value.IndexOf(' ', id2 + 1)) != -1)
											{
												if ((value.Substring(id2 + 1, num - (id2 + 1))).TryParseInvariantInt(out id3))
												{
													enabled3 = id3 != 0;
												}
												if ((id2 = value.IndexOf(' ', num + 1)) != -1)
												{
													// A non-numeric state keeps the current one, but the
													// values are still parsed.
													if ((value.Substring(num + 1, id2 - (num + 1))).TryParseInvariantInt(out id3))
													{
														state3 = id3;
													}
													// Collects one entry per value. The Timer branches,
													// the generic scan and the Set after them store this
													// list as the whole Values array.
													List<object> list7 = new List<object>();
													if (controllerObjectType3 == ControllerObjectType.Timer && id2 + 2 < value.Length && value[id2 + 1] == '7' && value[id2 + 2] == ' ')
													{
														list7.Add(7);
														list7.AddRange(from s in value.Substring(id2 + 3).Split(' ')
																	   where !string.IsNullOrWhiteSpace(s)
																	   select int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int hexValue) ? (object)hexValue : null);
													}
													else if (controllerObjectType3 == ControllerObjectType.Timer && id2 + 2 < value.Length && value[id2 + 1] == '6' && value[id2 + 2] == ' ')
													{
														string[] splitted = value.Split('\"');
														for (int k = 0; k < splitted.Count(); k++)
														{
															if ((k % 2) == 1)
															{
																splitted[k] = (splitted[k].Replace(' ', '~'));
															}
														}

														string joined = string.Join("\"", splitted);

														string[] ddd = (joined.Substring(id2 + 3)).Split(' ');
														for (int j = 0; j < 10; j++)
														{
															list7.Add(string.Join(" ", ddd.Skip(j * 9).Take(9).ToArray()));
														}
													}
													else if (controllerObjectType3 == ControllerObjectType.Text)
													{
														object[] values7 = TryParseIt((value.Split(' ')).Skip(6).ToArray());
														// Text objects skip list7 and store the TryParseIt
														// result of the seventh and later tokens directly.
														controllerObject3.Set(name3, controllerObjectType3, enabled3, state3, controllerObject3.DataState & ~ControllerObjectDataState.Requested | ControllerObjectDataState.Received, values7);
														isSet = true;
													}
													else
													{
														// Every remaining token adds one entry, unlike the
														// Memory case in RSN, which reads only one. For 12
														// 3.5 "a b" x, the first two go to int and double
														// parsing, "a b" becomes the string a b, and x
														// becomes null.
														for (id2++; id2 < value.Length; id2++)
														{
															char c = value[id2];
															if (char.IsWhiteSpace(c))
															{
																continue;
															}
															switch (c)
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
																		bool flag11 = false;
																		num = id2++;
																		while (id2 < value.Length && !char.IsWhiteSpace(value[id2]))
																		{
																			if (value[id2] == '.')
																			{
																				flag11 = true;
																			}
																			id2++;
																		}
																		string text6 = value.Substring(num, id2 - num);
																		if (flag11)
																		{
																			if (text6.TryParseInvariantDouble(out double value3))
																			{
																				list7.Add(value3);
																			}
																			else
																			{
																				list7.Add(null);
																			}
																		}
																		else if (text6.TryParseInvariantInt(out num))
																		{
																			list7.Add(num);
																		}
																		else
																		{
																			list7.Add(null);
																		}
																		continue;
																	}
																case '"':
																	{
																		List<char> list9 = new List<char>();
																		id2++;
																		while (id2 < value.Length)
																		{
																			c = value[id2];
																			if (c == '"')
																			{
																				if (id2 + 1 >= value.Length || value[id2 + 1] == ' ')
																				{
																					break;
																				}
																				list9.Add('"');
																			}
																			else
																			{
																				list9.Add(c);
																			}
																			id2++;
																		}
																		list7.Add(new string(list9.ToArray()));
																		continue;
																	}
																// Tokens that start with a dot, a slash or any other
																// unlisted character are skipped and recorded as
																// null, so positions stay aligned.
																case '.':
																case '/':
																default:
																	id2++;
																	while (id2 < value.Length && !char.IsWhiteSpace(value[id2]))
																	{
																		id2++;
																	}
																	list7.Add(null);
																	continue;
															}
														}
													}
													if (!isSet)
													{
														controllerObject3.Set(name3, controllerObjectType3, enabled3, state3, controllerObject3.DataState & ~ControllerObjectDataState.Requested | ControllerObjectDataState.Received, list7.ToArray());
														isSet = true;
													}
												}
												else if ((value.Substring(num + 1)).TryParseInvariantInt(out id3))
												{
													// A state that ends the line is still read. The
													// fallback below then sets the object without
													// values.
													state3 = id3;
												}
											}
										}
									}
									if (!isSet)
									{
										// Same as the RSN fallback, except that it also clears
										// Requested and sets Received.
										controllerObject3.Set(name3, controllerObjectType3, enabled3, state3, controllerObject3.DataState & ~ControllerObjectDataState.Requested | ControllerObjectDataState.Received);
									}
									num = num4;
									id2 = num5;
								}
								break;
							}
						// Any other first word goes to the base parser, with that word and the
						// index of the space after it.
						default:
							// oid 1 RSN OK
							// oid 1 RSN E 3 0001 "Err Incorrect Operand"
							await base.ParseMessageAsync(controllerClient, message, text, num).ConfigureAwait(false);
							break;
					}

					// funcType and funcName hold what the last loop pass parsed, and every pass
					// reads the same tokens. The type stays NotDefined when the type token did not
					// parse.
					if (_isFuncUpdate && controllerClient.IsAllowLatestFuncUpdates)
					{
						_objectsHandler.ProceedLatestFuncUpdates(funcShortId, funcType, funcName, message);
					}
				}
				else
				{
					// oid 1 OK
					// oid 1 E 3 0001 "Err Incorrect Operand"
					await base.ParseMessageAsync(controllerClient, message, string.Empty, -2).ConfigureAwait(false);
				}
			}
		}

	}
}
