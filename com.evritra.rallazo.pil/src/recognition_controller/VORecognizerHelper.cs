/*
 * Holds a fixed table pairing each listed RecoLanguage with an underscore-form language code
 * string.
 */
using System.Collections.Generic;

namespace com.evritra.rallazo.pil.recognition_controller
{
    using com.evritra.rallazo.pil.model;

    public static class VORecognizerHelper
    {
        /// <summary>
        /// Most values repeat the enum member's own name, but nb_NO maps to "no_NO"; a language
        /// missing from this table has no entry, so TryGetValue on it returns false.
        /// </summary>
        public static readonly Dictionary<RecoLanguage, string> RecoLang_Dict = new Dictionary<RecoLanguage, string>() {
            {RecoLanguage.da_DK, "da_DK"},
            {RecoLanguage.de_AT, "de_AT"},
            {RecoLanguage.de_DE, "de_DE"},
            {RecoLanguage.en_CA, "en_CA"},
            {RecoLanguage.en_GB, "en_GB"},
            {RecoLanguage.en_US, "en_US"},
            {RecoLanguage.es_ES, "es_ES"},
            {RecoLanguage.es_MX, "es_MX"},
            {RecoLanguage.fi_FI, "fi_FI"},
            {RecoLanguage.fr_CA, "fr_CA"},
            {RecoLanguage.fr_FR, "fr_FR"},
            {RecoLanguage.it_IT, "it_IT"},
            {RecoLanguage.ja_JP, "ja_JP"},
            {RecoLanguage.ko_KR, "ko_KR"},
            {RecoLanguage.nb_NO, "no_NO"},
            {RecoLanguage.nl_NL, "nl_NL"},
            {RecoLanguage.pl_PL, "pl_PL"},
            {RecoLanguage.pt_BR, "pt_BR"},
            {RecoLanguage.pt_PT, "pt_PT"},
            {RecoLanguage.ru_RU, "ru_RU"},
            {RecoLanguage.sv_SE, "sv_SE"},
            {RecoLanguage.zh_CN, "zh_CN"},
            {RecoLanguage.zh_HK, "zh_HK"},
            {RecoLanguage.zh_TW, "zh_TW"},};
    }
}
