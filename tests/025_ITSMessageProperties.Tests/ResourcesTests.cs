/*
 * Checks that all 62 public static string properties of Resources load without null, then fetches
 * one entry by a base name plus a language suffix.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using ITSMessage.Properties;
using Xunit;

public class ResourcesTests
{
    [Fact]
    public void EveryStringResolves_AndTheLanguageComesFromTheKeySuffix()
    {
        var values = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string))
            .Select(p => (string)p.GetValue(null)).ToList();
        Assert.Equal(62, values.Count);
        Assert.DoesNotContain(null, values);

        Resources.Culture = new CultureInfo("de-DE");
        // The expected text names zh-TW while Culture is de-DE, so the language of the result
        // follows the key suffix, not the culture passed in.
        Assert.Equal("F8 description for Windows 11 (zh-TW)", Resources.ResourceManager.GetString("DescriptionF8ForWin11" + "ZHTW", Resources.Culture));
    }
}
