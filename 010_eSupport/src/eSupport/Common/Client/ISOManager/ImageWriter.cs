using System;
using System.Collections.Generic;
using System.IO;
using DiscUtils.Iso9660;
using DiscUtils.Streams;

namespace eSupport.Common.Client.ISOManager.ISO9660
{
    /// <summary>
    /// The ISO 9660 image writer of the ISO generator, over the DiscUtils builder (Joliet names,
    /// El Torito boot image, isolinux boot table).
    /// </summary>
    public class ImageWriter : StreamBuilder
    {
        private readonly CDBuilder _builder = new CDBuilder();

        public bool UseJoliet
        {
            get { return _builder.UseJoliet; }
            set { _builder.UseJoliet = value; }
        }

        public string VolumeIdentifier
        {
            get { return _builder.VolumeIdentifier; }
            set { _builder.VolumeIdentifier = value; }
        }

        public bool UpdateIsolinuxBootTable
        {
            get { return _builder.UpdateIsolinuxBootTable; }
            set { _builder.UpdateIsolinuxBootTable = value; }
        }

        public void AddFile(string name, string sourcePath)
        {
            _builder.AddFile(name, sourcePath);
        }

        public void SetBootImage(Stream image, BootDeviceEmulation emulation, int loadSegment)
        {
            _builder.SetBootImage(image, emulation, loadSegment);
        }

        public override SparseStream Build()
        {
            return _builder.Build();
        }

        /// <summary>Not reached: Build hands the whole image over to the DiscUtils builder.</summary>
        protected override List<BuilderExtent> FixExtents(out long totalLength)
        {
            throw new NotSupportedException();
        }
    }
}
