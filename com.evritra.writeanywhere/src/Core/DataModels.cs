/*
 * Plain data holders. A Dependency pairs a Source, which holds a name and a condition split into
 * left-hand and right-hand strings, with a Target that names an effect. SpecialProperty groups a
 * control type, a property name and a value. Source and Dependency are read-only after
 * construction, while Target and SpecialProperty have setters.
 */
using System;

namespace com.evritra.writeanywhere.Core
{
   public class Dependency
    {
        private Source _source;

        public Source Source
        {
            get { return _source; }
        }

        private Target _target;

        /// <summary>
        /// Target is a struct, so this getter returns a copy; setting Name or Effect on the
        /// returned value leaves the dependency's stored target unchanged.
        /// </summary>
        public Target Target
        {
            get { return _target; }
        }

        public Dependency(Source source, Target target) 
        {
            _source = source;
            _target = target;
        }
    }

   public class SpecialProperty
   {
      public String ControlType { get; set; }
      public String Name { get; set; }
      public String Value { get; set; }        

      public SpecialProperty(String controlType, String name, String value)
      {
         ControlType = controlType;
         Name = name;
         Value = value;
      }
   }

   /// <summary>
   /// A default Source, made by the parameterless struct constructor, has all three strings null.
   /// </summary>
   public struct Source
   {
       private string _name;

       public string Name
       {
           get { return _name; }           
       }

       private string _conditionLHS;

       public string ConditionLHS
       {
           get { return _conditionLHS; }          
       }

       private string _conditionRHS;

       public string ConditionRHS
       {
           get { return _conditionRHS; }          
       }

       public Source(string name, string lhs, string rhs)
       {
           _name = name;
           _conditionLHS = lhs;
           _conditionRHS = rhs;
       }
   }

   public struct Target
   {
       private string _name;

       public string Name
       {
           get { return _name; }
           set { _name = value; }
       }

       private string _effect;

       public string Effect
       {
           get { return _effect; }
           set { _effect = value; }
       }

       public Target(string name, string effect)
       {
           _name = name;
           _effect = effect;
       }
   }
}
