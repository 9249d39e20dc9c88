using System.Collections.Generic;
using TELVINIA.Utils;
using Xunit;

namespace QIPortal.Tests.Utils
{
	public class ExpressionEvaluatorTests
	{
		private static object evaluate(string formula, params object[] namesAndValues)
		{
			ExpressionEvaluator ev = new ExpressionEvaluator(formula);
			List<Symbol> vars = ev.Variables;
			foreach (Symbol v in vars)
				for (int i = 0; i < namesAndValues.Length; i += 2)
					if (v.Name == (string)namesAndValues[i]) v.SetValue(namesAndValues[i + 1]);
			ev.Variables = vars;
			ev.EvaluatePostfix();
			Assert.False(ev.Error, ev.ErrorDescription);
			return ev.Result;
		}

		[Fact]
		public void EvaluatesFormulaWithVariablesFunctionsAndLogic()
		{
			Assert.Equal(10.5m, System.Convert.ToDecimal(evaluate("[qty] * 2.5 + len('abc')", "qty", 3m)));
			Assert.Equal(true, evaluate("(@qty > 2) and (toupper('a') == 'A')", "qty", 3m));
			Assert.Equal(8.0, System.Convert.ToDouble(evaluate("2 * (3 + 1)")));
			Assert.Equal(1.0, System.Convert.ToDouble(evaluate("cos(0)")), 6);
		}

		[Fact]
		public void UserFunctionGoesThroughTheDelegate()
		{
			ExpressionEvaluator ev = new ExpressionEvaluator("twice(21)");
			ev.DefaultFunctionEvaluation = (name, args) =>
			{
				Symbol s = new Symbol();
				s.SymbolType = SymbolTypes.Value;
				s.SetValue(System.Convert.ToDecimal(((Symbol)args[0]).Value) * 2);
				return s;
			};
			ev.EvaluatePostfix();
			Assert.Equal(42m, System.Convert.ToDecimal(ev.Result));
		}

		[Fact]
		public void InvalidExpressionAndUnknownFunctionAreErrors()
		{
			Assert.Throws<ExpressionException>(() => new ExpressionEvaluator("(1 + 2))"));

			ExpressionEvaluator ev = new ExpressionEvaluator("nosuchfunction(1)");
			ev.EvaluatePostfix();
			Assert.True(ev.Error);
			Assert.Contains("nosuchfunction", ev.ErrorDescription);
		}
	}
}
