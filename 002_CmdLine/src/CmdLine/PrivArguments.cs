/*
 * Parses a command-line string array into named options and positional values, then serves them
 * through indexers and typed getters keyed by an enum type BASET. The constructor walks the tokens
 * once, with sParameter holding a name that still waits for a value; a name-only option gets
 * "true" when the next option or the end of the input arrives. Named values go into a
 * StringDictionary and positional tokens into a list, and only the constructor fills either of
 * them. The typed getters turn an enum member into its name and read it through the string
 * indexer. They fall back to the caller's default when the option is missing or can't be parsed,
 * and ReconstructArgs writes both collections back out as one string.
 */
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Collections.Generic;
using System;
using System.Text;

namespace CmdLine
{
    public class PrivArguments <BASET>
    {
        // Variables
        private StringDictionary namedParameters = new StringDictionary();
        /// <summary>
        /// Tokens that start with neither - nor /, in input order; a separate value after a
        /// name-only option also lands here, e.g. "-param1 value1" gives param1="true" and
        /// unnamed[0]="value1".
        /// </summary>
        private List<string> unnamedParameters = new List<string>();

        // Constructor
        public PrivArguments(string[] args)
        {
            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" 
            //   /param4=happy -param5 '--=nice=--'

            Regex Splitter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Strips one optional quote at each end, e.g. '--=nice=--' becomes --=nice=--; because
            // the group is lazy, the optional trailing quote is matched outside the capture
            // instead of inside it.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Name of the last option seen that has no value yet; null when nothing is pending.
            string sParameter = null;

            string[] Parts;

            foreach (string Txt in args)
            {
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                if (Txt.StartsWith("-") || Txt.StartsWith("/"))
                {
                    // Splitter removes the leading -, -- or / and then cuts at the first = or :,
                    // and the limit of 3 keeps later separators inside the value:
                    // /param3:"Test-:-work" gives "", "param3" and the quoted rest, while -param1
                    // gives "" and "param1".
                    Parts = Splitter.Split(Txt, 3);

                    switch (Parts.Length)
                    {
                        case 1: /* only "-", terminate Parameter */
                            if (sParameter != null)
                            {
                                if (!namedParameters.ContainsKey(sParameter))
                                {
                                    Parts[0] =
                                        Remover.Replace(Parts[0], "$1");
                                    namedParameters.Add(sParameter, Parts[0]);
                                }

                                sParameter = null;
                            }
                            continue;

                        case 2: /* a parameter starting with "-" */
                            // A new option arrives while an earlier one is still pending, so the
                            // earlier one is closed as a flag with the value "true".
                            if (sParameter != null)
                            {
                                if (!namedParameters.ContainsKey(sParameter))
                                    namedParameters.Add(sParameter, "true");
                            }
                            // The name stays pending rather than being stored, because only the
                            // next option or the end of the arguments decides its value.
                            sParameter = Parts[1];
                                break;

                        case 3: /* a parameter with an enclosed value */
                            if (sParameter != null)
                            {
                                if (!namedParameters.ContainsKey(sParameter))
                                    namedParameters.Add(sParameter, "true");
                            }

                            sParameter = Parts[1];

                            // Remove possible enclosing characters (",')
                            if (!namedParameters.ContainsKey(sParameter))
                            {
                                // For /param4=happy this stores param4 = happy at once, and
                                // nothing stays pending afterwards; /a= stores an empty string.
                                Parts[2] = Remover.Replace(Parts[2], "$1");
                                namedParameters.Add(sParameter, Parts[2]);
                            }

                            sParameter = null;
                            break;
                    }
                    // In case Parameter does not contain value (is just 'true')
                    // sParameter will stay uninitialized until the reference
                    // to value is recieved
                    continue;
                }

                // Else (if not a Parameter) Parameter begins with a 
                //   value or is a missformed value (as in the example above)
                unnamedParameters.Add(Txt);
            } // foreach (string Txt in args)

            // In case a parameter is still waiting
            if (sParameter != null)
            {
                // A trailing name-only option, such as a final --param2, becomes a flag with the
                // value "true".
                if (!namedParameters.ContainsKey(sParameter))
                    namedParameters.Add(sParameter, "true");
            }
        }


