using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Automation;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// A UI Automation element with the lookups the target window and the window-class
    /// configuration use: properties by name ("ControlType", "IsPasswordProperty", ...), pattern
    /// properties by dotted name ("Value.IsReadOnly") and the configured field dependencies.
    /// </summary>
    public class AutomationElementWrapper
    {
        private const string PropertySuffix = "Property";
        private const string ControlTypePrefix = "ControlType.";
        private static readonly Dictionary<string, AutomationProperty> _elementProperties =
            typeof(AutomationElement).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(AutomationProperty))
                .ToDictionary(f => f.Name, f => (AutomationProperty)f.GetValue(null), StringComparer.OrdinalIgnoreCase);

        private readonly AutomationElement _element;

        public AutomationElementWrapper(AutomationElement element)
        {
            _element = element;
        }

        public AutomationElement Element
        {
            get { return _element; }
        }

        public static AutomationElementWrapper FromHandle(IntPtr hwnd)
        {
            return Wrap(AutomationElement.FromHandle(hwnd));
        }

        /// <summary>The element that has the keyboard focus, or null.</summary>
        public static AutomationElementWrapper FocusedElement
        {
            get { return Wrap(AutomationElement.FocusedElement); }
        }

        public AutomationElement.AutomationElementInformation Current
        {
            get { return _element.Current; }
        }

        public string Name
        {
            get { return _element.Current.Name; }
        }

        public string ClassName
        {
            get { return _element.Current.ClassName; }
        }

        public string AutomationId
        {
            get { return _element.Current.AutomationId; }
        }

        /// <summary>E.g. "ControlType.Edit"; "" when the element has no control type.</summary>
        public string ControlTypeProgrammaticName
        {
            get
            {
                ControlType controlType = _element.Current.ControlType;
                return controlType == null ? "" : controlType.ProgrammaticName;
            }
        }

        public UIA.Rect BoundingRectangle
        {
            get { return _element.Current.BoundingRectangle; }
        }

        public AutomationElementWrapper FindFirst(TreeScope scope, Condition condition)
        {
            return Wrap(_element.FindFirst(scope, condition));
        }

        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            return _element.FindAll(scope, condition);
        }

        public object GetCurrentPattern(AutomationPattern pattern)
        {
            return _element.GetCurrentPattern(pattern);
        }

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            return _element.TryGetCurrentPattern(pattern, out patternObject);
        }

        /// <summary>
        /// A property this UI Automation client has no identifier for (null, e.g. the
        /// LegacyIAccessible ones) reads as false: the pattern is not available.
        /// </summary>
        public object GetCurrentPropertyValue(AutomationProperty property)
        {
            if (property == null)
            {
                return false;
            }
            return _element.GetCurrentPropertyValue(property);
        }

        /// <summary>
        /// The element property named e.g. "ClassNameProperty" or "ClassName" (case ignored), or
        /// null for a name AutomationElement has no property for.
        /// </summary>
        public static AutomationProperty GetAutomationProperty(string propertyName)
        {
            AutomationProperty property = null;
            if (!string.IsNullOrEmpty(propertyName))
            {
                string name = propertyName.EndsWith(PropertySuffix, StringComparison.OrdinalIgnoreCase) ? propertyName : propertyName + PropertySuffix;
                _elementProperties.TryGetValue(name, out property);
            }
            return property;
        }

        /// <summary>
        /// A configured value as the property expects it: a ControlType for "ControlType" (by its
        /// name, "Edit"), a bool for the Is.../Has... properties, an int for ProcessId and
        /// NativeWindowHandle, else the text. Null for an unknown control type or a value that does
        /// not parse.
        /// </summary>
        public static object ConvertPropertyValueFormat(string propertyName, string value)
        {
            string name = BareName(propertyName);
            if (value == null)
            {
                return null;
            }
            if (string.Equals(name, "ControlType", StringComparison.OrdinalIgnoreCase))
            {
                string typeName = value.StartsWith(ControlTypePrefix, StringComparison.OrdinalIgnoreCase) ? value.Substring(ControlTypePrefix.Length) : value;
                FieldInfo field = typeof(ControlType).GetField(typeName, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                return field == null ? null : field.GetValue(null) as ControlType;
            }
            if (name.StartsWith("Is", StringComparison.Ordinal) || name.StartsWith("Has", StringComparison.Ordinal))
            {
                bool flag;
                return bool.TryParse(value.Trim(), out flag) ? (object)flag : null;
            }
            if (name == "ProcessId" || name == "NativeWindowHandle")
            {
                int number;
                return int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : null;
            }
            return value;
        }

        /// <summary>Whether the element's property (e.g. "IsEnabledProperty") has the configured value (case ignored).</summary>
        public bool HasPropertyWithValue(string propertyName, string value)
        {
            AutomationProperty property = GetAutomationProperty(propertyName);
            return property != null && ValueMatches(GetCurrentPropertyValue(property), value);
        }

        /// <summary>
        /// Whether the pattern property named "Pattern.Property" (e.g. "Value.IsReadOnly") has the
        /// configured value; false for a pattern or property this client does not know.
        /// </summary>
        public bool HasPatternPropertyWithValue(string dottedPropertyName, string value)
        {
            AutomationProperty property = GetPatternProperty(dottedPropertyName);
            return property != null && ValueMatches(GetCurrentPropertyValue(property), value);
        }

        /// <summary>Whether this element is the target (by name) of one of the dependencies.</summary>
        public bool CheckDependency(List<Dependency> dependencies)
        {
            string name = Name;
            return dependencies != null && dependencies.Any(d => d != null && string.Equals(d.Target.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// The dependency's verdict on this element, its source looked up under the root: true
        /// (Effect "enable") or false ("disable") when this element is the target and the source's
        /// condition holds, else null.
        /// </summary>
        public bool? ResolveDependency(Dependency dependency, AutomationElementWrapper root)
        {
            if (dependency == null || root == null || !IsTargetOf(dependency))
            {
                return null;
            }
            AutomationElementWrapper source = root.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.NameProperty, dependency.Source.Name));
            return Verdict(dependency, source);
        }

        /// <summary>
        /// The same verdict with the source looked up among the fields; a field the dependency
        /// disables is removed from them.
        /// </summary>
        public bool? ResolveDependency(Dependency dependency, ref List<AutomationElementWrapper> fields)
        {
            if (dependency == null || fields == null || !IsTargetOf(dependency))
            {
                return null;
            }
            AutomationElementWrapper source;
            lock (fields)
            {
                source = fields.FirstOrDefault(f => f != this && string.Equals(f.Name, dependency.Source.Name, StringComparison.Ordinal));
            }
            bool? verdict = Verdict(dependency, source);
            if (verdict == false)
            {
                lock (fields)
                {
                    fields.Remove(this);
                }
            }
            return verdict;
        }

        private bool IsTargetOf(Dependency dependency)
        {
            return string.Equals(dependency.Target.Name, Name, StringComparison.Ordinal);
        }

        private static bool? Verdict(Dependency dependency, AutomationElementWrapper source)
        {
            if (source == null)
            {
                return null;
            }
            string condition = dependency.Source.ConditionLHS;
            bool conditionHolds = condition.Contains('.')
                ? source.HasPatternPropertyWithValue(condition, dependency.Source.ConditionRHS)
                : source.HasPropertyWithValue(condition, dependency.Source.ConditionRHS);
            if (!conditionHolds)
            {
                return null;
            }
            if (string.Equals(dependency.Target.Effect, "enable", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(dependency.Target.Effect, "disable", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return null;
        }

        private static AutomationProperty GetPatternProperty(string dottedPropertyName)
        {
            if (string.IsNullOrEmpty(dottedPropertyName))
            {
                return null;
            }
            string[] parts = dottedPropertyName.Split('.');
            if (parts.Length != 2)
            {
                return null;
            }
            Type patternType = typeof(AutomationElement).Assembly.GetType("System.Windows.Automation." + parts[0] + "Pattern", false, true);
            FieldInfo field = patternType == null ? null : patternType.GetField(BareName(parts[1]) + PropertySuffix, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field == null ? null : field.GetValue(null) as AutomationProperty;
        }

        private static string BareName(string propertyName)
        {
            string name = propertyName ?? "";
            return name.EndsWith(PropertySuffix, StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - PropertySuffix.Length) : name;
        }

        /// <summary>Compares a property value with its configured text: control types by name ("Edit"), others by their invariant text, case ignored.</summary>
        internal static bool ValueMatches(object actual, string expected)
        {
            if (actual == null || expected == null || actual == AutomationElement.NotSupported)
            {
                return false;
            }
            string actualText;
            ControlType controlType = actual as ControlType;
            if (controlType != null)
            {
                actualText = controlType.ProgrammaticName.StartsWith(ControlTypePrefix, StringComparison.Ordinal)
                    ? controlType.ProgrammaticName.Substring(ControlTypePrefix.Length) : controlType.ProgrammaticName;
            }
            else
            {
                actualText = Convert.ToString(actual, CultureInfo.InvariantCulture);
            }
            return string.Equals(actualText, expected.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static AutomationElementWrapper Wrap(AutomationElement element)
        {
            return element == null ? null : new AutomationElementWrapper(element);
        }
    }
}
