using System;
using Xunit;
using ZenvoLia;

namespace ZenvoLia.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void Expressions()
        {
            Assert.Equal(18, ScriptEvaluator.EvaluateNow("2 * ( 7 + 2 ); ").ToPrimitiveDouble());
        }
    }
}
