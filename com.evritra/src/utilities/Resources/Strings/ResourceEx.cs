/*
 * Exposes the font family named by the ResFontFamily resource string, building a new FontFamily on
 * every read.
 */
using System.Windows;
using System.Windows.Media;

namespace com.evritra.utilities.Resources.Strings
{
    public class ResourceEx
    {
        public static FontFamily ResFont
        {
            get
            {
                return new FontFamily(Resource.ResFontFamily);
            }
        }
    }
}
