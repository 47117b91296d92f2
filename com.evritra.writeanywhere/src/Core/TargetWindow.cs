using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Automation;
using System.Windows.Interop;
using UIA;
using com.evritra.utilities;
using com.evritra.utilities.Utility;


namespace com.evritra.writeanywhere.Core
{
    public class TargetWindow : IDisposable
    {
        AutomationElementWrapper _currentRootWindowAutomationElement;
        AEInfo _currentWindowAEInfo;

        IntPtr _currentWindowhandle = IntPtr.Zero;
        IntPtr _mywindowhandle = IntPtr.Zero;
        IntPtr _currentFocussedFieldhandle = IntPtr.Zero;

        AutomationElementWrapper _currentFocussedAutomationElement;
        AEInfo _currentFocussedFieldAEInfo;

        List<AutomationElementWrapper> _inputfieldcollection;
        bool _disposed;
        bool _isSupported = true;
        bool _isMetroApp;
        bool _isBrowserAddressBar;
        bool _isCurrentFieldPassword;
		AutomationElementWrapper _facebookFirefoxSiblingButton;
        int _mod4;

        public AutomationElementWrapper CurrentWindowAutomationElement
        {
            get { return _currentRootWindowAutomationElement; }
            set { _currentRootWindowAutomationElement = value; }
        }

        public bool HasTextInputFields
        {
            get
            {
                if ((_inputfieldcollection != null) && (_inputfieldcollection.Count > 0))
                {
                    return true;
                }
                return false;
            }
        }

        public AEInfo WindowAEInfo
        {
            get { return _currentWindowAEInfo; }
            set { _currentWindowAEInfo = value; }
        }

