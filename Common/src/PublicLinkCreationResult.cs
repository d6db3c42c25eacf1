 /*
  * Result of creating a public link: the link, the file name and a status telling either success
  * or why it failed.
  */
 namespace Common
{
	public enum PublicLinkCreationStatus
	{
		Success,
		TooBig,
		IncorrectPath,
		RightsEditOrAccessLink,
		DisabledPublicLinkSetting,
		ConnectivityError,
		ExpireTimeNotConfigured,
		UserNotExist,
		Other
	}
	
	public class PublicLinkCreationResult
	{
		public string FullLink { get; set; }
		public string FileName { get; set; }
		public PublicLinkCreationStatus Status { get; set; }
	}
}
