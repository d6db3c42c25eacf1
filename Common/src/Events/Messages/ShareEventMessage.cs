/*
 * Wraps a ManagedShare with an event type, and the download figures are read from the share on
 * each access.
 */
namespace Common.Events.Messages
{
    public class ShareEventMessage
    {
        private readonly ManagedShare _share;

        public ShareEventMessage(ManagedShare share, ManagedShareEventType eventType)
        {
            _share = share;
            EventType = eventType;
        }

        public ManagedShareEventType EventType { get; }

        public int DownloadListCount => _share.DownloadList.Count;

        public long DownloadTotal => _share.Downloadtotal;

        public long DownloadSend => _share.Downloadsend;

        public string FirstDownloadFileName => _share.DownloadList.Count > 0 ? _share.DownloadList[0].PublicName : string.Empty;
            
        /// <summary>
        /// The download properties dereference the share, so they are only readable when this is
        /// true.
        /// </summary>
        public bool ShouldBeHandled => _share != null;
    }
}
