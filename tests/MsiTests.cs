/*
 * Fills the product list file named by MSI_PRODUCTS with five installed products, calls
 * MSI.RemoveOldVersions, and checks which product codes remain and in what order.
 */
extern alias DL;
using System;
using System.IO;
using System.Linq;
using DL::setupstub;
using Xunit;

namespace Tests
{
    public class MsiTests
    {
        static string Product(string inCode, string inPublisher, string inTelephone, string inName, string inLocalPackage)
        {
            // Columns in order: product code, publisher, telephone, name, install folder and
            // cached package path.
            return string.Join("\t", inCode, inPublisher, inTelephone, inName, "C:\\Setup\\", inLocalPackage);
        }

        [Fact]
        public void RemovesOnlyMatchedOldVersions()
        {
            // test.sh points MSI_PRODUCTS, read by the Windows Installer stand-in, at a file of its own.
            string products = Environment.GetEnvironmentVariable("MSI_PRODUCTS");
            Assert.False(string.IsNullOrEmpty(products), "MSI_PRODUCTS is not set: run the tests through test.sh");
            // A real file, so every product except the one whose path ends in .gone has its cached
            // package.
            string package = Path.GetTempFileName();
            File.WriteAllLines(products, new string[] {
                Product("{11111111-1111-1111-1111-111111111111}", "Lorbenix Ltd", "", "SurveyToGo Studio", package),
                Product("{22222222-2222-2222-2222-222222222222}", "Other Corp", "", "SurveyToGo Studio", package),
                // Its cached package is gone, so MSI.cs falls back to msiexec.
                Product("{33333333-3333-3333-3333-333333333333}", "Lorbenix Ltd", "support@lorbenix.net", "SurveyToGo 5", package + ".gone"),
                Product("{44444444-4444-4444-4444-444444444444}", "Lorbenix Ltd", "555-0100", "SurveyToGo Studio", package),
                Product("{55555555-5555-5555-5555-555555555555}", "Lorbenix Ltd", "", "Another Product", package),
            });

            MSI.RemoveOldVersions();

            // Only the first and third products are removed. The second has another publisher, the
            // fourth a different telephone value and the fifth another name, and the rows that
            // remain keep their order.
            Assert.Equal(new string[] { "{22222222-2222-2222-2222-222222222222}", "{44444444-4444-4444-4444-444444444444}", "{55555555-5555-5555-5555-555555555555}" },
                File.ReadAllLines(products).Select(line => line.Split('\t')[0]));
        }
    }
}
