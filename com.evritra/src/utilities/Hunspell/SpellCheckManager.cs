/*
 * Keeps one process-wide pair of spell checkers: a primary one chosen from a culture or OCR
 * language code and, when that language is not en_US, a second en_US checker. Instance creates the
 * shared object on its first call, either from a given code through SetLanguage or from the
 * current UI culture through Initialise. Both paths map the code to a dictionary name with
 * GetDictionaryFromOCRLanguage, build SpellCheck objects and load each one's per-user word file.
 * IsAWord asks the primary checker first and the en_US one second, and AddWordToDictionary writes
 * to whichever of the two works first. SetLanguage can later replace the checkers on the shared
 * instance.
 */
using System;
using System.Collections.Generic;

namespace com.evritra.utilities.Hunspell
{
    /// <summary>
    /// Manages all the spell checkers for eithe  OCR reading / Writinng 
    /// 1) Adds ESL Dictionary to Primary Language Spell Checker
    /// 2) Adds Primary spell checker after doing #1 above
    /// 3) Allows null Culture to not use a spell checker
    /// </summary>
    public class SpellCheckManager
    {

        #region Singluton
        /// <summary>
        /// Gets the single instance of the spell check manager.
        /// </summary>
        /// <returns></returns>
        public static SpellCheckManager Instance(string ocrLanguage = null)
        {            
            // Only the first call builds the instance, so the argument of any later call is
            // ignored and a language switch afterwards needs SetLanguage; a null, empty or
            // whitespace code falls back to the thread's current UI culture.
            if (null == _instance)
            {
                if (!string.IsNullOrWhiteSpace(ocrLanguage))
                {
                    _instance = new SpellCheckManager(ocrLanguage);
                }
                else
                {
                    _instance = new SpellCheckManager();
                }
            }
            return _instance;
        }

        // initializing it
        static SpellCheckManager()
        {
            // nothing here
        }

        /// <summary>
        /// Shared by every caller of Instance and null until the first call.
        /// </summary>
        private static SpellCheckManager _instance;
        #endregion

        #region members
        /// <summary>
        /// Record whether each checker's per-user word file has been read in; SetLanguage clears
        /// the primary flag before it builds a new primary checker.
        /// </summary>
        private bool _isESLCustomDictionaryAdded;
        private bool _isPrimaryCustomDictionaryAdded;
        /// <summary>
        /// _spellChecker serves the selected language and _eSLSpellChecker is the en_US fallback,
        /// which is not created when the selected language maps to en_US or to no dictionary.
        /// </summary>
        SpellCheck _spellChecker;
        SpellCheck _eSLSpellChecker;
        #endregion

        #region Constructors
        /// <summary>
        /// Used when Instance gets no usable code, so the dictionary follows the thread's current
        /// UI culture.
        /// </summary>
        private SpellCheckManager()
        {
            Initialise();
        }


        /// <summary>
        /// SetLanguage does not turn hyphens into underscores, so the code passed here must already
        /// be in a form such as "fr_FR".
        /// </summary>
        private SpellCheckManager(string ocrLanguage)
        {
            SetLanguage(ocrLanguage);
        }

        #endregion


        #region Spell Checker 
        /// <summary>
        /// Returns true when either checker accepts the word, and also when neither checker works,
        /// so input is never rejected for lack of a dictionary. Example: with a French primary
        /// checker, "hello" fails the French check, passes the en_US check and the result is true.
        /// A ja_JP culture at startup maps to no dictionary, SpellCheck(null) does not work and no
        /// en_US checker is made, so every word comes back true.
        /// </summary>
        public bool IsAWord(string word)
        {
            bool result = false;
            bool goodSpellChecker = false;
            if (null != _spellChecker && _spellChecker.IsAWorkingSpellChecker)
            {
                goodSpellChecker = true;
                //if found in primary language, this is high probable, lets set result to true
                result = _spellChecker.IsAWord(word);
            }

            // The en_US checker is asked only when the primary one did not accept the word, so a
            // primary hit needs no second lookup.
            if (!result && null != _eSLSpellChecker && _eSLSpellChecker.IsAWorkingSpellChecker)
            {
                goodSpellChecker = true;
                //otherwise check the english language spell checker
                result = _eSLSpellChecker.IsAWord(word);
            }

            //if there is no good spell checkers, allow whatever users has input as proper. to be initialized again.
            if (!goodSpellChecker)
            {
                result = true;
            }

            // Every checked word is logged together with its verdict.
            DesktopLogger.WriteLine(string.Format("The word : {0} is " + (result ? " proper." : " not proper."), word));
            return result;
        }


