/*
 * Exposes Unity's persistent data folder as the application path, and sets
 * MONO_REFLECTION_SERIALIZER to yes for this process so that Mono serializes by reflection.
 */
using UnityEngine;
using System;
using BelbeRio.IO;

namespace BelbeRio.Unity.IO
{
    public static class IOHelper_Unity
    {
        public static string GetApplicationPath()
        {
            string path = UnityEngine.Application.persistentDataPath;
            return path;
        }

        public static void EnableIOSSerialization() 
        {
            Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }
    }
}
