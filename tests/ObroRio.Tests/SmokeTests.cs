using Xunit;

namespace ObroRio.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal("<true />", ObroRio.ExternalInterfaceSerializer.EncodeResult(true));
        }
    }
}
