/*
 * Holds two file-name settings, a run file and a version file, and loads them by deserializing a
 * file's text.
 */
using System;
using System.IO;
using Lorbenix.GenericLib;

namespace Downloader
{
    public class AppParams
    {

        string mRunFile;
        public string RunFile
        {
            get { return mRunFile; }
            set { mRunFile = value; }
        }

        string mVersionFile;
        public string VersionFile
        {
            get { return mVersionFile; }
            set { mVersionFile = value; }
        }


        /// <summary>
        /// Reports errors through outError instead of throwing: empty on success, a fixed message
        /// when deserialization fails, or the exception text when reading throws, leaving the
        /// result null.
        /// </summary>
        public static AppParams LoadFromFile(string inFile, out string outError)
        {
            outError = string.Empty;
            AppParams apd = null;

            try
            {
                if (!GenSerializer.DeSerializeObjectFromString<AppParams>(File.ReadAllText(inFile), out apd))
                {
                    outError = "Could not load app file";
                }
            }
            catch (Exception exc)
            {
                outError = exc.ToString();
            }

            return apd;
        }
    }
}
