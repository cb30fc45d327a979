/*
 * Contract for handing one exception to a handler in a single call.
 */
using System;

namespace MvvmHelpers
{
    public interface IErrorHandler
    {
        void HandleError(System.Exception ex);
    }
}
