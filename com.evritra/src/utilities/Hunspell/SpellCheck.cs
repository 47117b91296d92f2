using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NHunspell;
using System.IO;
using System.Reflection;


namespace com.evritra.utilities.Hunspell
{
    /// <summary>
    /// Support DictionarySelection, Stem capability, Bin folder location for the dictionary files, 
    /// Users can add to dictionaries, Restore current runnning Dictionaries to Default
    /// </summary>
    public class SpellCheck
    {

        #region Constants
        /// <summary>
        /// Prefix of the per-language word list file. The path property below appends the language
        /// and ".txt", e.g. "User_Added_Dictionary-French.txt".
        /// </summary>
        private const string UserDefinedDictionary = "User_Added_Dictionary-";
        /// <summary>
        /// Relative folder with a trailing backslash. It is used both under the executable's folder
        /// and under roaming AppData.
        /// </summary>
        private const string LanguageFolder = @"Hunspell\Languages\";
        #endregion

        #region Private Members
        NHunspell.Hunspell _spellChecker;
        private string _userDefinedDictionaryFileName;
        private string _binDataDirectory;
        private string _runtimeDataLocation;
        private string _language;
        private bool _isAGoodWorkingSpellChecker;
        private bool _isCustomDictionaryLoaded;
        /// <summary>
        /// used to determine which default exist and which do not.
        /// </summary>
        private bool _WRITEitExists;
        /// <summary>
        /// These flags start false in every instance, so each construction rescans the word list.
        /// Each one tracks a single casing variant of a default word.
        /// </summary>
        private bool _writeitExists;
        private bool _EvritraExists;
        private bool _evritraExists;
        private bool _LENOVOexists;
        private bool _eduExists;
        private bool _EDUexists;
        #endregion


        #region Properties

        private NHunspell.Hunspell SpellChecker
        {
            get
            {
                return _spellChecker;
            }
            set
            {
                _spellChecker = value;
            }
        }

        public string Language
        {
            get { return _language; }
        }

        /// <summary>
        /// UserDefined Dictionary File Location Changes according to the language set.
        /// </summary>
        private string UserDefinedDictionaryFilePathAndName
        {
            get
            {
                // A null language gives a null path, and every caller tests for null or whitespace
                // before touching the file.
                if (null != this._language)
                {
                    String ext = ".txt";
                    _userDefinedDictionaryFileName = UserDefinedDictionary;
                    _userDefinedDictionaryFileName += this._language;
                    _userDefinedDictionaryFileName += ext;
                    // Reads the _runtimeDataLocation field, which only reading RuntimeDataLocation
                    // fills. For example, "French" gives
                    // <runtime>\French\User_Added_Dictionary-French.txt.
                    _userDefinedDictionaryFileName = System.IO.Path.Combine(_runtimeDataLocation, _language, _userDefinedDictionaryFileName);
                }
                else
                {
                    _userDefinedDictionaryFileName = null;
                }
                return _userDefinedDictionaryFileName;
            }
        }

        /// <summary>
        /// Location of where the data will reside for runtime
        /// </summary>
        private string RuntimeDataLocation
        {
            get
            {
                // Recomputed on each read and stored in the field that
                // UserDefinedDictionaryFilePathAndName combines with.
                _runtimeDataLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                // Gives %AppData%\Evritra\<Application.Name>\Hunspell\Languages\, a per-user copy
                // that words can be written to.
                _runtimeDataLocation = System.IO.Path.Combine(_runtimeDataLocation, "Evritra", 
                    com.evritra.writeanywhere.Constants.Application.Name, LanguageFolder);
                return _runtimeDataLocation;
            }
        }

        /// <summary>
        /// Original location of the Dictionaries
        /// </summary>
        private string BinFolderDataLocation
        {
            get
            {
                // The shipped dictionaries sit next to this assembly and are only read from here,
                // never written.
                string binFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                _binDataDirectory = Path.Combine(binFolder, LanguageFolder);
                return _binDataDirectory;
            }
        }

