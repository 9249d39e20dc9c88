/*
 * Holds one split point of a numeric filter parameter: a display text, an upper limit and the
 * integer that identifies its band. FilterGoodsParam sorts these by limit and treats each band as
 * running from the previous limit, exclusive, to this one, inclusive.
 */
namespace FENDANIA.Shop {
	/// <summary>
	/// Rozdělení parametru filtrování zboží
	/// </summary>
	public class FilterGoodsParamRedefinition {
		#region Members

		string _text;
		decimal _limitValue;
		int _redefinitionValue;

		#endregion Members

		#region Constructors

		public FilterGoodsParamRedefinition(string text, decimal limitValue, int redefinitionValue) {
			_text = text;
			_limitValue = limitValue;
			_redefinitionValue = redefinitionValue;
		}

		#endregion Constructors

		#region Properties

		public string Text { get { return _text; } }

		public decimal LimitValue { get { return _limitValue; } }

		public int RedefinitionValue { get { return _redefinitionValue; } }

		#endregion Properties
	}
}
