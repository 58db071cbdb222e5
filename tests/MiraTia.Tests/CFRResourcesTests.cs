/*
 * Checks that the strings and the icon resolve from the shipped resources: exact texts, the about
 * text formatted with a version, an empty product link and a 32-pixel-wide icon.
 */
using MiraTia;
using Xunit;

namespace MiraTia.Tests
{
    public class CFRResourcesTests
    {
        [Fact]
        public void EveryStringAndTheIconResolveFromTheShippedResources()
        {
            Assert.Equal("More Info", CFRResources.AboutDialogMoreInfo);
            Assert.Equal("QuavoTor Courier", CFRResources.APP_TITLE);
            Assert.Equal("941", CFRResources.HELP_ABOUT_PARAM);
            Assert.StartsWith("Version: 5.1\r\n\r\nProvides", string.Format(CFRResources.AboutDialogText, "5.1"));
            Assert.Equal("", CFRResources.SentMailProductLink);
            Assert.Equal(32, CFRResources.ProductIcon.Width);
        }
    }
}
