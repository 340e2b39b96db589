/*
 * Writes the exported tree as indented XML without a declaration. The output has a Configuration
 * root, one Group element with a Name attribute for each scope, and one Property element for each
 * exported value. A scalar becomes a single value element, and an array becomes a ValueList of
 * such elements. The element name marks TimeSpan, IntPtr and UIntPtr values apart from plain Value
 * elements.
 */
using System;
using System.IO;
using System.Xml;

namespace Torritix.Obviria.Configuration.Transform
{
	public sealed class XmlExporter : ConfigExporter
	{
		/// <summary>
		/// A custom TimeSpan format carries no sign, so WritePropertyValue adds a minus for
		/// negative spans.
		/// </summary>
		private const string TIME_SPAN_FORMAT = @"d\.hh\:mm\:ss\.fffffff";

		private readonly XmlWriter _Writer;

		public XmlExporter(Stream outStream) : base(outStream)
		{
			var xmlWriterSettings = new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				Indent = true
			};

			_Writer = XmlWriter.Create(outStream, xmlWriterSettings);
		}

		/// <summary>
		/// The writer is disposed before the base disposes the stream, so buffered XML reaches the
		/// stream while it is still open.
		/// </summary>
		protected sealed override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_Writer.Dispose();
			}

			base.Dispose(disposing);
		}

		internal sealed override void Start()
		{
			_Writer.WriteStartElement("Configuration");
		}

		internal sealed override void EnterScope(string scopeName)
		{
			_Writer.WriteStartElement("Group");
			_Writer.WriteAttributeString("Name", scopeName);
		}

		internal sealed override void Add(string propertyName, System.Type propertyType, object propertyValue)
		{
			_Writer.WriteStartElement("Property");
			_Writer.WriteAttributeString("Name", propertyName);

			if (propertyType.IsArray)
			{
				_Writer.WriteStartElement("ValueList");

				var propertyValueArray = (Array)propertyValue;
				// A null array leaves ValueList with nothing inside, and an empty array writes
				// empty text into it instead of elements.
				if (propertyValueArray != null)
				{
					if(propertyValueArray.Length > 0)
					{
						foreach (var elementValue in propertyValueArray)
						{
							WritePropertyValue(elementValue);
						}
					}
					else
					{
					    _Writer.WriteValue(string.Empty);
					}
				}

				_Writer.WriteEndElement();
			}
			else
			{
				WritePropertyValue(propertyValue);
			}

			_Writer.WriteEndElement();
		}

		internal sealed override void ExitScope(string scopeName)
		{
			// The scope name is not checked; each call closes whatever element is open, which
			// relies on the EnterScope and ExitScope pairing kept by ConfigHandler.
			_Writer.WriteEndElement();
		}

		internal sealed override void Finish()
		{
			// Closes the Configuration root and flushes, so the stream holds the whole document
			// even before disposal.
			_Writer.WriteEndElement();
			_Writer.Flush();
		}

        private void WritePropertyValue(object value)
		{
		    switch (value)
		    {
		        // A null value is written as an empty Value element.
		        case null:
		            _Writer.WriteStartElement("Value");
		            _Writer.WriteEndElement();
		            break;
		        case TimeSpan ts:
		            _Writer.WriteStartElement("TimeSpanValue");
		            // Example: minus ninety minutes gives -0.01:30:00.0000000, with the sign added
		            // here because the format leaves it out.
		            _Writer.WriteValue((ts < TimeSpan.Zero ? "-" : string.Empty) + ts.ToString(TIME_SPAN_FORMAT));
		            _Writer.WriteEndElement();
		            break;
		        // A char is written through its string form.
		        case char ch:
		            _Writer.WriteStartElement("Value");
		            _Writer.WriteValue(ch.ToString());
		            _Writer.WriteEndElement();
		            break;
		        case System.IntPtr intPtr:
		            _Writer.WriteStartElement("IntPtrValue");
		            // The pointer is written as a long in 64-bit processes and as an int in 32-bit
		            // ones; any other size throws.
		            switch(System.IntPtr.Size)
		            {
		            case 8:
		                _Writer.WriteValue(intPtr.ToInt64());
		                break;
		            case 4:
		                _Writer.WriteValue(intPtr.ToInt32());
		                break;
		            default:
		                throw new System.InvalidOperationException(string.Format("Unexpected IntPtr.Size of {0}", System.IntPtr.Size));
		            }

		            _Writer.WriteEndElement();
		            break;
		        case System.UIntPtr uIntPtr:
		            _Writer.WriteStartElement("UIntPtrValue");
		            switch(System.UIntPtr.Size)
		            {
		            case 8:
		                // A 64-bit value is written through its decimal string, and a 32-bit value
		                // is widened to long, so both sizes give plain decimal text.
		                _Writer.WriteValue(uIntPtr.ToUInt64().ToString());
		                break;
		            case 4:
		                _Writer.WriteValue((long)uIntPtr.ToUInt32());
		                break;
		            default:
		                throw new System.InvalidOperationException(string.Format("Unexpected UIntPtr.Size of {0}", System.UIntPtr.Size));
		            }

		            _Writer.WriteEndElement();
		            break;
		        case System.Enum enumValue:
		            _Writer.WriteStartElement("Value");
		            // An enum is written through Enum.ToString, which gives the name for a defined
		            // value.
		            _Writer.WriteValue(enumValue.ToString());
		            _Writer.WriteEndElement();
		            break;
		        default:
		            _Writer.WriteStartElement("Value");
		            // Any other value is left to XmlWriter's own conversion of objects to text.
		            _Writer.WriteValue(value);
		            _Writer.WriteEndElement();
		            break;
		    }
		}
	}
}
