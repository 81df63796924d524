/*
 * Supplies fixed in-memory data through the IDataService callbacks. Each callback is invoked
 * synchronously with a null exception, so results arrive before the method returns and no data
 * source is read.
 */
using System;


using Torbetor.Model;
using System.Collections.ObjectModel;

namespace Torbetor.Design
{
    public class DesignDataService : IDataService
    {
        public void GetData(Action<DataItem, Exception> callback)
        {
            var item = new Model.DataItem("Welcome to MVVM Light [design]");
            callback(item, null);
        }

        public void GetShowExtPanel(Action<ExtPanelItem, Exception> callback)
        {
            var item = new Model.ExtPanelItem(true);
            callback(item, null);
        }
        
        public void GetKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            ObservableCollection<KeyItem> keyCol = new ObservableCollection<KeyItem>();
            // Builds six keys named 1 to 6. i % 2 turns odd numbers into true and even ones into
            // false, so keys 1, 3 and 5 get true.
            for (int i = 1; i <= 6; i++)
            {
                KeyItem keyItem = new KeyItem(i.ToString(), Convert.ToBoolean(i % 2));
                keyCol.Add(keyItem);
            }
            callback.Invoke(keyCol, null);
        }

        public void GetExtKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            ObservableCollection<KeyItem> keyCol = new ObservableCollection<KeyItem>();
            // Produces the same six alternating keys as GetKeyCollections.
            for (int i = 1; i <= 6; i++)
            {
                KeyItem keyItem = new KeyItem(i.ToString(), Convert.ToBoolean(i % 2));
                keyCol.Add(keyItem);
            }
            callback.Invoke(keyCol, null);
        }

        public void GetKeySetInfo(Action<KeySetItem, Exception> callback)
        {
            // Passes a KeySetItem holding whatever its parameterless constructor sets.
            KeySetItem keyset = new KeySetItem();
            callback(keyset,null);
        }
    }
}
