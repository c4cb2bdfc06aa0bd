/*
 * Carries one download's URL, target file, progress sink and indices to the worker methods.
 */
namespace Downloader
{
    class DLDetails
    {
        public string URL;
        public string FileName;
        public IDLProgress Progress;
        public int ThreadIndex;
        public int ItemIndex;

        public DLDetails()
        {
        }
    }
}
