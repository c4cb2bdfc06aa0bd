/*
 * Binds the argument parser to the eParams enum, so each option is fetched by member name, such as
 * Install or ProcessID, matched without regard to case.
 */
using CmdLine;

namespace Stub
{
    class MyArgs : Arguments<MyArgs.eParams>
    {
        // Constructor
        public MyArgs(string[] inArgs) : base(inArgs)
        {
        }


        new public string this[eParams inParam]
        {
            get
            {
                return base[inParam.ToString()];
            }
        }

        public enum eParams
        {
            Install,
            Uninstall,
            Upgrade,
            Replace,
            CurrDir,
            ProcessID,
        }
    }
}
