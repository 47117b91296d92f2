/*
 * Carries the file name, version and checksum of one downloadable update file, all kept as
 * strings; LanguageUpdateDetail extends it with language data.
 */
using System;

namespace com.evritra.utilities.Update
{
    [Serializable]
    public class UpdateDetail
    {        
        public string FileName { get; set; }
        public string Version { get; set; }
        public string Checksum { get; set; }

        public UpdateDetail()
        {
        }

        /// <summary>
        /// Leaves Version null rather than empty.
        /// </summary>
        public UpdateDetail(string filename, string checksum)
        {
            this.FileName = filename;
            this.Checksum = checksum;
        }

        public UpdateDetail(string filename, string version, string checksum)
        {
            this.FileName = filename;
            this.Version = version;
            this.Checksum = checksum;
        }
    }
}
