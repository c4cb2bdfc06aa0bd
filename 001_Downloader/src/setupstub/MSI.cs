using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace setupstub
{
    public static class MSI
    {
        // specifies the install level of an installation
        enum eINSTALLLEVEL
        {
            INSTALLLEVEL_DEFAULT = 0,   // product-defined default level
            INSTALLLEVEL_MINIMUM = 1,   // minimum install
            INSTALLLEVEL_MAXIMUM = 65535,// maximum install
        }

        // specifies the UI of an installation
        enum eINSTALLUILEVEL
        {
            INSTALLUILEVEL_NOCHANGE = 0,   // UI level is unchanged
            INSTALLUILEVEL_DEFAULT = 1,   // default UI is used
            INSTALLUILEVEL_NONE = 2,   // completely silent installation
            INSTALLUILEVEL_BASIC = 3,   // simple progress and error handling
            INSTALLUILEVEL_REDUCED = 4,   // authored UI, wizard dialogs suppressed
            INSTALLUILEVEL_FULL = 5,   // authored UI with wizards, progress, errors
            INSTALLUILEVEL_ENDDIALOG = 128, // display success/failure dialog at end of install
            INSTALLUILEVEL_PROGRESSONLY = 64,  // display only progress dialog
            INSTALLUILEVEL_HIDECANCEL = 32,  // hide cancel button in Basic UI
            INSTALLUILEVEL_SOURCERESONLY = 256, // show source resolution dialog (never shows UI when combined with progress or above)
        }


        // specifies the ACTUAL install state of a product 
        // ***** see msidefs.h in the Platform SDK for more information *******
        enum eINSTALLSTATE
        {
            INSTALLSTATE_NOTUSED = -7,
            INSTALLSTATE_BADCONFIG = -6,
            INSTALLSTATE_INCOMPLETE = -5,
            INSTALLSTATE_SOURCEABSENT = -4,
            INSTALLSTATE_MOREDATA = -3,
            INSTALLSTATE_INVALIDARG = -2,
            INSTALLSTATE_UNKNOWN = -1,
            INSTALLSTATE_BROKEN = 0,
            INSTALLSTATE_ADVERTISED = 1,
            INSTALLSTATE_REMOVED = 1,
            INSTALLSTATE_ABSENT = 2,
            INSTALLSTATE_LOCAL = 3,
            INSTALLSTATE_SOURCE = 4,
            INSTALLSTATE_DEFAULT = 5,
        }

        // MSI.dll exposes over 200+ functions - here we define the
        // ones used to enumerate, install and remove MSI products.

        // REF: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/msi/setup/msiinstallproduct.asp
        [DllImport("msi.dll", SetLastError = true)]
        private static extern int MsiInstallProduct(string packagePath, string commandLine);

        // REF: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/msi/setup/msisetinternalui.asp
        [DllImport("msi.dll", SetLastError = true)]
        private static extern int MsiSetInternalUI(int dwUILevel, IntPtr phWnd);

        [DllImport("msi.dll", SetLastError = true)]
        static extern int MsiConfigureProduct(string productid, int level, int state);

        // for enumerating the installed products
        [DllImport("msi.dll", SetLastError = true)]
        private static extern int MsiEnumProducts(Int32 iProductIndex, System.Text.StringBuilder lpProductBuf);

        // for determining details about the current user's install of a product
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int MsiGetProductInfo(String product, String property, [Out] System.Text.StringBuilder valueBuf,
            ref Int32 len);

        const int ERROR_NO_MORE_ITEMS = 259;

        // success, from winerror.h or user32.h
        const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Removes every installed product that EnumSTGInstalls matches, one after another; each
        /// removal waits before the next one starts.
        /// </summary>
        public static void RemoveOldVersions()
        {
            STGInstall[] installs = EnumSTGInstalls();
            foreach (STGInstall si in installs)
            {
                UninstallAndWait(si.ProductID, si.LocalPackage, true);
            }
        }
        class STGInstall
        {
            public string ProductID;
            public string InstallPath;
            public string LocalPackage;
        }
        /// <summary>
        /// Walks every product Windows Installer knows by index until MsiEnumProducts stops
        /// returning success, and keeps only products whose Publisher, HelpTelephone and
        /// InstalledProductName all match.
        /// </summary>
        private static STGInstall[] EnumSTGInstalls()
        {
            List<STGInstall> installs = new List<STGInstall>();
           
            // One 512-character buffer is reused for the product code and for every property read,
            // so each value must be copied out with ToString before the next call overwrites it.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(512);
            Int32 len = 512;
            string key;

            Int32 r = 0, i = 0;

            // The index is post-incremented, so enumeration starts at 0 and asks for the next
            // index each pass; any result other than success, including ERROR_NO_MORE_ITEMS, ends
            // the loop.
            r = MsiEnumProducts(i++, buffer);
            while (r == ERROR_SUCCESS)
            {
                key = buffer.ToString();

                // len is both input capacity and output length, so it has to be reset to 512
                // before every MsiGetProductInfo call or a shorter earlier value would limit the
                // next read.
                len = 512;
                r = MsiGetProductInfo(key, "Publisher", buffer, ref len);
                if (r == ERROR_SUCCESS)
                {
                    if (buffer.ToString().Contains("Lorbenix"))
                    {
                        len = 512;
                        // The return code of this call is not checked; if it fails, the buffer
                        // still holds the Publisher text, which then fails both tests below and
                        // the product is skipped.
                        r = MsiGetProductInfo(key, "HelpTelephone", buffer, ref len);
                        string telephone = buffer.ToString();
                        // An empty HelpTelephone also counts as a match.
                        if (telephone == string.Empty || telephone == "support@lorbenix.net")
                        {
                            len = 512;
                            r = MsiGetProductInfo(key, "InstalledProductName", buffer, ref len);
                            if (r == ERROR_SUCCESS)
                            {
                                if (buffer.ToString().Contains("SurveyToGo"))
                                {
                                    STGInstall stg = new STGInstall();

                                    stg.ProductID = key;

                                    len = 512;
                                    // Return codes for InstallSource and LocalPackage are not
                                    // checked, so on failure these fields get whatever text was
                                    // left in the buffer.
                                    r = MsiGetProductInfo(key, "InstallSource", buffer, ref len);
                                    stg.InstallPath = buffer.ToString();

                                    len = 512;
                                    r = MsiGetProductInfo(key, "LocalPackage", buffer, ref len);
                                    stg.LocalPackage = buffer.ToString();

                                    installs.Add(stg);
                                }
                            }
                        }
                    }
                }
                r = MsiEnumProducts(i++, buffer);
            }
            return installs.ToArray();

        }

        // Does a MSI uninstall and waits (or not) for completion.
        // FYI: You could just as easily AND should install using MsiInstallProduct
        static void UninstallAndWait(string inProductID, string inPath, bool inWait)
        {

            // True only when MsiConfigureProduct reported success, which means the msiexec
            // fallback is skipped.
            bool msiConfigureSucceeded = false;
            try
            {
                // REF: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/msi/setup/msiconfigureproduct.asp
                if (MsiConfigureProduct(inProductID, (Int32)eINSTALLLEVEL.INSTALLLEVEL_DEFAULT, (int)eINSTALLSTATE.INSTALLSTATE_ABSENT) == ERROR_SUCCESS)
                    msiConfigureSucceeded = true;
            }
            catch
            {
                // some of the calls fail (for example Microsoft Access 2003).
                // try the standard MSIEXEC.EXE calls to uninstall
            }

            // The msiexec fallback receives the product code rather than a package path.
            if (msiConfigureSucceeded == false)
            {

                // uses an external process to uninstall the app
                ProcessStartInfo processStartInfo =
                    new ProcessStartInfo("msiexec", string.Format(@"/quiet /qn /x {0}", inProductID));
                processStartInfo.UseShellExecute = false;
                // inWait only affects the msiexec path; a successful MsiConfigureProduct call has
                // already finished when it returns.
                if (inWait)
                {
                    // Standard output is redirected but never read.
                    processStartInfo.RedirectStandardOutput = true;
                    processStartInfo.StandardOutputEncoding = System.Text.Encoding.Unicode;
                }

                using (Process p = Process.Start(processStartInfo))
                {
                    if (inWait)
                        p.WaitForExit();
                }
            }

        }

    }
}
