/*
 * Holds a resource manifest's version and its file entries, as filled by
 * LanguageUpdateUtil.GetResourceFileDetails.
 */
using System;
using System.Collections.Generic;

namespace com.evritra.utilities.Update
{
    [Serializable]
    public class ResourceDetails
    {
        public Version Version
        {
            get;
            set;
        }

        public List<ResourceFileDetail> ResourceFileList
        {
            get;
            set;
        }
    }
}
