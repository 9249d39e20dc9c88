using System.Web.UI.WebControls;
using TELVINIA.Web.Controls;
using Xunit;

namespace QIPortal.Tests.Telvinia
{
	public class CompositeValidatorTests
	{
		class FixedValidator : BaseValidator
		{
			public bool Result;
			public int Evaluated;

			protected override bool ControlPropertiesValid()
			{
				return true;
			}

			protected override bool EvaluateIsValid()
			{
				Evaluated++;
				return Result;
			}
		}

		[Fact]
		public void ValidateStopsAtFirstInvalidOnlyWhenAsked()
		{
			FixedValidator first = new FixedValidator { Result = false, ErrorMessage = "A" };
			FixedValidator second = new FixedValidator { Result = false, ErrorMessage = "B" };
			CompositeValidator composite = new CompositeValidator();
			composite.AddValidator(first);
			composite.AddValidator(second);

			composite.Validate();
			Assert.Equal(0, second.Evaluated);
			Assert.False(composite.IsValid);
			Assert.Equal("A", composite.ErrorMessage);

			composite.BreakOnFirstInvalid = false;
			composite.Validate();
			Assert.Equal(1, second.Evaluated);
			Assert.Equal("A||B", composite.ErrorMessage);
		}
	}
}
