/*
 * Static helpers for the KeySet table in SQLite library files. Every call opens its own non-pooled
 * connection through Open, which creates the table when it is missing, and disposes it afterwards.
 * LoadDataFromDB reads the standard file and then the user file into one collection, flagging the
 * rows that come from the user file. Add and delete take a connection string from the caller,
 * while update always uses the user file. Every value is passed as a parameter. Delete conditions
 * must name a column from a fixed list before that name is put into SQL text.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Data.Sqlite;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor.Database
{
    /// <summary>
    /// 代码库数据库接口: 每个库文件中一张 KeySet 表
    /// </summary>
    public class SQLiteDBInterface
    {
        /// <summary>
        /// Run on every open, so a new or empty file gets the table. IF NOT EXISTS leaves an
        /// existing table untouched.
        /// </summary>
        private const string CreateTableSql = "CREATE TABLE IF NOT EXISTS KeySet (Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
            "DeviceType TEXT, BrandName TEXT, ModelName TEXT, CommProtal TEXT, FunctionType TEXT, ControlCode TEXT, SerialPortCfg TEXT)";

        /// <summary>
        /// A column name from a delete condition reaches SQL text only if it equals one of these
        /// exactly.
        /// </summary>
        private static readonly string[] Columns = { "Id", "DeviceType", "BrandName", "ModelName", "CommProtal", "FunctionType", "ControlCode", "SerialPortCfg" };

        /// <summary>
        /// 打开库文件 (不用连接池, 导入时才能替换读过的文件), 没有表时建表
        /// </summary>
        private static SqliteConnection Open(string connectionString)
        {
            var conn = new SqliteConnection(connectionString + ";Pooling=False");
            conn.Open();
            using (var cmd = new SqliteCommand(CreateTableSql, conn))
            {
                cmd.ExecuteNonQuery();
            }
            return conn;
        }

        /// <summary>
        /// 读取标准库, 再读取用户库
        /// </summary>
        public static ObservableCollection<KeySetItem> LoadDataFromDB()
        {
            var items = new ObservableCollection<KeySetItem>();
            // Id values come from each file's own AUTOINCREMENT, so the same Id can appear once
            // per file; IsUserDefined tells them apart.
            foreach (string file in new[] { ConstValue.StandSQLName, ConstValue.UserSQLName })
            {
                using (var conn = Open("Data Source=" + file))
                using (var cmd = new SqliteCommand("SELECT Id, DeviceType, BrandName, ModelName, CommProtal, FunctionType, ControlCode, SerialPortCfg FROM KeySet", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Protocol text is parsed by enum name, the form AddUserCollectionToDB
                        // writes with ToString. NULL or unrecognized text gives
                        // ControlType.Unknown.
                        ControlType type;
                        // NULL text columns become empty strings, so callers never receive null
                        // from here.
                        items.Add(new KeySetItem
                        {
                            Id = reader.GetInt32(0),
                            DeviceType = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                            BrandName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                            ModelName = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                            CommProtal = !reader.IsDBNull(4) && Enum.TryParse(reader.GetString(4), out type) ? type : ControlType.Unknown,
                            FunctionType = reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
                            ControlCode = reader.IsDBNull(6) ? string.Empty : reader.GetString(6),
                            SerialPortCfg = reader.IsDBNull(7) ? string.Empty : reader.GetString(7),
                            IsUserDefined = file == ConstValue.UserSQLName
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// 添加用户控制码, 返回新的ID
        /// </summary>
        public static int AddUserCollectionToDB(KeySetItem item, string connectionString)
        {
            // The insert and SELECT last_insert_rowid() run as one batch on the same connection,
            // so ExecuteScalar returns the Id SQLite just assigned.
            using (var conn = Open(connectionString))
            using (var cmd = new SqliteCommand("INSERT INTO KeySet (DeviceType, BrandName, ModelName, CommProtal, FunctionType, ControlCode, SerialPortCfg) " +
                "VALUES ($device, $brand, $model, $protocol, $function, $code, $cfg); SELECT last_insert_rowid();", conn))
            {
                // Null strings are stored as empty text, which LoadDataFromDB reads back
                // unchanged.
                cmd.Parameters.AddWithValue("$device", item.DeviceType ?? string.Empty);
                cmd.Parameters.AddWithValue("$brand", item.BrandName ?? string.Empty);
                cmd.Parameters.AddWithValue("$model", item.ModelName ?? string.Empty);
                // The protocol is stored as the enum name, for example RS232 rather than the
                // display text RS-232.
                cmd.Parameters.AddWithValue("$protocol", item.CommProtal.ToString());
                cmd.Parameters.AddWithValue("$function", item.FunctionType ?? string.Empty);
                cmd.Parameters.AddWithValue("$code", item.ControlCode ?? string.Empty);
                cmd.Parameters.AddWithValue("$cfg", item.SerialPortCfg ?? string.Empty);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// 更新用户库中该ID的控制码和串口设置
        /// </summary>
        public static void UpdateUserCollectionToDB(int id, string controlCode, string serialPortCfg)
        {
            // This always targets the user file, so the Id must be one read from that file.
            using (var conn = Open("Data Source=" + ConstValue.UserSQLName))
            using (var cmd = new SqliteCommand("UPDATE KeySet SET ControlCode = $code, SerialPortCfg = $cfg WHERE Id = $id", conn))
            {
                cmd.Parameters.AddWithValue("$code", controlCode ?? string.Empty);
                cmd.Parameters.AddWithValue("$cfg", serialPortCfg ?? string.Empty);
                cmd.Parameters.AddWithValue("$id", id);
                // No error is raised when no row has that Id; zero rows change.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 删除满足全部条件 ("列名=值") 的用户控制码
        /// </summary>
        public static void DeleteUserCollectionFromeDB(string[] conditions, string connectionString)
        {
            using (var conn = Open(connectionString))
            using (var cmd = new SqliteCommand { Connection = conn })
            {
                // Conditions are joined in order. For example, {"DeviceType=TV", "BrandName=B1"}
                // gives DeviceType = $v0 AND BrandName = $v1, with values TV and B1.
                string where = string.Empty;
                for (int i = 0; i < conditions.Length; i++)
                {
                    int split = conditions[i].IndexOf('=');
                    // The trimmed text before the first '=' must equal a column name. With no '=',
                    // split is -1, Math.Max gives an empty name, nothing matches and the call
                    // throws.
                    string column = Array.Find(Columns, c => c == conditions[i].Substring(0, Math.Max(split, 0)).Trim());
                    if (column == null)
                        throw new ArgumentException("Unknown condition: " + conditions[i]);
                    where += (i > 0 ? " AND " : string.Empty) + column + " = $v" + i;
                    // The value is everything after the first '=', untrimmed, so any later '='
                    // characters stay part of it.
                    cmd.Parameters.AddWithValue("$v" + i, conditions[i].Substring(split + 1));
                }
                cmd.CommandText = "DELETE FROM KeySet WHERE " + where;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
