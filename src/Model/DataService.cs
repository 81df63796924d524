/*
 * Supplies view-model data by calling each callback synchronously, always with a null error. It
 * provides a fixed welcome item, a panel flag derived from the main view model's master setting,
 * and two collections of numbered key items read from the current key-set configuration. A key
 * item is flagged true when the configuration holds a key set with that number that has at least
 * one used sub key set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using Torbetor.Common;

namespace Torbetor.Model
{
    public class DataService : IDataService
    {
        public void GetData(Action<DataItem, Exception> callback)
        {
            var item = new DataItem("Welcome to MVVM Light");
            callback(item, null);
        }

        public void GetShowExtPanel(Action<ExtPanelItem, Exception> callback)
        {
            // The flag is the negation of bIsMaster, so it is true when the main view model is not
            // the master.
            var item = new ExtPanelItem(!ConstValue.CurrentLocator.Main.bIsMaster);
            callback(item, null);
        }

        public void GetKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            ObservableCollection<KeyItem> KeySetCollection = new ObservableCollection<KeyItem>();
            for (int i = 1; i <= 6; i++)
            {
                // Selects the key sets whose number equals i and that have a used sub key set; for
                // example, key 3 with only unused sub key sets yields no match and becomes ("3",
                // false).
                IEnumerable<AllKeyDetails> keyset = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                                    where v.KeyName == i
                                                        && (v.SubKeySets.Where(b => b.IsUsed).Any())
                                                    select v;

                if (keyset.Distinct().Any())
                {
                    var item = new KeyItem(i.ToString(), true);
                    KeySetCollection.Add(item);
                }
                else
                {
                    var item = new KeyItem(i.ToString(), false);
                    KeySetCollection.Add(item);
                }
            }

            // Called once, after all six items for keys 1 to 6 have been added in ascending order.
            callback(KeySetCollection, null);
        }

        public void GetExtKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            ObservableCollection<KeyItem> KeySetCollection = new ObservableCollection<KeyItem>();
            // Same test as for keys 1 to 6, applied to keys 7 to 12, so the two collections
            // together cover keys 1 through 12.
            for (int i = 7; i <= 12; i++)
            {
                IEnumerable<AllKeyDetails> keyset = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                                    where v.KeyName == i
                                                        && (v.SubKeySets.Where(b => b.IsUsed).Any())
                                                    select v;

                if (keyset.Distinct().Any())
                {
                    var item = new KeyItem(i.ToString(), true);
                    KeySetCollection.Add(item);
                }
                else
                {
                    var item = new KeyItem(i.ToString(), false);
                    KeySetCollection.Add(item);
                }
            }

            callback(KeySetCollection, null);
        }

        public void GetKeySetInfo(Action<KeySetItem, Exception> callback)
        {
        }
    }
}
