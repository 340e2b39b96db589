/*
 * Turns command-line tokens into a name-to-value dictionary: Parse walks each token character by
 * character through a small state machine that reads a name, switches to a plain or quoted value
 * after '=', and stores each finished pair in Arguments. HasArgument and the indexer then look
 * entries up by the string inside an Arg, and ToString renders what was parsed. Parse must run
 * first, since before it both lookups see an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Uninstaller
{
    public class CommandLineParser
    {
        /// <summary>
        /// Each static property builds a new instance, but lookups compare only its Value string,
        /// so separate instances of the same name match.
        /// </summary>
        public class Arg
        {
            private Arg(string value)
            {
                Value = value;
            }
            public string Value { get; set; }
            public static Arg Root => new Arg("root");
            public static Arg Silent => new Arg("silent");
            public static Arg LogLevel => new Arg("loglevel");
            public static Arg KeepLog => new Arg("keeplog");
            public static Arg Factory => new Arg("factory");
            public static Arg KeepProgramData => new Arg("keep_programdata");
        }

        /// <summary>
        /// True for flags given without a value too, because a bare '-keeplog' is stored with an
        /// empty string.
        /// </summary>
        public bool HasArgument(Arg arg)
        {
            return Arguments?.ContainsKey(arg.Value) ?? false;
        }

        /// <summary>
        /// Yields null when the argument was never given and an empty string when it was given
        /// without a value.
        /// </summary>
        public string this[Arg arg]
        {
            get
            {
                string val = null;
                Arguments?.TryGetValue(arg.Value, out val);
                return val;
            }
        }

        /// <summary>
        /// Uses the default case-sensitive comparer, so 'Root' and 'root' are separate keys.
        /// </summary>
        public Dictionary<string, string> Arguments { get; } = new Dictionary<string, string>();

        private enum ParserState
        {
            Argument,
            Value,
            QuotedValue,
            Whitespace,
        }

        /// <summary>
        /// Each token restarts in the Argument state with an empty name and value, so nothing
        /// carries across tokens. A name repeated in one call or a later call makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public void Parse(string[] commandLine)
        {
            foreach (var arg in commandLine)
            {
                var state = ParserState.Argument;
                var currentArg = "";
                var currentValue = "";

                foreach (char chr in arg)
                {
                    switch (state)
                    {
                        case ParserState.Argument:
                            // Every '-' is dropped while reading a name, not only leading ones:
                            // '--keeplog' and 'keep-log' both become 'keeplog'.
                            if (chr != '-')
                            {
                                if (chr == '=') // seen '-arg' now seeing '=' must be a value
                                {
                                    currentValue = "";
                                    state = ParserState.Value;
                                }
                                else if (Char.IsWhiteSpace(chr)) // encountered whitespace ending previous arg
                                {
                                    Arguments.Add(currentArg, currentValue); // Add arg w/o value
                                    currentArg = "";
                                    state = ParserState.Whitespace;
                                }
                                else
                                {
                                    currentArg += chr;
                                }
                            }

                            break;
                        case ParserState.Value:
                            // A quote opens a quoted value only before any non-blank value
                            // character; later quotes are kept as text.
                            if (chr == '\"' && String.IsNullOrWhiteSpace(currentValue))
                            {
                                // Quoted value, keep reading until end of quotes
                                state = ParserState.QuotedValue;
                            }
                            else if (String.IsNullOrWhiteSpace(currentValue) && chr == '-')
                            {
                                // A '-' right after '=' means the value was empty and a new name
                                // starts, e.g. '-a=-b' stores a with "" and then reads b, also
                                // with "".
                                Arguments.Add(currentArg, "");
                                currentArg = "";
                                state = ParserState.Argument;
                            }
                            else
                            {
                                currentValue += chr;
                            }

                            break;
                        case ParserState.QuotedValue:
                            if (chr == '\"') // Single quote end of quoted value
                            {
                                // The closing quote stores the pair and clears the name, so the
                                // end-of-token check does not add it again; e.g. '-root="C:\My
                                // Dir"' stores root as C:\My Dir without quotes.
                                Arguments.Add(currentArg, currentValue);
                                currentArg = "";
                                state = ParserState.Whitespace;
                            }
                            else
                            {
                                currentValue += chr;
                            }

                            break;
                        case ParserState.Whitespace:
                            currentArg = "";
                            currentValue = "";
                            if (!Char.IsWhiteSpace(chr)) // start next arg
                            {
                                currentArg += chr;
                                state = ParserState.Argument;
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Stores a trailing name with whatever value was read, which also keeps an
                // unterminated quoted value minus its opening quote; an empty name, as from a lone
                // '-', is skipped.
                if (!String.IsNullOrWhiteSpace(currentArg))
                {
                    Arguments.Add(currentArg, currentValue);
                }
            }
        }

        public override string ToString()
        {
            // One line per entry, numbered from 0 in dictionary order, e.g. '0: root=C:\x' and '1:
            // keeplog' for a flag with an empty value.
            return String.Join(Environment.NewLine, Arguments.Select(
                (pair, i) =>
                {
                    var value = pair.Value.Length > 0 ? "=" + pair.Value : "";
                    return $"{i}: {pair.Key}{value}";
                }));
        }
    }
}
