/*
 * Base for readers that yield a configuration tree through Read as a flat sequence of scope and
 * property items, with null marking the end; disposing the reader disposes the given stream.
 */
using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
	public abstract class ConfigImporter
	{
		public Stream Stream { get; }

		internal ConfigImporter(Stream inStream)
		{
			Stream = inStream;
		}

		~ConfigImporter()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stream.Dispose();
			}
		}

		internal abstract ImportItem Read();
	}
}
