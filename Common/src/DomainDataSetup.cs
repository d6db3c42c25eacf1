/*
 * Two domain data setups; Shared is 0 and therefore the default value.
 */
namespace Common
{
    public enum DomainDataSetup
    {
        Shared,
        DataIsland
    }
}
