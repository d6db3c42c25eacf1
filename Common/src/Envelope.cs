/*
 * Carries one message string with its type, sender, receiver, origin and channel, plus its send
 * time and its resend time, interval and count.
 */
using System;

namespace Common
{
    public class Envelope
    {
	    public MessageType MessageType { get; set; }
	    public string RnaReciver { get; set; }
	    public string RnaSender { get; set; }
	    public DateTime SendTime { get; set; }
        public DateTime ReSendTime { get; set; }
        public int ReSendInterval { get; set; }
        public int ReSendCount { get; set; }
        public string Message { get; set; }
	    public Origin Origin { get; set; }
	    public string ChannelId { get; set; }
    }
}
