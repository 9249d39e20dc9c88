using System;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Hodnota rozlišovacího atributu vybraná u zboží (varianty): identifikace hodnoty a atributu,
    /// hodnota a její zobrazovaný text.
    /// </summary>
    public class QIGoodsDistingAttrValue : IQIGoodsDistingAttrValue
    {
        private readonly long _ic;
        private readonly int _u;
        private readonly long _attributeIC;
        private readonly int _attributeU;
        private readonly string _value;
        private readonly string _displayValue;

        public QIGoodsDistingAttrValue(long ic, int u, long attributeIC, int attributeU, string value)
            : this(ic, u, attributeIC, attributeU, value, null)
        {
        }

        public QIGoodsDistingAttrValue(long ic, int u, long attributeIC, int attributeU, string value, string displayValue)
        {
            _ic = ic;
            _u = u;
            _attributeIC = attributeIC;
            _attributeU = attributeU;
            _value = value;
            _displayValue = displayValue;
        }

        public long IC { get { return _ic; } }
        public int U { get { return _u; } }
        public long AttributeIC { get { return _attributeIC; } }
        public int AttributeU { get { return _attributeU; } }
        public string Value { get { return _value; } }

        /// <summary>
        /// Zobrazovaný text; bez něj hodnota.
        /// </summary>
        public string DisplayValue { get { return string.IsNullOrEmpty(_displayValue) ? _value : _displayValue; } }

        /// <summary>
        /// Hodnota není vybrána (bez identifikace i bez textu).
        /// </summary>
        public bool IsEmpty()
        {
            return _ic == 0 && _u == 0 && string.IsNullOrEmpty(_value);
        }

        public bool Equals(long ic, int u)
        {
            return _ic == ic && _u == u;
        }

        /// <summary>
        /// Shodná hodnota téhož atributu.
        /// </summary>
        public bool Equals(IQIGoodsDistingAttrValue value)
        {
            return value != null && Equals(value.IC, value.U) && _attributeIC == value.AttributeIC && _attributeU == value.AttributeU;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IQIGoodsDistingAttrValue);
        }

        public override int GetHashCode()
        {
            return _ic.GetHashCode() ^ _u ^ _attributeIC.GetHashCode() ^ (_attributeU << 16);
        }

        public IQIGoodsDistingAttrValue Clone()
        {
            return new QIGoodsDistingAttrValue(_ic, _u, _attributeIC, _attributeU, _value, _displayValue);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
