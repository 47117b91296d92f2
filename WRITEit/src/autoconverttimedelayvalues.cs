/*
 * Keeps a shared list of auto-convert delay times in milliseconds, read from a comma-separated
 * setting for finger or pen mode, and maps a level index to a delay and a delay to its index. The
 * converter turns a slider's numeric level into that delay in seconds for display. Refresh must
 * run before the list holds anything; until then GetValue returns 0 and GetLevel returns -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.writeanywhere.Settings;
using System.Windows.Data;

namespace com.evritra.writeanywhere.app
{
    public class AutoConvertTimeDelayValues
    {
        /// <summary>
        /// Created on first access to Instance and shared by all callers, including the converter.
        /// </summary>
        private static AutoConvertTimeDelayValues _Instance;
        public static AutoConvertTimeDelayValues Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AutoConvertTimeDelayValues();
                }
                return _Instance;
            }
        }

        public List<int> Values = new List<int>();

        private AutoConvertTimeDelayValues()
        {
        }

        /// <summary>
        /// Clearing first makes repeated calls replace the list rather than append to it. Every
        /// mode other than finger reads the pen setting. Empty and blank entries, as in "500,,1000" or
        /// "500, ,1000", are skipped.
        /// </summary>
        public void Refresh(Core.TouchMode mode)
        {
            Values.Clear();

            String configstring = "";
            if (mode == Core.TouchMode.TouchMode_Finger)
            {
                configstring = SettingsManager.Instance.Get<String>(Settings.Enumerations.SettingsKey.AUTO_DELAY_FINGER, Settings.Enumerations.SettingsLocation.DefaultConfig);               
            }
            else
            {
                configstring = SettingsManager.Instance.Get<String>(Settings.Enumerations.SettingsKey.AUTO_DELAY_PEN, Settings.Enumerations.SettingsLocation.DefaultConfig);
            }
            // A missing setting leaves the list empty.
            String[] ss = (configstring ?? "").Split(',');

            foreach (string s in ss)
            {
                string entry = s.Trim();
                if (!String.IsNullOrEmpty(entry))
                {
                    // An entry that is not an integer makes Convert.ToInt32 throw, leaving the
                    // list with only the entries parsed before it.
                    Values.Add(Convert.ToInt32(entry));
                }
            }
        }

        public int Count
        {
            get { return Values.Count; }
        }


        /// <summary>
        /// Clamps the index: with values 500, 1000, 2000, level 5 gives 2000 and level -1 gives 0;
        /// an empty list turns any level into -1 and so gives 0.
        /// </summary>
        public int GetValue(int level)
        {
            if (level >= Values.Count)
            {
                level = Values.Count - 1;
            }
            if (level < 0)
            {
                return 0;
            }
            return Values[level];
        }

        /// <summary>
        /// Returns the index of the first entry equal to times, or -1 when none matches.
        /// </summary>
        public int GetLevel(int times)
        {
            return Values.IndexOf(times);
        }
    }

    [ValueConversion(typeof(Double), typeof(String))]
    public class AutoConvertTimeDelayValueConverter : IValueConverter
    {
        public static List<int> Values;

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The int cast truncates toward zero, so level 1.7 reads entry 1; with 1000 there the
            // result is "1.0" seconds.
            Double level = (Double)value;
            int timems = AutoConvertTimeDelayValues.Instance.GetValue((int)level);
            String delay = String.Format("{0:0.0}", (double)timems / 1000);
            return delay;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue writes nothing back to the source, so bindings using this
            // converter only display.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
