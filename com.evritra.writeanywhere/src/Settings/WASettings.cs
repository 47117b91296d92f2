/*
 * Holds the app's pen, gesture and indicator settings in one lazily created instance whose
 * properties sit in front of SettingsManager. Each property pairs a cached field with a store key.
 * The getter refreshes the field from SettingsLocation.Any, parsing enum names and color strings;
 * for every numeric and bool value except StrokeWidth, a failed read is swallowed. The setter
 * writes SettingsLocation.Roaming and raises PropertyChanged, and several setters also copy the
 * value into the shared com.evritra.rallazo.pil.model.Settings instance. The object listens to its
 * own PropertyChanged: a TouchMode change makes it re-read WriteableIndicatorCondition, whose key
 * depends on the touch mode.
 */
using System;
using com.evritra.rallazo.pil.model;
using System.ComponentModel;
using Windows.UI;
using SettingsKey = com.evritra.writeanywhere.Settings.Enumerations.SettingsKey;
using SettingsLocation = com.evritra.writeanywhere.Settings.Enumerations.SettingsLocation;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Settings {
    /// <summary>
    /// Process-wide settings object. Each getter reloads its value through the whole settings
    /// chain (so it reads back what a setter wrote) into a cached field. Each setter compares
    /// against that field, writes the Roaming (user) store and raises
    /// PropertyChanged. A setter given a value equal to the cached one does nothing: no write and
    /// no event.
    /// </summary>
    public class WASettings : INotifyPropertyChanged
    {
        private static WASettings m_WASettings;
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// All callers therefore share its cached fields and its PropertyChanged subscribers; the
        /// private constructor leaves no other way to get one.
        /// </summary>
        public static WASettings getInstance()
        {
            if (m_WASettings == null)
            {
                m_WASettings = new WASettings();
            }
            return m_WASettings;
        }

        /// <summary>
        /// Starting value only: the StrokeWidth getter replaces it with the DPI-converted stored
        /// width. Until the first get, the setter compares against this converted 2.0.
        /// </summary>
        private double m_strokewidth = Core.ScalingHelper.getInstance().DPIValueConvert(2.0);
        /// <summary>
        /// Fallback colors, opaque black for ink and opaque red for command strokes. The setters
        /// compare against them until a getter has read the stored color.
        /// </summary>
        private Color m_inkstrokeColor = Windows.UI.Color.FromArgb(255, 0, 0, 0);
        private Color m_commandStrokeColor = Windows.UI.Color.FromArgb(255, 255, 0, 0);
        /// <summary>
        /// Holds the enum's default until RecoLanguage is read. A failed parse in the getter also
        /// resets it to that default, because Enum.TryParse writes default to its out argument on
        /// failure.
        /// </summary>
        private RecoLanguage m_language;

        /// <summary>
        /// Both start as EvritraPressure, the first member, until their getters parse a stored
        /// name.
        /// </summary>
        private com.evritra.writeanywhere.Core.StrokeRenderingMethod _StrokeRenderingMethodPen;
        private com.evritra.writeanywhere.Core.StrokeRenderingMethod _StrokeRenderingMethodFinger;
        private com.evritra.writeanywhere.Core.CommandGestureDisambiguationMode _CommandGestureDisambiguationMode =
            com.evritra.writeanywhere.Core.CommandGestureDisambiguationMode.HoldAfter;

        /// <summary>
        /// Defaults the getters return when the store read throws, because each getter assigns its
        /// field only after a successful Get. _EnableWriteIt and _BackspaceGestureEnabled start as
        /// false.
        /// </summary>
        private double _TimeDelayHideIndicatorsAfterTapToShow = 200.0;
        private double _TapTimerInterval = 160.0;
        private bool _EnableWriteIt;
        private int _HoldTimerInterval = 800;
        private int _StrokeHoldTimerInterval = 200;
        private double _StrokeHoldDistanceSquaredThreshold = 1.0;
        private double _StrokeHoldStrokeLengthSquaredMinimum = 10.0;
        private double _MultiTapTimerInterval = 500.0;
        private double _MultiTapMovementThreshold = 100.0;
        private bool _BackspaceGestureEnabled;

        /// <summary>
        /// Starts as Pen, the first member. A failed parse in the TouchMode getter also resets it
        /// to Pen.
        /// </summary>
        private com.evritra.writeanywhere.Core.TouchMode _TouchMode;
        /// <summary>
        /// Starts as StylusHover. The getter keeps it when the stored name can't be parsed, and
        /// raises PropertyChanged when a successful read changes it.
        /// </summary>
        private com.evritra.writeanywhere.Core.WriteableIndicatorCondition _WriteableIndicatorCondition = com.evritra.writeanywhere.Core.WriteableIndicatorCondition.StylusHover;

        /// <summary>
        /// Subscribing its own handler here keeps the event non-null for the direct
        /// this.PropertyChanged(...) calls in every setter. It also makes this handler the first
        /// one invoked.
        /// </summary>
        private WASettings()
        {
            PropertyChanged += this.WASettings_PropertyChanged;
        }

        public double StrokeWidth
        {
            get
            {
                // The store keeps the unconverted width, and DPIValueConvert maps it to the value
                // handed out. Unlike the numeric getters below, a failed read here is not caught
                // and propagates to the caller.
                double mWidth = SettingsManager.Instance.Get<double>(SettingsKey.STROKE_WIDTH, SettingsLocation.Any);
                m_strokewidth =  Core.ScalingHelper.getInstance().DPIValueConvert(mWidth);
                return m_strokewidth;
            }
            set
            {
                // Callers pass and receive converted values. The store gets
                // DPIValueConvertReverse(value), which the getter converts back on the next read.
                if (value != m_strokewidth)
                {
                    SettingsManager.Instance.Set<double>(SettingsKey.STROKE_WIDTH, Core.ScalingHelper.getInstance().DPIValueConvertReverse(value), SettingsLocation.Roaming);
                    m_strokewidth = value;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("StrokeWidth"));
                }
            }
        }

        public Color InkStrokeColor
        {
            get
            {
                // The color is stored as a string and rebuilt by GetColor, so a stored string that
                // ColorConverter can't parse makes this getter throw.
                string mColor = SettingsManager.Instance.Get<string>(SettingsKey.INKSTROKE_COLOR, SettingsLocation.Any);
                m_inkstrokeColor = GetColor(mColor);
                return m_inkstrokeColor;
            }
            set
            {
                if (value != m_inkstrokeColor)
                {
                    // Persisted as Windows.UI.Color.ToString(), a #AARRGGBB hex form that GetColor
                    // parses back with the alpha channel intact.
                    SettingsManager.Instance.Set(SettingsKey.INKSTROKE_COLOR, value.ToString(), SettingsLocation.Roaming);
                    m_inkstrokeColor = value;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("InkStrokColor"));
                }
            }
        }
        public Color CommandStrokeColor
        {
            get
            {
                // Same string round trip as InkStrokeColor, with its own key and cached field.
                string mColor = SettingsManager.Instance.Get<string>(SettingsKey.COMMANDSTROKE_COLOR, SettingsLocation.Any);
                m_commandStrokeColor = GetColor(mColor);
                return m_commandStrokeColor;
            }
            set
            {
                if (value != m_commandStrokeColor)
                {
                    SettingsManager.Instance.Set(SettingsKey.COMMANDSTROKE_COLOR, value.ToString(), SettingsLocation.Roaming);
                    m_commandStrokeColor = value;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CommandStrokeCOlor"));
                }
            }
        }
        public RecoLanguage RecoLanguage
        {
            get
            {
                string mLanguage = SettingsManager.Instance.Get<string>(SettingsKey.RECO_LANGUAGE, SettingsLocation.Any);
                // Parsed case-insensitively. A missing or unknown stored name yields the enum's
                // default, not the previous value.
                Enum.TryParse(mLanguage, true, out m_language);
                return m_language;
            }
            set
            {
                if (value != m_language)
                {
                    // The shared com.evritra.rallazo.pil.model.Settings instance is updated before
                    // the store write. It therefore holds the new language even if persisting
                    // throws.
                    com.evritra.rallazo.pil.model.Settings.GetInstance().RecoLanguage = value;
                    SettingsManager.Instance.Set(SettingsKey.RECO_LANGUAGE, value.ToString(), SettingsLocation.Roaming);
                    m_language = value;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Language"));
                }
            }
        }

        public Core.StrokeRenderingMethod StrokeRenderingMethodPen
        {
            get
            {
                var mMethod = SettingsManager.Instance.Get<string>(SettingsKey.STROKE_RENDERING_METHOD_PEN, SettingsLocation.Any);
                // As with every TryParse here, a missing or unknown name gives the first member,
                // EvritraPressure.
                Enum.TryParse<Core.StrokeRenderingMethod>(mMethod, true, out _StrokeRenderingMethodPen);
                return _StrokeRenderingMethodPen;
            }
            set
            {
                // The cached field changes before the store write. If Set throws, the next get
                // re-reads the stored value and replaces it.
                if (value == this._StrokeRenderingMethodPen) return;
                _StrokeRenderingMethodPen = value;
                // Enum.ToString may return any of the names sharing a value, such as
                // EvritraPressure, EVRITRA_PRESSURE or Standard. Each of them parses back to the
                // same member, so the round trip holds.
                SettingsManager.Instance.Set(SettingsKey.STROKE_RENDERING_METHOD_PEN, _StrokeRenderingMethodPen.ToString(), SettingsLocation.Roaming);
                // The event carries the key's name, not the property's name, so listeners must
                // match on SettingsKey.STROKE_RENDERING_METHOD_PEN.ToString(). The same holds for
                // every setter below that raises a key name.
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.STROKE_RENDERING_METHOD_PEN.ToString()));
            }
        }

        public Core.StrokeRenderingMethod StrokeRenderingMethodFinger
        {
            get
            {
                // Same parse, write and event pattern as the pen method, but with the finger key
                // and field.
                var mMethod = SettingsManager.Instance.Get<string>(SettingsKey.STROKE_RENDERING_METHOD_FINGER, SettingsLocation.Any);
                Enum.TryParse<Core.StrokeRenderingMethod>(mMethod, true, out _StrokeRenderingMethodFinger);
                return _StrokeRenderingMethodFinger;
            }
            set
            {
                if (value == this._StrokeRenderingMethodFinger) return;
                _StrokeRenderingMethodFinger = value;
                SettingsManager.Instance.Set(SettingsKey.STROKE_RENDERING_METHOD_FINGER, _StrokeRenderingMethodFinger.ToString(), SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.STROKE_RENDERING_METHOD_FINGER.ToString()));
            }
        }

        public Core.CommandGestureDisambiguationMode CommandGestureDisambiguationMode
        {
            get
            {
                var mMethod = SettingsManager.Instance.Get<string>(SettingsKey.COMMAND_GESTURE_DISAMBIGUATION_MODE, SettingsLocation.Any);
                // A missing or unknown name keeps the current value (initially HoldAfter).
                Core.CommandGestureDisambiguationMode parsed;
                if (Enum.TryParse<Core.CommandGestureDisambiguationMode>(mMethod, true, out parsed)) _CommandGestureDisambiguationMode = parsed;
                return _CommandGestureDisambiguationMode;
            }
            set
            {
                if (value == this._CommandGestureDisambiguationMode) return;
                _CommandGestureDisambiguationMode = value;
                // Whichever alias ToString picks, TimerDelayed, Lazy or HoldAfter, the getter
                // parses it back to HoldAfter.
                SettingsManager.Instance.Set(SettingsKey.COMMAND_GESTURE_DISAMBIGUATION_MODE, _CommandGestureDisambiguationMode.ToString(), SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.COMMAND_GESTURE_DISAMBIGUATION_MODE.ToString()));
            }
        }

        public double TimeDelayHideIndicatorsAfterTapToShow
        {
            get
            {
                // A Get that throws leaves the field as it was, so the last good value is
                // returned, or 200.0 if no read has succeeded yet.
                try
                {
                    _TimeDelayHideIndicatorsAfterTapToShow = SettingsManager.Instance
                        .Get<double>(SettingsKey.TIME_DELAY_SHOW_INDICATORS_AFTER_TAP, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _TimeDelayHideIndicatorsAfterTapToShow;
            }
            set
            {
                // Exact equality against the cached field. If the store changed since the last
                // get, setting the old cached value does nothing: cached 200, store now 300, set
                // 200 gives no write, and the store stays 300.
                if (value == _TimeDelayHideIndicatorsAfterTapToShow) return;
                _TimeDelayHideIndicatorsAfterTapToShow = value;
                SettingsManager.Instance.Set(SettingsKey.TIME_DELAY_SHOW_INDICATORS_AFTER_TAP, _TimeDelayHideIndicatorsAfterTapToShow, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.TIME_DELAY_SHOW_INDICATORS_AFTER_TAP.ToString()));
            }
        }

        public double TapTimerInterval
        {
            get
            {
                try
                {
                    // Same swallow-and-keep pattern: 160.0 until a read succeeds.
                    _TapTimerInterval = SettingsManager.Instance
                        .Get<double>(SettingsKey.TAP_TIMER_THRESHOLD_INTERVAL, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _TapTimerInterval;
            }
            set
            {
                // NaN never equals itself, so setting NaN writes and notifies on every call.
                if (value == _TapTimerInterval) return;
                _TapTimerInterval = value;
                // Mirrored into the shared com.evritra.rallazo.pil.model.Settings instance before
                // persisting, so that copy changes even when nothing listens to this object. The
                // hold, stroke-hold, multi-tap and backspace setters below do the same.
                com.evritra.rallazo.pil.model.Settings.GetInstance().TapTimerThresholdMilliseconds = value;
                SettingsManager.Instance.Set(SettingsKey.TAP_TIMER_THRESHOLD_INTERVAL, _TapTimerInterval, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.TAP_TIMER_THRESHOLD_INTERVAL.ToString()));
            }
        }

        public bool EnableWriteIt
        {
            get
            {
                try
                {
                    _EnableWriteIt = SettingsManager.Instance
                        .Get<bool>(SettingsKey.ENABLE_WRITEIT, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _EnableWriteIt;
            }
            set
            {
                // Unlike the timer setters, this setter does not copy the value into the
                // com.evritra.rallazo.pil.model.Settings instance.
                if (value == _EnableWriteIt) return;
                _EnableWriteIt = value;
                SettingsManager.Instance.Set(SettingsKey.ENABLE_WRITEIT, _EnableWriteIt, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.ENABLE_WRITEIT.ToString()));
            }
        }

        public int HoldTimerInterval
        {
            get
            {
                try
                {
                    // Read as int. A stored value that Get<int> can't return throws, the exception
                    // is swallowed, and 800 or the last good value is returned.
                    _HoldTimerInterval = SettingsManager.Instance
                        .Get<int>(SettingsKey.HOLD_TIMER_THRESHOLD_INTERVAL, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _HoldTimerInterval;
            }
            set
            {
                if (value == _HoldTimerInterval) return;
                _HoldTimerInterval = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().HoldTimerThresholdMilliseconds = value;
                SettingsManager.Instance.Set(SettingsKey.HOLD_TIMER_THRESHOLD_INTERVAL, _HoldTimerInterval, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.HOLD_TIMER_THRESHOLD_INTERVAL.ToString()));
            }
        }

        public int StrokeHoldTimerInterval
        {
            get
            {
                try
                {
                    // Same pattern, falling back to 200 or the last good value.
                    _StrokeHoldTimerInterval = SettingsManager.Instance
                        .Get<int>(SettingsKey.STROKE_HOLD_TIMER_THRESHOLD_INTERVAL, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _StrokeHoldTimerInterval;
            }
            set
            {
                if (value == _StrokeHoldTimerInterval) return;
                _StrokeHoldTimerInterval = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().StrokeHoldTimerThresholdMilliseconds = value;
                SettingsManager.Instance.Set(SettingsKey.STROKE_HOLD_TIMER_THRESHOLD_INTERVAL, _StrokeHoldTimerInterval, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.STROKE_HOLD_TIMER_THRESHOLD_INTERVAL.ToString()));
            }
        }

        public double StrokeHoldDistanceSquaredThreshold
        {
            get
            {
                try
                {
                    // Compared and stored exactly as given, with no square or root taken here, so
                    // callers supply the squared figure. The same holds for the stroke-length
                    // minimum below.
                    _StrokeHoldDistanceSquaredThreshold = SettingsManager.Instance
                        .Get<double>(SettingsKey.STROKE_HOLD_DISTANCE_SQUARED_THRESHOLD, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _StrokeHoldDistanceSquaredThreshold;
            }
            set
            {
                if (value == _StrokeHoldDistanceSquaredThreshold) return;
                _StrokeHoldDistanceSquaredThreshold = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().StrokeHoldDistanceSquaredThreshold = value;
                SettingsManager.Instance.Set(SettingsKey.STROKE_HOLD_DISTANCE_SQUARED_THRESHOLD, _StrokeHoldDistanceSquaredThreshold, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.STROKE_HOLD_DISTANCE_SQUARED_THRESHOLD.ToString()));
            }
        }

        public double StrokeHoldStrokeLengthSquaredMinimum
        {
            get
            {
                try
                {
                    _StrokeHoldStrokeLengthSquaredMinimum = SettingsManager.Instance
                        .Get<double>(SettingsKey.STROKE_HOLD_STROKE_LENGTH_SQUARED_MINIMUM, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _StrokeHoldStrokeLengthSquaredMinimum;
            }
            set
            {
                if (value == _StrokeHoldStrokeLengthSquaredMinimum) return;
                _StrokeHoldStrokeLengthSquaredMinimum = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().StrokeHoldStrokeLengthSquaredMinimum = value;
                SettingsManager.Instance.Set(SettingsKey.STROKE_HOLD_STROKE_LENGTH_SQUARED_MINIMUM, _StrokeHoldStrokeLengthSquaredMinimum, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.STROKE_HOLD_STROKE_LENGTH_SQUARED_MINIMUM.ToString()));
            }
        }

        public double MultiTapTimerInterval
        {
            get
            {
                try
                {
                    // Falls back to 500.0 or the last good value when the read throws.
                    _MultiTapTimerInterval = SettingsManager.Instance
                        .Get<double>(SettingsKey.MULTI_TAP_TIMER_INTERVAL, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _MultiTapTimerInterval;
            }
            set
            {
                if (value == _MultiTapTimerInterval) return;
                _MultiTapTimerInterval = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().MultiTapTimerThresholdMilliseconds = value;
                SettingsManager.Instance.Set(SettingsKey.MULTI_TAP_TIMER_INTERVAL, _MultiTapTimerInterval, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.MULTI_TAP_TIMER_INTERVAL.ToString()));
            }
        }

        public double MultiTapMovementThreshold
        {
            get
            {
                try
                {
                    _MultiTapMovementThreshold = SettingsManager.Instance
                        .Get<double>(SettingsKey.MULTI_TAP_MOVEMENT_THRESHOLD, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _MultiTapMovementThreshold;
            }
            set
            {
                // Like the other mirrored setters, the cached field, the shared Settings copy and
                // the store change in that order before the event.
                if (value == _MultiTapMovementThreshold) return;
                _MultiTapMovementThreshold = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().MultiTapMovementThreshold = value;
                SettingsManager.Instance.Set(SettingsKey.MULTI_TAP_MOVEMENT_THRESHOLD, _MultiTapMovementThreshold, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.MULTI_TAP_MOVEMENT_THRESHOLD.ToString()));
            }
        }

        public bool BackspaceGestureEnabled
        {
            get
            {
                try
                {
                    // Falls back to false or the last good value when the read throws.
                    _BackspaceGestureEnabled = SettingsManager.Instance
                        .Get<bool>(SettingsKey.BACKSPACE_GESTURE_ENABLED, SettingsLocation.Any);
                }
                catch
                {
                    // ignored
                }

                return _BackspaceGestureEnabled;
            }
            set
            {
                if (value == _BackspaceGestureEnabled) return;
                _BackspaceGestureEnabled = value;
                com.evritra.rallazo.pil.model.Settings.GetInstance().BackspaceGestureEnabled = value;
                SettingsManager.Instance.Set(SettingsKey.BACKSPACE_GESTURE_ENABLED, _BackspaceGestureEnabled, SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.BACKSPACE_GESTURE_ENABLED.ToString()));
            }
        }

        public Core.TouchMode TouchMode
        {
            get
            {
                try
                {
                    var m = SettingsManager.Instance.Get<string>(SettingsKey.TOUCH_MODE, SettingsLocation.Any);
                    // The case-insensitive parse accepts any alias: "touch" and "FINGER_ON" both
                    // give Finger. A failed parse sets _TouchMode to Pen.
                    Enum.TryParse<Core.TouchMode>(m, true, out _TouchMode);
                }
                catch (Exception e)
                {
                    // Unlike the other getters, a failed read is logged. _TouchMode then keeps its
                    // last value, because the exception comes before TryParse assigns it.
                    DesktopLogger.WriteLine("Exception getting TouchMode setting", e);
                }
                return _TouchMode;
            }
            set
            {
                if (value == _TouchMode) return;
                _TouchMode = value;
                SettingsManager.Instance.Set(SettingsKey.TOUCH_MODE, _TouchMode.ToString(), SettingsLocation.Roaming);
                // WASettings_PropertyChanged matches on this TOUCH_MODE key name. Its handler runs
                // first, so it refreshes WriteableIndicatorCondition and raises that event before
                // other subscribers see the touch-mode change.
                this.PropertyChanged(this, new PropertyChangedEventArgs(SettingsKey.TOUCH_MODE.ToString()));
            }
        }

        public Core.WriteableIndicatorCondition WriteableIndicatorCondition
        {
            get
            {
                try
                {
                    // get the current setting based on TouchMode
                    var key = TouchMode == Core.TouchMode.Pen
                        ? SettingsKey.WRITEABLE_INDICATOR_CONDITION_PEN
                        : SettingsKey.WRITEABLE_INDICATOR_CONDITION_FINGER;
                    // Reading TouchMode goes to the store too, so the key follows the stored mode.
                    // Any mode other than Pen uses the finger key.
                    var m = SettingsManager.Instance.Get<string>(key, SettingsLocation.Any);
                    Core.WriteableIndicatorCondition newValue;
                    // A missing or unknown stored name keeps the current value (initially StylusHover).
                    if (!Enum.TryParse(m, true, out newValue)) newValue = _WriteableIndicatorCondition;
                    // Raising from the getter can't loop: a listener that reads this property
                    // again finds the stored value equal to the field and gets no further event.
                    if (newValue != _WriteableIndicatorCondition)
                    {
                        // if the value has changed because of a change in TouchMode,
                        // then notify on the property changed so that the views update
                        _WriteableIndicatorCondition = newValue;
                        this.PropertyChanged(this, new PropertyChangedEventArgs("WriteableIndicatorCondition"));
                    }
                }
                catch
                {
                    // ignored
                }

                return _WriteableIndicatorCondition;
            }
            set
            {
                if (value == _WriteableIndicatorCondition) return;
                _WriteableIndicatorCondition = value;
                // The value is written under the current mode's key only, so pen and finger keep
                // separate conditions. For example, set Always in Pen mode and switch to Finger:
                // the getter then reads the finger key and raises an event if that value differs.
                var key = TouchMode == Core.TouchMode.Pen
                    ? SettingsKey.WRITEABLE_INDICATOR_CONDITION_PEN
                    : SettingsKey.WRITEABLE_INDICATOR_CONDITION_FINGER;
                SettingsManager.Instance.Set(key, _WriteableIndicatorCondition.ToString(), SettingsLocation.Roaming);
                this.PropertyChanged(this, new PropertyChangedEventArgs("WriteableIndicatorCondition"));
            }
        }

        /// <summary>
        /// Reacts only to the TOUCH_MODE key name raised by the TouchMode setter; other events pass
        /// through with no effect.
        /// </summary>
        private void WASettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SettingsKey.TOUCH_MODE.ToString())
            {
                // The read is done for its side effects: the getter re-reads the condition under
                // the new mode's key and raises its own event if it changed.
                var x = WriteableIndicatorCondition;
            }
        }

        private Color GetColor(string color)
        {
            Windows.UI.Color c;
            // ConvertFromString accepts named colors and hex forms, and throws on a string it
            // can't parse. For example, "#FF0000" gives A=255, R=255, G=0, B=0, and alpha, red,
            // green and blue are carried over unchanged.
            var col = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
            c = Windows.UI.Color.FromArgb(col.A, col.R, col.G, col.B);
            return c;
        }

        /// <summary>
        /// Raised by every setter that changes a value, and by the WriteableIndicatorCondition
        /// getter when a read changes it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
