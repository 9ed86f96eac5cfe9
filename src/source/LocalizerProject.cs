/*
 * Tracks per-language localization data under one project folder, keyed by language id. The
 * constructor scans every subfolder for an XMLData\i18n.xml file, loads each one, and keys it by
 * the language the file itself declares. AddLanguage registers a new entry at the matching path
 * without loading or writing it.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace CALLADEX
{
    public class LocalizerProject
    {
#region Implementation

        protected string                              path;
        protected Dictionary<string, LocalizerData>   languages;

        public LocalizerProject(string path)
        {
            this.path      = path;
            this.languages = new Dictionary<string, LocalizerData>();
            LoadLanguages();
        }

        public string Path
        {
            get
            {
                return this.path;
            }
        }

        /// <summary>
        /// Returns a fresh array, so callers can change it without touching the dictionary.
        /// </summary>
        public LocalizerData[] Languages
        {
            get
            {
                LocalizerData[] ret = new LocalizerData[languages.Count];
                languages.Values.CopyTo(ret, 0);
                return ret;
            }
        }

        public bool HasLanguage(string languageId)
        {
            return languages.ContainsKey(languageId);
        }

        public LocalizerData GetLanguage(string languageId)
        {
            // Throws KeyNotFoundException for an unknown id; HasLanguage can be checked first.
            return languages[languageId];
        }

        /// <summary>
        /// For an unknown id, creates data pointing at path\id\XMLData\i18n.xml and sets its
        /// language without loading it. For a known id, returns the existing entry.
        /// </summary>
        public LocalizerData AddLanguage(string languageId)
        {
            if (!HasLanguage(languageId))
            {
                LocalizerData data = new LocalizerData(this.path + "\\" + languageId + "\\XMLData\\i18n.xml");
                data.Language = languageId;
                languages.Add(languageId, data);
                return data;
            }
            return GetLanguage(languageId);
        }

        /// <summary>
        /// Rebuilds the map from disk and returns how many languages were found; a missing folder
        /// gives 0. Keys come from the loaded file's Language, not the folder name, so two files
        /// declaring the same language make Add throw.
        /// </summary>
        public int LoadLanguages()
        {
            languages.Clear();
            DirectoryInfo dir = new DirectoryInfo(this.path);
            if (dir.Exists)
            {
                DirectoryInfo[] dirs = dir.GetDirectories();
                foreach (DirectoryInfo d in dirs)
                {
                    FileInfo file = new FileInfo(d.FullName + "\\XMLData\\i18n.xml");
                    if (file.Exists)
                    {
                        LocalizerData data = new LocalizerData(file.FullName);
                        data.Load();
                        languages.Add(data.Language, data);
                    }
                }
            }
            return languages.Count;
        }
#endregion
    }
}
