/*
 * Defines the empty IsExternalInit class so that init-only property setters compile on frameworks
 * that lack it.
 */
namespace System.Runtime.CompilerServices
{
    public class IsExternalInit
    {
    }
}
