/*
 * Base class for text recognizers that follow Settings changes and expose busy, auto-release and
 * idle-threshold options, the last two backed by a DispatcherTimer. Subclasses announce new text
 * through the NewTextRecognized event. The constructor subscribes to Settings.OnSettingChanged and
 * Dispose unsubscribes, so Dispose must be called for the controller to stop receiving setting
 * changes. Language, writing-adaptation and training hooks are empty virtual methods for
 * subclasses to override.
 */
using System;
using System.Windows.Threading;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.results;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.recognition_controller
{
    abstract class TextRecognitionController : AbstractRecognitionController
    {
        public event TextRecognizedDelegate NewTextRecognized;
        
        /// <summary>
        /// Its Interval is set only when IdleThresholdMilliseconds is assigned, so the 5000 ms
        /// field default is not applied to the timer until then.
        /// </summary>
        protected DispatcherTimer idleTimer = new DispatcherTimer();

        private bool mIsAutoRelease = true;
        private double mIdleThresholdMilliseconds = 5000;

        protected RecoLanguage m_language;
        protected bool m_isBusy = false;
        protected bool m_isCanceled = false;

        public TextRecognitionController()
        {
            // Subscribes to the Settings singleton until Dispose.
            Settings.GetInstance().OnSettingChanged += TextRecognitionController_OnSettingChanged;
        }

        /// <summary>
        /// A RecoLanguage change calls SetLanuage, except in MSTextRecognitionController and
        /// VOTextRecognitionController, which skip it here. A WritingAdaptation change is passed to
        /// SetWritingAdaptation, and any other setting name is ignored.
        /// </summary>
        private void TextRecognitionController_OnSettingChanged(String settingname)
        {
            if (settingname.Equals("RecoLanguage"))
            {
                if (!(this is MSTextRecognitionController || this is VOTextRecognitionController))
                {
                    SetLanuage(Settings.GetInstance().RecoLanguage);
                }
            }
            else if (settingname.Equals("WritingAdaptation"))
            {
                SetWritingAdaptation(Settings.GetInstance().WritingAdaptationEnabled);
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_isBusy;
            }
        }

        public bool IsAutoRelease
        {
            get
            {
                return mIsAutoRelease;
            }
            set
            {
                // Turning auto-release off stops the idle timer at once; turning it on does not
                // start the timer.
                if (!value)
                {
                    idleTimer.Stop();
                }
                mIsAutoRelease = value;
            }
        }

        public double IdleThresholdMilliseconds
        {
            get
            {
                return mIdleThresholdMilliseconds;
            }
            set
            {
                // Zero or negative values are ignored, so the previous threshold and timer
                // interval stay in place.
                if (value > 0)
                {
                    mIdleThresholdMilliseconds = value;
                    idleTimer.Interval = TimeSpan.FromMilliseconds(mIdleThresholdMilliseconds);
                }
            }
        }

        public void ResetLanuage()
        {
            SetLanuage(Settings.GetInstance().RecoLanguage);
        }

        public virtual void Dispose()
        {
            Settings.GetInstance().OnSettingChanged -= TextRecognitionController_OnSettingChanged;
        }

        public virtual void SetLanuage(RecoLanguage l)
        {

        }

        public virtual void SetWritingAdaptation(bool enabled)
        {

        }

        public virtual void Train()
        {
           
        }

        protected void RaiseNewTextRecognizedEvent()
        {
            // The event is raised only when it has at least one subscriber.
            if (NewTextRecognized != null)
            {
                NewTextRecognized();
            }
        }

       
    }
}
