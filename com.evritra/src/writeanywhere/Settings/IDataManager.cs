namespace com.evritra.writeanywhere.Settings
{
    /// <summary>
    /// Reads and writes the values of one settings level by key.
    /// </summary>
    public interface IDataManager
    {
        bool GetData<T>(string key, ref T value);

        bool SetData<T>(string key, T value);

        /// <summary>
        /// Writes the data to the file at filePath.
        /// </summary>
        void Save(string filePath);

        void Dispose();
    }
}
