namespace com.evritra.rallazo.pil.model
{
    /**
    * This is a slightly expanded set over the docs - however, all current engines should be able to handle whatever we want to do.
    */
    public enum RecoLanguage
    {
        /// <summary>
        /// ParaWordSearch ranges handle only en_US, en_GB and zh_CN.
        /// </summary>
        en_US,
        en_GB,
        en_CA,
        zh_CN,
        zh_TW,
        zh_HK,
        ja_JP,
        de_DE,
        de_AT,
        da_DK,
        es_ES,
        es_MX,
        fi_FI,
        fr_CA,
        fr_FR,
        it_IT,
        ko_KR,
        nb_NO,
        nl_NL,
        pl_PL,
        pt_BR,
        pt_PT,
        ru_RU,
        sv_SE
    }
}
