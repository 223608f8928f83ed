using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
namespace BelbeRio.IO
{
    public static class IOHelper
    {
        public enum Platform { Unity }

        public static string GetApplicationPath(Platform platform)
        {
            switch (platform)
            {
                case Platform.Unity: return BelbeRio.Unity.IO.IOHelper_Unity.GetApplicationPath();
            }
            return string.Empty;
        }

        public static bool CreateFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    return true;

                DirectoryInfo di = Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool FolderExists(string path)
        {
            if (Directory.Exists(path))
                return true;

            return false;
        }

        public static bool FileExixts(string path)
        {
            if (File.Exists(path))
                return true;

            return false;
        }

        public static FileInfo GetFileInfo(string path)
        {
            return new FileInfo(path);
        }

        public static bool SerializeClass(object obj, string path)
        {
            bool success = true;
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                formatter.Serialize(stream, obj);
            }
            catch (Exception)
            {
                success = false;
                throw;
            }
            finally
            {
                stream.Close();
            }

            return success;
        }

        public static object DeserializeClass(string path)
        {
            FileStream loadClassStream = new FileStream(path, FileMode.Open);
            object c = null;
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                c = formatter.Deserialize(loadClassStream);
            }
            catch (SerializationException)
            {
                throw;
            }
            finally
            {
                loadClassStream.Close();
            }

            return c;
        }

        public static void WriteCSVFile(string path, int[] values, bool append)
        {
            string output = string.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                output += values[i] + ";";
            }
            if (append == false)
                File.WriteAllText(path, output);
            else
                File.AppendAllText(path, "\r\n" + output);
        }
    }
}
