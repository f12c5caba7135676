/*
 * Checks the expression Parser's operator precedence and grouping, its variables, functions and
 * sample channels, and its parse error.
 */
using System;
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests
{
	public class ParserTests
	{
		static double Calculate(string expression)
		{
			return new Parser(expression).Calculate();
		}

		[Theory]
		[InlineData("1+2*3", 7)]
		[InlineData("(1+2)*3", 9)]
		[InlineData("8/2*2", 8)]
		[InlineData("8/2/2", 2)]
		[InlineData("7%4*2", 6)]
		[InlineData("8-2-2", 4)]
		[InlineData("-2*3", -6)]
		public void OperatorsFollowPrecedenceAndGroupFromTheLeft(string expression, double value)
		{
			// Equal operators group from the left: 8/2*2 is (8/2)*2 = 8, not 8/(2*2) = 2.
			Assert.Equal(value, Calculate(expression), 9);
		}

		[Fact]
		public void VariablesFunctionsAndSamplesAreRead()
		{
			Parser parser = new Parser("t+x*10+y*100+z*1000+s(0)+c(0)+i(7)");
			for (int i = 0; i < 4; i++)
				parser.SetVar(i, i + 1);
			Parser.EventChannels[7] = 0.5;
			parser.SetSample(Parser.EventChannels);
			// SetVar 0 to 3 give t, x, y and z the values 1 to 4, so 1+20+300+4000 = 4321;
			// s(0)+c(0) add 1 and i(7) adds 0.5.
			Assert.Equal(4321 + 1 + 0.5, parser.Calculate(), 9);
			Assert.Equal(1, Calculate("s(1.5707963267948966)"), 9);
		}

		[Fact]
		public void AnUnclosedParenthesisIsAParseError()
		{
			Assert.Contains("parse error : ) expected", Assert.Throws<Talnetec.Exception>(() => new Parser("(1+2")).Message);
		}
	}
}
