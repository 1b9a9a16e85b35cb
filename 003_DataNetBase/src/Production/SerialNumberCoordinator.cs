/*
 * Gathers serial-number strings from the .psn files in the SerialNumbers folder, resolved against
 * the working directory, into one sorted list without duplicates. Each read of List rebuilds the
 * list from disk, so changes made to a list returned earlier are not kept. The static helpers load
 * and save a string list through IO's encrypt-and-serialize calls. On failure, loading gives an
 * empty list and saving gives false, instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AuxiliaryLibrary.Tools;

namespace DataNetBase.Production
{
    public class SerialNumberCoordinator
    {
        public const string k_DirPath = "SerialNumbers";
        public const string k_FileExtention = ".psn";

        List<string> m_List;
        public List<string> List { get { loadExistFiles(); return m_List; } }

        public SerialNumberCoordinator()
        {
            loadExistFiles();
        }

        private void loadExistFiles()
        {
            m_List = new List<string>();
            if (Directory.Exists(k_DirPath))
            {
                string[] filesArray = Directory.GetFiles(k_DirPath);
                foreach (string filePath in filesArray)
                {
                    FileInfo currFileInfo = new FileInfo(filePath);
                    // Extension includes the dot and the comparison is case-sensitive, so a file
                    // ending in .PSN is skipped.
                    if (currFileInfo.Extension.Equals(k_FileExtention))
                    {
                        try
                        {
                            m_List.AddRange(LoadListFromFile(filePath));
                        }
                        catch { }
                    }
                }
                deleteDuplicates();
            }
        }

        private void deleteDuplicates()
        {
            // Sorting puts equal strings next to each other. After a removal, index steps back so
            // the same position is checked again; for example a,a,a,b becomes a,b.
            m_List.Sort();
            for (int index = 0; index < m_List.Count - 1; index++)
            {
                if (m_List[index] == m_List[index + 1])
                {
                    m_List.RemoveAt(index);
                    index--;
                }
            }
        }

        public static string FileDialogFilter() { return "Production Serial File (*.psn)|*.psn"; }

        public static List<string> LoadListFromFile(string i_FilePath)
        {
            List<string> ret = new List<string>();
            try
            {
                IO io = new IO(i_FilePath);
                ret = io.DecryptAndDeserialize<List<string>>();
            }
            catch { }
            return ret;
        }

        public static bool SaveListToFile(string i_FilePath, List<string> i_List)
        {
            bool ret = false;
            try
            {
                IO io = new IO(i_FilePath);
                io.EncryptAndSerialize<List<string>>(i_List);
                ret = true;
            }
            catch { }
            return ret;
        }
    }
}
