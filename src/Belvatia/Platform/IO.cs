/*
 * Gives static file access keyed by identifiers that are file names inside a "save" folder under
 * Unity's persistent data path. Each method turns the identifier into a full path through MakePath
 * and then calls System.IO directly. IsReady always returns true, so callers that wait on it
 * continue at once. Only WriteText creates the save folder when it is missing. Move and Delete
 * catch exceptions, log them and return false; the other methods let exceptions propagate to the
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Belvatia.Platform
{
    public class IO
    {
        public static bool IsReady()
        {
            return true;
        }

        private static string GetPersistentDirectoryPath()
        {
            // The trailing slash lets MakePath append the identifier directly, so "lang.txt"
            // becomes persistentDataPath + "/save/lang.txt".
            return Application.persistentDataPath + "/save/";            
        }
        
        private static string MakePath(string identifier)
        {
            return GetPersistentDirectoryPath() + identifier;
        }
        
        public static bool Exists(string identifier)
        {
            return File.Exists(MakePath(identifier));
        }

        public static System.Collections.Generic.List<string> GetFiles()
        {
            // Directory.GetFiles returns full paths, not bare identifiers, so the entries cannot
            // be passed back to the other methods unchanged.
            var files = Directory.GetFiles(GetPersistentDirectoryPath());
            return files.ToList();
        }
        
        public static string ReadText(string identifier)
        {
            Debug.Log("PlatformFileIO.ReadText " + identifier);
            
            // Reads the whole file as one string; the using declaration also disposes the reader
            // when the method exits.
            using var reader = new StreamReader(MakePath(identifier));
            var content = reader.ReadToEnd();
            reader.Close();
            return content;
        }
        
        public static byte[] ReadBytes(string identifier)
        {
            Debug.Log("PlatformFileIO.ReadBytes " + identifier);

            using (var fs = new FileStream(MakePath(identifier), FileMode.Open))
            using (var br = new BinaryReader(fs))
            {
                // Reads the full length in one call; the cast to int limits this to files under 2
                // GB.
                return br.ReadBytes((int)fs.Length);
            }
        }

        public static void WriteText(string identifier, string content)
        {
            Debug.Log("PlatformFileIO.WriteText " + identifier);
            
            var dirPath = GetPersistentDirectoryPath();
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // This StreamWriter constructor overwrites any existing file and writes UTF-8 without
            // a byte order mark.
            using var writer = new StreamWriter(MakePath(identifier));
            writer.Write(content);
            writer.Close();
        }

        public static void WriteBytes(string identifier, byte[] data)
        {
            Debug.Log("PlatformFileIO.WriteBytes " + identifier);

            using BinaryWriter bw = new BinaryWriter(new FileStream(MakePath(identifier), FileMode.Create));
            // The stream was opened with FileMode.Create, which truncates an existing file, so
            // afterwards the file holds exactly data.
            bw.Write(data);
            bw.Close();
        }

        /// <summary>
        /// Returns false without moving when the source is missing, when the destination exists and
        /// replace is false, or when any file call throws.
        /// </summary>
        public static bool Move(string fromIdentifier, string toIdentifier, bool replace)
        {
            var fromPath = MakePath(fromIdentifier);
            var toPath = MakePath(toIdentifier);
            try
            {
                // Check if the file exists
                if (!File.Exists(fromPath))
                {
                    Debug.LogWarning("The original file doesn't exist.");
                    return false;
                }
                
                // Check if the destination file already exists
                if (File.Exists(toPath))
                {
                    if (replace)
                    {
                        // The destination is deleted first because File.Move with two arguments
                        // throws when the target already exists.
                        File.Delete(toPath);
                    }
                    else
                    {
                        Debug.LogWarning("The destination file already exists and replace is false.");
                        return false;
                    }
                }

                File.Move(fromPath, toPath);
            }
            catch (Exception e)
            {
                Debug.LogError("The process failed: " + e.ToString());
                return false;
            }
            return true;
        }

        public static bool Delete(string identifier)
        {
            var path = MakePath(identifier);
            try
            {
                // File.Delete does not throw for a file that is already absent, so a missing file
                // still returns true.
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("System.IO.File.Delete failed: " + e.ToString());
                return false;
            }
        }
    }
}
