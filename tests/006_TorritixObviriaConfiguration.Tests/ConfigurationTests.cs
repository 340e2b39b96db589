/*
 * Drives the configuration library through static container classes. Each exposes ConfigValue<T>
 * properties whose getters hand a default to their ConfigHandler and whose setters store the
 * value. A test first binds a root container to a FirstReadLastWriteSelector over one or more
 * stores, in memory, XML file or registry, then sets and reads properties. Some tests read through
 * a second root bound to the same store or file. Nested static classes use their root's store, so
 * one Configure covers a whole tree, and Export, Import and ResetAll also act on whole trees.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Xunit;

namespace Torritix.Obviria.Configuration.Tests
{
	static class Writer1
	{
		/// <summary>
		/// The handler is made by the type initializer on first use of the class. typeof(Writer1)
		/// in Configure doesn't trigger that, so Configure runs before this handler exists.
		/// </summary>
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Writer1));
		/// <summary>
		/// Get(80) returns the stored value, or 80 when no store holds one; Set stores the assigned
		/// value.
		/// </summary>
		public static ConfigValue<int> Port { get => Handler.Get(80); set => Handler.Set(value); }
		/// <summary>
		/// Has no settings; it exists only so Configure can be shown refusing a nested class.
		/// </summary>
		public static class Nested { }
	}
	static class Reader1
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Reader1));
		public static ConfigValue<int> Port { get => Handler.Get(80); set => Handler.Set(value); }
	}
	/// <summary>
	/// Not static, so Configure refuses it.
	/// </summary>
	class NotStatic { }
	static class Writer2
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Writer2));
		public static class Ui
		{
			/// <summary>
			/// Ui has a handler of its own, yet as a nested class it uses Writer2's store once
			/// Writer2 is configured.
			/// </summary>
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Ui));
			public static ConfigValue<string> Title { get => Handler.Get("main"); set => Handler.Set(value); }
		}
	}
	/// <summary>
	/// Mirrors Writer2 so that a second root bound to the same store can read what Writer2.Ui
	/// wrote.
	/// </summary>
	static class Reader2
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Reader2));
		public static class Ui
		{
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Ui));
			public static ConfigValue<string> Title { get => Handler.Get("main"); set => Handler.Set(value); }
		}
	}
	/// <summary>
	/// Loose1 and Loose2 are never passed to Configure, so each handler keeps a store of its own.
	/// </summary>
	static class Loose1
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Loose1));
		public static ConfigValue<int> Port { get => Handler.Get(80); set => Handler.Set(value); }
	}
	static class Loose2
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Loose2));
		public static ConfigValue<int> Port { get => Handler.Get(80); set => Handler.Set(value); }
	}
	static class Values
	{
		/// <summary>
		/// Counts how often the Name default factory runs.
		/// </summary>
		public static int Calls;
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Values));
		public static ConfigValue<int> Count { get => Handler.Get(7); set => Handler.Set(value); }
		/// <summary>
		/// This Get overload takes a factory that makes the default when needed, instead of a ready
		/// value.
		/// </summary>
		public static ConfigValue<string> Name { get => Handler.Get(() => { Calls++; return "made"; }); set => Handler.Set(value); }
	}
	static class First4
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(First4));
		public static ConfigValue<int> Port { get => Handler.Get(0); set => Handler.Set(value); }
	}
	static class Both4
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Both4));
		public static ConfigValue<int> Port { get => Handler.Get(0); set => Handler.Set(value); }
	}
	static class Memory
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Memory));
		public static ConfigValue<Version> Version { get => Handler.Get(new Version(0, 0)); set => Handler.Set(value); }
		public static ConfigValue<string> Text { get => Handler.Get("default"); set => Handler.Set(value); }
	}
	static class XmlWriter6
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(XmlWriter6));
		public static ConfigValue<double> Ratio { get => Handler.Get(0.0); set => Handler.Set(value); }
		public static ConfigValue<string> Name { get => Handler.Get("x"); set => Handler.Set(value); }
		/// <summary>
		/// The cast gives null a type, so Get can infer T as int[]; an untyped null leaves T with
		/// nothing to infer from.
		/// </summary>
		public static ConfigValue<int[]> Sizes { get => Handler.Get((int[])null); set => Handler.Set(value); }
		public static class Inner
		{
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Inner));
			public static ConfigValue<DayOfWeek?> Day { get => Handler.Get((DayOfWeek?)null); set => Handler.Set(value); }
			public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
		}
	}
	/// <summary>
	/// Mirrors XmlWriter6 member for member, so a second root reading the same file finds the keys
	/// the writer saved.
	/// </summary>
	static class XmlReader6
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(XmlReader6));
		public static ConfigValue<double> Ratio { get => Handler.Get(0.0); set => Handler.Set(value); }
		public static ConfigValue<string> Name { get => Handler.Get("x"); set => Handler.Set(value); }
		public static ConfigValue<int[]> Sizes { get => Handler.Get((int[])null); set => Handler.Set(value); }
		public static class Inner
		{
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Inner));
			public static ConfigValue<DayOfWeek?> Day { get => Handler.Get((DayOfWeek?)null); set => Handler.Set(value); }
			public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
		}
	}
	static class Failing
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Failing));
		public static ConfigValue<int> Count { get => Handler.Get(0); set => Handler.Set(value); }
	}
	enum Color { Red, Green, Blue }
	static class Registry7
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Registry7));
		public static ConfigValue<uint> Big { get => Handler.Get(0u); set => Handler.Set(value); }
		public static ConfigValue<double> Ratio { get => Handler.Get(0.0); set => Handler.Set(value); }
		public static ConfigValue<string> Name { get => Handler.Get("x"); set => Handler.Set(value); }
		/// <summary>
		/// The enum needs its full name here because inside this class the simple name Color finds
		/// the property, whose type is ConfigValue&lt;Color&gt;.
		/// </summary>
		public static ConfigValue<Color> Color { get => Handler.Get(Torritix.Obviria.Configuration.Tests.Color.Red); set => Handler.Set(value); }
		public static ConfigValue<Color[]> Colors { get => Handler.Get((Color[])null); set => Handler.Set(value); }
		public static ConfigValue<string[]> Names { get => Handler.Get((string[])null); set => Handler.Set(value); }
		public static class Inner
		{
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Inner));
			public static ConfigValue<bool> Enabled { get => Handler.Get(false); set => Handler.Set(value); }
		}
	}
	static class Tree
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Tree));
		public static ConfigValue<int> Count { get => Handler.Get(0); set => Handler.Set(value); }
		public static ConfigValue<string[]> Names { get => Handler.Get((string[])null); set => Handler.Set(value); }
		/// <summary>
		/// Never assigned in the export test, so it must not appear in the exported XML.
		/// </summary>
		public static ConfigValue<string> Unset { get => Handler.Get("unset"); set => Handler.Set(value); }
		public static class Inner
		{
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Inner));
			public static ConfigValue<DayOfWeek> Day { get => Handler.Get(DayOfWeek.Sunday); set => Handler.Set(value); }
			public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
		}
	}
	static class Registry8
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Registry8));
		public static ConfigValue<double?> Ratio { get => Handler.Get((double?)null); set => Handler.Set(value); }
		public static ConfigValue<IntPtr[]> Handles { get => Handler.Get((IntPtr[])null); set => Handler.Set(value); }
		public static ConfigValue<UIntPtr[]> UHandles { get => Handler.Get((UIntPtr[])null); set => Handler.Set(value); }
		public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
		public static ConfigValue<TimeSpan[]> Spans { get => Handler.Get((TimeSpan[])null); set => Handler.Set(value); }
	}
	/// <summary>
	/// Negative9 is used for export and import through memory, while NegativeWriter9 and
	/// NegativeReader9 share one XML file.
	/// </summary>
	static class Negative9
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Negative9));
		public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
	}
	static class NegativeWriter9
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(NegativeWriter9));
		public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
	}
	static class NegativeReader9
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(NegativeReader9));
		public static ConfigValue<TimeSpan> Span { get => Handler.Get(TimeSpan.Zero); set => Handler.Set(value); }
	}
	static class Resettable
	{
		static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Resettable));
		public static ConfigValue<int> Count { get => Handler.Get(1); set => Handler.Set(value); }
		public static class Inner
		{
			static readonly ConfigHandler Handler = ConfigManager.GetHandler(typeof(Inner));
			public static ConfigValue<string> Name { get => Handler.Get("none"); set => Handler.Set(value); }
		}
	}

	// ConfigManager keeps static state, so every test stays in this one class (run one after another) and
	// configures container classes of its own before their first use.
	public class ConfigurationTests : IDisposable
	{
		/// <summary>
		/// A fresh folder for each test instance's XML files; Dispose removes it with everything in
		/// it.
		/// </summary>
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "obviria-" + Guid.NewGuid().ToString("N"));

		public ConfigurationTests() { Directory.CreateDirectory(_Dir); }

		public void Dispose() { Directory.Delete(_Dir, true); }

		/// <summary>
		/// Polls every 20 ms for up to 10 seconds while background saves complete. Returning false
		/// on timeout lets Assert.True fail instead of the test hanging.
		/// </summary>
		private static bool WaitFor(Func<bool> condition)
		{
			for (var end = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < end; Thread.Sleep(20))
				if (condition())
					return true;
			return false;
		}


		[Fact]
		public void Configure_RootsShareTheirSelectorsStore_NestedOrNonStaticRefused()
		{
			var store = new InMemoryStorage();
			// Both roots wrap the same store, so a value written through Writer1 can be read
			// through Reader1.
			ConfigManager.Configure(typeof(Writer1), new FirstReadLastWriteSelector(store));
			ConfigManager.Configure(typeof(Reader1), new FirstReadLastWriteSelector(store));

			Writer1.Port = 8080;

			// Reader1 reads 8080 rather than its default 80, so the value came from the shared
			// store.
			Assert.Equal(8080, (int)Reader1.Port);
			// Configure accepts only top-level static classes: both a nested class and a
			// non-static class throw ArgumentException.
			Assert.Throws<ArgumentException>(() => ConfigManager.Configure(typeof(Writer1.Nested), new FirstReadLastWriteSelector(store)));
			Assert.Throws<ArgumentException>(() => ConfigManager.Configure(typeof(NotStatic), new FirstReadLastWriteSelector(store)));
		}

		[Fact]
		public void GetHandler_NestedClassUsesItsRootsStore_UnregisteredClassKeepsItsOwn()
		{
			var store = new InMemoryStorage();
			ConfigManager.Configure(typeof(Writer2), new FirstReadLastWriteSelector(store));
			ConfigManager.Configure(typeof(Reader2), new FirstReadLastWriteSelector(store));

			Writer2.Ui.Title = "settings";
			Loose1.Port = 1;

			// Both roots' names are skipped, so both nested classes use the key \Ui\Title.
			Assert.Equal("settings", (string)Reader2.Ui.Title);
			Assert.Equal(1, (int)Loose1.Port);
			// Loose2 still reads its default 80, so Loose1's value went only to Loose1's own
			// store.
			Assert.Equal(80, (int)Loose2.Port);
		}

		[Fact]
		public void GetSet_ReadsDefaultUntilSet_AndAgainAfterSettingDefault()
		{
			ConfigManager.Configure(typeof(Values), new FirstReadLastWriteSelector(new InMemoryStorage()));

			Assert.Equal(7, (int)Values.Count);
			Assert.Equal("made", (string)Values.Name);
			Values.Count = 3;
			Values.Name = "set";

			Assert.Equal(3, (int)Values.Count);
			Assert.Equal("set", (string)Values.Name);
			// Calls is 1 because the factory ran for the first read only, not for reads after Name
			// was set.
			Assert.Equal(1, Values.Calls);

			// Assigning ConfigValue<int>.Default makes reads give the default again, here 7 rather
			// than 3.
			Values.Count = ConfigValue<int>.Default;
			Assert.Equal(7, (int)Values.Count);
		}

		[Fact]
		public void FirstReadLastWriteSelector_WritesToTheLastStore_ReadsFromTheFirstHoldingTheKey()
		{
			var first = new InMemoryStorage();
			ConfigManager.Configure(typeof(First4), new FirstReadLastWriteSelector(first));
			// Both4 reads from first and then from its own second store, and writes only to the
			// last one, the second.
			ConfigManager.Configure(typeof(Both4), new FirstReadLastWriteSelector(first, new InMemoryStorage()));

			Both4.Port = 2;
			// Both4's write of 2 went to its last store, which First4 can't see, so First4 still
			// reads its default 0.
			Assert.Equal(0, (int)First4.Port);
			Assert.Equal(2, (int)Both4.Port);

			First4.Port = 1;
			// first now holds 1 and is read before the second store's 2, so Both4 reads 1.
			Assert.Equal(1, (int)Both4.Port);
		}

		[Fact]
		public void InMemoryStorage_KeepsAnyTypeAndAStoredNull()
		{
			ConfigManager.Configure(typeof(Memory), new FirstReadLastWriteSelector(new InMemoryStorage()));
			var version = new Version(1, 2);

			Memory.Version = version;
			Memory.Text = (string)null;

			// Same rather than Equal: the very instance that was set comes back, so
			// InMemoryStorage keeps the object itself.
			Assert.Same(version, (Version)Memory.Version);
			// A stored null reads back as null, not as the "default" fallback, so null counts as a
			// value.
			Assert.Null((string)Memory.Text);
		}

		[Fact]
		public void XmlFileStorage_SavesInTheBackground_AndANewStoreReadsTheFileBack()
		{
			var file = Path.Combine(_Dir, "settings.xml");
			ConfigManager.Configure(typeof(XmlWriter6), new FirstReadLastWriteSelector(new XmlFileStorage(file)));

			XmlWriter6.Ratio = 0.1;
			XmlWriter6.Name = (string)null;
			XmlWriter6.Sizes = new[] { 3, 5 };
			XmlWriter6.Inner.Day = DayOfWeek.Friday;
			XmlWriter6.Inner.Span = new TimeSpan(1, 2, 3, 4, 5);

			// Waits until the background save has written all five properties, including the two
			// in Inner and the null Name.
			Assert.True(WaitFor(() => File.Exists(file) && XDocument.Load(file).Descendants("Property").Count() == 5));
			// Configured only after the file is complete, so the new store finds every property in
			// it.
			ConfigManager.Configure(typeof(XmlReader6), new FirstReadLastWriteSelector(new XmlFileStorage(file)));
			Assert.Equal(0.1, (double)XmlReader6.Ratio);
			// Name comes back null rather than its default "x", so the file records nulls too.
			Assert.Null((string)XmlReader6.Name);
			Assert.Equal(new[] { 3, 5 }, (int[])XmlReader6.Sizes);
			Assert.Equal(DayOfWeek.Friday, (DayOfWeek?)XmlReader6.Inner.Day);
			Assert.Equal(new TimeSpan(1, 2, 3, 4, 5), (TimeSpan)XmlReader6.Inner.Span);
		}

		[Fact]
		public void XmlFileStorage_SavesAgainAfterFailedSaves()
		{
			var file = Path.Combine(_Dir, "failing.xml");
			ConfigManager.Configure(typeof(Failing), new FirstReadLastWriteSelector(new XmlFileStorage(file)));

			// A folder in the place of the temporary file makes the saves fail.
			Directory.CreateDirectory(file + ".tmp");
			Failing.Count = 1;
			Failing.Count = 2;
			// Both sets try to save while the folder blocks the temporary file, and the pause
			// gives those background attempts time to fail.
			Thread.Sleep(500);
			Directory.Delete(file + ".tmp");
			Failing.Count = 3;

			Assert.True(WaitFor(() => File.Exists(file)));
			// The file holds a single value, the last one, 3, so the failed saves didn't stop a
			// later save.
			Assert.Equal("3", XDocument.Load(file).Descendants("Value").Single().Value);
		}


		[Fact]
		public void RegistryStorage_RoundTripsScalarsAndArrays()
		{
			var subKey = @"Software\Obviria006Tests-" + Guid.NewGuid().ToString("N");
			// A unique subkey for each run keeps this test apart from other runs and from other
			// settings under the current user.
			ConfigManager.Configure(typeof(Registry7), new FirstReadLastWriteSelector(new RegistryStorage(@"HKEY_CURRENT_USER\" + subKey + @"\")));
			try
			{
				Registry7.Big = uint.MaxValue;
				Registry7.Ratio = 0.1;
				Registry7.Name = (string)null;
				Registry7.Color = Color.Blue;
				Registry7.Colors = new[] { Color.Green, Color.Blue };
				Registry7.Names = new[] { "a", null };
				Registry7.Inner.Enabled = true;

				Assert.Equal(uint.MaxValue, (uint)Registry7.Big);
				Assert.Equal(0.1, (double)Registry7.Ratio);
				Assert.Null((string)Registry7.Name);
				Assert.Equal(Color.Blue, (Color)Registry7.Color);
				Assert.Equal(new[] { Color.Green, Color.Blue }, (Color[])Registry7.Colors);
				Assert.Equal(new[] { "a", null }, (string[])Registry7.Names);
				Assert.True((bool)Registry7.Inner.Enabled);
				// The nested Inner class maps to a subkey of the same name, and the bool true is
				// stored as the DWORD value 1.
				using (var key = Registry.CurrentUser.OpenSubKey(subKey + @"\Inner"))
					Assert.Equal(1, key.GetValue("Enabled"));

				Registry7.Color = ConfigValue<Color>.Default;
				// Assigning Default makes the enum read its default Red again instead of Blue.
				Assert.Equal(Color.Red, (Color)Registry7.Color);
			}
			finally
			{
				// false means no exception is thrown if the subkey is already gone.
				Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
			}
		}

		[Fact]
		public void RegistryStorage_RoundTripsNullablesWidePointerArraysAndNegativeSpans()
		{
			var subKey = @"Software\Obviria006Tests-" + Guid.NewGuid().ToString("N");
			ConfigManager.Configure(typeof(Registry8), new FirstReadLastWriteSelector(new RegistryStorage(@"HKEY_CURRENT_USER\" + subKey + @"\")));
			try
			{
				// 2^40 needs more than 32 bits, so these values check that pointers are stored at
				// full width. IntPtr(long) throws for such a value in a 32-bit process, so this
				// test needs a 64-bit one.
				var wide = new IntPtr(1L << 40);
				var uwide = new UIntPtr(1UL << 40);
				Registry8.Ratio = 0.1;
				Registry8.Handles = new[] { wide };
				Registry8.UHandles = new[] { uwide };
				Registry8.Span = TimeSpan.FromHours(-2);
				Registry8.Spans = new[] { TimeSpan.FromMinutes(-3) };

				Assert.Equal(0.1, (double?)Registry8.Ratio);
				Assert.Equal(new[] { wide }, (IntPtr[])Registry8.Handles);
				Assert.Equal(new[] { uwide }, (UIntPtr[])Registry8.UHandles);
				Assert.Equal(TimeSpan.FromHours(-2), (TimeSpan)Registry8.Span);
				Assert.Equal(new[] { TimeSpan.FromMinutes(-3) }, (TimeSpan[])Registry8.Spans);

				Registry8.Ratio = (double?)null;
				Assert.Null((double?)Registry8.Ratio);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
			}
		}

		[Fact]
		public void NegativeTimeSpan_SurvivesExportImportAndTheXmlFile()
		{
			ConfigManager.Configure(typeof(Negative9), new FirstReadLastWriteSelector(new InMemoryStorage()));
			Negative9.Span = TimeSpan.FromMinutes(-90);
			var stream = new MemoryStream();
			ConfigManager.Export(typeof(Negative9), new XmlExporter(stream));
			// Zeroing Span before Import shows that the import, not the earlier set, brings back
			// the -90 minutes.
			Negative9.Span = TimeSpan.Zero;
			// The importer reads a new stream over the exported bytes; the export stream's
			// position is at its end after writing.
			ConfigManager.Import(typeof(Negative9), new XmlImporter(new MemoryStream(stream.ToArray())));
			Assert.Equal(TimeSpan.FromMinutes(-90), (TimeSpan)Negative9.Span);

			var file = Path.Combine(_Dir, "negative.xml");
			// The same negative value through an XML file: written by one root, waited for, then
			// read by a second root over a new XmlFileStorage on that file.
			ConfigManager.Configure(typeof(NegativeWriter9), new FirstReadLastWriteSelector(new XmlFileStorage(file)));
			NegativeWriter9.Span = TimeSpan.FromMinutes(-90);
			Assert.True(WaitFor(() => File.Exists(file) && XDocument.Load(file).Descendants("Property").Count() == 1));
			ConfigManager.Configure(typeof(NegativeReader9), new FirstReadLastWriteSelector(new XmlFileStorage(file)));
			Assert.Equal(TimeSpan.FromMinutes(-90), (TimeSpan)NegativeReader9.Span);
		}

		[Fact]
		public void ConfigValue_ToStringOfANullValue_IsEmpty()
		{
			// Default of a string setting holds null, which ToString gives as the empty string.
			Assert.Equal(string.Empty, ConfigValue<string>.Default.ToString());
			// 5 becomes a ConfigValue<int?> through the type's conversion, and ToString gives its
			// text.
			Assert.Equal("5", ((ConfigValue<int?>)5).ToString());
		}

		private static byte[] ExportTree()
		{
			var stream = new MemoryStream();
			// Exporting the root includes the nested Inner values as well, as the restore checks
			// below show.
			ConfigManager.Export(typeof(Tree), new XmlExporter(stream));
			return stream.ToArray();
		}

		[Fact]
		public void ExportImport_RestoresTheTree_AndNonRecursiveImportLeavesNestedValues()
		{
			ConfigManager.Configure(typeof(Tree), new FirstReadLastWriteSelector(new InMemoryStorage()));
			Tree.Count = 4;
			Tree.Names = new[] { "a", "b" };
			Tree.Inner.Day = DayOfWeek.Monday;
			Tree.Inner.Span = TimeSpan.FromMinutes(90);

			var exported = ExportTree();
			// ResetAll clears the whole tree first, so the later checks show that Import brought
			// the values back.
			ConfigManager.ResetAll(typeof(Tree));
			ConfigManager.Import(typeof(Tree), new XmlImporter(new MemoryStream(exported)));

			Assert.DoesNotContain("Unset", System.Text.Encoding.UTF8.GetString(exported));
			Assert.Equal(4, (int)Tree.Count);
			Assert.Equal(new[] { "a", "b" }, (string[])Tree.Names);
			Assert.Equal(DayOfWeek.Monday, (DayOfWeek)Tree.Inner.Day);
			Assert.Equal(TimeSpan.FromMinutes(90), (TimeSpan)Tree.Inner.Span);

			Tree.Count = 5;
			Tree.Inner.Day = DayOfWeek.Tuesday;
			// false makes the import non-recursive: the root's Count goes back to 4 while
			// Inner.Day keeps Tuesday.
			ConfigManager.Import(typeof(Tree), new XmlImporter(new MemoryStream(exported)), false);

			Assert.Equal(4, (int)Tree.Count);
			Assert.Equal(DayOfWeek.Tuesday, (DayOfWeek)Tree.Inner.Day);
		}

		[Fact]
		public void ResetAllAndConvert()
		{
			ConfigManager.Configure(typeof(Resettable), new FirstReadLastWriteSelector(new InMemoryStorage()));
			Resettable.Count = 9;
			Resettable.Inner.Name = "some";

			// ResetAll also reaches the nested Inner class, whose Name returns to "none".
			ConfigManager.ResetAll(typeof(Resettable));

			Assert.Equal(1, (int)Resettable.Count);
			Assert.Equal("none", (string)Resettable.Inner.Name);

			// FromSimple wraps a plain value in a ConfigValue<T> of the value's type, and ToSimple
			// unwraps it again.
			var boxed = ConfigValueConvert.FromSimple(5);
			Assert.IsType<ConfigValue<int>>(boxed);
			Assert.Equal(5, ConfigValueConvert.ToSimple(boxed));
			// ToSimple accepts only ConfigValue instances, so a plain int throws
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => ConfigValueConvert.ToSimple(5));
		}
	}
}
