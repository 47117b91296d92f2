/*
 * Maps a UI Automation target window to a named window condition defined in XML held in settings,
 * and serves data for each condition from in-memory caches. The private constructor is reached
 * through the lazily created Instance. It loads three settings strings in order: excluded windows,
 * then window conditions, then special windows. Each window condition becomes a UI Automation
 * OrCondition of AndConditions, along with its special properties and dependencies; special
 * windows map a class name or a "class~name" key to a condition name. GetWindowConditionName
 * rejects excluded windows, tries the special-window map, and otherwise falls back to the default
 * window class key. Callers use that name to fetch the prebuilt Condition, its XML node, its
 * special properties or its dependencies, or they test a live element against the node's
 * sub-conditions with HasMatchingCondition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Automation;
using System.Xml.Linq;
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;
using System.Xml.XPath;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Manages retrieval of target window configuration information used to filter what should be displayed 
    /// within the Command Palette
    /// </summary>
    public class WindowClassMgr
    {
        /// <summary>
        /// Holds the single instance, which is created on the first read of Instance rather than
        /// when the type loads.
        /// </summary>
        private static WindowClassMgr _instance;

        /// <summary>
        /// Written as a side effect of GetWindowConditionName, and so of GetCondition and
        /// GetConditionNode. It is set before the exclusion check, so it changes even when the
        /// window turns out to be excluded.
        /// </summary>
        public AutomationElementWrapper CurrentWindowAutomationElement { get; set; }
        public static WindowClassMgr Instance
        {
            get
            {
                // The first read constructs the manager, which loads all configuration from
                // settings; later reads return the same object and its filled caches.
                if (_instance == null)
                {
                    _instance = new WindowClassMgr();
                }
                return _instance;
            }
        }

        /// <summary>
        /// First load the window configuration object.  If invalid configuration.  Use defaults. 
        /// </summary>
        public void Initialize()
        {
            // The constructor has already loaded once, so this reloads into the same caches
            // without clearing them. Excluded entries are appended again, and condition, node and
            // special-property entries are replaced. Add on an existing special-window or
            // dependency key throws, and the loader's catch logs it.
            LoadWindowClassConfiguration();
        }

        /// <summary>
        /// Given the target win info.  Query the name to return the appropriate config.
        /// </summary>
        /// <param name="targetWin"></param>
        /// <returns></returns>
        public Condition GetCondition(TargetWindow uiAuto, bool isOnlyForFocussed = false)
        {
            // Any exception is logged and null is returned, so a caller cannot tell a failure from
            // a window that has no condition.
            Condition returnVal = null;
            try
            {
                // A null target yields null without touching CurrentWindowAutomationElement.
                if (uiAuto == null)
                {
                    return null;
                }

                // An excluded window or a caught exception gives an empty name, which leaves the
                // result null. Otherwise the name is either a special-window mapping or the
                // default window class key.
                string mapValue = GetWindowConditionName(uiAuto, isOnlyForFocussed);

                if(!string.IsNullOrEmpty(mapValue))
                {
                    // A name with no built Condition also returns null, for example one whose
                    // sub-conditions produced no property conditions.
                    returnVal = _windowConditionCache.ContainsKey(mapValue) ? _windowConditionCache[mapValue] : null;
                }

            }
            catch(Exception ex)
            {
                DesktopLogger.WriteLine("GetCondition threw an unhandled exception: ", ex);
            }
            return returnVal;
        }

        /// <summary>
        /// Given the target win info.  Query the name to return the appropriate config.
        /// </summary>
        /// <param name="targetWin"></param>
        /// <returns></returns>
        public XNode GetConditionNode(TargetWindow uiAuto, bool isOnlyForFocussed = false)
        {
            XNode returnVal = null;
            try
            {
                if (uiAuto == null)
                {
                    return null;
                }

                // Resolves the name the same way as GetCondition, but returns the raw
                // WindowCondition element cached for that Name, which HasMatchingCondition
                // re-reads.
                string mapValue = GetWindowConditionName(uiAuto, isOnlyForFocussed);

                if (!string.IsNullOrEmpty(mapValue))
                {
                    returnVal = _windowConditionNodeCache.ContainsKey(mapValue) ? _windowConditionNodeCache[mapValue] : null;
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetConditionNode threw an unhandled exception: ", ex);
            }
            return returnVal;
        }

        public XNode GetConditionNode(string windowConditionName)
        {
            XNode returnVal = null;
            try
            {
                // Looks the name up directly, with no exclusion check or special-window mapping; a
                // null or empty name gives null.
                if (!string.IsNullOrEmpty(windowConditionName))
                {
                    returnVal = _windowConditionNodeCache.ContainsKey(windowConditionName) ? _windowConditionNodeCache[windowConditionName] : null;
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetConditionNode threw an unhandled exception: ", ex);
            }
            return returnVal;
        }

        public bool HasMatchingCondition(AutomationElementWrapper element, string windowConditionName)
        {
            // Stays false for an unknown name, a node with no sub-conditions, or any exception.
            bool hasMatchingCondition = false;
            try
            {
                XNode conditionNode = null;
                conditionNode = GetConditionNode(windowConditionName);

                if (conditionNode != null)
                {
                    // Locking on the shared cached element serializes concurrent checks against
                    // the same condition node while its XPath query and attributes are read.
                    lock (conditionNode)
                    {
                        // Sub-conditions are alternatives: the loop stops at the first one whose
                        // every attribute matches, making this an OR of ANDs like the cached
                        // OrCondition. Example: with two SubCondition elements where only the
                        // second matches, the result is true after two checks.
                        var subConditionNodes = conditionNode.XPathSelectElements("SubConditions/SubCondition");
                        if (subConditionNodes != null)
                        {
                            foreach (XElement subConditionNode in subConditionNodes)
                            {
                                hasMatchingCondition = CheckSubCondition(element, subConditionNode);

                                if (hasMatchingCondition)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("HasMatchingCondition threw an unhandled exception: ", ex);
            }
            return hasMatchingCondition;
        }

        /// <summary>
        /// Depending on the target window passed in.  We map the uiautomation properties to configured window condition 
        /// names
        /// </summary>
        /// <param name="targetWindow"></param>
        /// <returns></returns>
        public string GetWindowConditionName(TargetWindow targetWindow, bool isOnlyForFocussed = false)
        {
            // An empty string means no condition: a null target, an excluded window or an
            // exception. Callers test the result with IsNullOrEmpty.
            string returnVal = "";
            try
            {
                if (targetWindow != null)
                {
                    CurrentWindowAutomationElement = targetWindow.CurrentWindowAutomationElement;

                    //Exclude windows (Desktop, named (WriteAnywhere) modal UI etc.)
                    if (CheckIfExcludedWindow(targetWindow.WindowAEInfo.ClassName, targetWindow.WindowAEInfo.Name))
                    {
                        return returnVal;
                    }

                    // Returns null rather than empty when no special mapping exists, and
                    // IsNullOrEmpty treats both the same.
                    returnVal = GetSpecialWindowConditionName(targetWindow.WindowAEInfo.ClassName, targetWindow.WindowAEInfo.Name);
                    if (string.IsNullOrEmpty(returnVal))
                    {
                        // Every non-excluded window without a special mapping shares this one
                        // default condition name.
                        returnVal = Constants.Application.DefaultWindowClass; //Keying off the window class
                    }

                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetWindowConditionName threw an unhandled exception: ", ex);
            }
            return returnVal;
        }

        /// <summary>
        /// Given a window info (classname,windowname) get a list of special properties
        /// </summary>
        /// <param name="windowInfo"></param>
        /// <returns></returns>
        public List<SpecialProperty> GetSpecialProperties(AEInfo windowInfo)
        {
            // The result is a list, never null: a null windowInfo throws, is logged, and this
            // empty list is returned. When a match is found, the cached list itself is returned,
            // so changes a caller makes alter the cache.
            List<SpecialProperty> specialPropsList = new List<SpecialProperty>();
            try
            {
                string mapValue = GetSpecialWindowConditionName(windowInfo.ClassName, windowInfo.Name);

                if (!string.IsNullOrEmpty(mapValue))
                {
                    if (_specialPropertyCache.ContainsKey(mapValue))
                    {
                        specialPropsList = _specialPropertyCache[mapValue];
                    }
                }
                // Falls back to the default window class entry when the special mapping has no
                // properties. If that key was never loaded, the indexer throws
                // KeyNotFoundException, which is logged, and the empty list is returned.
                if (specialPropsList == null || specialPropsList.Count == 0)
                {
                     specialPropsList = _specialPropertyCache[Constants.Application.DefaultWindowClass];
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetSpecialProperties threw an unhandled exception: ", ex);
            }

            return specialPropsList;
        }

        /// <summary>
        /// Given the window class.  Return a list of dependecy properties
        /// </summary>
        /// <param name="windowInfo"></param>
        /// <returns></returns>
        public List<Dependency> GetDependencyProperties(AEInfo windowInfo)
        {
            List<Dependency> depList = null;
            try
            {
                // Unlike GetWindowConditionName, this performs no exclusion check, so excluded
                // windows still get the dependencies of their special or default condition.
                string mapValue = GetSpecialWindowConditionName(windowInfo.ClassName, windowInfo.Name);

                if (string.IsNullOrEmpty(mapValue))
                {
                    //Assume the window class as the key.
                    mapValue = Constants.Application.DefaultWindowClass;
                }

                // TryGetValue leaves depList null when the name has no entry. A loaded condition
                // that declared no dependencies has an empty list stored, so callers get an empty
                // list for it instead.
                _windowDependenciesCache.TryGetValue(mapValue, out depList);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetDependencyProperties threw an unhandled exception: ", ex);
            }
            return depList;
        }

        /// <summary>
        /// Singleton
        /// </summary>
        private WindowClassMgr()
        {
            // Loading happens here, so the first read of Instance pays the cost of parsing all the
            // settings XML.
            LoadWindowClassConfiguration();
        }

        /// <summary>
        /// Load window class configuration
        /// </summary>
        private void LoadWindowClassConfiguration()
        {
            // Each loader catches and logs its own exceptions, so one bad settings string leaves
            // its cache partly or fully empty while the others still load.
            try
            {
                LoadExcludedWindows();
                LoadWindowConditions();
                LoadSpecialWindows();
            }
            catch(Exception ex)
            {
                throw new Exception("LoadWindowClassConfiguration failed", ex);
            }
        }

        /// <summary>
        /// Load the excluded windows.  These window titles / building UI elements are excluded from showing up in
        /// the Overlay.  i.e.  WriteAnywhere(Recoder/Expand).
        /// </summary>
        private void LoadExcludedWindows()
        {
            try
            {
                // The setting holds XML fragments that may contain several top-level WindowClass
                // elements. Wrapping them in an "a" root makes one parseable document, and the
                // path a/WindowClass then selects them.
                string excludedWindowList = Settings.SettingsManager.Instance.Get<string>(SettingsKey.EXCLUDED_WINDOWS, SettingsLocation.DEFAULT);

                if (!string.IsNullOrEmpty(excludedWindowList))
                {
                    var xdoc = XDocument.Parse("<a>" + excludedWindowList + "</a>");
                    var nodes = xdoc.XPathSelectElements("a/WindowClass");

                    if (nodes != null)
                    {
                        // Entries are added in parallel, so the list order does not follow the
                        // document; lookups only test membership, so order does not matter.
                        Parallel.ForEach(nodes, e =>
                        {
                            // Key forms: ClassName alone gives "Foo", Name alone gives "Bar", and
                            // both give "Foo~Bar". Elements with neither attribute value are
                            // skipped.
                            string key = "";
                            if (e.HasAttributes)
                            {
                                if (e.Attribute("ClassName") != null && !string.IsNullOrEmpty(e.Attribute("ClassName").Value))
                                {
                                    key = e.Attribute("ClassName").Value;
                                }

                                if (e.Attribute("Name") != null && !string.IsNullOrEmpty(e.Attribute("Name").Value))
                                {
                                    if (string.IsNullOrEmpty(key))
                                    {
                                        key = e.Attribute("Name").Value;
                                    }
                                    else
                                    {
                                        key = key + SEPERATOR + e.Attribute("Name").Value;
                                    }
                                }

                                if (!string.IsNullOrEmpty(key))
                                {
                                    // Concurrent Add calls on the shared List need this lock.
                                    // Repeated keys are kept as separate entries.
                                    lock (_excludedWindowCache)
                                    {
                                        _excludedWindowCache.Add(key);
                                    }
                                }
                            }
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                DesktopLogger.WriteLine("LoadExcludedWindows threw an Exception.", ex);
            }
        }

        /// <summary>
        /// Load a set of rules to determine the type of window we are currently interacting with.  The rules
        /// are based on windows configuration file (writeanywhere.windows.config)
        /// </summary>
        private void LoadWindowConditions()
        {
            //Load window conditions
            try
            {
                string windowConditionList = Settings.SettingsManager.Instance.Get<string>(SettingsKey.WINDOW_CONDITIONS, SettingsLocation.DEFAULT);
                if (!string.IsNullOrEmpty(windowConditionList))
                {
                    // Uses the same "a" wrapping as the excluded windows, and conditions are
                    // resolved one at a time in document order. A later WindowCondition with the
                    // same Name replaces the earlier one in the condition, node and
                    // special-property caches. Its dependency Add throws and is logged, so the
                    // first dependency list stays.
                    var xDoc = XDocument.Parse("<a>" + windowConditionList + "</a>");
                    var windowConditionNodes = xDoc.XPathSelectElements("a/WindowCondition");
                    if (windowConditionNodes != null)
                    {
                        foreach (XElement window in windowConditionNodes)
                        {
                            ResolveWindowCondition(window);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine(" threw an unhandled exception: ", ex);
            }
        }

        /// <summary>
        /// Load a list of special windows (Object Properties etc.).  These types of windows must be handled differently
        /// </summary>
        private void LoadSpecialWindows()
        {
            try
            {
                string specialWindowList = Settings.SettingsManager.Instance.Get<string>(SettingsKey.SPECIAL_WINDOWS, SettingsLocation.DEFAULT);

                if (!string.IsNullOrEmpty(specialWindowList))
                {
                    // Uses the same "a" wrapping as the excluded windows, selecting WindowClass
                    // elements that map a window to a condition name.
                    var xDoc = XDocument.Parse("<a>" + specialWindowList + "</a>");
                    var windowClassNodes = xDoc.XPathSelectElements("a/WindowClass");
                    if (windowClassNodes != null)
                    {
                        Parallel.ForEach(windowClassNodes, s =>
                        {
                            if (s.HasAttributes)
                            {
                                // The key is built as in LoadExcludedWindows, and val is the
                                // WindowCondition name the window maps to. Both must be non-empty
                                // for the entry to be stored.
                                string key = "";
                                string val = "";
                                if (s.Attribute("ClassName") != null && !string.IsNullOrEmpty(s.Attribute("ClassName").Value))
                                {
                                    key = s.Attribute("ClassName").Value;
                                }
                                if (s.Attribute("Name") != null && !string.IsNullOrEmpty(s.Attribute("Name").Value))
                                {
                                    if (string.IsNullOrEmpty(key))
                                    {
                                        key = s.Attribute("Name").Value;
                                    }
                                    else
                                    {
                                        key = key + SEPERATOR + s.Attribute("Name").Value;
                                    }
                                }
                                if (s.Attribute("WindowCondition") != null)
                                {
                                    val = s.Attribute("WindowCondition").Value;
                                }
                                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(val))
                                {
                                    // A repeated key makes Add throw. That surfaces from
                                    // Parallel.ForEach as an AggregateException caught below, and
                                    // iterations that had not yet run may be skipped, leaving
                                    // those windows unmapped.
                                    lock (_specialWindowCache)
                                    {
                                        _specialWindowCache.Add(key, val);
                                    }
                                }
                            }

                        });
                    }
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("LoadSpecialWindows threw an unhandled exception: ", ex);
            }
        }

        /// <summary>
        /// Build a window condition to map to specific AI properites for a given AutomationElement
        /// </summary>
        /// <param name="currentWindowCondNode"></param>
        private void ResolveWindowCondition(XElement currentWindowCondNode)
        {
            try
            {
                string windowCondName = "";

                OrCondition orCondition = null;
                // One list collects dotted attributes from every sub-condition of this condition,
                // so ResolveSubCondition can skip duplicates across them.
                List<SpecialProperty> specialProps = new List<SpecialProperty>();

                if (currentWindowCondNode != null && currentWindowCondNode.HasAttributes)
                {
                    var nameAttrib = currentWindowCondNode.Attribute("Name");
                    if (nameAttrib != null)
                    {
                        // The element is cached even if it has no sub-conditions, so
                        // GetConditionNode can return a node for which no Condition was built.
                        windowCondName = nameAttrib.Value;
                        if (!_windowConditionNodeCache.ContainsKey(windowCondName))
                        {
                            _windowConditionNodeCache.Add(windowCondName, currentWindowCondNode);
                        }
                        else
                        {
                            _windowConditionNodeCache[windowCondName] = currentWindowCondNode;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(windowCondName))
                {
                    // Each SubCondition becomes an AndCondition of its attributes; sub-conditions
                    // that yield none are dropped, and the rest are combined into one OrCondition.
                    // Example: SubCondition A with two usable attributes and SubCondition B with
                    // none gives an OrCondition over one AndCondition.
                    var subConditionNodes = currentWindowCondNode.XPathSelectElements("SubConditions/SubCondition");

                    if (subConditionNodes != null)
                    {
                        List<AndCondition> conditionList = new List<AndCondition>();
                        AndCondition cond;
                        foreach (XElement subCondition in subConditionNodes)
                        {
                            cond = ResolveSubCondition(subCondition, specialProps);

                            if (cond != null)
                            {
                                conditionList.Add(cond);
                            }
                        }
                        if (conditionList.Count > 0)
                        {
                            orCondition = new OrCondition(conditionList.ToArray());
                        }
                    }

                    // If no sub-condition yields a property condition, any Condition already
                    // cached for this name stays in place.
                    if (orCondition != null)
                    {
                        if (!_windowConditionCache.ContainsKey(windowCondName))
                        {
                            _windowConditionCache.Add(windowCondName, orCondition);
                        }
                        else
                        {
                            _windowConditionCache[windowCondName] = orCondition;
                        }
                    }

                    //Add special properties
                    if (specialProps.Count > 0)
                    {
                        if (!_specialPropertyCache.ContainsKey(windowCondName))
                        {
                            _specialPropertyCache.Add(windowCondName, specialProps);
                        }
                        else
                        {
                            _specialPropertyCache[windowCondName] = specialProps;
                        }
                    }

                    //Add Dependency Properties
                    ResolveDependencyProperties(currentWindowCondNode, windowCondName);
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ResolveWindowCondition threw an unhandled exception: ", ex);
            }
        }

        /// <summary>
        /// Load any custom dependency properties for this window class
        /// </summary>
        /// <param name="currentWindowCondNode"></param>
        /// <param name="windowClass"></param>
        private void ResolveDependencyProperties(XElement currentWindowCondNode, string windowClass)
        {
            try
            {
                // XPathSelectElements returns an empty sequence rather than null, so an empty list
                // is stored for a condition without Dependencies.
                var dependencyNodes = currentWindowCondNode.XPathSelectElements("Dependencies/Dependency");

                if (dependencyNodes != null)
                {
                    List<Dependency> dependencyList = new List<Dependency>();

                    // Dependency nodes are resolved in parallel, so the stored list order can
                    // differ from the document order. A dependency is kept only when both its
                    // Source and its Target load.
                    Parallel.ForEach(dependencyNodes, dependencyNode =>
                    {
                        bool sourceLoaded = false, targetLoaded = false;

                        Dependency dependency = null;

                        //Resolve dependency sorse
                        Source source =default(Source);
                        var dependencySourceNode = dependencyNode.XPathSelectElement("Source");
                        sourceLoaded = SourceIsLoaded(ref source, dependencySourceNode);

                        //Resolve dependency target
                        Target depTarget = default(Target);
                        var dependencyTargetNode = dependencyNode.XPathSelectElement("Target");
                        targetLoaded = TargetIsLoaded(ref depTarget, dependencyTargetNode);

                        if (sourceLoaded && targetLoaded)
                        {
                            dependency = new Dependency(source, depTarget);

                            lock (dependencyList)
                            {
                                dependencyList.Add(dependency);
                            }
                        }
                        
                    });

                    // Add throws ArgumentException if this name already has dependencies, for
                    // example from a repeated WindowCondition Name or a second load. The catch
                    // logs it and the first list stays.
                    _windowDependenciesCache.Add(windowClass, dependencyList);
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ResolveDependencyProperties threw an unhandled exception: ", ex);
            }
        }

        private bool SourceIsLoaded(ref Source source,  XElement dSource)
        {
            bool isLoaded = false;
            try
            {
                if (dSource != null && dSource.HasAttributes)
                {
                   // A missing Name or CheckCondition attribute throws a NullReferenceException
                   // here. It is logged, source keeps its default and false is returned.
                   string checkAttib =  dSource.Attribute("Name").Value; 

                    // CheckCondition is split on '='. "A=B" gives the parts "A" and "B", and
                    // "A=B=C" keeps only "A" and "B". A value without '=' gives one part, so the
                    // source is rejected.
                    string[] checkAttibValues =  dSource.Attribute("CheckCondition").Value.Split('=');
                    if (checkAttibValues.Length > 1)
                    {
                        source = new Source(checkAttib, checkAttibValues[0], checkAttibValues[1]);
                        isLoaded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SourceIsLoaded threw an unhandled exception: ", ex);
            }
            return isLoaded;
        }

        private bool TargetIsLoaded(ref Target target, XElement dTarget)
        {
            bool isLoaded = false;
            try
            {
                if (dTarget != null && dTarget.HasAttributes)
                {
                   // Both Name and Effect are required. A missing one throws, which is logged,
                   // leaves target at its default and returns false.
                   string targClass =  dTarget.Attribute("Name").Value;
                   string targEffect = dTarget.Attribute("Effect").Value;
                   target = new Target(targClass, targEffect);

                   isLoaded = true;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("TargetIsLoaded threw an unhandled exception: ", ex);
            }
            return isLoaded;
        }

        /// <summary>
        /// Build a subcondition node from the xml config (writeanywhere.windows.config (WindowClassMgr))
        /// </summary>
        /// <param name="subConditionNode"></param>
        /// <returns></returns>
        private AndCondition ResolveSubCondition(XElement subConditionNode, List<SpecialProperty> specialProperties)
        {
            AndCondition subCond = null;
            try
            {
                if (subConditionNode.HasAttributes)
                {
                    // Attributes are read in document order, which matters for the controlType
                    // tracking below.
                    var attribs = subConditionNode.Attributes();
                    PropertyCondition propCond = null;

                    List<PropertyCondition> propertyConditionList = new List<PropertyCondition>();
                    // Tracks the last ControlType attribute seen, so dotted attributes that come
                    // before it are recorded with an empty control type.
                    string controlType = "";
                    foreach (XAttribute attr in attribs)
                    {
                        // Dotted names do not become a PropertyCondition. They are recorded as
                        // special properties, once per name and control type across the whole
                        // window condition. Example: ControlType="Edit" followed by a dotted
                        // attribute "X.Y" with value "1" records ("Edit", "X.Y", "1").
                        if (attr.Name.LocalName.Contains('.'))
                        {
                            if (specialProperties.Find(sp => sp.Name == attr.Name.LocalName && sp.ControlType == controlType) == null)
                                specialProperties.Add(new SpecialProperty(controlType, attr.Name.LocalName, attr.Value));
                        }
                        else
                        {
                            if (attr.Name.LocalName == "ControlType")
                            {
                                controlType = attr.Value;
                            }
                            // The automation property is found by appending "Property" to the
                            // attribute name, so ControlType becomes "ControlTypeProperty".
                            // Attributes whose property or converted value comes back null are
                            // skipped.
                            var property = AutomationElementWrapper.GetAutomationProperty(attr.Name + "Property");
                            var value = AutomationElementWrapper.ConvertPropertyValueFormat(attr.Name.LocalName, attr.Value);

                            if (property != null && value != null)
                            {
                                // The UI Automation client takes IgnoreCase for text values only.
                                propCond = new PropertyCondition(property, value, value is string ? PropertyConditionFlags.IgnoreCase : PropertyConditionFlags.None);
                                propertyConditionList.Add(propCond);
                            }
                        }
                    }

                    // A sub-condition with no usable attributes returns null, even though its
                    // dotted attributes were still recorded as special properties.
                    if (propertyConditionList.Count > 0)
                    {
                        subCond = new AndCondition(propertyConditionList.ToArray());
                    }
                }
            }
            catch(Exception ex)
            {
                DesktopLogger.WriteLine("ResolveSubCondition threw an unhandled exception: ", ex);
            }

            return subCond;
        }

        #region Perform actual check

        public bool CheckIfExcludedWindow(string classname, string name)
        {
            bool isExcludedWindow = false;
            try
            {
                //If only the window class is given as configuration.  Exclude only window classes
                if (!string.IsNullOrEmpty(classname))
                {
                    // A null or empty class name never excludes a window, even with a matching
                    // name. Only exact class-name entries or joined class~name entries are
                    // compared.
                    var val = _excludedWindowCache.Where(w => classname == w);
                    bool isFoundForClassName = false;
                    // The class alone excludes a window when an entry equals it (a repeated
                    // entry too); otherwise the "class~name" key is tried.
                    if (val != null && val.Count() >= 1)
                    {
                        isFoundForClassName = true;
                    }
                    else if (!string.IsNullOrEmpty(name))
                    {
                        //Check both classname and name together
                        string key = classname + SEPERATOR + name;
                        val = _excludedWindowCache.Where(w => key == w);
                        isFoundForClassName = true;
                    }

                    // Example: with the entry "Foo~Bar", class "Foo" and name "Bar" find no exact
                    // "Foo" entry but match the joined key, giving true. If the name is empty and
                    // the class does not match, the flag stays false and so does the result.
                    if (isFoundForClassName && val != null)
                    {
                        string returnVal = val.FirstOrDefault();
                        isExcludedWindow = string.IsNullOrEmpty(returnVal) ? false : true;
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("CheckIfExcludedWindow threw an unhandled exception: ", ex);
            }
            return isExcludedWindow;
        }

        /// <summary>
        /// Check if its a special window and returb the window condition name i.e WorkWindow, DefautWindow etc.
        /// </summary>
        /// <param name="classname"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetSpecialWindowConditionName(string classname, string name)
        {
            // Null inputs become empty strings so that the joined key can still be built.
            if (classname == null) classname = "";
            if (name == null) name = "";

            string returnVal;
            try
            {
                //Query special window class so only classname (keyed on classname)
                var val = _specialWindowCache.Where(w => classname == w.Key);

                // A class-only entry wins over a class~name entry. With no class-only match the
                // joined key is tried even for an empty name, giving "Foo~" for class "Foo".
                if (classname != null && name != null && (val == null || val.Count() <= 0))
                {
                    //Check both classname and name together
                    string key = classname + SEPERATOR + name;
                    val = _specialWindowCache.Where(w => key == w.Key);
                }

                // With no match, FirstOrDefault yields a default KeyValuePair whose Value is null,
                // so the method returns null rather than an empty string. Only an exception gives
                // an empty string.
                returnVal = val.FirstOrDefault().Value;

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Returning empty string.  GetSpecialWindowConditionName threw unhandled exception: ", ex);
                returnVal = "";
            }

            return returnVal;
        }

        private bool CheckSubCondition(AutomationElementWrapper element, XElement subConditionNode)
        {
            // Returns false for a node without attributes, at the first attribute that does not
            // match, or on an exception.
            bool result = false;
            try
            {
                if (subConditionNode.HasAttributes)
                {
                    var attribs = subConditionNode.Attributes();
                    List<PropertyCondition> propertyConditionList = new List<PropertyCondition>();
                    bool allElementsMatch = true;

                    foreach (XAttribute attr in attribs)
                    {
                        bool elementMatches = false;
                        // Follows the same split as ResolveSubCondition: dotted names are checked
                        // as pattern properties on the live element, and other names by appending
                        // "Property" to the local name.
                        if (attr.Name.LocalName.Contains('.'))
                        {
                            elementMatches = element.HasPatternPropertyWithValue(attr.Name.LocalName, attr.Value);
                        }
                        else
                        {
                            elementMatches = element.HasPropertyWithValue(attr.Name.LocalName + "Property", attr.Value);
                        }

                        // The attributes are combined with AND, and the break stops at the first
                        // mismatch so later attributes are not queried.
                        allElementsMatch &= elementMatches;
                        if (!allElementsMatch)
                        {
                            break;
                        }
                    }
                    result = allElementsMatch;

                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("CheckSubCondition threw an unhandled exception: ", ex);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Joins a class name and a window name into one cache key, such as "Foo~Bar". It is used
        /// both when loading and when looking up excluded and special windows.
        /// </summary>
        private readonly string SEPERATOR = "~";

        /// <summary>
        /// Maps a condition name to the OrCondition built from its sub-conditions; names whose
        /// sub-conditions yield nothing have no entry.
        /// </summary>
        private Dictionary<string, Condition> _windowConditionCache = new Dictionary<string, Condition>();
        /// <summary>
        /// Maps a condition name to the raw WindowCondition element, so HasMatchingCondition can
        /// test sub-conditions, dotted attributes included, against a live element.
        /// </summary>
        private Dictionary<string, XElement> _windowConditionNodeCache = new Dictionary<string, XElement>();
        
        /// <summary>
        /// Holds class, name or "class~name" keys. Being a List, it keeps repeated entries, and
        /// lookups scan it linearly.
        /// </summary>
        private List<string> _excludedWindowCache = new List<string>();
        
        /// <summary>
        /// Maps a class or "class~name" key to the condition name that window uses.
        /// </summary>
        private Dictionary<string, string> _specialWindowCache = new Dictionary<string, string>();

        /// <summary>
        /// Maps a condition name to its dotted-attribute special properties, stored only when there
        /// is at least one. The default window class entry is the fallback in GetSpecialProperties.
        /// </summary>
        private Dictionary<string, List<SpecialProperty>> _specialPropertyCache = new Dictionary<string, List<SpecialProperty>>();

        /// <summary>
        /// Maps a condition name to its dependency list, filled by ResolveDependencyProperties
        /// during the condition load.
        /// </summary>
        private Dictionary<string, List<Dependency>> _windowDependenciesCache = new Dictionary<string, List<Dependency>>();


    }
}