        /// <summary>
        /// deterimes whether it is a working spell checker or not
        /// </summary>
        public bool IsAWorkingSpellChecker
        {
            get
            {
                return _isAGoodWorkingSpellChecker;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The string should be abbr = "ab_AB" not "ab"
        /// </summary>
        /// <param name="language">first two characters are language, difines the culture, culture is capitalized.</param>
        public SpellCheck(String language)
        {
            try
            {
                // With a null language no files are touched and the instance stays non-working, so
                // every check returns its empty default.
                if (null != language)
                {
                    this._language = language;
                    // Must run before the path property is read below, because it reads
                    // RuntimeDataLocation and so fills the field that property depends on. It also
                    // copies the .aff and .dic files the checker is built from.
                    CreateApplicationDictionaryData(language);

                    if (!(String.IsNullOrWhiteSpace(UserDefinedDictionaryFilePathAndName)))
                    {
                        //Create the file that holds custom dictionary.
                        CreateUserDefinedDictionaryFile();
                    }

                    // The string is both folder and file name, e.g. "German" loads
                    // <runtime>\German\German.aff and German.dic.
                    String path = System.IO.Path.Combine(RuntimeDataLocation, this._language);
                    String affix = this._language + ".aff";
                    String dic = this._language + ".dic";

                    affix = System.IO.Path.Combine(path, affix);
                    dic = System.IO.Path.Combine(path, dic);

                    // Hunspell throws when a file is missing or unreadable. The catch below then
                    // leaves the instance non-working instead of failing the caller.
                    _spellChecker = new NHunspell.Hunspell(affix, dic);
                    _isAGoodWorkingSpellChecker = true;
                }
                else
                {
                    _spellChecker = null;
                    _isAGoodWorkingSpellChecker = false;
                }
            }
            catch (Exception e)
            {
                _spellChecker = null;
                _isAGoodWorkingSpellChecker = false;
                DesktopLogger.WriteLine(@"language specified Constructor exception: ", e);
            }
        }

        #endregion

        #region  Spell Check Areas 
        /// <summary>
        /// returns a list of suggested modified words for a given word
        /// </summary>
        /// <param name="word">given word to replace.</param>
        /// <returns></returns>
        public List<string> GetSuggestionsFromWord(string word)
        {
            List<string> suggestion = new List<string>();
            // Returns an empty list, not null, when no checker is loaded, so callers can iterate
            // without checks.
            if (null != _spellChecker && this._isAGoodWorkingSpellChecker)
            {
                suggestion = _spellChecker.Suggest(word);
            }
            return suggestion;
        }

        /// <summary>
        /// returns a list of stem words for a given word. This returns the root words in a language
        /// ex: running will give run running
        /// ex: runs will give run runs
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public List<string> GetStemsOfAWord(string word)
        {
            List<string> suggestion = new List<string>();
            if (null != _spellChecker && this._isAGoodWorkingSpellChecker)
            {
                suggestion = _spellChecker.Stem(word);
            }
            return suggestion;
        }

        /// <summary>
        /// Determines proper words for a langage
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public bool IsAWord(string word)
        {
            // Without a loaded checker every word counts as not a word. SpellCheckManager treats
            // the no-checker case differently.
            bool isAWord = false;
            if (null != _spellChecker && this._isAGoodWorkingSpellChecker)
            {
                isAWord = _spellChecker.Spell(word);
            }
            return isAWord;
        }
        #endregion
       
        /// <summary>
        ///  True if this word is proper based on the language and not punctuation
        ///  Proper definition: Words with capital, lower case, hypens only.
        /// </summary>
        /// <param name="wordAsString"></param>
        /// <returns></returns>
        public static bool IsThisWordEntirelyEnglish(String wordAsString)
        {
            // Allows only ASCII letters, digits and hyphens. Accented letters fail, an empty
            // string fails because of +, and null throws from Regex.IsMatch.
            String patternAnyLanguage = @"^[A-Za-z0-9\-]+$";
            bool isEnglish = System.Text.RegularExpressions.Regex.IsMatch(wordAsString, patternAnyLanguage);
            return isEnglish;
        }

        /// <summary>
        /// tests whether the wordAsString consists of punctuation only
        /// </summary>
        /// <param name="wordAsString"></param>
        /// <returns></returns>
        public static bool isThisWordEntirelyPunctuation(string wordAsString)
        {
            // An empty string is not punctuation because of +, and null throws from Regex.IsMatch.
            String patternPunctuation = @"^[\.,-\/#!$%\^&\*;:{}=\-_`~()]+$";
            bool isPunctuation = System.Text.RegularExpressions.Regex.IsMatch(wordAsString, patternPunctuation);
            return isPunctuation;
        }
              
        /// <summary>
        /// Copy dictionarydata to runtime only if it is not already there.Can be used for 
        /// not restoring the data back to defaults but to add right away.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool CreateApplicationDictionaryData(String language)
        {
            // Stays false when the files were already present, so false does not by itself mean
            // the copy failed.
            bool success = false;
            try
            {
                string path = Path.Combine(RuntimeDataLocation, language);
                string BinSourcePath = Path.Combine(BinFolderDataLocation, language);
                string fileName;
                string destFile;
                bool fileListNotUptoDate = true;
                string affix = "";
                string dic = "";

                // Without a shipped folder for this language nothing is created or copied.
                if (System.IO.Directory.Exists(BinSourcePath))
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        // A fresh folder has no dictionary files, so fileListNotUptoDate stays
                        // true and everything is copied.
                        System.IO.Directory.CreateDirectory(path);
                    }
                    else if (null != _language)
                    {
                        //Determine whether the file being inserted are missing  
                        affix = _language + ".aff";
                        dic = _language + ".dic";
                        affix = System.IO.Path.Combine(path, affix);
                        dic = System.IO.Path.Combine(path, dic);
                        // An existing folder is left alone while both files are there, which keeps
                        // the user's word list and any edits. The check uses _language, and when
                        // _language is null the copy always runs.
                        fileListNotUptoDate = !System.IO.File.Exists(affix) ||
                                               !System.IO.File.Exists(dic);

                    }
                                                             
                    if (fileListNotUptoDate)
                    {
                        //Copy all the files & Replaces any files with the same name
                        foreach (string s in Directory.GetFiles(BinSourcePath))
                        {
                            fileName = Path.GetFileName(s);
                            destFile = Path.Combine(path, fileName);
                            // Overwrites same-named files, so a single missing .aff or .dic leads
                            // to replacing every shipped file.
                            System.IO.File.Copy(s, destFile, true);
                            success = true;
                        }
                    }

                }

            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine(@"Trying to copy dictionary files for this language: ", exception);
            }

            return success;
        }


