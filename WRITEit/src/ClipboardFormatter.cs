using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The clipboard work around pasting ink as a picture: the user's clipboard is saved before
    /// and put back after, and the picture goes onto the clipboard at the size of the ink.
    /// </summary>
    public static class ClipboardFormatter
    {
        /// <summary>
        /// Saves every format now on the clipboard: formats receives the format names, the result
        /// maps each name to its data. A format whose data cannot be read is left out.
        /// </summary>
        public static Dictionary<string, object> GetClipboardData(ref List<string> formats, bool containsBitmap, bool containsHTML)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            formats = new List<string>();
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
            {
                return data;
            }
            foreach (string format in dataObject.GetFormats(false))
            {
                try
                {
                    object value = dataObject.GetData(format, false);
                    if (value != null)
                    {
                        formats.Add(format);
                        data[format] = value;
                    }
                }
                catch (Exception e)
                {
                    DesktopLogger.WriteLine("Clipboard format " + format + " could not be saved: ", e);
                }
            }
            return data;
        }

        /// <summary>Puts the saved formats back on the clipboard and empties the saved set.</summary>
        public static void SetClipboardData_ContainsImage(ref Dictionary<string, object> data, List<string> formats)
        {
            DataObject dataObject = new DataObject();
            foreach (string format in formats)
            {
                object value;
                if (data.TryGetValue(format, out value))
                {
                    dataObject.SetData(format, value);
                }
            }
            Clipboard.SetDataObject(dataObject, true);
            data = new Dictionary<string, object>();
        }

        public static void CopyImageToClipboard(BitmapSource image)
        {
            Clipboard.SetImage(image);
        }

        public static void CopyBitmapSourceToClipboard(BitmapSource image)
        {
            CopyImageToClipboard(image);
        }

        public static bool IsClipboardContainsData()
        {
            IDataObject dataObject = Clipboard.GetDataObject();
            return dataObject != null && dataObject.GetFormats().Length > 0;
        }

        /// <summary>The width and height of the region the strokes cover together.</summary>
        public static Size GetInkStrokeBoundingRegion(List<StrokeNode> strokes)
        {
            if (strokes.Count == 0)
            {
                return new Size(0, 0);
            }
            double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
            foreach (StrokeNode stroke in strokes)
            {
                BoundingRegion region = stroke.GetBoundingRegion();
                left = Math.Min(left, region.getLeft());
                top = Math.Min(top, Math.Min(region.getTop(), region.getBottom()));
                right = Math.Max(right, region.getRight());
                bottom = Math.Max(bottom, Math.Max(region.getTop(), region.getBottom()));
            }
            return new Size(right - left, bottom - top);
        }
    }
}
