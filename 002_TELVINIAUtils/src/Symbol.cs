/*
 * A Symbol holds a name, a value, a tag for the value's kind, a symbol-type tag and start and end
 * positions in an expression. SetValue stores an object and sorts it into Number, DateTime,
 * String, Boolean or Undefined, and can turn numeric strings into decimals. One shared Empty
 * instance is built by the static constructor.
 */
using System;
using System.Globalization;

namespace TELVINIA.Utils
{
    public class Symbol
    {
        static Symbol()
        {
            _emptySymbol = new Symbol();
            _emptySymbol._symbolType = SymbolTypes.Empty;
            _emptySymbol._valueType = SymbolValueTypes.Undefined;
            _emptySymbol._value = null;
        }

        /// <summary>
        /// Every call returns the same instance, and its public setters change it for all callers.
        /// </summary>
        public static Symbol Empty { get { return _emptySymbol; } }

        public string Name { get { return _name; } set { _name = value; } }
        public object Value { get { return _value; } set { _value = value; } }
        public SymbolValueTypes ValueType { get { return _valueType; } set { _valueType = value; } }
        public SymbolTypes SymbolType { get { return _symbolType; } set { _symbolType = value; } }

        int _exprStartingPos = 0;

        public int ExprStartingPos
        {
            get { return _exprStartingPos; }
            set { _exprStartingPos = value; }
        }
        


        int _exprEndingPos = 0;

        public int ExprEndingPos
        {
            get { return _exprEndingPos; }
            set { _exprEndingPos = value; }
        }
        


        public override string ToString()
        {
            // Returns null while no name is set.
            return _name;
        }

        public void SetValue(object value)
        {
            // With this overload a string is never parsed, so "12" stays a String.
            SetValue(value, false);
        }
        public void SetValue(object value, bool tryStringAsNumber)
        {
            // Numeric strings are parsed with the current culture's number format.
            SetValue(value, tryStringAsNumber, NumberFormatInfo.CurrentInfo);
        }

        public void SetValue(object value, bool tryStringAsNumber, IFormatProvider formatProvider)
        {
            _value = value;
            if (value == null)
            {
                _valueType = SymbolValueTypes.Undefined;
            }
            else
            {
                var t = value.GetType();
                // bool is a primitive, so it is excluded here to reach the Boolean branch. char is
                // a primitive too and becomes Number.
                if (t.IsValueType && t.IsPrimitive && !t.IsEnum && !(value is bool))
                    _valueType = SymbolValueTypes.Number;
                else if (value is DateTime)
                {
                    _valueType = SymbolValueTypes.DateTime;
                } else if (value is string)
                {
                    decimal ret;
                    // With invariant formatting, "1,234.5" parses to 1234.5m and replaces the
                    // stored string. Text that does not parse stays a String.
                    if (tryStringAsNumber && decimal.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out ret))
                    {
                        _valueType = SymbolValueTypes.Number;
                        _value = ret;
                    }
                    else
                        _valueType = SymbolValueTypes.String;
                } else if (value is bool)
                    _valueType = SymbolValueTypes.Boolean;
                else
                    _valueType = SymbolValueTypes.Undefined;
            }
        }

        private string _name;
        private object _value;
        private SymbolValueTypes _valueType;
        private SymbolTypes _symbolType;
        /// <summary>
        /// Field initializers run before the static constructor, so this null is replaced there.
        /// </summary>
        private static Symbol _emptySymbol = null;
    }
}
