/*
 * Declares shared delegate and enum types for the application window, a synchronized default
 * settings instance, and the routine that opens the annotation overlay. OnionSkin_Start logs
 * pen-menu metrics unless its caller already did, then awaits the language check and initializes
 * the overlay. It applies the global ink opacity and returns early if the overlay is already
 * started. Otherwise it either shows the overlay minimized or enters annotation mode. Annotation
 * mode raises the windows, reloads any autosaved page into the page controller and resizes the
 * canvas to the primary screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Microsoft.Win32;

using System.IO.IsolatedStorage;
using System.Windows.Ink;
using System.Runtime.CompilerServices;

using com.evritra.utilities;
using com.evritra.utilities.Utility;
using com.evritra.writeanywhere.app.Properties;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.model;
using com.evritra.utilities.writeit.metrics;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

namespace com.evritra.writeanywhere.app
{
    public delegate void ActionFinishedDelegate(System.Windows.Forms.Keys key, string text);
    public enum ControlMode
    {
        None,
        ConfirmationWithAutoUpdateCheck,
        InformationWithProgressIndication,
        InformationWithConfirmation,
        Information,
        Exception,
        LowMemoryWarning,
        CheckUpdate,
        DownLoadUpdate,
        RunUpdate
    };

    public enum ControlType
    {
        Both,
        ApplicationUpdate,
        LanguageUpdate
    };

    public enum Direction
    {
        Left,
        Top,
        Right,
        Bottom
    }
}

namespace com.evritra.writeanywhere.app.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// ApplicationSettingsBase.Synchronized wraps the single instance so that reads and writes
        /// through Default are serialized across threads, and every caller shares this one object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}

namespace com.evritra.writeanywhere.app
{
    public partial class MainWindow : Window, PageUpdateObserver
    {


        public enum RebuildAction
        {
            Unknown,
            FocusChange,
            WindowMove,
            ForegroundChange,
            Scroll,
            LocationMove,
            UnlockWorkstation,
            OSKisShowing,
            ChangedOrientation,
            IntitalState,
            OnLoad,
            IsIMEOn,
            EditBubbleJustDestroyed,
            OSKJumpiness,
            DismissOSK,
            TouchDown,
        };

        public delegate void OnApplicationUpdateMenuClick();

        /// <summary>
        /// Opens the annotation overlay. With metricHandled true the caller has already logged the
        /// pen-menu use and the gesture. Being async void, callers cannot await it, and every exception, including
        /// one from the awaited page load, is logged here and not rethrown.
        /// </summary>
        private async void OnionSkin_Start(bool startMinimzed = false, bool metricHandled = false)
        {
            try
            {
                // When metricHandled is true this pen-menu log is skipped, and so is the gesture
                // log further down, so one user action is not counted twice.
                if (!metricHandled)
                {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        String processName = Native.GetActiveProcessFileName();
                        var currentDevice = Metrics.GetCurrentDeviceMode();
                        WRITEitMetricsManager.Instance.LogCanvasAction(Metrics.ObjectName.OptionsMenu,
                            currentDevice,
                            Metrics.CanvasActionType.PenMenuButton,
                            processName);
                    }
                }
                //validate to check for language
                await Core.Util.CheckLanguagePresentForWRITEitOnionMode();
                // Runs only after the language check has completed, because the await above
                // suspends the method until then.
                OnionSkin_Init();
                double InkOpacity = 0;
                if (mOnionSkinWindow != null)
                {
                    InkOpacity = SettingsManager.Instance.Get<double>(SettingsKey.InkOpacity, SettingsLocation.Global);
                    // A missing, zero or negative stored value falls back to 0.75, so a stored 0
                    // would not leave the ink invisible.
                    if (InkOpacity <= 0)
                        InkOpacity = 0.75;

                    mOnionSkinWindow.SetInkCanvasAndSliderOpacity(InkOpacity);
                    if (mPenMenuWindow != null)
                    {
                        mPenMenuWindow.SetOpacitySlider(InkOpacity);
                    }
                    // Reads the value back from the window, so every later use, including the
                    // canvas background, gets the opacity the window actually applied, not the raw
                    // setting.
                    InkOpacity = mOnionSkinWindow.InkCanvasOpacity;
                    if(m_inkCanvas!=null&&m_inkCanvas.Background!=null)
                        mOnionSkinWindow.InkCanvasOpacity = InkOpacity;
                    if (ocrBubble != null)
                        mOnionSkinWindow.OCRPreviewEnabled = ocrBubble.IsOCRPreviewEnabled;
                    // A repeated call on a started overlay stops here. It refreshes opacity and
                    // the OCR preview flag but skips metrics, window raising and the page reload.
                    if (mOnionSkinWindow.IsStarted)
                        return;
                }

                // Unlike the gesture log below, this object log runs on every call that gets past
                // the early return, whatever metricHandled says.
                this.LogMetrics_Object(Metrics.ObjectName.TrayWRITEitNote);

                if (!metricHandled)
                    this.LogMetrics_InsertGesture(Metrics.GestureType.Drag);

                // The minimized path leaves IsAnnotationEnabled and the drawing flags untouched
                // and switches the pen menu to text input, not annotation.
                if (startMinimzed)
                {
                    if (mOnionSkinWindow != null)
                    {
                        mOnionSkinWindow.WindowState = WindowState.Minimized;
                        mOnionSkinWindow.Show();
                        System.Windows.MessageBox.Show("Press Control+Z to restore notes");
                    }
                    ChangePenMenuToTextInputMode();
                    return;
                }

                IsAnnotationEnabled = true;
                isReadyToBuildLayout = false;
                this.m_isDrawing = true;
                // The OCR bubble mirrors the drawing flag, and its preview is turned off while
                // annotation is in progress.
                if (this.ocrBubble != null)
                {
                    this.ocrBubble.IsDrawingInProgress = this.m_isDrawing;
                    this.ocrBubble.IsOCRPreviewEnabled = false;
                }
                DestroyAllIndicators();
                SIndicatorHidden("");
                if (m_inkCanvas != null)
                {
                    if (m_inkCanvas.Background != null)
                        m_inkCanvas.Background.Opacity = InkOpacity;
                    // Z-index 1 is set only when the canvas is being made visible; a canvas that
                    // is already visible keeps its current z-order.
                    if (m_inkCanvas.Visibility != System.Windows.Visibility.Visible)
                    {
                        m_inkCanvas.Visibility = System.Windows.Visibility.Visible;
                        
                        Canvas.SetZIndex(m_inkCanvas, 1);
                    }
                }
                if (VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                {
                    // Setting Topmost to true and then straight back to false brings the window to
                    // the front without leaving it above other windows afterwards.
                    SetOwningWindowTopmost(HWND_NOTOPMOST, 0, 0, 0, 0);
                    Topmost = true;
                    Topmost = false;
                }
                else
                {
                    SetOwningWindowTopmost(HWND_NOTOPMOST, 0, 0, 0, 0);
                    Topmost = true;
                    Topmost = false;
                }

                if (mOnionSkinWindow != null)
                {
                    // Marking the overlay started before it is shown makes any later call take the
                    // early return above.
                    mOnionSkinWindow.IsStarted = true;

                    mOnionSkinWindow.WindowState = WindowState.Normal;
                    mOnionSkinWindow.ShowOnTop();
                    ChangePenMenuToAnnotationMode();
                    RestoreSettingsWindowIfNeedBe(mOnionSkinWindow);
                }

                // Leave most recent autostore data, if any, available for editing
                autosave_filename.Refresh();
                if (autosave_filename.Exists)
                {
                    // The loaded page replaces the controller's current page and is laid out with
                    // a single-paragraph layout.
                    var page=await storeink.LoadPageFromFile(autosave_filename, new WASingleParaLayout());  
                    m_pageController.SetPage(page);
                }

                // Strokes drawn in annotation mode are not converted automatically.
                enableStrokeAutoConversion = false;

                // The canvas is sized from the primary screen's width and height.
                SwitchCanvasDimensionsBasedOnLandscape(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight,
                                                        true);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Onion Skin Start Exception: ", e);
            }
        }

             
    }

}
