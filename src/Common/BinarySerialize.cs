/*
 * Saves an object of type T to a file with BinaryFormatter and loads it back. Serialization only
 * succeeds if the type is marked serializable.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
namespace Torbetor.Common
{
    public class BinarySerialize
    {
        //序列化对象
        public static void Serialize<T>(T obj, string strFilePath)
        {


            // Any existing file is deleted before a new one is created, so the old content is gone
            // even if serialization then fails.
            FileInfo fi = new FileInfo(strFilePath);
            if (fi.Exists)
            {
                fi.Delete();
            }

            using (FileStream fileStream = new FileStream(strFilePath, FileMode.Create))
            {
                BinaryFormatter binaryser = new BinaryFormatter();
                binaryser.Serialize(fileStream, obj);
            }

        }


        //反序列化
        public static T DeSerialize<T>(string filePath)
        {
            T obj;

            FileInfo fi = new FileInfo(filePath);

            if (!fi.Exists)
            {
                // A missing file yields default(T), which is null for reference types, instead of
                // an exception.
                return default(T);
            }



            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                BinaryFormatter binarFor = new BinaryFormatter();
                try
                {
                    obj = (T)binarFor.Deserialize(fs);
                }
                catch (Exception ex)
                {
                    // Any read or cast failure is rethrown as a plain Exception carrying only the
                    // message, so the original exception type and stack trace are lost.
                    throw new Exception(ex.Message);
                }
            }

            return obj;
        }
    }
}
