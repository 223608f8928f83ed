/*
 * Static file-system helpers: resolving an application data folder per platform, creating and
 * checking folders and files, binary serialization of an object to a file and back, and writing
 * int rows as semicolon-separated text. Deserialization goes through a nested SerializationBinder
 * that resolves only the requested type and the types reachable from it through serialized fields,
 * throwing for any other type named in the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
namespace BelbeRio.IO
{
    public static class IOHelper
    {
        public enum Platform { Unity }

        /// <summary>
        /// Returns an empty string for any enum value without a case.
        /// </summary>
        public static string GetApplicationPath(Platform platform)
        {
            switch (platform)
            {
                case Platform.Unity: return BelbeRio.Unity.IO.IOHelper_Unity.GetApplicationPath();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns true if the folder already exists or is created, and false if creation throws
        /// for any reason.
        /// </summary>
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

        /// <summary>
        /// FileMode.Create replaces an existing file; exceptions from opening or serializing reach
        /// the caller, so the method either returns true or throws, and the stream is closed in
        /// both cases.
        /// </summary>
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

        public static object DeserializeClass(string path, Type type)
        {
            // FileMode.Open throws if the file is missing; the stream is closed in finally whether
            // or not deserialization succeeds.
            FileStream loadClassStream = new FileStream(path, FileMode.Open);
            object c = null;
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // type only configures the binder; the result comes back as object and the caller
                // must cast it.
                formatter.Binder = new ExpectedTypesBinder(type);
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
            // Every value is followed by a semicolon, e.g. {1, 2, 3} gives 1;2;3;.
            for (int i = 0; i < values.Length; i++)
            {
                output += values[i] + ";";
            }
            // A new file gets no leading line break; each append starts with CRLF, so every call
            // adds one row.
            if (append == false)
                File.WriteAllText(path, output);
            else
                File.AppendAllText(path, "\r\n" + output);
        }

        // Lets the formatter build only the type asked for and the types its fields are made of
        private class ExpectedTypesBinder : SerializationBinder
        {
            private HashSet<Type> expected = new HashSet<Type>();

            public ExpectedTypesBinder(Type type)
            {
                Add(type);
            }

            private void Add(Type type)
            {
                // HashSet.Add returns false for a type already seen, which stops the recursion on
                // self-referencing types.
                if (type == null || !expected.Add(type))
                    return;
                Add(type.GetElementType());
                // Walks each class in the inheritance chain with DeclaredOnly so that every
                // level's own fields are collected once, skipping fields marked NonSerialized.
                for (Type t = type; t != null; t = t.BaseType)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsNotSerialized)
                            Add(field.FieldType);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Rebuilds the assembly-qualified name; a type that does not resolve, or that lies
                // outside the collected set, makes deserialization fail.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !expected.Contains(type))
                    throw new SerializationException("Unexpected type " + typeName);
                return type;
            }
        }
    }
}
