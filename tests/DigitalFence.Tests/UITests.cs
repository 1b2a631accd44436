using Intel.DigitalFenceUI;
using Xunit;

namespace DigitalFence.Tests
{
    public class UITests
    {
        [Fact]
        public void Proxy_ReportsAChannelThatCannotBeOpened()
        {
            // No service answers on the UI pipe here (and Mono has no duplex named-pipe client).
            Assert.Throws<UIChannelException>(() => new UICommunicationProxy());
        }
    }
}