        /// <summary>
        /// Restores the Directiory for this language back to default (overwriting the current files)
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool RestoreDefaultDictionaryData(String language)
        {
            // Like CreateApplicationDictionaryData but copies unconditionally. Returns true only
            // if at least one file was copied.
            bool success = false;
            try
            {
                string path = Path.Combine(RuntimeDataLocation, language);
                string BinSourcePath = Path.Combine(BinFolderDataLocation, language);
                string fileName;
                string destFile;


                //Add files if it doesnot exist.
                if (!System.IO.Directory.Exists(path))
                {
                    // Created even when no shipped folder exists, which leaves an empty folder.
                    System.IO.Directory.CreateDirectory(path);
                }


                // To copy a folder's contents to a new location:
                if (System.IO.Directory.Exists(BinSourcePath))
                {
                    //Copy all the files & Replaces any files with the same name
                    foreach (string s in Directory.GetFiles(BinSourcePath))
                    {
                        fileName = Path.GetFileName(s);
                        destFile = Path.Combine(path, fileName);
                        // Files in the runtime folder with no shipped counterpart are kept. This
                        // only rewrites files, and nothing here reloads _spellChecker.
                        System.IO.File.Copy(s, destFile, true);
                        success = true;
                    }
                }

            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine(@"Trying to copy dictionary files for this language: ", exception);
            }

            return success;
        }

