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
        /// Null equals an info whose class name and name are both null or empty; an object of
        /// another type is not equal. GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            if (null == obj)
            {
                isEqual = string.IsNullOrEmpty(ClassName) && string.IsNullOrEmpty(Name);
            }
            else if (obj is AEInfo aeinfo)
            {
                isEqual = aeinfo.Name == Name && aeinfo.ClassName == ClassName;
            }
            return isEqual;
        }
    }
}
