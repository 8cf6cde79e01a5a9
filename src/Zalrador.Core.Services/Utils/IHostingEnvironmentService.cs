/*
 * Exposes the hosting environment name as a settable string.
 */
namespace Zalrador.Core.Services.Utils
{
    public interface IHostingEnvironmentService
    {
        string EnvironmentName { get; set; }
    }
}