        /// <summary>
        /// Adds Custom Dictionary that is in the appdata folder. This is done during instantiation.
        /// </summary>
        /// <returns></returns>
        public bool AddCustomDictionaryToCurrentSpellcheckerExecutable()
        {
            // The list is read at most once per instance, because _isCustomDictionaryLoaded is set
            // only after the whole file was read.
            bool success = _isCustomDictionaryLoaded;
            try
            {
                if (!success && !(String.IsNullOrWhiteSpace(UserDefinedDictionaryFilePathAndName)))
                {
                    // A missing file or a null _spellChecker after a failed constructor throws
                    // here, and the exception is caught and logged below.
                    using (var sr = new StreamReader(UserDefinedDictionaryFilePathAndName))
                    {
                        string line = "";
                        while (sr.Peek() > -1)
                        {
                            // Each line is one word. Words Hunspell already accepts are not added
                            // again.
                            line = sr.ReadLine();
                            //if not already spelled correctly, add it to the custom dictionary
                            if (!_spellChecker.Spell(line))
                            {
                                _spellChecker.Add(line);
                            }
                        }
                        success = _isCustomDictionaryLoaded = true;
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine(@"AddCustomDictionaryToCurrentSpellcheckerExecutable threw an unhandled exception: ", e);
            }
            if (success && null != _spellChecker)
            {
                // These two resource words go into the in-memory checker only. The file is not
                // written.
                if (!_spellChecker.Spell(com.evritra.utilities.Resources.Strings.Resource.Evritra_CustomDictionary))
                {
                    _spellChecker.Add(com.evritra.utilities.Resources.Strings.Resource.Evritra_CustomDictionary);
                }

                //add the application name of Evritra Write Anywhere to dictionary
                if (!_spellChecker.Spell(com.evritra.utilities.Resources.Strings.Resource.ApplicationName_CustomDictionary))
                {
                    _spellChecker.Add(com.evritra.utilities.Resources.Strings.Resource.ApplicationName_CustomDictionary);
                }
            }

            return success;
        
        }

        #region Tools to trim non alphabets

        public static string TrimNonAlphabetic(string word)
        {

            // Trims leading punctuation, then trailing punctuation, and keeps inner punctuation,
            // e.g. "(don't!)" becomes "don't". Null throws from Regex.IsMatch.
            string retVal = word;

            //punctuation at start
            String patternStartNonAlphabet = @"^\p{P}\w*";
            //punctuation at end
            String patternEndNonAlphabet = @"\w*\p{P}$";

            TrimStartNonAlphabet(patternStartNonAlphabet, ref retVal);
            TrimEndNonAlphabet(patternEndNonAlphabet, ref retVal);

            return retVal;
        }

        private static void TrimStartNonAlphabet(string startPatternNonAlphabet, ref string word)
        {
            // \w* may match nothing, so this loops while the first character is punctuation. An
            // all-punctuation word shrinks to "" and the loop stops.
            while (Regex.IsMatch(word, startPatternNonAlphabet))
            {
                word = word.Substring(1, word.Length - 1);
            }
        }

        private static void TrimEndNonAlphabet(string endPatternNonAlphbet, ref string word)
        {
            // Same rule for the last character. The loop ends on "" because nothing is left to
            // match.
            while (Regex.IsMatch(word, endPatternNonAlphbet))
            {
                word = word.Substring(0, word.Length - 1);
            }
        }

        #endregion

        #region Adding a word to dictionary


        /// <summary>
        /// 1) Checks if the current spell checker is a working spell checker
        /// 2) Checks if the correct spell checker has the suggested word already 
        /// 3) if not then Adds the suggested word for the working currentSpellchecker
        /// </summary>
        /// <param name="word"></param>
        public void AddWordToDictionary(string word)
        {
            // Only words the checker rejects are stored. After the first Add the word spells
            // correctly, so repeating it in one session writes it to the file once.
            if (null != _spellChecker && this._isAGoodWorkingSpellChecker)
            {
                if (!_spellChecker.Spell(word))
                {
                    // Memory is updated first, so if the file write fails the word is still
                    // accepted until the checker is rebuilt.
                    AddWordToCurrentExecutableDictionary(word);
                    AddWordToUserDefinedDictionary(word);
                }
            }
        }

        /// <summary>
        /// add word to the user Dictionary file
        /// </summary>
        private void AddWordToUserDefinedDictionary(string word)
        {
            try
            {
                if (!(String.IsNullOrWhiteSpace(UserDefinedDictionaryFilePathAndName)))
                {
                    // Append mode creates the file if needed. One word per line matches how
                    // AddCustomDictionaryToCurrentSpellcheckerExecutable reads it back.
                    using (StreamWriter sw = new StreamWriter(this.UserDefinedDictionaryFilePathAndName, true))
                    {
                        sw.WriteLine(word);
                        sw.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine("AddWordToUserDefinedDictionary threw unhandled exception: ", exception);
            }
        }

        /// <summary>
        /// Adds the reference to the current application
        /// </summary>
        /// <param name="word"></param>
        private void AddWordToCurrentExecutableDictionary(string word)
        {
            // No null check here, so callers must test _spellChecker first.
            _spellChecker.Add(word);
        }


        /// <summary>
        /// Creates the user defined dictionary file if needed and adds the default words that are missing.
        /// </summary>
        private void CreateUserDefinedDictionaryFile()
        { 
            string writeInWordDictionary = com.evritra.utilities.Resources.Strings.Resource.ApplicationName_CustomDictionary; ;
            string EvritraDictionary = com.evritra.utilities.Resources.Strings.Resource.Evritra_CustomDictionary;
            // ToLower and ToUpper below use the current culture, so the variants written can
            // differ between cultures.
            string eduDictionary = com.evritra.utilities.Resources.Strings.Resource.edu_CustomDictionary;

            if (!(String.IsNullOrWhiteSpace(UserDefinedDictionaryFilePathAndName)))
            {
                //see if it exists, and if not then create a starter file
                using (var sw = new StreamWriter(UserDefinedDictionaryFilePathAndName, true))
                {
                    // Append mode creates an empty file when none exists and never truncates an
                    // existing one. Nothing is written here.
                    sw.Close();
                    sw.Dispose();
                }

                using (var sr = new StreamReader(UserDefinedDictionaryFilePathAndName))
                {
                    string line = "";
                    // Stops reading early once all seven variants have been seen. A line must
                    // match exactly, case included.
                    while (sr.Peek() > -1 && defaultSetNotAdded())
                    {
                        line = sr.ReadLine();
                        //WORD
                        if (line == writeInWordDictionary)
                        {
                            _WRITEitExists = true;
                        }
                        //word
                        if (line == writeInWordDictionary.ToLower())
                        {                            
                            _writeitExists = true;
                        }
                        //Evritra
                        if (line == EvritraDictionary)
                        {
                            _EvritraExists = true;
                        }
                        //EVRITRA
                        if (line == EvritraDictionary.ToUpper())
                        {
                            _LENOVOexists = true;
                        }
                        //evritra
                        if (line == EvritraDictionary.ToLower())
                        {
                            _evritraExists = true;
                        }

                        if (line == eduDictionary.ToLower())
                        {
                            _eduExists = true;
                        }

                        if (line == eduDictionary.ToUpper())
                        {
                            _EDUexists = true;
                        }
                    }
                    sr.Close();
                    sr.Dispose();
                }

                //if any of the required default do not exist then add them all 
                if (defaultSetNotAdded())
                {
                    // Appends only the variants not found, so rerunning never duplicates a default
                    // word.
                    using (var sw = new StreamWriter(UserDefinedDictionaryFilePathAndName, true))
                    {
                        //WORD
                        if (!_WRITEitExists)
                        {
                            sw.WriteLine(writeInWordDictionary);
                        }

                        //word
                        if (!_writeitExists)
                        {
                            sw.WriteLine(writeInWordDictionary.ToLower());
                        }
                        //Evritra
                        if (!_EvritraExists)
                        {
                            sw.WriteLine(EvritraDictionary);
                        }
                        //evritra
                        if (!_evritraExists)
                        {
                            sw.WriteLine(EvritraDictionary.ToLower());

                        }
                        //EVRITRA
                        if (!_LENOVOexists)
                        {
                            sw.WriteLine(EvritraDictionary.ToUpper());
                        }

                        if (!_eduExists)
                        {
                            sw.WriteLine(eduDictionary.ToLower());
                        }

                        if (!_EDUexists)
                        {
                            sw.WriteLine(eduDictionary.ToUpper());
                        }

                        sw.Close();
                        sw.Dispose();
                    }
                }


            }
        }
#endregion

        /// <summary>
        /// returns whether not all the default has been added to the user defined file
        /// </summary>
        /// <returns></returns>
        private bool defaultSetNotAdded()
        {
            // True while any of the seven casing variants is still missing from the file.
            return !_WRITEitExists || !_EvritraExists || !_evritraExists || !_LENOVOexists || !_writeitExists || !_eduExists || !_EDUexists;
        }

    }
}
