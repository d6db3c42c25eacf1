/*
 * Contract for installing the connector-assembly resolver and finding its default directory.
 */
namespace Foundation
{
    public interface ICbfsLoaderHelper
    {
        void InitializeCbfsLoader(string cbfsDllPath);
        string GetDefaultDllPath();
    }
}
