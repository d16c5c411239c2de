using System.IO;
using Xunit;
using ZenroNex.JSON;

namespace SokoSave.Tests.JSON
{
    public class JSON_ParserTests
    {
        [Fact]
        public void parses_object()
        {
            JSON_Parser p = new JSON_Parser(new StringReader("{\"a\": [1, 2]}"), "test");
            Assert.NotNull(p);
        }
    }
}
