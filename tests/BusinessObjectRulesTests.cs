using ElneRel.SmartDispo.BusinessObjects;
using Xunit;

namespace SmartDispo.Tests
{
    public class BusinessObjectRulesTests
    {
        [Fact]
        public void CoordinateParsesTypedText()
        {
            var c = new Coordinate(0, 0);
            c.DisplayCoord = "48,137; 11,575";
            Assert.Equal(48.137, c.Y, 6);
            Assert.Equal(11.575, c.X, 6);
        }
    }
}