        /// <summary>
        /// Adds the word to the current selected spell checker, will also add it to the proper spell checker 
        /// </summary>
        /// <param name="word"></param>
        public void AddWordToDictionary(string word)
        {
            // Only one checker gets the word: the primary one when it works, otherwise the en_US
            // one. SpellCheck.AddWordToDictionary skips words it already accepts and otherwise
            // adds the word both in memory and to the per-user word file.
            if (null != _spellChecker && _spellChecker.IsAWorkingSpellChecker)
            {
                _spellChecker.AddWordToDictionary(word);
            }
            else if (null != _eSLSpellChecker && _eSLSpellChecker.IsAWorkingSpellChecker)
            {
                _eSLSpellChecker.AddWordToDictionary(word);
            }
            else
            {
                DesktopLogger.WriteLine(string.Format("Failed to add the word '{0}' to the dictionary.", word));
            }
        }

        /// <summary>
        /// Takes ocrLanguage and sets language for this spell checker
        /// </summary>
        /// <param name="ocrLanguage"></param>
        public void SetLanguage(string ocrLanguage)        
        {
            try
            {
                // A hyphenated code such as "fr-FR" matches no case and yields null, which leaves
                // a primary checker that does not work.
                string dictionaryLang = GetDictionaryFromOCRLanguage(ocrLanguage);            
                // Cleared so that the new primary checker reads its own per-user word file below.
                _isPrimaryCustomDictionaryAdded = false;
                // reinitialize the spell checker using new ocrLanguage.
                _spellChecker = new SpellCheck(dictionaryLang);         


                // initialize the english language spell checker
                if (dictionaryLang != null && !string.Equals(dictionaryLang, "en_US", StringComparison.OrdinalIgnoreCase))
                {
                    // A new en_US checker is built on every call for a language other than en_US;
                    // when the new language is en_US or unmapped, the existing _eSLSpellChecker is
                    // left as it was.
                    _eSLSpellChecker = new SpellCheck("en_US");
                    _isESLCustomDictionaryAdded = false;
                    if(!_isESLCustomDictionaryAdded)
                        _isESLCustomDictionaryAdded = _eSLSpellChecker.AddCustomDictionaryToCurrentSpellcheckerExecutable();
                }

                // The flag becomes true only once SpellCheck has read the per-user word file into
                // the new checker.
                if(!_isPrimaryCustomDictionaryAdded)
                    _isPrimaryCustomDictionaryAdded = _spellChecker.AddCustomDictionaryToCurrentSpellcheckerExecutable();
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine(@"SpellChecker Initializing exception: ", exception);                
                // With the primary checker dropped, IsAWord relies on the en_US checker or, if
                // that does not work either, accepts every word.
                _spellChecker = null;
            }

        }


