// Stand-in (UIAComWrapper): the members of the COM-based UI Automation client that .NET's
// System.Windows.Automation lacks, added to it. The framework's client has fixed timeouts, holds
// no COM element and knows no LegacyIAccessible pattern, so these are plain: the timeouts are
// kept but change nothing, NativeElement is null and the LegacyIAccessible identifiers are those
// the framework has for ids 30090 and 10018 (null where it has none, which callers treat as
// "pattern not available").
namespace System.Windows.Automation
{
    public static class AutomationAdditions
    {
        private const int UIA_IsLegacyIAccessiblePatternAvailablePropertyId = 30090;
        private static int _connectionTimeout = 2000;
        private static int _transactionTimeout = 20000;

        extension(Automation)
        {
            /// <summary>Milliseconds allowed for connecting to a target (kept, not applied).</summary>
            public static int ConnectionTimeout
            {
                get { return _connectionTimeout; }
                set { _connectionTimeout = value; }
            }

            /// <summary>Milliseconds allowed for one call to a target (kept, not applied).</summary>
            public static int TransactionTimeout
            {
                get { return _transactionTimeout; }
                set { _transactionTimeout = value; }
            }
        }

        extension(AutomationElementIdentifiers)
        {
            public static AutomationProperty IsLegacyIAccessiblePatternAvailableProperty
            {
                get { return AutomationProperty.LookupById(UIA_IsLegacyIAccessiblePatternAvailablePropertyId); }
            }
        }

        extension(AutomationElement element)
        {
            /// <summary>The COM element behind this one: none in the framework's client.</summary>
            public object NativeElement
            {
                get { return null; }
            }
        }
    }

    /// <summary>
    /// The LegacyIAccessible (MSAA) pattern. The framework's client cannot obtain it, so it is never
    /// handed out; the type carries what callers read.
    /// </summary>
    public class LegacyIAccessiblePattern
    {
        private const int UIA_LegacyIAccessiblePatternId = 10018;

        public static AutomationPattern Pattern
        {
            get { return AutomationPattern.LookupById(UIA_LegacyIAccessiblePatternId); }
        }

        public LegacyIAccessiblePatternInformation Current { get; private set; }

        public struct LegacyIAccessiblePatternInformation
        {
            public string Value { get; set; }
        }
    }
}
