/*
 * Reads the application assembly's embedded g.resources table into a map from entry name to bytes,
 * then searches it. One test checks that the main window's compiled BAML contains the expected
 * title text as UTF-8 bytes. The other checks that two images are shipped, each starting with the
 * PNG signature.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

// WPF does not run under Mono: these read the popup's compiled resources (the pack://application: parts),
// which need no window.
public class PopupResourcesTests
{
    /// <summary>
    /// Loads the assembly by name and copies every entry of its g.resources stream into memory,
    /// keyed by the entry name as stored (the tests look names up in lower case); each call rereads
    /// the whole table.
    /// </summary>
    private static Dictionary<string, byte[]> PackParts()
    {
        Assembly app = Assembly.Load("026_LGPlatformManagerWPF");
        var parts = new Dictionary<string, byte[]>();
        using (var reader = new ResourceReader(app.GetManifestResourceStream("026_LGPlatformManagerWPF.g.resources")))
        {
            foreach (DictionaryEntry entry in reader)
            {
                var bytes = new MemoryStream();
                ((Stream)entry.Value).CopyTo(bytes);
                parts[(string)entry.Key] = bytes.ToArray();
            }
        }
        return parts;
    }

    /// <summary>
    /// Tries every start offset from 0 to data.Length - part.Length; when part is longer than data
    /// by two or more bytes the count goes negative and Enumerable.Range throws instead of
    /// returning false.
    /// </summary>
    private static bool Contains(byte[] data, byte[] part)
    {
        return Enumerable.Range(0, data.Length - part.Length + 1).Any(i => data.Skip(i).Take(part.Length).SequenceEqual(part));
    }

    [Fact]
    public void StartupWindow_IsCompiledWhereStartupUriPoints_WithTheTitleTheSecondInstanceLooksFor()
    {
        // App.StartupUri = "MainWindow.xaml"; App.OnStartup's FindWindow looks for this title.
        byte[] baml = PackParts()["mainwindow.baml"];
        // The title is matched anywhere in the raw BAML bytes, so this does not check which
        // element or property holds it.
        Assert.True(Contains(baml, Encoding.UTF8.GetBytes("SELSALIO PlatformManagerWPF")));
    }

    [Fact]
    public void ThePicturesTheArgumentPicks_AreShipped()
    {
        var parts = PackParts();
        // 0x89 followed by the letters P, N, G is the start of the PNG file signature; only these
        // four bytes are compared, not the whole image.
        byte[] signature = { 0x89, (byte)'P', (byte)'N', (byte)'G' };
        // pack://application:,,,/Resources/24V50N_B.PNG (argument 1) and /Resources/27V70N_B.PNG (argument 2)
        Assert.Equal(signature, parts["resources/24v50n_b.png"].Take(4));
        Assert.Equal(signature, parts["resources/27v70n_b.png"].Take(4));
    }
}
