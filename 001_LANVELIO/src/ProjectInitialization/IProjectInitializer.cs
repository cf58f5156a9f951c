/*
 * Declares the start and initialize steps; IProofreadingSync inherits both.
 */
using System.Threading.Tasks;

namespace ProjectInitialization
{
    internal interface IProjectInitializer
    {
        Task StartAsync();
        Task InitializeAsync();
    }
}
