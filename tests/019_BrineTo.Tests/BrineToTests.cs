using System;
using System.IO;
using Xunit;

public class BrineToTests
{
    [Fact]
    public void Init_FindsTheLibraryAndTuningBinUnderTheWorkingPath()
    {
        string dir = Path.Combine(Path.GetTempPath(), "brineto-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "tuning.dll"), "");
        File.WriteAllText(Path.Combine(dir, "tuning.bin"), "");
        try
        {
            using (var lib = new BrineTo.BrineTo())
            {
                // The path's length is passed along with the path. Init then looks for both files
                // under it.
                lib.SetWorkingPath(dir, dir.Length);
                // Init returns 0 when both files are found and nonzero when one is missing.
                Assert.Equal(0, lib.Init("tuning.dll", "tuning.bin"));
                Assert.NotEqual(0, lib.Init("tuning.dll", "missing.bin"));
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Dispose_DestroysTheNativeObject()
    {
        int before = Module1.LiveObjects;
        var lib = new BrineTo.BrineTo();
        Assert.Equal(before + 1, Module1.LiveObjects);

        lib.Dispose();

        Assert.Equal(before, Module1.LiveObjects);
    }

    [Fact]
    public void Dispose_TwiceDestroysTheNativeObjectOnce()
    {
        var lib = new BrineTo.BrineTo();
        // The count is read after construction so other live objects don't affect the result.
        int alive = Module1.LiveObjects;

        // The second Dispose must not destroy the object again.
        lib.Dispose();
        lib.Dispose();

        Assert.Equal(alive - 1, Module1.LiveObjects);
    }
}
