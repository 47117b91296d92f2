namespace com.evritra.writeanywhere.Core
{
	public struct AEInfo
    {
        public string ClassName;
        public string Name;

        public AEInfo(string className, string name)
        {
            ClassName = className;
            Name = name;
        }

        /// <summary>
        /// Null equals an info whose class name and name are both null or empty; a non-AEInfo
        /// object throws on the cast. GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            if (null == obj)
            {
                isEqual = string.IsNullOrEmpty(ClassName) && string.IsNullOrEmpty(Name);
            }
            else
            {
                AEInfo aeinfo = (AEInfo)obj;
                isEqual = aeinfo.Name == Name && aeinfo.ClassName == ClassName;
            }
            return isEqual;
        }
    }
}
