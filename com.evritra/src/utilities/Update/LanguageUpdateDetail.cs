/*
 * Describes one language pack entry in the update manifest, adding a language code and an
 * installed flag to UpdateDetail's file fields. Setting Language recomputes IsInstalled from disk,
 * so a manual IsInstalled value only sticks if it is assigned after Language.
 */
using System;

namespace com.evritra.utilities.Update
{    
    [Serializable]
    public class LanguageUpdateDetail : UpdateDetail
    {
        private string _language = "";
        
        private bool _isInstalled;
        public bool IsInstalled
        {
            get
            {
                return _isInstalled;
            }
            set
            {
                _isInstalled = value;
            }
        }
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
                _isInstalled = IsLanguagePackInstalledForLangauge(_language);
            }
        }

        public LanguageUpdateDetail() 
        {

        }

        public LanguageUpdateDetail(string language, string filename, string version, string checksum) : base(filename, version, checksum)
        {
            this.Language = language;
        }

        /// <summary>
        /// Checks the ProgramData resource folder first and falls back to the Program Files one
        /// only when the pack is absent there.
        /// </summary>
        private bool IsLanguagePackInstalledForLangauge(string languageName)
        {
            if (LanguageUpdateUtil.CheckLanguageInstalledInFolder(LanguageUpdateManager.ProgramDataResourcePath, languageName))
            {
                return true;
            }
            else 
            {
                return LanguageUpdateUtil.CheckLanguageInstalledInFolder(LanguageUpdateManager.ProgramFilesResourcePath, languageName);
            }            
        }
    }
}
