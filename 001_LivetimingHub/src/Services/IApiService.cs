/*
 * Hands out two clients of type T: a main REST one and a blob one.
 */
namespace LivetimingHub.Services
{
    public interface IApiService<out T>
    {
        T GetRestApi();
        T GetBlobRestApi();
    }
}
