/*
 * Reads, writes, checks and deletes files and folders under Application.persistentDataPath, with
 * every path given relative to it, and turns arbitrary text into a usable file name. Failures are
 * logged instead of thrown, so callers see only a null result or no effect.
 */
using System.IO;
using System;
using UnityEngine;

namespace Meldaren.Models
{
    public static class Persistence
    {
        public static void SaveFile(string filePath, string data)
        {
            // Paths are joined with a forward slash, so "QuestionsContent/a.json" lands in a
            // QuestionsContent folder under the persistent data path.
            string _filePath = Application.persistentDataPath + "/" + filePath;
            Debug.Log("[Persistence] Saving file to " + _filePath);

            try
            {
                string dir = Path.GetDirectoryName(_filePath);
                if (dir != null)   // Check that the path is not null
                {
                    // Creating the folder first lets callers write into nested folders that do not
                    // exist yet; CreateDirectory does nothing when the folder is already there.
                    Directory.CreateDirectory(dir); //If no exist, it is created
                    // Overwrites any existing file. WriteLine adds a trailing newline, so LoadFile
                    // returns the data plus that newline.
                    var sr = new StreamWriter(_filePath, false);
                    sr.WriteLine(data);
                    sr.Flush();
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[Persistence] Can't save file to local storage: " + e.Message);
            }

        }

        public static string LoadFile(string filePath)
        {
            string _filePath = Application.persistentDataPath + "/" + filePath;

            try
            {
                StreamReader sr = new StreamReader(_filePath);
                string ret = sr.ReadToEnd();
                sr.Close();
                
                return ret;
            }
            catch (Exception e)
            {
                Debug.LogError("[Persistence] Can't read file from local storage: " + e.Message);
            }
            // Reached only when opening or reading fails, including when the file is missing, so
            // null means nothing could be read.
            return null;
        }

        public static bool Exists(string filePath) {
            string _filePath = Application.persistentDataPath + "/" + filePath;
            // Checks for files only; a folder at that path returns false.
            return File.Exists(_filePath);
        }
        
        public static void DeleteDirectory(string directoryPath)
        {
            string _directoryPath = Application.persistentDataPath + "/" + directoryPath;

            if (Directory.Exists(_directoryPath))
            {
                try
                {
                    // Deletes the folder with everything inside it; a folder that does not exist
                    // is skipped silently by the check above.
                    Directory.Delete(_directoryPath, true);
                    Debug.Log("[Persistence] Folder deleted: " + _directoryPath);
                }
                catch (Exception e)
                {
                    Debug.LogError("[Persistence] Can't delete directory: " + e.Message);
                }
            }
        }
        
        /// <summary>
        /// Replaces each listed character with an underscore and then lowercases the result, so
        /// "Science &amp; Nature" becomes "science___nature". The mapping is one-way, and different
        /// inputs can give the same name.
        /// </summary>
        public static string EncodeForFilename(string input) {
            char[] invalidChars = new char[]
    { '/', '\\', ':', '*', '?', '"', '<', '>', '|', '&', '!', ' ', ',', ';', '$', '+', '@', '%', '(', ')', '=', '£', '€', '.' };
            foreach (var c in invalidChars)
            {
                input = input.Replace(c, '_');
            }
            return input.ToLower();
        }

        public static void DeleteFile(string path) {
            
            string _filePath = Application.persistentDataPath + "/" + path;
            try {
                File.Delete(_filePath);

                Debug.Log("[Persistence] Deleted File " + _filePath);
            } catch(Exception e) {
                Debug.LogError("[Persistence] Can't delete file: " + e.Message);
            }
        }
    }
}
