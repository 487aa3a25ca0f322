/*
 * Declares one parameterless asynchronous operation that uploads configurations.
 */
namespace SellaTra.Application.Services.Interfaces
{
    public interface IConfigUploadService
    {
        Task UploadConfigsAsync();
    }
}
