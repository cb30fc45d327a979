/*
 * Exposes one lookup returning the current parent window as a plain object.
 */
namespace SwimLaneLive.Client.Features.LogOn
{
    public interface IParentWindowLocatorService
    {
        object GetCurrentParentWindow();
    }
}
