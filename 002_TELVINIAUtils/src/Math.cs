namespace TELVINIA.Utils {
	#region Using Directives
	using System;
	using System.Security.Cryptography;
	#endregion Using Directives


	public static class Math {

		/// <summary>
		/// Method to convert values of 250.1499..99 or 250.1500..99 (2 digits round) to 250.15
		/// </summary>
		/// <param name="number"></param>
		/// <param name="roundType"></param>
		/// <param name="intervals">
		/// List of intervals "from,to,digits;from,to,digits;..." where "from" may be "min" and "to" may be "max".
		/// The first interval that holds the number is used.
		/// Negative digits: number of places after the comma (-2 => 23.545555555 becomes 23.55).
		/// Positive digits: power of ten to round to (3 => 23545 becomes 24000 or 23000).
		/// -99 means 8 places after the comma.
		/// 
		/// RoundEx(23.545555555, RoundType.Mathematical, "min,max,-2")
		/// RoundEx(566, RoundType.Mathematical, "min,565,2;566,max,1")
		/// </param>
		/// <returns></returns>
		public static decimal RoundEx(decimal number, RoundType roundType, string intervals) {
			// If no interval holds the number, reading past the end of the list makes a parse
			// fail, and the catch below reports it with the inputs.
			try {
				decimal from, to;
				int dig, a;
				int idx = 0;
				string str;
				while(true) {
					// Получение диапазона округления
					str = round_getItem(intervals, ref idx).ToLowerInvariant();
					// "min" and "max" take the number itself, so that side of the range test
					// always passes.
					if(str.Equals("min"))
						from = number;
					else
						from = decimal.Parse(str);
					str = round_getItem(intervals,  ref idx).ToLowerInvariant();
					if(str.Equals("max"))
						to = number;
					else
						to = decimal.Parse(str);
					// Получение числа знаков округления
					dig = int.Parse(round_getItem(intervals,  ref idx));
					// Проверка принадлежности к диапазону округления
					if(number >= from && number <= to) break;
				}	
				// Scale so the rounding position becomes the units digit: with -2, 23.545555555
				// becomes 2354.5555555; with 1, 566 becomes 56.6.
				decimal n = number;
				if(dig == -99)
					dig = -8;
				for(a = 1; a <= System.Math.Abs(dig); a++) {					
					if(dig < 0) n *= 10;
					else n /= 10;
				}
				switch(roundType) {
					case RoundType.HalfOrder:
						if(n >= 0) {
							// Rounds to the nearest half. A fraction of 0.75 and up goes to the
							// next integer, below 0.25 goes down, anything else becomes .5, so
							// 12.3 becomes 12.5.
							if(n - System.Math.Truncate(n) >= (decimal)0.75)
								n = System.Math.Truncate(n + (decimal)0.60);
							else if(n - System.Math.Truncate(n) < (decimal)0.25)
								n = System.Math.Truncate(n);
							else {
								n = System.Math.Truncate(n);
								n += (decimal)0.50;
							}
						} else {
							if(n - System.Math.Truncate(n) < (decimal)(-0.75))
								n = System.Math.Truncate(n - (decimal)0.60);
							else if(n - System.Math.Truncate(n) >= (decimal)(-0.25))
								n = System.Math.Truncate(n);
							else {
								n = System.Math.Truncate(n);
								n -= (decimal)0.50;
							}
						}
						break;
					case RoundType.Mathematical:
						if(n >= 0) {
							// Fractions from 0.499999 up round away from zero, so 2.4999995
							// becomes 3. Adding 0.6 and truncating reaches the next integer.
							if(n - System.Math.Truncate(n) < (decimal)0.499999)
								n = System.Math.Truncate(n);
							else
								n = System.Math.Truncate(n + (decimal)0.6);
						} else {
							if(System.Math.Truncate(n)-n < (decimal)0.499999)
								n = System.Math.Truncate(n);
							else
								n = System.Math.Truncate(n - (decimal)0.6);
						}
						break;
					case RoundType.Up:
						// Fractions of 0.000001 or less are dropped. Negatives are only truncated,
						// which moves them toward zero, that is, up.
						if(n >= 0 && n - System.Math.Truncate(n) > (decimal)0.000001)
							n = System.Math.Truncate(n + (decimal)1);
						else
							n = System.Math.Truncate(n);
						break;
					case RoundType.Down:
						// Mirror of Up: only negatives with a fraction above 0.000001 move away
						// from zero.
						if(n < 0 && System.Math.Truncate(n) - n > (decimal)0.000001)
							n = System.Math.Truncate(n - (decimal)1);
						else
							n = System.Math.Truncate(n);
						break;
					case RoundType.Truncate:
						n = System.Math.Truncate(n);
						break;
					case RoundType.BankersRound:
						n = System.Math.Round(n, MidpointRounding.ToEven);
						break;
				}
				// Undo the scaling: 2355 becomes 23.55, and 57 becomes 570.
				for(a = 1; a <= System.Math.Abs(dig); a++) {					
					if(dig > 0) n *= 10;
					else n /= 10;
				}
				return n;
			} catch(Exception ex) {
				throw new Exception(string.Format("Error ({0}) in RoundEx function.\nnumber: {1}; intervals: {2}", ex.Message, number, intervals));
			}
		}
		public enum RoundType {
			Mathematical,
			Up,
			Down,
			HalfOrder,
			Truncate,
			// Banker's rounding: a fraction of exactly one half goes to the even neighbour (2.5 -> 2, 3.5 -> 4).
			BankersRound,
			// Names the shop uses for the same kinds of rounding (QIRoundingMethods, prices, VAT).
			Math = Mathematical,
			Round = Mathematical,
			Hi = Up,
			Lo = Down,
			MathQuarterly = HalfOrder,
			RoundUp = Up,
			RoundDown = Down,
			// Rounding to fifty hundredths (haléř, groš) is rounding to the nearest half.
			FiftyGrRound = HalfOrder
		}

		/// <summary>
		/// Commas and semicolons are interchangeable, so each interval must hold exactly three
		/// items in order. Past the end it returns an empty item.
		/// </summary>
		private static string round_getItem(string intervals, ref int idx) {
			string s = "";
			while(idx < intervals.Length && intervals[idx] != ',' && intervals[idx] != ';') {
				s += intervals[idx];
				idx++;
			}
			idx++;
			return s.Trim();
		}

		#region Min, Max
		/// <summary>
		/// Возвращает наибольшее число из массива чисел
		/// </summary>
		/// <param name="values">Массив чисел</param>
		/// <returns>Наибольшее число</returns>
		public static int Max(params int[] values) {
			// An empty array throws IndexOutOfRangeException on values[0].
			if(values.Length == 1) return values[0];
			int result = values[0];
			for(int i = 1; i < values.Length; i++) {
				int value = values[i];
				if(value > result) result = value;
			}
			return result;
		}
		/// <summary>
		/// Возвращает наибольшее число из массива чисел
		/// </summary>
		/// <param name="values">Массив чисел</param>
		/// <returns>Наибольшее число</returns>
		public static decimal Max(params decimal[] values) {
			if(values.Length == 1) return values[0];
			decimal result = values[0];
			for(int i = 1; i < values.Length; i++) {
				decimal value = values[i];
				if(value > result) result = value;
			}
			return result;
		}
		#endregion
	}
}