        public AEInfo FocussedFieldAEInfo
        {
            get { return _currentFocussedFieldAEInfo; }
            set { _currentFocussedFieldAEInfo = value; }
        }
        public TargetWindow(IntPtr handle, IntPtr mywindowhandle)
        {
            try
            {
                if (IntPtr.Zero != handle)
                {
                    _mywindowhandle = mywindowhandle;
                    _currentWindowhandle = handle;
                    _inputfieldcollection = new List<AutomationElementWrapper>();
                    UpdateWindowElement();
                    UpdateFocussedElement();
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Error while loading the Canvas fields.", e);
            }
        }

        public int NativeWindowHandle
        {
            get
            {
                int nativeWindowHandle = -1;
                if (CurrentWindowAutomationElement != null)
                {
                    nativeWindowHandle = this.CurrentWindowAutomationElement.Current.NativeWindowHandle;
                }

                return nativeWindowHandle;
            }
        }

        private void UpdateWindowElement()
        {
             try
            {
                try
                {
                    this._currentRootWindowAutomationElement = AutomationElementWrapper.FromHandle(_currentWindowhandle);
                }
                catch (Exception)
                {
                    this._currentRootWindowAutomationElement = GetAutomationElementForHandle(_currentWindowhandle);
                }
            }
            finally
            {
                // Set the class name, using the root automation element found

                if (this._currentRootWindowAutomationElement != null)
                {
                    this._currentWindowAEInfo = new AEInfo(this._currentRootWindowAutomationElement.ClassName, this._currentRootWindowAutomationElement.Name);
                }
            }
        }

        private void UpdateFocussedElement()
        {
            try
            {
                try
                {
                    this._currentFocussedAutomationElement = AutomationElementWrapper.FocusedElement;
                }
                catch (Exception)
                {
                    this._currentFocussedAutomationElement = GetAutomationElementForHandle(_currentFocussedFieldhandle);
                }
            }
            finally
            {
                // Set the class name for the focussed element 

                if (this._currentFocussedAutomationElement != null)
                {
                    this._currentFocussedFieldAEInfo = new AEInfo(this._currentFocussedAutomationElement.ClassName, this._currentFocussedAutomationElement.Name);
                    SetPasswordTruth(this._currentFocussedAutomationElement);
                }
            }
        }

        public bool IsSupported
        {
            get
            {
                try
                {
                    _isSupported = !IsCurrentWindowExcluded();
                }
                catch (Exception)
                {

                }
                
                return _isSupported;
            }
        }

        private bool IsCurrentWindowExcluded()
        {
            bool isExluded = false;

            if (true == String.IsNullOrEmpty(_currentWindowAEInfo.ClassName))
            {
                return isExluded;
            }

            isExluded = WindowClassMgr.Instance.CheckIfExcludedWindow(_currentWindowAEInfo.ClassName, _currentWindowAEInfo.Name);
            return isExluded;
        }

        public AutomationElementWrapper GetAutomationElementForCondition(Condition propCondition)
        {
            AutomationElementWrapper retAutomationElement = null;

            try
            {
                if (this._currentRootWindowAutomationElement != null)
                {
                    retAutomationElement = this._currentRootWindowAutomationElement.FindFirst(TreeScope.Descendants, propCondition);
                }
            }
            catch
            {
                retAutomationElement = this._currentRootWindowAutomationElement;
            }

            return retAutomationElement;
        }

        public AutomationElementWrapper GetAutomationElementForHandle(IntPtr hwnd)
        {
            AutomationElementWrapper retAutomationElement = null;
            if (IntPtr.Zero == hwnd)
            {
                return retAutomationElement;
            }

            System.Windows.Rect rect = Native.GetTargetWindowRect(hwnd);
            if ((rect.Width <= 0) || (rect.Height <= 0))
            {
                return retAutomationElement;
            }

            string className = Native.GetWindowClassName(hwnd);
            PropertyCondition propCondition = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ClassNameProperty"), AutomationElementWrapper.ConvertPropertyValueFormat("ClassNameProperty", className), PropertyConditionFlags.IgnoreCase);
            retAutomationElement = GetAutomationElementForCondition(propCondition);

            return retAutomationElement;
        }

        public AutomationElementWrapper GetChildForCurrentElement(AutomationElementWrapper currentElement, Condition propCondition)
        {
            try
            {
                if (currentElement != null)
                {
                    // Find all controls with the under the Root node
                    return currentElement.FindFirst(TreeScope.Descendants, propCondition);
                }
                else
                {
                    return currentElement;
                }
            }
            catch
            {
                return currentElement;
            }
        }

        public AutomationElementWrapper GetParentAEForCurrentElement(AutomationElementWrapper currentElement, Condition propCondition)
        {
            try
            {
                if (currentElement != null)
                {
                    // Find all controls with the under the Root node
                    return currentElement.FindFirst(TreeScope.Ancestors, propCondition);
                }
                else
                {
                    return currentElement;
                }
            }
            catch
            {
                return currentElement;
            }
        }


        private bool IsWritableField(AutomationElementWrapper element, string key)
        {
            bool isWritableField = false;
            if (element != null)
            {
                bool fieldAccepted = WindowClassMgr.Instance.HasMatchingCondition(element, key);
                if (fieldAccepted)
                {
                    List<Dependency> dependencyProperties = WindowClassMgr.Instance.GetDependencyProperties(WindowAEInfo);
                    bool? isdependent = null;
                    if (dependencyProperties != null && dependencyProperties.Count > 0 && element.CheckDependency(dependencyProperties))
                    {
                        Parallel.ForEach(dependencyProperties, dependency =>
                        {
                            bool? verdict = element.ResolveDependency(dependency, _currentRootWindowAutomationElement);
                            lock (dependencyProperties) { if (verdict != null && isdependent != false) isdependent = verdict; }
                        });
                    }

                    if (isdependent != null)
                    {
                        isWritableField = isdependent.Value;
                    }
                    else
                    {
                        isWritableField = fieldAccepted;
                    }
                }
            }

            return isWritableField;
        }

        private bool IsElementWindowVisible(AutomationElementWrapper element)
        {
            bool returnStatus = true;

            if ((null == element) || (null == _currentRootWindowAutomationElement) || (IntPtr.Zero == _mywindowhandle))
            {
                return returnStatus;
            }

            try
            {
                if (-1 != _currentRootWindowAutomationElement.Current.NativeWindowHandle)
                {
                    if (0 != _currentRootWindowAutomationElement.Current.NativeWindowHandle)
                    {
                        IntPtr nativeWindow = new IntPtr(_currentRootWindowAutomationElement.Current.NativeWindowHandle);


                        Native.POINT xyPoint = new Native.POINT();
                        xyPoint.x = (int)element.BoundingRectangle.Left;
                        xyPoint.y = (int)element.BoundingRectangle.Top;

                        IntPtr windowAtCurrentLocation = Native.WindowFromPoint(xyPoint);
                        windowAtCurrentLocation = Native.GetAncestor(windowAtCurrentLocation, Native.GA_ROOT);

                        //Here we are comparing 
                        //1.For last focused element the right top most window handle 
                        //2.right top most window in the current point 
                        if ((IntPtr.Zero != windowAtCurrentLocation) && (nativeWindow != windowAtCurrentLocation) && (_mywindowhandle != windowAtCurrentLocation))
                        {
                            returnStatus = false;

                            DesktopLogger.WriteLine("IsElementWindowVisible - " + element.ControlTypeProgrammaticName + " Main root window is HIDDEN, Root window=" + _currentRootWindowAutomationElement.Name +
                                " native window=" + nativeWindow.ToString("X8") + " nativeWindowOnScreen=" + windowAtCurrentLocation.ToString("X8"));
                        }
                    }
                    else
                    {
                        DesktopLogger.WriteLine("IsElementWindowVisible - " + element.ControlTypeProgrammaticName + " Main root window has INVALID NativeWindowHandle (just continue), Root window=" + _currentRootWindowAutomationElement.Name);
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("IsElementWindowVisible - " + element.ControlTypeProgrammaticName + " Main root window has INVALID NativeWindowHandle (just continue), Root window=" + _currentRootWindowAutomationElement.Name);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("IsElementWindowVisible - Exception", ex);
            }

            return returnStatus;
        }

        /// <summary>
        /// This returns the only the focused text field from currently active window.
        /// </summary>

        public AutomationElementWrapper GetOnlyFocussedTextField()
        {
            AutomationElementWrapper resultElement = null;
            try
            {
                resultElement = AutomationElementWrapper.FocusedElement;
                SetPasswordTruth(resultElement);

                if (false == _isCurrentFieldPassword)
                {
                    if (this._currentRootWindowAutomationElement != null)
                    {
						if (resultElement != null)
                        {
							AutomationElementWrapper resultantElement = null;

                            if (CheckForGoogleSearch(resultElement, out resultantElement))
                            {
                                return resultantElement;
                            }
                            else if (CheckForMail(resultElement, out resultantElement))
                            {
                                return resultantElement;
                            }
                            else if (CheckForGoogleDrive(resultElement, out resultantElement))
                            {

                                return resultantElement;
                            }
                            else if (CheckForChromeApp(resultElement, out resultantElement))
                            {
                                return resultantElement;
                            }
                            else if (CheckForQQMail(resultElement, out resultantElement))
                            {
                                return resultantElement;
                            }
                            else if (CheckForZoho(resultElement, out resultantElement))
                            {
                                return resultantElement;
                            }
                            else if (IsFacebookPage && CheckForFacebookSearch(resultElement, out resultantElement))
                            {
                                if (null == resultantElement)
                                {
                                    _mod4++;
                                    if (0 != (_mod4 % 4))
                                    {
                                        return GetOnlyFocussedTextField();
                                    }
                                }
                                else
                                {
                                    _mod4 = 0;
                                    return resultantElement;
                                }
                            }

                            var conditionName = WindowClassMgr.Instance.GetWindowConditionName(this, true);

                            if (false == String.IsNullOrEmpty(conditionName))
                            {
                                if (IsWritableField(resultElement, conditionName))
                                {
                                    if (IsElementWindowVisible(resultElement))
                                    {
                                        if (null != _inputfieldcollection)
                                        {
                                            _inputfieldcollection.Clear();
                                            _inputfieldcollection.Add(resultElement);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }


            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Error while loading the text field.", e);
            }

            return resultElement;
        }

        private void SetPasswordTruth(AutomationElementWrapper element)
        {
            _isCurrentFieldPassword = false;
            try
            {
                if (null != element)
                {
                    _isCurrentFieldPassword = element.Current.IsPassword;
                }
            }
            catch
            {
            }
        }

        private bool CheckForZoho(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            bool isAccepted = false;
            resultElement = null;

            if (IsIEBrowser)
            {
               
                if (element.Name.Contains("https://exportwriter.zoho.com"))
                {
                    resultElement = element;
                    _inputfieldcollection.Clear();
                    _inputfieldcollection.Add(element);
                    isAccepted = true;
                }
                else if (element.ControlTypeProgrammaticName.ToLower().Contains("group"))
                {
                    var pcPane = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                        AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Pane"),
                                                         PropertyConditionFlags.None);
                    var pane = _currentRootWindowAutomationElement.FindAll(TreeScope.Descendants, pcPane).OfType<AutomationElement>();

                    resultElement =  pane.Where(t => t.Current.Name.Contains("https://exportwriter.zoho.com"))
                                  .Select(t => new AutomationElementWrapper(t)).FirstOrDefault();
                    if (resultElement != null)
                    {
                        _inputfieldcollection.Clear();
                        _inputfieldcollection.Add(resultElement);
                        isAccepted = true;
                    }
                }


            }

            return isAccepted;
        }

        private AutomationElementWrapper GetDesiredTextControlExceptPane(bool isTrueKey)
        {
            AutomationElementWrapper desiredElement = null;
            if (null == _currentRootWindowAutomationElement)
            {
                return null;
            }

            var condition = new AndCondition(
                               new PropertyCondition(AutomationElement.IsEnabledProperty, !isTrueKey),
                               new PropertyCondition(AutomationElement.IsPasswordProperty, false),
                               new PropertyCondition(AutomationElement.IsKeyboardFocusableProperty, true),
                               new PropertyCondition(AutomationElement.HasKeyboardFocusProperty, true),
                               new PropertyCondition(AutomationElement.IsTextPatternAvailableProperty, true));

            try
            {
                var collectionOfElements = _currentRootWindowAutomationElement.FindAll(TreeScope.Descendants, condition).OfType<AutomationElement>();

                if (null != (object)collectionOfElements && 0 < collectionOfElements.Count())
                {
                    foreach (AutomationElement automationElement in collectionOfElements)
                    {
                        if ((AutomationElement)null != automationElement)
                        {
                            AutomationElementWrapper element = new AutomationElementWrapper(automationElement);
                            if (AutomationWrapper.IsAValidRect(element.BoundingRectangle))
                            {
                                if ((!string.IsNullOrEmpty(element.ControlTypeProgrammaticName) && !element.ControlTypeProgrammaticName.ToLower().Contains("pane"))
                                      || (!string.IsNullOrEmpty(element.Name) && (element.Name.ToLower().Contains("message body") || element.Name.ToLower().Contains("scrollviewer"))))
                                {
                                    desiredElement = element;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Exception in GetDesiredTextControlExceptPane", e);
            }
            return desiredElement;
        }

        private bool CheckForMail(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            resultElement = null;
            if (VersionUtility.Instance.IsMachineWindows10() && IsUniversalApp && null != element && !string.IsNullOrWhiteSpace(element.Name) &&
                element.Name.Equals("Mail") && !string.IsNullOrWhiteSpace(element.ClassName) && element.ClassName.Equals("Windows.UI.Core.CoreWindow"))
            {
                resultElement = GetDesiredTextControlExceptPane(false);

                if (resultElement != null)
                {
                    _inputfieldcollection.Clear();
                    _inputfieldcollection.Add(resultElement);
                    return true;
                }

            }

            return false;
        }

        private bool CheckForChromeApp(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            resultElement = null;
            if (IsChromeApp(element))
            {
                bool isPaneCheckRequired = element.ClassName.Equals("CefBrowserWindow", StringComparison.InvariantCultureIgnoreCase);
                resultElement = GetDesiredTextControlExceptPane(isPaneCheckRequired);

                if (resultElement != null)
                {
                    _inputfieldcollection.Clear();
                    _inputfieldcollection.Add(resultElement);
                    return true;
                }

            }

            return false;
        }

        private bool CheckForQQMail(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            bool isAccepted = false;
            resultElement = null;
            if (IsIEBrowser && _currentRootWindowAutomationElement != null && !string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name)
                && element != null && element.Name != null && _currentRootWindowAutomationElement.Name.Contains("QQMail - Compose") &&
                element.ControlTypeProgrammaticName.ToLower().Contains("pane") && element.Name.Equals(""))
            {
                resultElement = element;
                _inputfieldcollection.Clear();
                _inputfieldcollection.Add(element);
                isAccepted = true;
            }

            return isAccepted;
        }

        private bool CheckForGoogleDrive(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            bool isAccepted = false;
            resultElement = null;
            if (null != _currentRootWindowAutomationElement && !string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name) &&
                null != element && !string.IsNullOrWhiteSpace(element.Name) && _currentRootWindowAutomationElement.Name.Contains("Google Docs"))
            {
                var rootElement = _currentRootWindowAutomationElement;
                #region Chrome

                if (IsChromeBrowser)
                {
                    resultElement = element;
                }

                #endregion Chrome

                #region FireFox

                else if (element.ControlTypeProgrammaticName.Contains("Pane") || element.ControlTypeProgrammaticName.Contains("Group"))
                {
                    #region IsFirefoxBrowser

                    if (IsFirefoxBrowser)
                    {
                        //Firefox has classname as MozillaWindowClass whereas rootWindowElement is found as Internet Explorer_Server 
                        var winprotCondition = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                     AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Window"), PropertyConditionFlags.None);

                        //for Firefox, set the rootetElement as parent Window to find visible elements
                        rootElement = GetAutomationElementForCondition(winprotCondition);
                    }

                    #endregion IsFirefoxBrowser

                    var propGroup = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                              AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Group"), PropertyConditionFlags.None);

                    List<AutomationElementWrapper> google_w_c = null;
                    //try to find visible group in parent element
                    if (rootElement != null)
                    {
                        google_w_c = rootElement.FindAll(TreeScope.Subtree, propGroup).OfType<AutomationElement>()
                                                        .Select(ae => new AutomationElementWrapper(ae)).ToList();
                    }
                    else
                    {
                        google_w_c = _currentRootWindowAutomationElement.FindAll(TreeScope.Subtree, propGroup).OfType<AutomationElement>()
                                                             .Select(ae => new AutomationElementWrapper(ae)).ToList();
                    }
                    resultElement = google_w_c.OrderByDescending(item => item.BoundingRectangle.Width).
                                                       ThenByDescending(item => item.BoundingRectangle.Height).FirstOrDefault();
                }

                #endregion FireFox

                if (null != resultElement)
                {
                    _inputfieldcollection.Clear();
                    _inputfieldcollection.Add(resultElement);
                    isAccepted = true;
                }
            }

            return isAccepted;
        }

        private bool CheckForGoogleSearch(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            bool isAccepted = false;
            resultElement = null;

            try
            {
                if (_currentRootWindowAutomationElement.Name.Contains("Google Search") ||
                    _currentRootWindowAutomationElement.Name.Contains("Google - Internet Explorer") ||
                    _currentRootWindowAutomationElement.Name.Contains("Google - Google Chrome"))
                {
                    if (element != null && !string.IsNullOrWhiteSpace(element.ControlTypeProgrammaticName) &&
                        element.ControlTypeProgrammaticName == "ControlType.ListItem")
                    {
                        AutomationElementWrapper subParent = null;

                        List<Condition> listOfConditions = new List<Condition>();
                        #region IsChromeBrowser
                        if (IsChromeBrowser)
                        {
                            var pcDocument = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                   AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Document"),
                                                                   PropertyConditionFlags.None);
                           subParent = GetAutomationElementForCondition(pcDocument);
                           Condition pc;
                            pc = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                        AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Edit"), PropertyConditionFlags.None);
                            listOfConditions.Add(pc);
                        }
                        #endregion

                        #region IsFirefoxBrowser
                        else if (IsFirefoxBrowser)
                        {
                            var pcDocument = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                   AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Document"),
                                                                   PropertyConditionFlags.None);
                            subParent = GetAutomationElementForCondition(pcDocument);
                            Condition pc;
                            pc = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                        AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "ComboBox"), PropertyConditionFlags.None);
                            listOfConditions.Add(pc);
                        }
                        #endregion

                        #region IsIEBrowser
                        else if (IsIEBrowser)
                        {
                            var propCondition = new List<Condition>();

                            var propCondition1 = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                        AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Pane"),
                                                         PropertyConditionFlags.None);
                            propCondition.Add(propCondition1);

                            var propCondition2 = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("NameProperty"),
                                                           AutomationElementWrapper.ConvertPropertyValueFormat("Name", _currentRootWindowAutomationElement.Name), PropertyConditionFlags.IgnoreCase);
                            propCondition.Add(propCondition2);
                            var propForPane = new AndCondition(propCondition.ToArray());

                            subParent = GetAutomationElementForCondition(propForPane);

                            Condition pc;
                            pc = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                       AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "ComboBox"), PropertyConditionFlags.None);
                            listOfConditions.Add(pc);

                            pc = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsTextPatternAvailableProperty"),
                                                       AutomationElementWrapper.ConvertPropertyValueFormat("IsTextPatternAvailable", "true"), PropertyConditionFlags.None);
                            listOfConditions.Add(pc);
                        }
                        #endregion

                        if (subParent != null)
                        {
                            var pc = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsPasswordProperty"),
                                                           AutomationElementWrapper.ConvertPropertyValueFormat("IsPassword", "false"), PropertyConditionFlags.None);
                            listOfConditions.Add(pc);
                            var propforSubParent = new AndCondition(listOfConditions.ToArray());
                            resultElement = GetChildForCurrentElement(subParent, propforSubParent);

                            if (resultElement != null)
                            {
                                _inputfieldcollection.Clear();
                                _inputfieldcollection.Add(resultElement);
                                isAccepted = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Get Google Search access: ", e);
            }


            return isAccepted;
        }

        private bool CheckForFacebookSearch(AutomationElementWrapper element, out AutomationElementWrapper resultElement)
        {
            bool bIsAccepted = false;
            resultElement = null;

            bool isBlankEdit = false;

            _facebookFirefoxSiblingButton = null;

            try
            {
                {
                    AutomationElementWrapper subParent = null;

                    List<Condition> listOfConditions = new List<Condition>();

                    bool chromeNonNullName = false;
                    if (IsChromeBrowser)
                    {
                        var isStandardEdit = false;
                        try
                        {
                            isStandardEdit = ("ControlType.Edit" == element.ControlTypeProgrammaticName);
                        }
                        catch
                        {

                        }

                        chromeNonNullName = !isStandardEdit;
                    }

                    //Chrome has classname as Chrome_WidgetWin_1 whereas rootWindowElement is found as Internet Explorer_Server named something like https://www.xyz.com. Chrome has something 
                    //named as Javascript module mixing layer which we need to take into account

                    //IE also has the classname as IEFrame whereas rootWindowElement is found as Internet Explorer_Server named something like https://www.xyz.com. IE has something 
                    //named as Javascript module mixing layer which we need to take into account

                    if (element != null && !string.IsNullOrWhiteSpace(element.ControlTypeProgrammaticName))
                    {
                        bool isOSWin8 = VersionUtility.Instance.IsMachineSomeVersionOfWindows8();

                        //gmail
                        bool docWithName = (IsChromeBrowser && "ControlType.Document" == element.ControlTypeProgrammaticName);

                        //gmail
                        bool groupWithName = (IsChromeBrowser && "ControlType.Group" == element.ControlTypeProgrammaticName);

                        //detects username edit control
                        bool textWithName = (IsChromeBrowser && "ControlType.Text" == element.ControlTypeProgrammaticName);

                        //win8 + ie
                        bool paneWithName = (isOSWin8 && IsIEBrowser) && ("ControlType.Pane" == element.ControlTypeProgrammaticName);

                        bool docWithoutName = (IsFirefoxBrowser) && ("ControlType.Document" == element.ControlTypeProgrammaticName);

                        bool comboWithName = (IsFirefoxBrowser) && ("ControlType.ComboBox" == element.ControlTypeProgrammaticName);

                        if (true == docWithoutName ||
                            true == comboWithName ||
                            true == paneWithName ||
                            true == chromeNonNullName ||
                            true == docWithName ||
                            true == groupWithName ||
                            true == textWithName ||
                            ("ControlType.ListItem" == element.ControlTypeProgrammaticName)
                            || (!IsChromeBrowser && string.IsNullOrEmpty(element.Name) && ("ControlType.Edit" == element.ControlTypeProgrammaticName)))

                        {
                            if ("ControlType.Edit" == element.ControlTypeProgrammaticName)
                            {
                                isBlankEdit = true;
                            }

                            var collectionOfConditons = new List<Condition>();
                            if (paneWithName || docWithoutName)
                            {
                                subParent = new AutomationElementWrapper(element.Element);
                            }
                            else
                            {
                                if (IsChromeBrowser || IsFirefoxBrowser)
                                {
                                    var ieDocument = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                           AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Document"),
                                                                           PropertyConditionFlags.None);
                                    collectionOfConditons.Add(ieDocument);
                                }
                                else
                                {
                                    var ieDocument = new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                           AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Pane"),
                                                                           PropertyConditionFlags.None);
                                    collectionOfConditons.Add(ieDocument);
                                }

                                if (IsFirefoxBrowser)
                                {
                                    collectionOfConditons.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsValuePatternAvailableProperty"),
                                                               AutomationElementWrapper.ConvertPropertyValueFormat("IsValuePatternAvailable", "true"), PropertyConditionFlags.None));
                                }
                                else if (!IsChromeBrowser)
                                {
                                    collectionOfConditons.Add(new PropertyCondition(
                                        AutomationElementWrapper.GetAutomationProperty("IsTextPatternAvailableProperty"),
                                        AutomationElementWrapper.ConvertPropertyValueFormat("IsTextPatternAvailable", "true"), PropertyConditionFlags.None));
                                }

                                collectionOfConditons.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsPasswordProperty"),
                                                           AutomationElementWrapper.ConvertPropertyValueFormat("IsPassword", "false"), PropertyConditionFlags.None));

                                var fbDocCondition = new AndCondition(collectionOfConditons.ToArray());

                                //to find name of website for which we needed to find visible elements
                                subParent = GetAutomationElementForCondition(fbDocCondition);
                            }
                        }

                        if (null != subParent || comboWithName)
                        {
                            if (comboWithName)
                            {
                                resultElement = new AutomationElementWrapper(element.Element);
                            }
                            else
                            {
                                if (IsChromeBrowser)
                                {
                                    listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Edit"), PropertyConditionFlags.None));
                                    listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsTextPatternAvailableProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("IsTextPatternAvailable", "true"), PropertyConditionFlags.None));
                                    listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsValuePatternAvailableProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("IsValuePatternAvailable", "true"), PropertyConditionFlags.None));
                                    listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsPasswordProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("IsPassword", "false"), PropertyConditionFlags.None));

                                }
                                else
                                {
                                    listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "ComboBox"), PropertyConditionFlags.None));
                                    if (IsFirefoxBrowser)
                                    {
                                        listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsValuePatternAvailableProperty"),
                                                                     AutomationElementWrapper.ConvertPropertyValueFormat("IsValuePatternAvailable", "true"), PropertyConditionFlags.None));
                                    }
                                    else
                                    {
                                        listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsTextPatternAvailableProperty"),
                                                                     AutomationElementWrapper.ConvertPropertyValueFormat("IsTextPatternAvailable", "true"), PropertyConditionFlags.None));
                                    }
                                    
                                    listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsPasswordProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("IsPassword", "false"), PropertyConditionFlags.None));
                                }

                                var propforSubParent = new AndCondition(listOfConditions.ToArray());

                                resultElement = GetChildForCurrentElement(subParent, propforSubParent);
                            }

                            if (resultElement != null)
                            {
                                if (IsFirefoxBrowser)
                                {
                                    SetFirefoxFacebookSearchSibling(resultElement);
                                }

                                _inputfieldcollection.Clear();
                                _inputfieldcollection.Add(resultElement);
                                bIsAccepted = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Get Facebook Search access: ", e);
            }
            finally
            {
                if (isBlankEdit && resultElement == null)
                {
                    bIsAccepted = true;
                }
            }

            return bIsAccepted;
        }

        private void SetFirefoxFacebookSearchSibling(AutomationElementWrapper resultElement)
        {
            var listOfConditions = new List<Condition>();
            listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                       AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Button"),
                                                       PropertyConditionFlags.None));
            listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsPasswordProperty"),
                                                        AutomationElementWrapper.ConvertPropertyValueFormat("IsPassword", "false"),
                                                        PropertyConditionFlags.None));
            var childCondition = new AndCondition(listOfConditions.ToArray());
            SetFirefoxFacebookSearchButtonSibling(resultElement, childCondition);
        }

        private void SetFirefoxFacebookSearchButtonSibling(AutomationElementWrapper currentElement, AndCondition propCondition)
        {
            bool hadSiblingButton = false;
            try
            {
                if (currentElement != null)
                {
                    // Find all controls with the under the Root node
                    var collectionOfElements = _currentRootWindowAutomationElement.FindAll(TreeScope.Descendants, propCondition);
                    if ((null != (object)collectionOfElements) && (collectionOfElements.Count > 0))
                    {

                        foreach (AutomationElement automationElement in collectionOfElements)
                        {
                            var element = new AutomationElementWrapper(automationElement);
                            var boundary = element.BoundingRectangle;
                            //Get inline with same level as Facebook search field
                            var inline = Math.Abs(boundary.Top - currentElement.BoundingRectangle.Top) < 20;
                            //Get near at right ride to Facebook search field
                            var near = Math.Abs(boundary.Left - (currentElement.BoundingRectangle.Left + currentElement.BoundingRectangle.Width)) < 20;
                            //Its obivious that sibling would have same or smaller height
                            var sameheight = boundary.Height > 0 && boundary.Height < currentElement.BoundingRectangle.Height;
                            if (inline && near && sameheight)
                            {
                                _facebookFirefoxSiblingButton = new AutomationElementWrapper(element.Element);
                                hadSiblingButton = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _facebookFirefoxSiblingButton = null;
                }

            }
            catch
            {
                _facebookFirefoxSiblingButton = null;
            }
            
            if(!hadSiblingButton)
            {
                _facebookFirefoxSiblingButton = null;
            }

        }

        public void GetAllTextFields()
        {
            try
            {
                if (null == _currentRootWindowAutomationElement)
                {
                    throw new Exception("_rootWrapper is null");
                }

                Condition condition = null;
                try
                {
                    condition = WindowClassMgr.Instance.GetCondition(this, false);
                }
                catch (Exception)
                {
                    condition = null;
                    throw new Exception("Condition not working ");
                }

                if (null != (object)condition)
                {
                    // Find all controls with the under the Root node
                    var collectionOfElements = _currentRootWindowAutomationElement.FindAll(TreeScope.Subtree, condition).OfType<AutomationElement>();


                    var accessableElements = collectionOfElements.GroupBy(ae => ae.Current.BoundingRectangle)
                                                                 .Select(ae => ae.First())
                                                                 .Select(ae => new AutomationElementWrapper(ae)).ToList();

                    if (null != accessableElements && 0 < accessableElements.Count)
                    {
                        List<SpecialProperty> specialConditions = WindowClassMgr.Instance.GetSpecialProperties(this.WindowAEInfo);
                        List<Dependency> dependencyList = WindowClassMgr.Instance.GetDependencyProperties(this.WindowAEInfo);
                        List<AutomationElementWrapper> allFields = new List<AutomationElementWrapper>();
                        allFields.AddRange(accessableElements);

                        RemoveDuplicates(ref accessableElements, specialConditions, dependencyList, allFields);
                        _inputfieldcollection.AddRange(allFields);
                        allFields.Clear();
                        allFields = null;
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Error while loading the text fields.", e);
            }
        }

        public AutomationElementWrapper getFocusedElement()
        {
            return _currentFocussedAutomationElement;
        }

        public AutomationElementWrapper getRootElement()
        {
            return _currentRootWindowAutomationElement;
        }



        public bool IsMetroApp
        {
            get
            {
                try
                {
                    if (this.CurrentWindowAutomationElement != null && this.CurrentWindowAutomationElement.ClassName != null)
                    {
                        _isMetroApp = this.CurrentWindowAutomationElement.ClassName.Equals("Windows.UI.Core.CoreWindow");
                    }
                    else
                    {
                        _isMetroApp = Native.IsActiveProcessMetro();
                    }
                }
                catch
                {
                    try
                    {
                        _isMetroApp = Native.IsActiveProcessMetro();
                    }
                    catch
                    {
                        _isMetroApp = false;
                    }
                }
                return _isMetroApp;
            }
        }



        public bool IsBrowser
        {
            get
            {
                bool isBrowser = false;

                try
                {
                    if (this._currentRootWindowAutomationElement != null)
                    {
                        if (IsIEBrowser || IsChromeBrowser || IsFirefoxBrowser)
                        {
                            isBrowser = true;
                        }
                    }
                }
                catch
                {
                }
                return isBrowser;
            }
        }

        public bool IsChromeBrowser
        {
            get
            {
                bool isChrome = false;

                try
                {
                    if (this._currentRootWindowAutomationElement != null)
                    {
                        if (this._currentRootWindowAutomationElement.ClassName == "Chrome_WidgetWin_1")
                        {
                            isChrome = true;
                        }
                    }
                }
                catch
                {
                }
                return isChrome;
            }
        }

        public bool IsFirefoxBrowser
        {
            get
            {
                bool isfirefox = false;

                try
                {
                    if (this._currentRootWindowAutomationElement != null)
                    {
                        if (this._currentRootWindowAutomationElement.ClassName == "MozillaWindowClass")
                        {
                            isfirefox = true;
                        }
                    }
                }
                catch
                {
                }
                return isfirefox;
            }
        }

        public bool IsIEBrowser
        {
            get
            {
                bool isIE = false;

                try
                {
                    if (this._currentRootWindowAutomationElement != null)
                    {
                        if (this._currentRootWindowAutomationElement.ClassName == "IEFrame")
                        {
                            isIE = true;
                        }
                    }
                }
                catch
                {
                }
                return isIE;
            }
        }

        public bool IsUniversalApp
        {
            get
            {
                try
                {
                    if (_currentRootWindowAutomationElement != null)
                    {
                        return "ApplicationFrameWindow" == _currentRootWindowAutomationElement.ClassName || "Windows.UI.Core.CoreWindow" == _currentRootWindowAutomationElement.ClassName;
                    }
                }
                catch
                {

                }
                return false;
            }
        }
        public bool IsWordpad
        {
            get
            {
                try
                {
                    if (null != _currentRootWindowAutomationElement && !string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.ClassName))
                    {
                        return _currentRootWindowAutomationElement.ClassName.ToLower().Equals("wordpadclass");
                    }
                }
                catch
                {

                }
                return false;
            }
        }

        public bool IsNotepad
        {
            get
            {
                try
                {
                    if (null != _currentRootWindowAutomationElement && !string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.ClassName))
                    {
                        return _currentRootWindowAutomationElement.ClassName.ToLower().Equals("notepad");
                    }
                }
                catch
                {

                }
                return false;
            }
        }


        public bool IsReachItApp
        {
            get
            {
                try
                {
                    if (_currentRootWindowAutomationElement != null)
                    {
                        return (!string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name) && _currentRootWindowAutomationElement.Name.ToUpper().Contains("REACHIT")) ||
                               (!string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.ClassName) && (_currentRootWindowAutomationElement.ClassName.ToUpper().Contains("REACHIT") || _currentRootWindowAutomationElement.ClassName.ToUpper().StartsWith("WINDOWSFORMS10.WINDOW.8.APP")));
                    }
                }
                catch
                {

                }
                return false;
            }
        }

        public bool IsWin10MailApp
        {
            get
            {
                try
                {
                    if (_currentRootWindowAutomationElement != null)
                    {
                        return VersionUtility.Instance.IsMachineWindows10() && IsUniversalApp && (!string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name)
                        && _currentRootWindowAutomationElement.Name.ToUpper().StartsWith("MAIL"));
                    }
                }
                catch
                {

                }
                return false;
            }
        }



        public bool IsWeatherApp
        {
            get
            {
                try
                {
                    if (_currentRootWindowAutomationElement != null)
                    {
                        return (VersionUtility.Instance.IsMachineSomeVersionOfWindows8() && IsMetroApp && !string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name)
                        && _currentRootWindowAutomationElement.Name.ToUpper().StartsWith("WEATHER")) || (VersionUtility.Instance.IsMachineWindows10() && IsUniversalApp && (!string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name)
                        && _currentRootWindowAutomationElement.Name.ToUpper().StartsWith("WEATHER")));
                    }
                }
                catch
                {

                }
                return false;
            }
        }

        public bool IsBrowserAddressBar
        {
            get
            {
                _isBrowserAddressBar = false;
                try
                {
                    if (_currentRootWindowAutomationElement != null)
                    {
                        if ((_currentFocussedAutomationElement.Name.ToLower().Contains("address") && _currentFocussedAutomationElement.Name.ToLower().Contains("search")) ||
                            (VersionUtility.Instance.IsMachineWindows10() && string.Equals(_currentFocussedAutomationElement.ClassName, "addressEditBox", StringComparison.Ordinal)))
                        {
                            _isBrowserAddressBar = true;
                        }
                    }
                }
                catch
                {
                }
                return _isBrowserAddressBar;
            }
        }

        public bool IsFacebookPage
        {
            get
            {
                //Chrome has classname as Chrome_WidgetWin_1 whereas rootWindowElement is found as Internet Explorer_Server named facebook
                //IE also has the classname as IEFrame whereas rootWindowElement is found as Internet Explorer_Server named something like https://www.xyz.com. IE has something 
                //named as Javascript module mixing layer which we need to take into account

                bool isFacebook = false;
                if (IsBrowser)
                {
                    if (null == _currentRootWindowAutomationElement || string.IsNullOrWhiteSpace(_currentRootWindowAutomationElement.Name))
                    {
                        isFacebook = false;
                    }
                    else if (_currentRootWindowAutomationElement.Name.Contains("Facebook"))
                    {
                        isFacebook = true;
                    }
                    else
                    {
                        List<Condition> listOfConditions = new List<Condition>();
                        listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("ControlTypeProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("ControlType", "Edit"), PropertyConditionFlags.None));
                        listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsValuePatternAvailableProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("IsValuePatternAvailable", "true"), PropertyConditionFlags.None));
                        listOfConditions.Add(new PropertyCondition(AutomationElementWrapper.GetAutomationProperty("IsPasswordProperty"),
                                                                 AutomationElementWrapper.ConvertPropertyValueFormat("IsPassword", "false"), PropertyConditionFlags.None));

                        var conditon = new AndCondition(listOfConditions.ToArray());
                        var targetElement = _currentRootWindowAutomationElement.FindFirst(TreeScope.Descendants, conditon);

                        if (targetElement != null &&
                            (bool)targetElement.GetCurrentPropertyValue(AutomationElementIdentifiers.IsLegacyIAccessiblePatternAvailableProperty))
                        {
                            LegacyIAccessiblePattern accessiblePattern = (LegacyIAccessiblePattern)targetElement.GetCurrentPattern(LegacyIAccessiblePattern.Pattern);
                            var oIStringValue = accessiblePattern.Current.Value;
                            string value = "";
                            try
                            {

                                value = oIStringValue.ToString();

                                if (value.ToLower().Contains("facebook"))
                                {
                                    isFacebook = true;

                                }
                            }
                            catch
                            {
                            }

                        }

                    }
                }

                return isFacebook;
            }
        }

        public bool? IsRootWrapperLandscape
        {
            get
            {
                bool? retValue;
                retValue = null;
                try
                {
                    if (null != _currentRootWindowAutomationElement)
                    {
                        var windowBounds = _currentRootWindowAutomationElement.BoundingRectangle;

                        retValue = (windowBounds.Width >= _currentRootWindowAutomationElement.BoundingRectangle.Height);
                    }
                }
                catch
                {

                }
                return retValue;

            }

        }

        public bool IsCurrentFieldPassword
        {
            get
            {
                return _isCurrentFieldPassword;
            }
            set
            {
                _isCurrentFieldPassword = value;
            }
        }

        public AutomationElementWrapper FacebookFirefoxSearchSiblingButton
        {
            get
            {
                return _facebookFirefoxSiblingButton;
            }

            set
            {
                _facebookFirefoxSiblingButton = value;
            }
        }

        public static bool IsChromeApp(AutomationElementWrapper wrappedElement)
        {
            try
            {
                return
                    ((wrappedElement != null) && (!string.IsNullOrWhiteSpace(wrappedElement.ClassName)) &&
                     (wrappedElement.ClassName.Equals("CefBrowserWindow", StringComparison.InvariantCultureIgnoreCase) ||
                      wrappedElement.ClassName.Equals("Chrome_WidgetWin_0", StringComparison.InvariantCultureIgnoreCase)) &&
                     (!string.IsNullOrWhiteSpace(wrappedElement.ControlTypeProgrammaticName) && (wrappedElement.ControlTypeProgrammaticName.ToLower().Contains("window"))));
            }
            catch
            {

            }
            return false;
        }

        public List<AutomationElementWrapper> getTextFieldsCollection()
        {
            return _inputfieldcollection;
        }

        public static void InvokeAutomationElement(AutomationElement automationElement)
        {
            if ((AutomationElement)null != (object)automationElement)
            {
                AutomationElementWrapper invokredElement = new AutomationElementWrapper(automationElement);
                InvokePattern invokeElement = invokredElement.GetCurrentPattern(InvokePattern.Pattern) as InvokePattern;
                if (null != invokeElement)
                {
                    invokeElement.Invoke();
                }
            }
        }

        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (null != _inputfieldcollection)
                {
                    foreach (AutomationElementWrapper automationElementWrapper in _inputfieldcollection)
                    {
                        if (null != automationElementWrapper.Element.NativeElement)
                        {
                            Marshal.ReleaseComObject(automationElementWrapper.Element.NativeElement);
                        }
                    }
                    if (disposing)
                    {
                        _inputfieldcollection.Clear();
                    }
                }


                _disposed = true;
            }
        }

        private void RemoveDuplicates(ref List<AutomationElementWrapper> inputfieldcollection, List<SpecialProperty> specialConditions, List<Dependency> dependencyList, List<AutomationElementWrapper> allFields)
        {
            Parallel.ForEach(inputfieldcollection, element =>
            {
                if (null != specialConditions && specialConditions.Count > 0)
                {
                    var specialProps = specialConditions.Where(sc => element.Current.ControlType.ProgrammaticName.Contains(sc.ControlType));
                    Parallel.ForEach(specialProps, item =>
                    {
                        if (element.Current.ControlType.ProgrammaticName.Contains(item.ControlType))
                        {
                            bool isCorrect = element.HasPatternPropertyWithValue(item.Name, item.Value);
                            if (!isCorrect)
                            {
                                lock (allFields)
                                    allFields.Remove(element);
                            }
                        }
                    });
                }
                if (null != dependencyList && dependencyList.Count > 0)
                {
                    Parallel.ForEach(dependencyList, dependency =>
                    {
                        element.ResolveDependency(dependency, ref allFields);
                    });
                }
            });
        }


    }
}
