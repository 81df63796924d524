/*
 * Five void getters each take a callback pairing the requested item or collection with an
 * Exception, so results and failures reach the caller through that callback rather than a return
 * value.
 */
using System;
using System.Collections.ObjectModel;

namespace Torbetor.Model
{
    public interface IDataService
    {
        void GetData(Action<Model.DataItem, Exception> callback);
        void GetShowExtPanel(Action<Model.ExtPanelItem, Exception> callback);
        void GetKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback);
        void GetExtKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback);
        void GetKeySetInfo(Action<KeySetItem, Exception> callback);
    }
}
