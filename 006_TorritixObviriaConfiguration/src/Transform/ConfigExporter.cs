/*
 * Base for writers that receive a configuration tree as Start, then nested EnterScope, Add and
 * ExitScope calls, then Finish, which is the order ConfigHandler.Export follows. The exporter owns
 * the given stream and disposes it in Dispose; the finalizer path disposes nothing.
 */
using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
	public abstract class ConfigExporter : IDisposable
	{
		public Stream Stream { get; }

		internal ConfigExporter(Stream outStream)
		{
			Stream = outStream;
		}

		~ConfigExporter()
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

		internal abstract void Start();
		internal abstract void EnterScope(string scopeName);
		internal abstract void Add(string propertyName, Type propertyType, object propertyValue);
		internal abstract void ExitScope(string scopeName);
		internal abstract void Finish();
	}
}
