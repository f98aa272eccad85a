using System;

namespace Utility.DataSystem.Attributes
{
   /// <summary>
   /// Describes one field (an enum member of a [FieldEnum] enum): display name, parameter count,
   /// value type and the value it has when nothing answers.
   /// </summary>
   [AttributeUsage(AttributeTargets.Field)]
   public abstract class FieldAttribute : Attribute
   {
      protected FieldAttribute() { }
      protected FieldAttribute(string showName, int paramCount)
      {
         ShowName = showName;
         ParamCount = paramCount;
      }

      public string ShowName { get; }
      public int ParamCount { get; }
      public abstract Type Type { get; }
      public virtual object InitValue { get; set; }

      protected static void AssertIsNullOrType(object value, Type type)
      {
         if (value != null && !type.IsInstanceOfType(value))
         {
            throw new ArgumentException($"InitValue {value} is not a {type.Name}");
         }
      }
   }

   /// <summary>A number field. Min and Max clamp the value; NaN (the default) means no bound.</summary>
   public class NumberAttribute : FieldAttribute
   {
      public NumberAttribute(string showName, int paramCount = 0) : base(showName, paramCount) { }
      public override Type Type => typeof(decimal);
      /// <summary>0 unless set; an int given here is read as a decimal, null stays null.</summary>
      object _initValue = 0m; public override object InitValue { get => _initValue; set => _initValue = value == null ? null : (object)Convert.ToDecimal(value); }
      public double Min { get; set; } = double.NaN;
      public double Max { get; set; } = double.NaN;
   }

   public class BoolAttribute : FieldAttribute
   {
      public BoolAttribute(string showName, int paramCount = 0) : base(showName, paramCount) { InitValue = false; }
      public override Type Type => typeof(bool);
   }

   public class StringAttribute : FieldAttribute
   {
      public StringAttribute(string showName, int paramCount = 0) : base(showName, paramCount) { }
      public override Type Type => typeof(string);
   }
}
