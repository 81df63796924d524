/*
 * Tests the code library kept in SQLite files under dat/. Entries written to the standard library
 * must show up in KeySetItemInstance's lists, and user codes are added, replaced and deleted
 * through the user database. xUnit builds a new LibraryTests for each test, so each test starts
 * from an empty temporary folder, and Dispose restores the old current directory.
 */
using System;
using System.IO;
using System.Linq;
using Torbetor.Common;
using Torbetor.Database;
using Torbetor.Model;
using Xunit;

namespace Torbetor.Tests
{
    /// <summary>
    /// The code library in a temporary current directory holding dat/, as the program runs from its folder.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        private readonly string m_OldDir = Environment.CurrentDirectory;
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "torbetor-" + Guid.NewGuid().ToString("N"));

        public LibraryTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "dat"));
            // The connection strings use relative paths such as ./dat/stand_db.sdf, so switching
            // the current directory keeps the databases inside the temporary folder.
            Environment.CurrentDirectory = m_Dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_OldDir;
            // Removes the temporary folder together with any database files the test created.
            Directory.Delete(m_Dir, true);
        }

        private static KeySetItem Item(string device, string brand, string model, ControlType protocol, string function, string code = "")
        {
            return new KeySetItem { DeviceType = device, BrandName = brand, ModelName = model, CommProtal = protocol, FunctionType = function, ControlCode = code };
        }

        [Fact]
        public void LibraryListsComeFromTheStandardLibrary()
        {
            const string stand = "Data Source=./dat/stand_db.sdf";
            // Fills the standard library directly with four entries: two TV brands, with two
            // functions for one of them, and one RS232 projector.
            SQLiteDBInterface.AddUserCollectionToDB(Item("TV", "Sony", "KDL-40", ControlType.IR, "Power", "0000 006d 0022"), stand);
            SQLiteDBInterface.AddUserCollectionToDB(Item("TV", "Sony", "KDL-40", ControlType.IR, "Volume Up"), stand);
            SQLiteDBInterface.AddUserCollectionToDB(Item("TV", "LG", "42LB", ControlType.IR, "Power"), stand);
            SQLiteDBInterface.AddUserCollectionToDB(Item("Projector", "Epson", "EB-X05", ControlType.RS232, "Power On"), stand);

            var library = new KeySetItemInstance();
            library.LoadFromDatabase();

            // Each list starts with Select and Add New, followed by the distinct values in sorted
            // order, narrowed by the choices passed in.
            Assert.Equal(new[] { "Select", "Add New", "Projector", "TV" }, library.GetDeviceTypeCollection());
            Assert.Equal(new[] { "Select", "Add New", "LG", "Sony" }, library.GetBrandNameCollection("TV"));
            Assert.Equal(new[] { "Select", "Add New", "KDL-40" }, library.GetModelNameCollection("TV", "Sony"));
            Assert.Equal(new[] { "Select", "Add New", "Power", "Volume Up" }, library.GetFunctionCollection("TV", "Sony", "KDL-40", ControlType.IR));
            // For the RS232 projector the control types are listed as RS-232 and DC12V.
            Assert.Equal(new[] { "Select", "Add New", "RS-232", "DC12V" }, library.GetControlTypeCollection("Projector", "Epson", "EB-X05"));
            // The stored code is looked up by device, brand, model, protocol and function, and it
            // comes back upper-cased.
            Assert.Equal("0000 006D 0022", library.GetControlCode(Item("TV", "Sony", "KDL-40", ControlType.IR, "Power")));
            // None of the entries loaded from the standard library is marked as user-defined.
            Assert.All(library.KeySetItemCollection, v => Assert.False(v.IsUserDefined));
        }

        [Fact]
        public void UserCodesAreAddedUpdatedAndDeleted()
        {
            var library = new KeySetItemInstance();
            library.LoadFromDatabase();
            // The brand holds an apostrophe, so adding, loading and deleting must all cope with a
            // quote inside a value.
            KeySetItem learned = Item("TV", "O'Brien", "X1", ControlType.IR, "Power", "11 22");
            library.AddUserKeySetItem(learned);
            // Adding a user code writes it to the user database and sets its Id.
            Assert.NotEqual(0, learned.Id);

            KeySetItem stored = SQLiteDBInterface.LoadDataFromDB().Single();
            Assert.True(stored.IsUserDefined);
            Assert.Equal(learned.Id, stored.Id);

            KeySetItem again = Item("TV", "O'Brien", "X1", ControlType.IR, "Power", "33 44");
            again.SerialPortCfg = "9600,0,1,8";
            // Same device, brand, model, protocol and function as before, so the stored row is
            // replaced rather than joined by a second one; Single still finds one row, now with
            // the new code and serial setting.
            library.AddUserKeySetItem(again);
            stored = SQLiteDBInterface.LoadDataFromDB().Single();
            Assert.Equal("33 44", stored.ControlCode);
            Assert.Equal("9600,0,1,8", stored.SerialPortCfg);

            library.AddUserKeySetItem(Item("TV", "Sony", "X1", ControlType.IR, "Power", "55"));
            library.AddUserKeySetItem(Item("Projector", "O'Brien", "P1", ControlType.RS232, "On", "66"));
            // Each string is a field=value pair and a row is deleted only if it matches all of
            // them, so the TV of that brand goes while the Sony TV and the projector of the same
            // brand stay.
            SQLiteDBInterface.DeleteUserCollectionFromeDB(new[] { "DeviceType=TV", "BrandName=O'Brien" }, "data source=./dat/user_db.sdf");

            Assert.Equal(new[] { "Projector/O'Brien", "TV/Sony" },
                SQLiteDBInterface.LoadDataFromDB().Select(v => v.DeviceType + "/" + v.BrandName).OrderBy(v => v));
        }
    }
}
