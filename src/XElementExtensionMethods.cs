using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

namespace AEWebReports
{
    /// <summary>
    /// This class is used to extend the functionality of XElement code and convert the XML nodes to identified types
    /// </summary>
    public static class XElementExtensionMethods
    {
        /// <summary>
        /// This function will convert the node into its inner text
        /// </summary>
        /// <typeparam name="T">The generic type that is going to be returned from this method</typeparam>
        /// <param name="Element">The XML node that is going to be parsed to inner text</param>
        /// <param name="name">the tag whose inner text we want</param>
        /// <returns>The inner text converted to the mentioned type. This function supports int , boolean , Datetime and string textypes</returns>
        public static T ElementValue<T>(this XElement Element, string name)
        {
            // A null element, a missing node or a failed conversion all give default(T), e.g. 0,
            // false, DateTime.MinValue or null.
            if (Element != null)
            {
                // A path such as "a/b/c" is followed one level at a time: "a", then "b/c".
                string[] nodechain = name.Split('/');
                if (nodechain.Length > 1)
                {
                    return ElementValue<T>(Element.Element(nodechain[0]), name.Substring(nodechain[0].Length + 1));
                }

                XElement result = Element.Element(name);
                if (result != null)
                {
                    try
                    {
                        // Only int, bool, DateTime and string are converted; any other T falls
                        // through to default(T).
                        if (typeof(T) == typeof(Int32))
                            return (T)(object)Convert.ToInt32(result.Value);

                        // Booleans are stored as numbers: "0" gives false, any other unsigned
                        // value gives true, and "true" fails to convert and gives false.
                        if (typeof(T) == typeof(bool))
                            return (T)(object)Convert.ToBoolean(Convert.ToUInt32(result.Value));

                        // Dates must match exactly, e.g. "03/15/2014 08:05:09"; a 12-hour or
                        // culture-specific form fails and gives DateTime.MinValue.
                        if (typeof(T) == typeof(DateTime))
                            return (T)(object)DateTime.ParseExact(result.Value, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                        if (typeof(T) == typeof(String))
                            return (T)(object)result.Value;
                    }
                    catch
                    {
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// This function will convert the XML attribute to its corresponding internal data
        /// </summary>
        /// <typeparam name="T">The generic type that user wants the output to be</typeparam>
        /// <param name="Element">The XML element that needs to be parsed</param>
        /// <param name="name">The attribute name whose value needs to be converted to internal data type</param>
        /// <returns>The attribute value converted to given type. This function supports int , boolean , Datetime and string textypes</returns>
        public static T AttributeValue<T>(this XElement Element, XName name)
        {
            // Same conversion rules as ElementValue, but for one attribute on this element; no
            // path is followed.
            if (Element != null)
            {
                XAttribute result = Element.Attribute(name);
                if (result != null)
                {
                    try
                    {
                        if (typeof(T) == typeof(Int32))
                            return (T)(object)Convert.ToInt32(result.Value);

                        // "1" gives true and "0" gives false; text such as "true" fails and gives
                        // false.
                        if (typeof(T) == typeof(bool))
                            return (T)(object)Convert.ToBoolean(Convert.ToUInt32(result.Value));

                        // Needs the exact "MM/dd/yyyy HH:mm:ss" form with a 24-hour clock.
                        if (typeof(T) == typeof(DateTime))
                            return (T)(object)DateTime.ParseExact(result.Value, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                        if (typeof(T) == typeof(String))
                            return (T)(object)result.Value;
                    }
                    catch
                    {
                    }
                }
            }
            return default(T);
        }       
    }
}
