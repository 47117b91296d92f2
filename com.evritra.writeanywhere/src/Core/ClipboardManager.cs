using System;
using System.Collections.Generic;
using System.Windows;

using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Core {
    class ClipboardManager
    {
        private List<string> _formats;
        private IDictionary<string, object> _clipboardDictionary;

        private List<Node> _nodeList;
        private List<StrokeNode> _strokeNodeList;

        public ClipboardManager() { }

        #region Properties

        public List<string> Formats { 
            get{ return _formats; } 
            set { _formats = value; } 
        }
        
        public IDictionary<string, object> ClipboardDictionary { 
            get{ return _clipboardDictionary; } 
            set { _clipboardDictionary = value; } 
        }

        public List<Node> NodeList { 
            get{ return _nodeList; } 
            set { _nodeList = value; } 
        }

        public List<StrokeNode> StrokeNodeList {
            get { return _strokeNodeList; }
            set { _strokeNodeList = value; }
        }

        #endregion

        /*
         *Fetches the available formats/medium of copied data recieved from Clipboards.
         *Each Clipboard Data has multiple formats (txt, rtf, image icon, inkdata)
         *The formats which exists for the medium will be shown at top in reversed order. (assumed as higher priority format)
         *Eg: Scenario in WordPad, gives formats in order (Text, Rich Text Format, Bitmap, EnhancedMetafile)
         *So, we will go by the medium in order of data which are reversed in the formats.
         */
        public void GetClipboardData()
        {
            try
            {
                // A new dictionary on every call, so values from an earlier capture never mix with
                // the current one.
                _clipboardDictionary = new Dictionary<string, object>();

                System.Windows.IDataObject dataObj = System.Windows.Clipboard.GetDataObject();

                foreach (string data in dataObj.GetFormats())
                {
                    _clipboardDictionary.Add(data, dataObj.GetData(data));
                }

                // The order is reversed, so the formats listed last by the data object are
                // restored first; SetClipboardData relies on this order.
                _formats = GetReversedFormatList(dataObj.GetFormats());
            }
            catch (Exception e)
            {
                // On failure this is only logged; _formats keeps its value from the previous call,
                // which DataExists then reports on.
                DesktopLogger.WriteLine("Exception in Getting Clipboard Data: ",e);
            }
        }

        /*
         *Set the formats in Clipboards.
         *Try setting all the formats. If the format type is not registered, it will throw error.
         *Supress Error and continue with next format type.
         */
        public void SetClipboardData()
        {
            try
            {
                // Needs GetClipboardData to have filled _formats and _clipboardDictionary first;
                // otherwise the outer catch logs the failure and nothing is restored.
                System.Windows.DataObject restoredData = new System.Windows.DataObject();
                foreach (var format in _formats)
                {
                    // A per-format try lets one rejected format be logged and skipped while the
                    // remaining formats are still restored.
                    try
                    {
                        // All formats are collected in one data object, which is placed on the
                        // clipboard once after the loop.
                        restoredData.SetData(format, _clipboardDictionary[format]);
                    }
                    catch (Exception e)
                    {
                        DesktopLogger.WriteLine("bad Format? " +format, e);
                        /*Bad Format*/
                    }
                }
                System.Windows.Clipboard.SetDataObject(restoredData, true);
            }
            catch(Exception e)
            {
                DesktopLogger.WriteLine("Exception in Setting Clipboard Data: ", e);
            }
        }

        /*
         * Convert the string array to reversed list.
         * Reversed the format sequence stored, format already stored in clipboard will be in reversed order of copying.
         * Reversed output to give higher priority to latest copied data type in Clipboard.
         */
        private List<string> GetReversedFormatList(string[] formatArray)
        {
            // Copies the array into a new list, so the reversal leaves the caller's array
            // unchanged.
            List<string> retVal = new List<string>(formatArray);
            retVal.Reverse();

            return retVal;
        }

        /// <summary>
        /// Clears existing contents in clipboard.
        /// </summary>
        public void Clear()
        {
            System.Windows.Clipboard.Clear();
        }

        /// <summary>
        /// Checks whether Data Exists in Clipboard.
        /// </summary>
        /// <returns> True if data exists, False if not</returns>
        public bool DataExists()
        {
            // This re-reads and overwrites the saved clipboard contents, so calling it between a
            // save and a restore loses the saved data.
            GetClipboardData();

            return (_formats != null && _formats.Count > 0);
        }
    }
}
