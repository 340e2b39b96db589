using eSupport.Common.Client.Localization;
using Xunit;

public class LocalizationHelperTests
{
    [Fact]
    public void GetResourceString_ReadsTheScreenStringFromTheResourceAssembly()
    {
        // A known key yields its text, and an unknown key yields null instead of throwing.
        var helper = LocalizationHelper.Instance;
        Assert.Equal("Drivers", helper.GetResourceString(helper.IsoCreatedControlResourceManager, "IsoDiskName"));
        Assert.Null(helper.GetResourceString(helper.IsoCreatedControlResourceManager, "NoSuchKey"));
    }
}
