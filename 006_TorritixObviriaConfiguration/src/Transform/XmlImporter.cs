/*
 * Reads a configuration XML stream one item at a time. Each Read call walks XmlReader nodes until
 * it can return a ScopeItem for a Group opening or closing, a completed PropertyItem when a
 * Property closes, or null at the end of input. Configuration holds Groups, Groups hold Groups and
 * Properties, and a Property holds either one value element or a ValueList of value elements.
 * _ElementStack mirrors the open non-empty elements, so each start tag can check its parent and
 * each end tag knows what closed. Value text is parsed by element name: TimeSpanValue, IntPtrValue
 * and UIntPtrValue give typed values, and Value gives a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;


namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class XmlImporter : ConfigImporter
    {
        /// <summary>
        /// Created over the input stream in the constructor and disposed together with the
        /// importer.
        /// </summary>
        private readonly XmlReader _Reader;

        public XmlImporter(Stream inStream) : base(inStream)
        {
            // XmlReader.Create with default settings reports whitespace and comment nodes, which
            // Read skips.
            _Reader = XmlReader.Create(inStream);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The reader is disposed only on explicit disposal, before the base class handles
                // its part.
                _Reader.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Returns null once the XmlReader reaches the end of input; a wrong nesting of elements
        /// throws InvalidFormatException.
        /// </summary>
        internal override ImportItem Read()
        {
            // Property values build up in this local of the current call. This works because Read
            // returns only on Group boundaries and Property ends, so a Property's start, values
            // and end all fall within one call.
            PropertyItem resultPropertyItem = null;

            while (_Reader.Read())
            {
                Element lastElement;
                ValueElement valueElement;
                // The name is read before the node switch, so end tags can compare it with the
                // popped stack entry.
                var qualifiedName = _Reader.Name;
                switch (_Reader.NodeType)
                {
                    case XmlNodeType.None:
                        break;
                    case XmlNodeType.Element:
                        switch (qualifiedName)
                        {
                            case "Configuration":
                                // XmlReader gives no EndElement for an empty element, so empty
                                // elements are never pushed; pushing one would leave an entry that
                                // no end tag pops.
                                if (!_Reader.IsEmptyElement)
                                {
                                    _ElementStack.Push(new Element(qualifiedName));
                                }
                                break;
                            case "Group":
                                // Peek throws InvalidOperationException when nothing is open, for
                                // example a Group outside a non-empty Configuration.
                                lastElement = _ElementStack.Peek();
                                switch (lastElement.Name)
                                {
                                    case "Configuration":
                                    case "Group":
                                        break;
                                    default:
                                        throw new InvalidFormatException(
                                            "Parent element of Group expected to be either Configuration or"
                                            + $" Group instead of {lastElement.Name}");
                                }
                                if (_Reader.IsEmptyElement)
                                {
                                    break;
                                }
                                else
                                {
                                    _ElementStack.Push(new Element(qualifiedName));
                                    // A non-empty Group is returned at once as a beginning scope
                                    // carrying its Name attribute; an empty Group gives no item at
                                    // all.
                                    return new ScopeItem(_Reader.GetAttribute("Name"), ScopeOccurence.Beginning);
                                }
                            case "Property":
                                lastElement = _ElementStack.Peek();
                                switch (lastElement.Name)
                                {
                                    case "Group":
                                        // An empty Property creates no PropertyItem and is
                                        // skipped, so it yields nothing.
                                        if (!_Reader.IsEmptyElement)
                                        {
                                            _ElementStack.Push(new Element(qualifiedName));
                                            resultPropertyItem = new PropertyItem(_Reader.GetAttribute("Name"));
                                        }
                                        break;
                                    default:
                                        throw new InvalidFormatException(
                                            $"Parent element of Property expected to be Group instead of {lastElement.Name}");
                                }
                                break;
                            case "ValueList":
                                lastElement = _ElementStack.Peek();
                                switch (lastElement.Name)
                                {
                                    case "Property":
                                        if (!_Reader.IsEmptyElement)
                                        {
                                            // The ValueList starts with an empty object array as
                                            // its value, used only if no child value has made the
                                            // property valid by the time the list closes.
                                            _ElementStack.Push(new ValueElement(qualifiedName, new object[0]));
                                        }
                                        else
                                        {
                                            if (resultPropertyItem != null)
                                            {
                                                // An empty ValueList sets the property value to
                                                // null, unlike a ValueList with open and close tags
                                                // but no children, which gives an empty array.
                                                resultPropertyItem.SetValue(null);
                                            }
                                            else
                                            {
                                                throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                                            }
                                        }
                                        break;
                                    default:
                                        throw new InvalidFormatException(
                                            $"Parent element of {qualifiedName} tag expected to be Property instead of {lastElement.Name}");
                                }
                                break;
                            case "TimeSpanValue":
                                // Typed value elements share HandleValueElement, which checks the
                                // parent and then pushes an element or fills in a default.
                                HandleValueElement<TimeSpan>(qualifiedName, resultPropertyItem);
                                break;
                            case "IntPtrValue":
                                HandleValueElement<IntPtr>(qualifiedName, resultPropertyItem);
                                break;
                            case "UIntPtrValue":
                                HandleValueElement<UIntPtr>(qualifiedName, resultPropertyItem);
                                break;
                            case "Value":
                                HandleValueElement(qualifiedName, resultPropertyItem);
                                break;
                            default:
                                // Any element name outside this set stops the import.
                                throw new InvalidFormatException($"Unexpected element name '{qualifiedName}'");
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Text:
                        // Text is allowed only directly inside a value element; text inside a
                        // Group, Property or ValueList throws InvalidOperationException.
                        lastElement = _ElementStack.Peek();
                        if ((valueElement = lastElement as ValueElement) != null)
                        {
                            switch (lastElement.Name)
                            {
                                case "TimeSpanValue":
                                    // The parsed text replaces the default that HandleValueElement
                                    // stored in the element.
                                    valueElement.Value = TimeSpan.Parse(_Reader.Value);
                                    break;
                                case "IntPtrValue":
                                    // IntPtr text is parsed at the width of the running process,
                                    // so a number beyond int range throws in a 32-bit process.
                                    switch (IntPtr.Size)
                                    {
                                        case sizeof(int):
                                            valueElement.Value = new IntPtr(int.Parse(_Reader.Value));
                                            break;
                                        case sizeof(long):
                                            valueElement.Value = new IntPtr(long.Parse(_Reader.Value));
                                            break;
                                        default:
                                            throw new InvalidOperationException($"Unexpected IntPtr.Size of {IntPtr.Size}");
                                    }
                                    break;
                                case "UIntPtrValue":
                                    switch (UIntPtr.Size)
                                    {
                                        case sizeof(uint):
                                            // UIntPtr follows the same width rule, with unsigned
                                            // parsing.
                                            valueElement.Value = new UIntPtr(uint.Parse(_Reader.Value));
                                            break;
                                        case sizeof(ulong):
                                            valueElement.Value = new UIntPtr(ulong.Parse(_Reader.Value));
                                            break;
                                        default:
                                            throw new InvalidOperationException($"Unexpected UIntPtr.Size of {UIntPtr.Size}");
                                    }
                                    break;
                                case "Value":
                                    // A Value keeps the raw text as a string.
                                    valueElement.Value = _Reader.Value;
                                    break;
                                default:
                                    throw new InvalidFormatException($"Element {lastElement.Name} is not expected to have value {_Reader.Value}");
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException(string.Format("Current element is of type '{0}' instead of expected {1}", lastElement.GetType().Name, typeof(ValueElement).Name));
                        }
                        break;
                    // CDATA sections are skipped, so text inside them does not reach a value
                    // element.
                    case XmlNodeType.CDATA:
                        break;
                    case XmlNodeType.EntityReference:
                        break;
                    case XmlNodeType.Entity:
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        break;
                    case XmlNodeType.Comment:
                        break;
                    case XmlNodeType.Document:
                        break;
                    case XmlNodeType.DocumentType:
                        break;
                    case XmlNodeType.DocumentFragment:
                        break;
                    case XmlNodeType.Notation:
                        break;
                    // Whitespace between elements is ignored, which lets the file be indented.
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        // Every end tag pops one entry, matching the push done for each non-empty
                        // start tag.
                        var lastCompletedElement = _ElementStack.Pop();
                        if (lastCompletedElement.Name != qualifiedName)
                        {
                            throw new InvalidFormatException($"Start tag '{qualifiedName}' does not match end tag {lastCompletedElement.Name}");
                        }
                        switch (qualifiedName)
                        {
                            // Closing Configuration returns nothing; the loop goes on until
                            // XmlReader reports the end of input.
                            case "Configuration":
                                break;
                            case "Group":
                                // The ending scope item carries the element name held on the
                                // stack.
                                return new ScopeItem(lastCompletedElement.Name, ScopeOccurence.Ending);
                            case "Property":
                                if (resultPropertyItem != null)
                                {
                                    // The item is returned only when IsValid accepts it; otherwise
                                    // the import fails with InvalidFormatException.
                                    if (resultPropertyItem.IsValid)
                                    {
                                        return resultPropertyItem;
                                    }
                                    else
                                        throw new InvalidFormatException($"{resultPropertyItem.GetType().Name} was not fully populated from the provided input");
                                }
                                else
                                {
                                    throw new InvalidOperationException("Result object was not created");
                                }
                            case "ValueList":
                                if ((valueElement = lastCompletedElement as ValueElement) != null)
                                {
                                    if (resultPropertyItem != null)
                                    {
                                        // If the children already made the item valid, their
                                        // values stand; otherwise the list's own empty array
                                        // becomes the value, so a ValueList with no children gives
                                        // an empty array.
                                        if (!resultPropertyItem.IsValid)
                                        {
                                            resultPropertyItem.SetValue(valueElement.Value);
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Result object was not created");
                                    }
                                }
                                else
                                {
                            throw new InvalidOperationException(string.Format("Current element is of type '{0}' instead of expected {1}", lastCompletedElement.GetType().Name, typeof(ValueElement).Name));
                                }
                                break;
                            case "TimeSpanValue":
                            case "IntPtrValue":
                            case "UIntPtrValue":
                            case "Value":
                                if ((valueElement = lastCompletedElement as ValueElement) != null)
                                {
                                    if (resultPropertyItem != null)
                                    {
                                        // After the pop, the top of the stack is the value
                                        // element's parent. That parent decides between setting a
                                        // single value and adding to a list.
                                        lastElement = _ElementStack.Peek();
                                        switch (lastElement.Name)
                                        {
                                            case "Property":
                                                resultPropertyItem.SetValue(valueElement.Value);
                                                break;
                                            case "ValueList":
                                                resultPropertyItem.AddValue(valueElement.Value);
                                                break;
                                            default:
                                                throw new InvalidFormatException($"Parent element of {qualifiedName} tag expected to be Property or ValueList instead of {lastElement.Name}");
                                        }
                                    }
                                    else
                                    {
                                        throw new InvalidOperationException("Result object was not created");
                                    }
                                }
                                else
                                {
                            throw new InvalidOperationException(string.Format("Current element is of type '{0}' instead of expected {1}", lastCompletedElement.GetType().Name, typeof(ValueElement).Name));
                                }
                                break;
                            default:
                                throw new InvalidFormatException($"Unexpected element name '{qualifiedName}'");
                        }
                        break;
                    case XmlNodeType.EndEntity:
                        break;
                    case XmlNodeType.XmlDeclaration:
                        break;
                    default:
                        // Node types not listed above throw.
                        throw new ArgumentOutOfRangeException("NodeType");
                }
            }
            // Returning null marks the end of input for the caller.
            return null; //EOF
        }

        /// <summary>
        /// Stack entry for an open element, holding only its tag name.
        /// </summary>
        private class Element
        {
            public string Name { get; }
            public Element(string name) { Name = name; }
        }

        /// <summary>
        /// Stack entry for an open element that collects a value: the default set when it is
        /// pushed, replaced by parsed text if any arrives.
        /// </summary>
        private sealed class ValueElement : Element
        {
            public object Value { get; set; }
            public ValueElement(string name, object value) : base(name) { Value = value; }
        }

        /// <summary>
        /// Holds the open non-empty elements for the whole importer, so the nesting survives across
        /// Read calls while Group items are returned part-way through the document.
        /// </summary>
        private readonly Stack<Element> _ElementStack = new Stack<Element>();

        /// <summary>
        /// For an empty element, the default of T is set or added at once: an empty Value gives
        /// null and an empty TimeSpanValue gives TimeSpan.Zero. A non-empty element is pushed with
        /// string.Empty for strings, so a Value with open and close tags but no text gives an empty
        /// string rather than null.
        /// </summary>
        private void HandleValueElement<T>(string tagName, PropertyItem propertyItem)
        {
            var lastElement = _ElementStack.Peek();
            // A Property parent takes the value through SetValue, a ValueList parent through
            // AddValue.
            switch (lastElement.Name)
            {
                case "Property":
                    if (_Reader.IsEmptyElement)
                    {
                        if (propertyItem != null)
                        {
                            propertyItem.SetValue(default(T));
                        }
                        else
                        {
                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                        }
                    }
                    else
                    {
                        _ElementStack.Push(new ValueElement(tagName, (typeof(T) == typeof(string)) ? string.Empty : (object)default(T)));
                    }
                    break;
                case "ValueList":
                    if (_Reader.IsEmptyElement)
                    {
                        if (propertyItem != null)
                        {
                            propertyItem.AddValue(default(T));
                        }
                        else
                        {
                            throw new InvalidOperationException("PropertyItem object is not ready for initializaiton");
                        }
                    }
                    else
                    {
                        _ElementStack.Push(new ValueElement(tagName, (typeof(T) == typeof(string)) ? string.Empty : (object)default(T)));
                    }                    
                    break;
                default:
                    throw new InvalidFormatException($"Parent element of {tagName} tag expected to be Property or ValueList instead of {lastElement.Name}");
            }
        }

        private void HandleValueElement(string tagName, PropertyItem propertyItem)
        {
            // Value elements carry text, so they are handled with T as string.
            HandleValueElement<string>(tagName, propertyItem);
        }


    }
}
