/*
 * Declares paired async start and stop calls for a project-scoped component.
 */
using System.Threading.Tasks;

namespace Caching
{
    internal interface IProjectLifecycle
    {
        Task StartAsync();
        Task StopAsync();
    }
}
