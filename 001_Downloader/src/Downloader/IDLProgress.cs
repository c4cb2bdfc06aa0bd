namespace Downloader
{
    /// <summary>
    /// Receives the progress and result of one download; DownloadUtils reads Cancel between
    /// chunks and sets Success.
    /// </summary>
    public interface IDLProgress
    {
        void Initialize(int inThreadIndex, int inItemIndex);
        void Start(string inName, int inThreadIndex, long inMax);
        void SetProgress(int inThreadIndex, int inItemIndex, long inCurr);
        void FinishSuccess(double inSizeMB, int inThreadIndex, int inItemIndex);
        void FinishError(string inError, int inThreadIndex, int inItemIndex);
        bool Cancel { get; }
        bool Success { get; set; }
        string Error { get; }
    }
}
