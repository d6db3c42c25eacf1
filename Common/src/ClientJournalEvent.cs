/*
 * Plain record of one journal event: its type, file, device and share, tick values, and transmit
 * id, counter and timeout. [Serializable] lets binary serialization copy all of its fields.
 */
using System;

namespace Common
{
    [Serializable]
    public class ClientJournalEvent
    {
        public string TransmitId;
        public int CreateTick { get; set; }
        public int ShareTick;
        public int TransmitCounter;
        public string UserOrigin;
        public DateTime TransmitTimeout;

        public ClientJournalEventType ClientJournalEventType;
        public RfVirtualFile RfVirtualFile { get; set; }
        public string DeviceId { get; set; }
        public string VShare;
    }
}
