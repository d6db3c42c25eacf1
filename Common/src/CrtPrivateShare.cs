/*
 * Yes or No choice valued 0 and 1, so Yes is the default.
 */
namespace Common
{
    public enum CrtPrivateShare
    {
        Yes,
        No
    }
}
