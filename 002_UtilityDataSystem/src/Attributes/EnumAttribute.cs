/*
 * Describes a field whose Type is the one given to a constructor, and hands each new InitValue
 * with that type to AssertIsNullOrType before storing it.
 */
using System;

namespace Utility.DataSystem.Attributes {
    public class EnumAttribute : FieldAttribute {
        Type type; public override Type Type => type;
        /// <summary>
        /// This check relies on type, which both constructors set.
        /// </summary>
        object _initValue; public override object InitValue { get => _initValue; set { AssertIsNullOrType(value, type); _initValue = value; } }

        public EnumAttribute(Type type) { this.type = type; }
        public EnumAttribute(string showName, Type type, int paramCount = 0) : base(showName, paramCount) { this.type = type; }
    }
}
