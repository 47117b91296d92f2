using System.ComponentModel;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Define a SupportedLanguage class that implements INotifyPropertyChanged.
    /// This is the item in the datagrid content that should indicate changes in
    /// its Language and DisplayName
    /// </summary>
    public class SupportedLanguage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both fields start empty rather than null, so bound views get a string before anything is
        /// set.
        /// </summary>
        private string _language = "";        // OCR language
        private string _displayName = "";     // language display name        

        public bool IsInstalled { get { return _isInstalled; } set { _isInstalled = value; OnPropertyChanged("IsInstalled"); } }
        private bool _isInstalled;
        public string Language { get { return _language; } set { _language = value; OnPropertyChanged("Language"); } }
        public string DisplayName { get { return _displayName; } set { _displayName = value; OnPropertyChanged("DisplayName"); } }

        public SupportedLanguage()
        { }

        public SupportedLanguage(string language, string displayName)
        {
            // These go through the setters, but nothing can be subscribed yet, so no notification
            // is seen.
            Language = language;
            DisplayName = displayName;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps an unsubscribe between the null check and the call from causing
            // a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
