/*
 * Converts between .NET values and the XML that an ExternalInterface call or result uses.
 * EncodeInvoke and EncodeResult build that XML, and DecodeInvoke and DecodeResult parse it back.
 * All four go through the recursive EncodeValue and DecodeValue, which map one value to one
 * element. Decoding does not give back the types that were encoded: numbers return as double, any
 * list or array as ArrayList, any dictionary as Hashtable with string keys, and undefined as null.
 * A decoded call is wrapped in ExternalInterfaceCall, which ExternalInterfaceCallEventArgs can
 * carry in an event.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ObroRio
{
    /// <summary>
    /// One call of the movie: the function's name and its decoded arguments.
    /// </summary>
    public class ExternalInterfaceCall
    {
        public string FunctionName;
        public object[] Arguments;

        public ExternalInterfaceCall(string functionName, object[] arguments)
        {
            FunctionName = functionName;
            Arguments = arguments;
        }
    }

    public class ExternalInterfaceCallEventArgs : EventArgs
    {
        public ExternalInterfaceCall FunctionCall;

        public ExternalInterfaceCallEventArgs(ExternalInterfaceCall functionCall)
        {
            FunctionCall = functionCall;
        }
    }

    /// <summary>
    /// The XML that Flash's ExternalInterface speaks: an invoke with its arguments, and the values
    /// string, number, true, false, null, undefined, array and object. Objects decode to
    /// Hashtable, arrays to ArrayList.
    /// </summary>
    public static class ExternalInterfaceSerializer
    {
        public static string EncodeInvoke(string functionName, object[] arguments)
        {
            XElement invoke = new XElement("invoke", new XAttribute("name", functionName), new XAttribute("returntype", "xml"));
            // A null argument array encodes as an empty arguments element, which DecodeInvoke
            // reads back as zero arguments.
            invoke.Add(new XElement("arguments", (arguments ?? new object[0]).Select(EncodeValue)));
            // DisableFormatting keeps the whole invoke on a single line with no indentation.
            return invoke.ToString(SaveOptions.DisableFormatting);
        }

        public static ExternalInterfaceCall DecodeInvoke(string request)
        {
            XElement invoke = XElement.Parse(request);
            XElement arguments = invoke.Element("arguments");
            // A missing arguments element gives an empty array, not null.
            object[] values = arguments == null ? new object[0] : arguments.Elements().Select(DecodeValue).ToArray();
            // A missing name attribute makes FunctionName null, because the explicit string
            // conversion of a null XAttribute yields null instead of throwing.
            return new ExternalInterfaceCall((string)invoke.Attribute("name"), values);
        }

        public static string EncodeResult(object value)
        {
            return EncodeValue(value).ToString(SaveOptions.DisableFormatting);
        }

        public static object DecodeResult(string response)
        {
            return DecodeValue(XElement.Parse(response));
        }

        private static XElement EncodeValue(object value)
        {
            if (value == null)
                return new XElement("null");
            if (value is bool)
                return new XElement((bool)value ? "true" : "false");
            // Strings are tested before IEnumerable because a string enumerates its chars and
            // would otherwise encode as an array of characters.
            if (value is string)
                return new XElement("string", value);
            // Tested before IEnumerable for the same reason: a dictionary enumerates
            // DictionaryEntry items and would otherwise encode as an array of them.
            if (value is IDictionary)
            {
                XElement obj = new XElement("object");
                foreach (DictionaryEntry entry in (IDictionary)value)
                    obj.Add(new XElement("property", new XAttribute("id", entry.Key), EncodeValue(entry.Value)));
                return obj;
            }
            if (value is IEnumerable)
            {
                XElement array = new XElement("array");
                // Array ids run 0, 1, 2 in enumeration order; DecodeValue does not read them and
                // keeps document order instead.
                int index = 0;
                foreach (object item in (IEnumerable)value)
                    array.Add(new XElement("property", new XAttribute("id", index++), EncodeValue(item)));
                return array;
            }
            // Anything else is written as a number from its invariant-culture string, so 640
            // becomes <number>640</number> and 2.5 stays 2.5 under any thread culture.
            return new XElement("number", Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static object DecodeValue(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "string":
                    return element.Value;
                case "number":
                    // Every number decodes as double, so an int 640 that was encoded returns as
                    // 640.0.
                    return double.Parse(element.Value, CultureInfo.InvariantCulture);
                case "true":
                    return true;
                case "false":
                    return false;
                case "null":
                case "undefined":
                    return null;
                case "array":
                    // The value is the first child element of each property; ids are ignored, so
                    // element order alone sets the list order.
                    return new ArrayList(element.Elements("property").Select(p => DecodeValue(p.Elements().First())).ToList());
                case "object":
                    Hashtable properties = new Hashtable();
                    foreach (XElement property in element.Elements("property"))
                        properties[(string)property.Attribute("id")] = DecodeValue(property.Elements().First());
                    return properties;
                default:
                    // Any element name not listed above, such as date, throws FormatException.
                    throw new FormatException("Unknown ExternalInterface value: " + element.Name.LocalName);
            }
        }
    }
}
