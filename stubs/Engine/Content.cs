// Part of the engine stand-in (stubs/Engine): stands in for the engine's content loading and its
// save storage: data files are read from Content/ beside the program, saves go to Saves/.
using System;
using System.IO;
using System.Xml.Linq;

namespace Engine.Content.API
{
    public static class ContentManager
    {
        public static string RootDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Content");

        // The root element of Content/name.xml.
        public static XElement Load(string name)
        {
            return XDocument.Load(Path.Combine(RootDirectory, name + ".xml")).Root;
        }
    }
}

namespace Engine.Filesystem.API
{
    public static class FileSystem
    {
        // Where profiles and score boards are saved; tests point it at a temporary folder.
        public static string SaveFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Saves");

        public static string GetSavePath(string fileName)
        {
            Directory.CreateDirectory(SaveFolder);
            return Path.Combine(SaveFolder, fileName);
        }
    }
}
