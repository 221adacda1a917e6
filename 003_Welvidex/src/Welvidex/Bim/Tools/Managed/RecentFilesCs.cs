/*
 * Keeps a most-recent-first list of file paths per application and optional category in a small
 * XML file whose root holds one FileName element per entry. GetXmlFile resolves that file and
 * creates it when needed. AddFile, GetFile and GetAllFiles each load it fresh, work on the root's
 * children by index, and save only when they changed it. DeleteFileAtIndex and DeleteFilesInRange
 * edit an already loaded root and leave saving to their caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Welvidex.Bim.Tools.Managed
{
    public class RecentFilesCs
    {
        /// <summary>
        /// Moves FileName to the front: the first child with equal text is removed, the new element
        /// goes first, and children past nmaxFileCount are cut from the end. With [A, B, C] and a
        /// limit of 3, adding B gives [B, A, C]; adding D then gives [D, B, A, C], trimmed to [D,
        /// B, A].
        /// </summary>
        public static bool AddFile(string strAppName, string strAppCategory, string FileName, int nmaxFileCount)
        {
            string strFilePath = null;
            XmlDocument xmlDoc = null;
            XmlElement root = null;
            XmlElement xmlfileName = null;
            strFilePath = GetXmlFile(strAppName, strAppCategory);
            if (strFilePath == null || false == File.Exists(strFilePath))
            {
                return false;
            }

            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(strFilePath);
                root = xmlDoc.DocumentElement;
                xmlfileName = xmlDoc.CreateElement("FileName");
                xmlfileName.InnerText = FileName;
                if (root.HasChildNodes == true)
                {
                    int nResult = 0;
                    for (int childIndex = 0; childIndex < root.ChildNodes.Count; childIndex++)
                    {
                        // String.Compare is case-sensitive and culture-aware, so paths that differ
                        // only in letter case count as different entries.
                        nResult = String.Compare(xmlfileName.InnerText, root.ChildNodes[childIndex].InnerText);
                        if (nResult == 0)
                        {
                            root.RemoveChild(root.ChildNodes[childIndex]);
                            // Only the first match is removed; the loop stops here because
                            // removing a child shifts the remaining indices.
                            break;
                        }
                    }
                }
                // InsertAfter with a null reference node puts the element at the start of the
                // child list, which makes index 0 the newest entry.
                root.InsertAfter(xmlfileName, null);
                DeleteFilesInRange(root, nmaxFileCount);
                xmlDoc.Save(strFilePath);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Index 0 is the most recently added file; an index outside 0 to Count-1, a missing XML
        /// file or a load error gives null.
        /// </summary>
        public static string GetFile(string strAppName, string strAppCategory, int FileIndex)
        {
            string strFilePath = null;
            XmlElement root = null;
            XmlDocument xmlDoc = null;
            strFilePath = GetXmlFile(strAppName, strAppCategory);
            if (strFilePath == null || false == File.Exists(strFilePath))
            {
                return null;
            }
            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(strFilePath);
                root = xmlDoc.DocumentElement;
                if (root.HasChildNodes == true && FileIndex < root.ChildNodes.Count && FileIndex >= 0)
                {
                    return root.ChildNodes[FileIndex].InnerText;
                }
            }
            catch (Exception e)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns only the entries whose paths still exist on disk, dropping the others from the
        /// XML and saving once if any were dropped. A root with no children yields null rather than
        /// an empty list, as does a failed load or save.
        /// </summary>
        public static List<string> GetAllFiles(string strAppName, string strAppCategory)
        {
            string strFilePath = null;
            XmlDocument xmlDoc = null;
            XmlElement root = null;
            List<string> RecentList = null;
            strFilePath = GetXmlFile(strAppName, strAppCategory);
            if (strFilePath == null || false == File.Exists(strFilePath))
            {
                return null;
            }
            try
            {
                RecentList = new List<string>();
                xmlDoc = new XmlDocument();
                xmlDoc.Load(strFilePath);
                root = xmlDoc.DocumentElement;
                if (root.HasChildNodes == true)
                {
                    bool bMustSave = false;
                    for (int i = 0; i < root.ChildNodes.Count; ++i)
                    {
                        bool bFileExists = File.Exists(root.ChildNodes[i].InnerText);
                        if (bFileExists)
                        {
                            RecentList.Add(root.ChildNodes[i].InnerText);
                        }
                        else if (DeleteFileAtIndex(root, i))
                        {
                            bMustSave = true;
                            // Removing a child shifts later children down, so the index steps back
                            // to examine the node that moved into this slot.
                            i--;
                        }
                    }
                    if (bMustSave)
                    {
                        try
                        {
                            xmlDoc.Save(strFilePath);
                        }
                        catch (Exception exBis)
                        {
                            return null;
                        }
                    }
                    return RecentList;
                }
            }
            catch (Exception e)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Takes the XML path itself, not an application name, and counts every child node of the
        /// root; a missing file or a load error counts as zero.
        /// </summary>
        public static int GetFileCount(string xmlFilePath)
        {
            XmlDocument xmlDoc = null;
            XmlElement root = null;
            if (xmlFilePath == null || false == File.Exists(xmlFilePath))
            {
                return 0;
            }
            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFilePath);
                root = xmlDoc.DocumentElement;
                if (root.HasChildNodes == true)
                {
                    return root.ChildNodes.Count;
                }
            }
            catch (Exception e)
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Edits only the loaded tree; the caller must save the document for the removal to
        /// persist.
        /// </summary>
        public static bool DeleteFileAtIndex(XmlElement root, int index)
        {
            if (root == null)
            {
                return false;
            }
            try
            {
                if (root.HasChildNodes == true && index < root.ChildNodes.Count)
                {
                    root.RemoveChild(root.ChildNodes[index]);
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Drops children from the end until at most MaxFileCount remain, so the oldest entries go
        /// first.
        /// </summary>
        public static bool DeleteFilesInRange(XmlNode root, int MaxFileCount)
        {
            if (root == null)
            {
                return false;
            }
            try
            {
                while (root.ChildNodes.Count > MaxFileCount)
                {
                    root.RemoveChild(root.LastChild);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds "&lt;LocalAppData&gt;\Welvidex\RecentFiles\&lt;app&gt;[_&lt;category&gt;].xml",
        /// creating the folder and an empty &lt;Recent&gt; document if they are missing. Returns
        /// null when the name is empty or the file cannot be created.
        /// </summary>
        public static string GetXmlFile(string strAppName, string strAppCategory)
        {
            if (String.IsNullOrEmpty(strAppName))
            {
                return null;
            }
            string strFilePath = null;

            strFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Trailing backslashes are removed so the appended folder part joins with a single
            // separator.
            strFilePath = strFilePath.TrimEnd(new char[] { '\\' });
            strFilePath = strFilePath + "\\Welvidex\\RecentFiles\\";
            if (!File.Exists(strFilePath))
            {
                // CreateDirectory does nothing for an existing folder, and it sits outside any
                // try, so its exceptions reach the caller.
                Directory.CreateDirectory(strFilePath);
            }
            strFilePath = strFilePath + strAppName;
            if (!String.IsNullOrEmpty(strAppCategory))
            {
                // For app "Viewer" and category "Beams" the name becomes Viewer_Beams.xml; a null
                // or empty category leaves Viewer.xml.
                strFilePath = strFilePath + "_" + strAppCategory;
            }
            strFilePath = strFilePath + ".xml";
            // check if the file already exists
            if (File.Exists(strFilePath))
            {
                return strFilePath;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml("<Recent></Recent>");
                xmlDoc.Save(strFilePath);
                return strFilePath;
            }
            catch (Exception e)
            {
            }
            return null;
        }
    }
}
