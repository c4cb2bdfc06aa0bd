/*
 * Static helpers that turn optional text settings into typed values, each treating null or empty
 * input as "not given". The boolean checks trim the text and ignore case, accept 1, TRUE and YES
 * as true, and differ only in what they return otherwise: null, false or true.
 */
using System;

namespace CmdLine
{
    public static class Utils
    {
        public static Nullable<bool> CheckBoolDefaultNULL(String inString)
        {
            Nullable<bool> outReturnValue = null;

            if (!String.IsNullOrEmpty(inString))
            {
                String tempUpper = inString.Trim().ToUpper();
                if ((tempUpper == "1") || (tempUpper == "TRUE") || (tempUpper == "YES"))
                {
                    outReturnValue = true;
                }
                else
                {
                    // Any other non-empty text, e.g. "maybe", counts as false here, not null.
                    outReturnValue = false;
                }
            }
            return outReturnValue;
        }

        public static Nullable<int> CheckIntDefaultNULL(String inString)
        {
            Nullable<int> outReturnValue = null;

            int tempValue = 0;

            // Text that isn't a valid int, such as "12a", gives null, the same as no input.
            if (!String.IsNullOrEmpty(inString) && int.TryParse(inString, out tempValue))
            {
                outReturnValue = tempValue;
            }

            return outReturnValue;
        }

        public static Boolean CheckBool(String inString)
        {
            Boolean outReturnValue = false;

            if (!String.IsNullOrEmpty(inString))
            {
                String tempUpper = inString.Trim().ToUpper();
                if ((tempUpper == "1") || (tempUpper == "TRUE") || (tempUpper == "YES"))
                {
                    outReturnValue = true;
                }
            }
            return outReturnValue;
        }

        // If not defined/not well specified -> Default is True
        public static Boolean CheckBoolDeafultTrue(String inString)
        {
            Boolean outReturnValue = true;

            if (!String.IsNullOrEmpty(inString))
            {
                String tempUpper = inString.Trim().ToUpper();
                // Only 0, FALSE or NO turn this off, so "maybe" stays true.
                if ((tempUpper == "0") || (tempUpper == "FALSE") || (tempUpper == "NO"))
                {
                    outReturnValue = false;
                }
            }
            return outReturnValue;
        }

    }
}
