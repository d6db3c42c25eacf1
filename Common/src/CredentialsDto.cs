/*
 * Holds a user name and password as plain settable string properties.
 */
namespace Common
{
	public class CredentialsDto
	{
		public string UserName { get; set; }
		public string Password { get; set; }
	}
}
