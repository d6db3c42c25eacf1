/*
 * Progress notification data for one file; HasAction starts as true unless set otherwise.
 */
namespace Common
{
	public class FileProgressToastEvent
	{
		public string FileName { get; set; }
		public FileToastEventType Type { get; set; }
		public int Percentage { get; set; }
		public bool HasAction { get; set; } = true;
		public ToastHandleType HandleType { get; set; }
	}
}
