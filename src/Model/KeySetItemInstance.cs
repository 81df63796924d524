/*
 * Holds the in-memory list of keyset rows loaded from SQLite and answers the cascading lookups
 * that a device, brand, model, control type and function picker needs. Each picker method filters
 * the rows by the choices made so far and removes duplicates. For devices, brands and functions it
 * also sorts them. It then puts "Select" first and, optionally, "Add New" second. Lookups of one
 * row, its control code or its serial settings match on all five of device type, brand, protocol,
 * model and function. Adding a user row either inserts it into the user database and the list, or
 * updates the matching row in both.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using Torbetor.Database;
using Torbetor.Common;

namespace Torbetor.Model
{
    /// <summary>
    /// Deriving from ObservableObject lets bindings hear when the whole collection is swapped, as
    /// LoadFromDatabase does.
    /// </summary>
    public class KeySetItemInstance : ObservableObject
    {
        /// <summary>
        /// Keyset item collection caption property
        /// </summary>
        public const string KeySetItemCollectionPropertyName = "KeySetItemCollection";

        /// <summary>
        /// The constructor gives this field an empty collection, so the Any() checks in the lookup
        /// methods work before any load has run.
        /// </summary>
        private ObservableCollection<KeySetItem> _keySetItemCollection = null;
        public KeySetItemInstance()
        {            
            _keySetItemCollection = new ObservableCollection<KeySetItem>();
        }

        /// <summary>
        /// Gets the  keyset item collection who watching on change.
        /// </summary>
        public ObservableCollection<KeySetItem> KeySetItemCollection
        {
            get
            {
                return _keySetItemCollection;
            }

            set
            {
                // This is a reference comparison: assigning the same collection again raises no
                // notifications.
                if (_keySetItemCollection == value)
                {
                    return;
                }

                // Changing is raised before the assignment and Changed after it, so listeners see
                // the old value and then the new one.
                RaisePropertyChanging(KeySetItemCollectionPropertyName);
                _keySetItemCollection = value;
                RaisePropertyChanged(KeySetItemCollectionPropertyName);
            }
        }

        public void LoadFromDatabase()
        {
            // Assigning through the property rather than the field raises the change
            // notifications, so bound views pick up the newly loaded list.
            KeySetItemCollection = SQLiteDBInterface.LoadDataFromDB();
        }
        

        /// <summary>
        /// Device types are filtered by protocol, made distinct and sorted. For example, with rows
        /// "TV", "Projector" and "TV", and both defaults, the result is "Select", "Add New",
        /// "Projector", "TV".
        /// </summary>
        public ObservableCollection<String> GetDeviceTypeCollection(bool bInsertAddNew = true, ControlType protocol = ControlType.DEVICE_DEFAULT)
        {
            ObservableCollection<String> deviceTypeCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any())
            {
                var deviceType = (from v in KeySetItemCollection
                                  where FilterControlCodeByType(protocol, v.CommProtal)
                                       select v.DeviceType).Distinct();

                var distinctList = deviceType.ToList();   //需要转换成List再排序，否则存在异常
                var orderDistinctList = from v in distinctList
                                        orderby v
                                        select v;
                if (orderDistinctList.Any())
                {
                    deviceTypeCollection = new ObservableCollection<String>(orderDistinctList);
                }
            }

            // "Add New" is inserted at index 0 before "Select" is, so "Select" ends up first and
            // "Add New" second.
            if (bInsertAddNew) deviceTypeCollection.Insert(0, "Add New");

            deviceTypeCollection.Insert(0, "Select");
            return deviceTypeCollection;
        }

        /// <summary>
        /// A null flag keeps every protocol, true keeps only RS232 rows and false keeps only IR
        /// rows.
        /// </summary>
        private Boolean FilterControlCode(Boolean? bIsRS232, ControlType type)
        {
            if (bIsRS232 == true) return type == ControlType.RS232;
            else if (bIsRS232 == false) return type == ControlType.IR;
            return true;
        }

        private Boolean FilterControlCodeByName(string asControlCode, ControlType type)
        {
            if (asControlCode == null) return true;
          
            switch (asControlCode)
            {
                case "IR":
                    return type == ControlType.IR;               
                case "RS232":
                    return type == ControlType.RS232;
                case "DC12V":
                    return type == ControlType.DC12V;
            }
            return true;
        }

        private bool FilterControlCodeByType(ControlType protocol, ControlType type)
        {
            // Unknown and DEVICE_DEFAULT, the default for omitted arguments, both mean "no protocol
            // filter".
            if (protocol == ControlType.Unknown) return true;
            if (protocol == ControlType.DEVICE_DEFAULT) return true;
            return protocol == type;
        }

        /// <summary>
        /// Calling Any() on a null device, brand or model string throws. An empty string skips the
        /// query and leaves only the fixed entries. Control types keep the order in which they
        /// first appear, are not sorted, and RS232 is shown as "RS-232".
        /// </summary>
        public ObservableCollection<String> GetControlTypeCollection(String device, String brand, String model, bool bInsertAddNew = true, Boolean? bIsRS232 = null)
        {
            ObservableCollection<String> controlTypeCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any() && device.Any() && model.Any() && brand.Any())
            {
                var controlType = (from v in KeySetItemCollection
                                   where v.DeviceType == device && v.ModelName == model && FilterControlCode(bIsRS232, v.CommProtal) && v.BrandName == brand
                                       select v.CommProtal).Distinct();

                if (controlType.Any())
                {
                    foreach (var type in controlType)
                    {
                        // Every other protocol is shown by its enum name, such as "IR" or "DC12V".
                        if (type == ControlType.RS232) controlTypeCollection.Add("RS-232");
                        else controlTypeCollection.Add(type.ToString());
                    }
                }
            }

            if (bInsertAddNew) controlTypeCollection.Insert(0, "Add New");
            // Projectors always get "DC12V" at the end, after any stored types, even when no
            // stored row matches; a stored DC12V row keeps its place instead.
            if (device == "Projector" && !controlTypeCollection.Contains("DC12V"))
            {
                controlTypeCollection.Add("DC12V");
            }
            // "Select" is inserted last at index 0, so it precedes "Add New" and any stored types.
            controlTypeCollection.Insert(0, "Select");

            return controlTypeCollection;
        }

        #region CommProtalType
        /// <summary>
        /// This returns the same three labels whatever device is passed, and it adds no "Select" or
        /// "Add New" entries.
        /// </summary>
        public ObservableCollection<String> GetControlTypeCollection(string device = null)
        {
            return new ObservableCollection<String>() { "RS-232", "IR", "DC12V" };
        }
        #endregion

        #region Model Name
        /// <summary>
        /// Model names are made distinct but not sorted, so they keep the order of their first
        /// matching row.
        /// </summary>
        public ObservableCollection<String> GetModelNameCollection(String device, String brand, bool bInsertAddNew = true, ControlType protocol = ControlType.DEVICE_DEFAULT)
        {
            ObservableCollection<String> modelNameCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any() && device.Any() && brand.Any())
            {
                var modelnames = (from v in KeySetItemCollection
                                  where v.DeviceType == device && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand
                                  select v.ModelName).Distinct();

                if (modelnames.Any())
                {
                    modelNameCollection = new ObservableCollection<String>(modelnames);
                }
            }

            if (bInsertAddNew) modelNameCollection.Insert(0, "Add New");

            modelNameCollection.Insert(0, "Select");
            return modelNameCollection;
        }
        #endregion Model Name

        #region Function Name
        /// <summary>
        /// When the protocol is Unknown, only "Select" is returned: no query runs and "Add New" is
        /// not added. FilterControlCodeByType would otherwise treat Unknown as no filter.
        /// </summary>
        public ObservableCollection<String> GetFunctionCollection(String device, String brand, String model, ControlType protocol = ControlType.DEVICE_DEFAULT, bool bInsertAddNew = true, Boolean? bIsRS232 = null)
        {
            ObservableCollection<String> functionCollection = new ObservableCollection<String>();
            if (protocol != ControlType.Unknown)
            {
                if (KeySetItemCollection.Any() && device.Any() && model.Any() && brand.Any())
                {
                    var functions =( from v in KeySetItemCollection
                                    where v.DeviceType == device && v.ModelName == model && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand
                                    select v.FunctionType).Distinct();

                    var distinctList = functions.ToList();   //需要转换成List再排序，否则存在异常
                    var orderDistinctList = from v in distinctList
                                            orderby v
                                            select v;

                    if (orderDistinctList.Any())
                    {
                        functionCollection = new ObservableCollection<String>(orderDistinctList);
                    }
                }

                if (bInsertAddNew) functionCollection.Insert(0, "Add New");
            }

            functionCollection.Insert(0, "Select");

            return functionCollection;
        }
        #endregion Function Name

        #region Brand Name
        public ObservableCollection<String> GetBrandNameCollection(String device, bool bInsertAddNew = true, ControlType protocol = ControlType.DEVICE_DEFAULT)
        {
            ObservableCollection<String> brandNameCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any() && device.Any())
            {
                // Grouping by brand name and taking each key gives the same distinct set that
                // Distinct() would.
                var brandName = (from v in KeySetItemCollection
                                 where v.DeviceType == device && FilterControlCodeByType(protocol, v.CommProtal)
                                 group v by v.BrandName into g
                                 select g.Key);

                var distinctList = brandName.ToList();   //需要转换成List再排序，否则存在异常
                var orderDistinctList = from v in distinctList
                                        orderby v
                                        select v;
                if (orderDistinctList.Any())
                {
                    brandNameCollection = new ObservableCollection<String>(orderDistinctList);
                }
            }

            if (bInsertAddNew) brandNameCollection.Insert(0, "Add New");

            brandNameCollection.Insert(0, "Select");

            return brandNameCollection;
        }
        #endregion Brand Name

        
        /// <summary>
        /// This returns the first row that matches the given item on all five fields, or null when
        /// none matches or the list is empty.
        /// </summary>
        public KeySetItem GetKeySetItem(KeySetItem keySetItem)
        {
            if (KeySetItemCollection.Any())
            {
                var query = (from v in KeySetItemCollection
                             where v.DeviceType == keySetItem.DeviceType &&
                                   v.BrandName == keySetItem.BrandName &&
                                   v.CommProtal == keySetItem.CommProtal &&
                                   v.ModelName == keySetItem.ModelName &&
                                   v.FunctionType == keySetItem.FunctionType
                             select v).Distinct();

                if (query.Any())
                {
                    return query.First();
                }
            }

            return null;
        }

        /// <summary>
        /// This returns the serial port settings of the first matching row, or an empty string when
        /// no row matches.
        /// </summary>
        public String GetSerialCfg(KeySetItem keySetItem)
        {
            if (KeySetItemCollection.Any())
            {
                var query = (from v in KeySetItemCollection
                             where v.DeviceType == keySetItem.DeviceType &&
                                   v.BrandName == keySetItem.BrandName &&
                                   v.CommProtal == keySetItem.CommProtal &&
                                   v.ModelName == keySetItem.ModelName &&
                                   v.FunctionType == keySetItem.FunctionType
                             select v.SerialPortCfg).Distinct();

                if (query.Any())
                {
                    return query.First();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This returns the control code of the first matching row, or an empty string when no row
        /// matches.
        /// </summary>
        public String GetControlCode(KeySetItem keySetItem)
        {
            if (KeySetItemCollection.Any())
            {
                var query = (from v in KeySetItemCollection
                             where v.DeviceType == keySetItem.DeviceType &&
                                   v.BrandName == keySetItem.BrandName &&
                                   v.CommProtal == keySetItem.CommProtal &&
                                   v.ModelName == keySetItem.ModelName &&
                                   v.FunctionType == keySetItem.FunctionType
                             select v.ControlCode).Distinct();

                if (query.Any())
                {
                    // IR codes are returned in upper case, so a stored "a1b2" comes back as
                    // "A1B2". Other protocols are returned as stored.
                    if(keySetItem.CommProtal == ControlType.IR) return query.First().ToUpper();

                    return query.First();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This uses the same five-field match as GetKeySetItem and returns the existing row or
        /// null. AddUserKeySetItem uses it to choose between insert and update.
        /// </summary>
        public KeySetItem IsExists(KeySetItem keySetItem)
        {
            if (KeySetItemCollection.Any())
            {
                var query = from v in KeySetItemCollection
                            where v.DeviceType == keySetItem.DeviceType &&
                                  v.BrandName == keySetItem.BrandName &&
                                  v.CommProtal == keySetItem.CommProtal &&
                                  v.ModelName == keySetItem.ModelName &&
                                  v.FunctionType == keySetItem.FunctionType
                            select v;

                if (query.Any()) return query.First();
                else return null;
            }
            else
                return null;
        }
 

        #region add new control user protocol
        /// <summary>
        /// Adds the user keyset item, or updates its control code and serial settings if it already exists.
        /// </summary> 
        /// <param name="keySetItem">The keyset item.</param>
        public void AddUserKeySetItem(KeySetItem keySetItem)
        {
            var item = IsExists(keySetItem);
            if (item == null)
            {
                // The database call returns the new row's Id, which is stored on the item before
                // it joins the list. Later updates through UpdateUserCollectionToDB depend on this
                // Id.
                keySetItem.Id = SQLiteDBInterface.AddUserCollectionToDB(keySetItem, "data source=./dat/user_db.sdf");
                KeySetItemCollection.Add(keySetItem);
            }
            else
            {
                // On a match, the stored row keeps its identity and Id, and only its control code
                // and serial settings take the new values, both in the database and in memory.
                item.ControlCode = keySetItem.ControlCode;
                SQLiteDBInterface.UpdateUserCollectionToDB(item.Id, keySetItem.ControlCode, keySetItem.SerialPortCfg);
                var index = KeySetItemCollection.IndexOf(item);
                KeySetItemCollection[index].ControlCode = keySetItem.ControlCode;
                KeySetItemCollection[index].SerialPortCfg = keySetItem.SerialPortCfg;
            }
        }

        /// <summary>
        /// Deletes the user keyset items and reloads the database.
        /// </summary>
        /// <param name="strConditionQuery">The delete conditions.</param>
        public void DeleteUserKeySetItem(String[] strConditionQuery)
        {
            // An empty condition list returns at once, without touching the database or reloading.
            if (strConditionQuery.Length == 0) return;
            SQLiteDBInterface.DeleteUserCollectionFromeDB(strConditionQuery, "data source=./dat/user_db.sdf");
            // This reload replaces the collection on App.m_Database through its setter, so rows
            // held from the old collection are no longer part of it.
            App.m_Database.LoadFromDatabase();
        }
        #endregion
    }

}
