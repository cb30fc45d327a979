/*
 * Document list view model: a bindable collection of document collections, plus load, loaded and
 * network-exception events.
 */
using System;
using LivetimingHub.Models;
using MvvmHelpers;

namespace LivetimingHub.ViewModels
{
    public interface IDocumentViewModel : IBaseViewModel
    {
        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;

        UiObservableRangeCollection<DocumentCollection> Documents { get; }
    }
}