        // Retrieve a parameter value if it exists (overriding C# indexer property)
        protected string this[string name]
        {
            get
            {
                // StringDictionary returns null for an absent key, which the getters below treat
                // as "use the default".
                return (namedParameters[name]);
            }
        }

        protected string this[BASET inParam]
        {
            get
            {
                // An enum argument is looked up by its member name, e.g. a member Install by
                // "Install", matched without regard to case by the dictionary.
                return (this[inParam.ToString()]); // enum stringified
            }
        }


        protected string this[int index]
        {
            get
            {
                // An index past the end gives null instead of throwing, so callers can probe
                // positional values; a negative index still throws from the List.
                if (index >= this.unnamedParameters.Count)
                {
                    return null;
                }
                return this.unnamedParameters[index];
            }
        }

        public string GetValueString(BASET inName, String inDefaultValue)
        {
            String outReturnValue = inDefaultValue;
            try
            {
                // A missing option leaves the default in place; an option given with an empty
                // value returns that empty string.
                String tempString = this[inName.ToString()]; // enum stringified
                if (tempString != null)
                {
                    outReturnValue = tempString;
                }
            }
            catch (Exception)
            {

            }
            return outReturnValue;
        }

        public int GetValueInt(BASET inName, int inDefaultValue)
        {
            int outReturnValue = inDefaultValue;
            try
            {
                string tempString = this[inName.ToString()]; // enum stringified
                // Empty or missing values keep the default; int.Parse failures such as "abc" or an
                // overflowing "99999999999" are swallowed, so the default is returned too.
                if (!String.IsNullOrEmpty(tempString))
                {
                    outReturnValue = int.Parse(tempString);
                }
            }
            catch (Exception)
            {

            }
            return outReturnValue;
        }

        public DateTime GetValueDateTime(BASET inName, DateTime inDefaultValue)
        {
            DateTime outReturnValue = inDefaultValue;
            try
            {
                string tempString = this[inName.ToString()]; // enum stringified
                if (!String.IsNullOrEmpty(tempString))
                {
                    // DateTime.Parse follows the current culture's formats; text it can't read
                    // leaves the default.
                    outReturnValue = DateTime.Parse(tempString);
                }
            }
            catch (Exception)
            {

            }
            return outReturnValue;
        }

        public Boolean GetValueBool(BASET inName, Boolean inDefaultValue)
        {
            Boolean outReturnValue = inDefaultValue;
            try
            {
                string tempString = this[inName.ToString()]; // enum stringified
                if (!String.IsNullOrEmpty(tempString))
                {
                    // Only "true" and "1", after trimming and ignoring case, give true; any other
                    // non-empty text such as "yes" gives false rather than the default.
                    tempString = tempString.Trim().ToUpper();
                    outReturnValue = ((tempString == "TRUE") || (tempString == "1"));
                }
            }
            catch (Exception)
            {

            }
            return outReturnValue;
        }

        public T GetValueEnum<T>(BASET inName, T inDefaultValue)
        {
            T outReturnValue = inDefaultValue;
            string tempString = this[inName.ToString()]; // enum stringified
            if (tempString != null)
            {
                try
                {
                    // Enum.Parse here matches member names case-sensitively and also accepts a
                    // number string; an unknown name or an empty value makes it throw, which keeps
                    // the default.
                    outReturnValue = (T)Enum.Parse(typeof(T), tempString);
                }
                catch 
                {
                }
            }
            return outReturnValue;
        }

        public string ReconstructArgs()
        {
            StringBuilder argString = new StringBuilder();

            // Each named option becomes /name="value" plus a space, in the dictionary's
            // enumeration order and with the lower-cased key.
            foreach (System.Collections.DictionaryEntry item in namedParameters)
            {
                argString.AppendFormat("/{0}=\"{1}\" ", item.Key, item.Value);
            }

            if (unnamedParameters.Count > 0)
            {
                // Positional values follow, joined by single spaces, so the input -x a b
                // reconstructs as /x="true" a b.
                string unnamedArgs = string.Join(" ", unnamedParameters.ToArray());
                argString.Append(unnamedArgs);
            }

            return argString.ToString();
        }
    }
}
