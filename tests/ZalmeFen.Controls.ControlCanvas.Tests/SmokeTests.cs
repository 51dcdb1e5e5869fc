/*
 * Checks only that the framework's latest version value is positive.
 */
using Xunit;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FrameworkVersionIsSet()
        {
            Assert.True(Gsi.Framework.GsiVersion.LatestVersion > 0);
        }
    }
}
