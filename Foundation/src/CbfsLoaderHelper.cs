/*
 * Installs, once per process, an assembly-resolve handler that loads two connector assemblies from
 * a directory the caller chooses. InitializeCbfsLoader must run before those assemblies are first
 * needed. GetDefaultDllPath supplies a directory chosen by process bitness.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Foundation
{
    public class CbfsLoaderHelper : ICbfsLoaderHelper
    {
        public static ICbfsLoaderHelper Instance { get; } = new CbfsLoaderHelper();

        private long _initCount = 0;

        private CbfsLoaderHelper()
        {
        }

        public void InitializeCbfsLoader(string cbfsDllPath)
        {
            // Interlocked ensures that only one caller sees 1, even when calls run concurrently;
            // later calls do nothing, and their paths are ignored.
            long count = Interlocked.Increment(ref _initCount);

            if (count == 1)
            {
                AppDomain.CurrentDomain.AssemblyResolve += (_, args) => CbfsLoader(cbfsDllPath, args);
            }
        }

        public string GetDefaultDllPath()
        {
            // IntPtr.Size is 8 in a 64-bit process, which gives bin\64bit\ under the application
            // base directory.
            var arch = IntPtr.Size == 8 ? @"bin\64bit\" : @"bin\32bit\";
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arch);
        }

        private static Assembly CbfsLoader(string cbfsPath, ResolveEventArgs args)
        {
            if (args.Name.Contains("callback.CBFSConnect.dll"))
            {
                var callbackPath = Path.Combine(cbfsPath, "callback.CBFSConnect.dll");
                return Assembly.LoadFile(callbackPath);
            }

            // The callback.CBFSConnect.dll loads an assembly with SN 0f194b348c109bec.
            // We need to redirect this loading instead of using GAC (because it is wrong version).
            if (args.Name.Equals("CBFSConnect2017Net, Version=2017.0.16.0, Culture=neutral, PublicKeyToken=0f194b348c109bec"))
            {
                var netPath = Path.Combine(cbfsPath, "CBFSConnect2017Net.dll");
                return Assembly.LoadFile(netPath);
            }

            // Returning null lets the runtime try other handlers or report the load failure.
            return null;
        }
    }
}