        private void Initialise()
        {
            try
            {
				// Culture names use hyphens, so "de-AT" becomes "de_AT", which
				// GetDictionaryFromOCRLanguage maps to "German".
				string ocrLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Replace('-', '_');								
				string dictionaryLang = GetDictionaryFromOCRLanguage(ocrLanguage);
				_spellChecker = new SpellCheck(dictionaryLang);

				// initialize the english language spell checker
				if (dictionaryLang != null && !string.Equals(dictionaryLang, "en_US", StringComparison.OrdinalIgnoreCase))
				{
					_eSLSpellChecker = new SpellCheck("en_US");
					if(!_isESLCustomDictionaryAdded)
						_isESLCustomDictionaryAdded = _eSLSpellChecker.AddCustomDictionaryToCurrentSpellcheckerExecutable();
				}

				if (!_isPrimaryCustomDictionaryAdded)
					_isPrimaryCustomDictionaryAdded = _spellChecker.AddCustomDictionaryToCurrentSpellcheckerExecutable();
            }
            catch (Exception exception)
            {
                DesktopLogger.WriteLine(@"SpellChecker Initializing exception: ", exception);
                _spellChecker = null;
            }

        }

		
        /// <summary>
        /// Upper-cases the code and maps it to the name that SpellCheck uses both as the folder
        /// under Hunspell\Languages and as the base name of the .aff and .dic files. For example,
        /// "fr_CA" becomes "French", which is read from French\French.aff and French\French.dic. A
        /// null code, an unlisted code or a Korean, Japanese or Chinese code returns null, and that
        /// gives a SpellCheck that does not work.
        /// </summary>
        private string GetDictionaryFromOCRLanguage(string ocrLanguage)
        {
            DesktopLogger.WriteLine("ocrLanguage");
            DesktopLogger.WriteLine(ocrLanguage);
            if (ocrLanguage == null)
                return null;

            switch (ocrLanguage.ToUpper())
            {
                #region Russian
                case "RU":
                case "RU_RU":              
                    return @"Russian";
                #endregion

                #region Romanian
                case "RO":
                case "RO_RO":
                    return @"Romanian";
                #endregion

                #region EST
                // All three English variants share the en_US dictionary, and that is also the
                // exact name that SetLanguage and Initialise test to decide whether a separate
                // en_US fallback is needed.
                case "EN_CA":
                case "EN_GB":
                case "EN_US":
                    return "en_US";
                #endregion

                #region Italian
                case "IT_IT":
                case "IT":
                case "IT_CH":
                    return @"Italian";
                #endregion

                #region French
                case "FR":
                case "FR_FR":
                case "FR_BE":
                case "FR_CA":
                case "FR_LU":
                case "FR_MC":
                case "FR_CH":
                    return @"French";
                #endregion

                #region Norwegian
                // The Bokmål and Nynorsk codes share one Norwegian dictionary.
                case "NB_NO" : //Norwegian Bokmål (Norway) no|nb
                case "NN_NO" : //Norwegian Nynorsk (Norway) nn
                case "NO":
                    return @"Norwegian";
                #endregion

                #region Portuguese
                case "PT_PT":
                case "PT":                   
                    return @"Portuguese";

                #endregion

                #region Portuguese_br
                // Brazilian Portuguese has its own dictionary, apart from the one for PT and
                // PT_PT.
                case "PT_BR":
                    return @"Portuguese_br";
                #endregion

                #region Dutch
                case "NL_NL" :
                case "NL" :
                case "NL_BE":
                    return @"Dutch";
                #endregion

                #region German
                case "DE" :                   
                case "DE_DE":                 
                case "DE_AT":
                case "DE_LI":
                case "DE_LU":
                case "DE_CH":
                    return @"German";
                #endregion

                #region Spanish
                case "ES":
                case "ES_AR":
                case "ES_BO":
                case "ES_CL":
                case "ES_CO":
                case "ES_CR":
                case "ES_DO":
                case "ES_EC":
                case "ES_SV":
                case "ES_GT":
                case "ES_HN":
                case "ES_MX":
                case "ES_NI":
                case "ES_PA":
                case "ES_PY":
                case "ES_PE":
                case "ES_PR":
                case "ES_ES":
                case "ES_UY":
                case "ES_VE":                    
                    return @"Spanish";
                #endregion

                #region Finnish
                case "FI":
                case "FI_FI":                   
                    return @"Finnish";
                #endregion

                #region Swedish
                case "SV":
                case "SV_SE":
                case "SV_FI":
							  return @"Swedish";
                #endregion

                #region Czech
                case "CS":
                case "CS_CZ":
                    return @"Czech";
                #endregion

                #region Turkish
                case "TR":
                case "TR_TR":
                    return @"Turkish";
                #endregion

                #region Polish
                // Only the full form is listed, so a bare "PL" reaches default and returns null.
                case "PL_PL":
                    return @"Polish";
                #endregion

                #region Danish
                case "DA":
                case "DA_DK":
                    return @"Danish";
                #endregion

                #region Greek
                case "EL":
                case "EL_GR":
                    return @"Greek";
                #endregion

                #region Hungarian
                case "HU":
                case "HU_HU":
                    return @"Hungarian";
                #endregion

                #region Slovenian
                case "SL":
                case "SL_SI":
                    return @"Slovenian";
                #endregion

                #region Slovak
                case "SK":
                case "SK_SK":
                    return @"Slovak";
                #endregion                
                
                #region Serbian_La
                case "LT_SR_SP":
                // Matches culture names after conversion, for example "sr-Latn-RS" becomes
                // "SR_LATN_RS".
                case "SR_LATN_RS":
                case "SR_LATN":
                  return @"Serbian_La";
                #endregion
                
                #region Serbian_Cy
                case "CY_SR_SP":
                case "SR_CYRL_RS":
                case "SR_CYRL":
                  return @"Serbian_Cy";
                #endregion
 
                #region Korean, Japanese, and Chinese are Asian languages use other way to correct
                case "KO_KR":
                case "JA_JP":
                case "ZH_CN":
                case "ZH_HK":
                case "ZH_TW":
                   //these languages will use the other ways to correct
                   return null;
                #endregion

                // Any other code returns null, including the empty name of the invariant culture.
                default:
                    return null;
            }            
        }



        #endregion
    }
}
