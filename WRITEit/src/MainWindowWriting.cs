using System.Threading.Tasks;
using System.Windows;
using com.evritra.rallazo.pil.controller_engine;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Writing and conversion members of MainWindow (the ink pasted as a picture).
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>Time the program below has to take the picture from the clipboard.</summary>
        private const int ClipboardRestoreDelayMs = 1000;

        /// <summary>
        /// Puts the user's clipboard (kept by saveClipboardData) back once the program below has
        /// had the time to handle the paste of the picture.
        /// </summary>
        private async void RestoreClipboardAfterPaste()
        {
            await Task.Delay(ClipboardRestoreDelayMs);
            resetClipboardData();
        }
    }
}
