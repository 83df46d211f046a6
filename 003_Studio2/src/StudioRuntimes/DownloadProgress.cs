namespace StudioRuntimes
{
    public readonly struct DownloadProgress
    {
        public long BytesRead { get; }

        /// <summary>
        /// Length of the download, when the server tells it.
        /// </summary>
        public long? TotalLength { get; }

        public DownloadProgress(long bytesRead, long? totalLength)
        {
            BytesRead = bytesRead;
            TotalLength = totalLength;
        }
    }
}
