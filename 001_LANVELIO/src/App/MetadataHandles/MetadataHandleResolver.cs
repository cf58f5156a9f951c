/*
 * Turns integer metadata tokens into runtime type and field handles by resolving them against the
 * first module of the assembly that declares the resolver, and declares an asynchronous start/stop
 * worker contract.
 */
using System.Net.Http;
using System.IO.Compression;
using Newtonsoft.Json;
using App.MetadataHandles;
using System.Reflection.Emit;
using System.Windows.Forms;
using App.Contracts;
using System.Threading.Tasks;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace App.MetadataHandles
{
    class MetadataHandleResolver
    {
[MethodImpl(MethodImplOptions.NoInlining)]
internal static RuntimeTypeHandle GetTypeHandle (int token){
// The token is read against that module's metadata, so it must name a type there.
return ModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
}
[MethodImpl(MethodImplOptions.NoInlining)]
internal static RuntimeFieldHandle GetFieldHandle (int token){
return ModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
}

[MethodImpl(MethodImplOptions.NoInlining)]
public MetadataHandleResolver(){
}
/// <summary>
/// Set once by the static initializer before either lookup runs; only the first module returned by
/// GetModules is consulted.
/// </summary>
internal static ModuleHandle ModuleHandle = typeof(MetadataHandleResolver).Assembly.GetModules()[0].ModuleHandle;
    }
}
namespace App.Contracts
{
    internal interface ILifecycleWorker
    {
        Task StartAsync();
        Task StopAsync();
    }
}
