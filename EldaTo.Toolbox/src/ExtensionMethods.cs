/*
 * Extension helpers for a WPF desktop toolbox, in five groups: list and byte-array searching and
 * slicing, rounding, rendering a user control to GIF or XPS bytes, reading and writing XML through
 * XPath-like paths, and converting between bytes and decimal, hex or text strings. The XML writers
 * build on each other: AddRootElement creates the document element, AddElement walks and extends a
 * slash-separated path beneath it, and AddAttribute sets attributes on the result. The typed XML
 * readers all go through GetValueAsString and then parse, turning failures into zero, false,
 * DateTime.MinValue or null. The text converters share Util.ExtendedASCII as their encoding, so
 * ToBytes and ToStr are meant to be used as a pair.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Printing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using UserControl = System.Windows.Controls.UserControl;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// Every member is a static extension method with no fields of its own; the only shared state
    /// touched is Util.Rnd and the process-wide PackageStore in ToGif, and Util.ExtendedASCII in
    /// the text converters.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns true if the text is in the provided list of strings.
        /// </summary>
        public static bool IsIn(this string text, params string[] set)
        {
            // Uses Enumerable.Contains with default string equality, so the match is
            // case-sensitive and ordinal; calling with no extra arguments gives an empty set and
            // returns false.
            return set.Contains(text);
        }

        /// <summary>
        /// Returns true if a list contains a sublist in the given order.
        /// </summary>
        public static bool ContainsList<T>(this List<T> List, List<T> SubList)
        {
            // The default comparer calls IEquatable<T>.Equals when T implements it, or
            // Object.Equals otherwise, so null elements compare safely against each other.
            var cmp = System.Collections.Generic.EqualityComparer<T>.Default;

            // An empty sublist counts as not contained, and a sublist longer than the list can
            // never fit.
            if (List == null || SubList == null || List.Count < SubList.Count || SubList.Count < 1)
            {
                return false;
            }

            // The last usable start index is Count - SubList.Count. Example: List [1,2,3,4] and
            // SubList [3,4] try starts 0 to 2; at i = 2, List[2] = 3 and List[3] = 4 both match,
            // so the method returns true.
            for (int i = 0; i <= List.Count - SubList.Count; i++)
            {
                // Only starts whose first element matches go on to the inner comparison of the
                // remaining elements.
                if (cmp.Equals(List[i], SubList[0]))
                {
                    bool match = true;

                    for (int j = 1; j < SubList.Count; j++)
                    {
                        if (!cmp.Equals(List[i + j], SubList[j]))
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rounds to nearest integer.
        /// </summary>
        public static int Round(this double number)
        {
            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4
            // before the cast to int.
            return (int)Math.Round(number);
        }

        /// <summary>
        /// Rounds a number to the specified number of fractional digits.
        /// </summary>
        public static double Round(this double number, int decimals)
        {
            return Math.Round(number, decimals);
        }

        /// <summary>
        /// Rounds a number up to the nearest integer, or if specified to a resolution.
        /// </summary>
        public static double Ceiling(this double number, double resolution = 1)
        {
            // Scales to units of the resolution, rounds up, then scales back. Example: 7.3 with
            // resolution 0.5 gives 14.6, which rounds up to 15, then 15 * 0.5 = 7.5.
            return Math.Ceiling(number / resolution) * resolution;
        }

        /// <summary>
        /// Rounds a number down to the nearest integer, or if specified to a resolution.
        /// </summary>
        public static double Floor(this double number, double resolution = 1)
        {
            // Same scaling as Ceiling but rounding down. Example: 7.3 with resolution 0.5 gives
            // 14.6, which rounds down to 14, then 14 * 0.5 = 7.0.
            return Math.Floor(number / resolution) * resolution;
        }

        /// <summary>
        /// Returns the zero-based position within the array of the first 
        /// occurrence of the specified subarray. If subarray is not in the 
        /// array, -1 is returned.
        /// </summary>
        public static int Pos(this byte[] array, byte[] subArray)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (subArray == null)
            {
                throw new ArgumentNullException("subArray");
            }

            // Empty input is an error rather than a -1 result; when both arrays are empty the
            // message names "array" because that case is tested first.
            if (array.Length == 0 || subArray.Length == 0)
            {
                throw new ArgumentException("Argument " + (array.Length == 0 ? "array" : "subArray") + " is empty.");
            }

            if (subArray.Length > array.Length)
            {
                return -1;
            }

            int subArrayLength = subArray.Length;

            // The last start position where the whole subarray still fits inside the array.
            int length = array.Length - subArrayLength;

            // Naive scan from each start position. Example: array [1,2,3,2,3] and subArray [2,3]
            // give length 3; i = 0 fails at once, and at i = 1 j runs to 2, so 1 is returned.
            for (int i = 0; i <= length; i++)
            {
                int j = 0;

                for (; j < subArrayLength; j++)
                {
                    if (subArray[j] != array[i + j])
                    {
                        break;
                    }
                }

                // j reaches subArrayLength only if the inner loop ran to the end without a
                // mismatch.
                if (j == subArrayLength)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns portion of the array.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int start, int count)
        {
            // A negative count fails at this allocation, and a range past the end of the source
            // throws IndexOutOfRangeException inside the loop.
            T[] result = new T[count];

            for (int i = 0; i < count; i++)
            {
                result[i] = array[start + i];
            }

            return result;
        }

        /// <summary>
        /// Returns portion of the array in reversed order.
        /// </summary>
        public static T[] SubArrayReversed<T>(this T[] array, int start, int count)
        {
            T[] result = new T[count];

            for (int i = 0; i < count; i++)
            {
                // Reads the range from its end backwards. Example: [a,b,c,d,e] with start 1 and
                // count 3 fills result with d, c, b.
                result[i] = array[start + count - i - 1];
            }

            return result;
        }

        /// <summary>
        /// Converts the user control to GIF and returns the byte array of it.
        /// </summary>
        public static byte[] ToGif(this UIElement ControlToPrint)
        {
            byte[] result = null;

            // Wraps the control in a single-page FixedDocument sized to the control, so the XPS
            // writer can paginate it; the control must be a UserControl, because the as-casts
            // below yield null for anything else.
            FixedDocument document = new FixedDocument();
            PageContent pageContent = new PageContent();
            FixedPage firstPage = new FixedPage();

            firstPage.Width = (ControlToPrint as UserControl).Width;
            firstPage.Height = (ControlToPrint as UserControl).Height;
            // Adding the control makes the page its parent, so the control must not already sit
            // inside another visual tree, or the add throws.
            firstPage.Children.Add(ControlToPrint);

            ((IAddChild)pageContent).AddChild(firstPage);
            document.Pages.Add(pageContent);

            using (MemoryStream ms = new MemoryStream())
            {
                using (Package package = Package.Open(ms, FileMode.Create))
                {
                    // Gives the in-memory package a URI that is random per call, so concurrent or
                    // repeated calls are unlikely to register two packages under the same key in
                    // the process-wide PackageStore.
                    string memoryStreamName = "memorystream://myXps" + Util.Rnd.Next(10000000).ToString() + ".xps";

                    Uri packageUri = new Uri(memoryStreamName);

                    // XpsDocument finds a package opened on a stream through its registered URI,
                    // so registration must happen before the XpsDocument is created; it is removed
                    // again further down.
                    PackageStore.AddPackage(packageUri, package);

                    using (XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.Maximum, memoryStreamName))
                    {
                        XpsDocumentWriter documentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                        // The document is first written into XPS and then read back through
                        // GetFixedDocumentSequence, so page 0 is the laid-out page visual that can
                        // be rendered.
                        documentWriter.Write(document.DocumentPaginator);

                        DocumentPage documentPage = xpsDocument.GetFixedDocumentSequence().DocumentPaginator.GetPage(0);

                        // Renders at 96 DPI, so one WPF device-independent unit maps to one pixel
                        // and the bitmap has the page's width and height in pixels.
                        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)documentPage.Size.Width,
                            (int)documentPage.Size.Height, 96d, 96d, PixelFormats.Default);
                        bitmap.Render(documentPage.Visual);

                        BitmapEncoder encoder = new GifBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));

                        using (MemoryStream ms2 = new MemoryStream())
                        {
                            encoder.Save(ms2);
                            result = ms2.ToArray();
                        }

                        // Unregisters the URI added above; this runs only on the success path,
                        // because it is not inside a finally block.
                        PackageStore.RemovePackage(packageUri);

                        xpsDocument.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the user control to XPS and returns the byte array of it.
        /// </summary>
        public static byte[] ToXps(this UIElement ControlToPrint)
        {
            // Builds the same single-page FixedDocument as ToGif, with the same need for a
            // UserControl that has no existing parent.
            FixedDocument document = new FixedDocument();
            PageContent pageContent = new PageContent();
            FixedPage firstPage = new FixedPage();

            firstPage.Width = (ControlToPrint as UserControl).Width;
            firstPage.Height = (ControlToPrint as UserControl).Height;

            firstPage.Children.Add(ControlToPrint);

            ((IAddChild)pageContent).AddChild(firstPage);
            document.Pages.Add(pageContent);

            using (MemoryStream ms = new MemoryStream())
            {
                using (Package package = Package.Open(ms, FileMode.Create))
                {
                    using (XpsDocument xpsDocument = new XpsDocument(package))
                    {
                        XpsDocumentWriter documentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                        documentWriter.Write(document.DocumentPaginator);

                        // Both the XpsDocument and the package are closed before ToArray, so their
                        // parts are flushed into the memory stream; reading ms earlier would
                        // return an incomplete package.
                        xpsDocument.Close();
                        package.Close();

                        return ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Returns BitmapImage from a Bitmap.
        /// </summary>
        public static BitmapImage ToBitmapImage(this System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Goes through PNG in memory so the WPF BitmapImage decoder can read the GDI+
                // bitmap, including any transparency.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;

                BitmapImage result = new BitmapImage();

                result.BeginInit();
                result.StreamSource = ms;
                // OnLoad decodes the whole image during EndInit, so the result no longer needs the
                // stream once the using block disposes it.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.EndInit();
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that created it.
                result.Freeze();

                return result;
            }
        }

        /// <summary>
        /// Converts an image to JPEG and adjust the quality.
        /// </summary>
        /// <param name="quality">0 to 100</param>
        public static Image ToJpeg(this Image source, long quality)
        {
            ImageCodecInfo encoderInfo = null;
            EncoderParameters encoderParameters;
            EncoderParameter encoderParameter;

            // Searches the codec list for the entry whose format ID is JPEG; if none is found,
            // encoderInfo stays null.
            foreach (ImageCodecInfo ici in System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders())
            {
                if (ici.FormatID == ImageFormat.Jpeg.Guid)
                {
                    encoderInfo = ici;
                }
            }

            encoderParameters = new EncoderParameters(1);
            // Quality is passed as a long, which is the type the JPEG Quality encoder parameter
            // accepts; the documented range is 0 to 100.
            encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            encoderParameters.Param[0] = encoderParameter;

            Stream stream = new MemoryStream();
            // The stream holds the encoded JPEG and is not disposed here, because a Bitmap created
            // from a stream needs that stream for as long as the bitmap is in use.
            source.Save(stream, encoderInfo, encoderParameters);

            return new Bitmap(stream);
        }

        /// <summary>
        /// Returns 32 bit checksum of an object. 
        /// It is useful to confirm if an object is changed.
        /// </summary>
        public static uint Checksum<T>(this T obj)
        {
            // A null object has checksum 0, which no serialized object can produce, because even
            // "{}" has a non-zero byte sum.
            if (obj == null)
            {
                return 0;
            }

            MemoryStream ms = new MemoryStream();

            // A fixed date format keeps DateTime members serializing the same way each time, so an
            // unchanged object keeps the same checksum.
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings()
            {
                DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat("yyyy-MM-ddTHH:mm:ss.fff")
                {
                    DateTimeStyles = DateTimeStyles.AssumeUniversal
                }
            };

            // Serializes using the runtime type rather than T, so members of derived types are
            // included; the type must be serializable by DataContractJsonSerializer, or
            // WriteObject throws.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType(), settings);
            serializer.WriteObject(ms, obj);

            uint result = 0;

            ms.Position = 0;

            // The checksum is the plain sum of the JSON bytes, so it does not depend on their
            // order: two serializations that hold the same bytes in a different order give the
            // same value.
            while (ms.Position < ms.Length)
            {
                result += (uint)ms.ReadByte();
            }

            return result;
        }

        /// <summary>
        /// Returns true if an element is at least partially inside the visisble portion of another element.
        /// </summary>
        public static bool IsAtLeastPartiallyVisible(this FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
            {
                return false;
            }

            // Maps the element's own bounds into the container's coordinate space;
            // TransformToAncestor throws if container is not an ancestor of element.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));

            // The container's visible area is taken as its own bounds at the origin of its
            // coordinate space.
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

            // Any overlap between the mapped bounds and the container's area counts as partially
            // visible.
            return rect.IntersectsWith(bounds);
        }

        /// <summary>
        /// Returns true if an element is entirely inside the visisble portion of another element.
        /// </summary>
        public static bool IsFullyVisible(this FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
            {
                return false;
            }

            // Same coordinate mapping as IsAtLeastPartiallyVisible; the difference is the
            // containment test below.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));

            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

            // True only when the whole element rectangle lies inside the container rectangle.
            return rect.Contains(bounds);
        }

        /// <summary>
        /// Returns the number of nodes that match the XPath expression.
        /// </summary>
        public static int Count(this XmlNode node, string xpath)
        {
            if (node == null)
            {
                throw new Exception("Node is null.");
            }

            // An invalid XPath expression throws here; nothing in this method catches it.
            return node.SelectNodes(xpath).Count;
        }

        /// <summary>
        /// Returns true if there is a node that match the XPath expression.
        /// </summary>
        public static bool Exists(this XmlNode node, string xpath)
        {
            // A null node throws from Count, so Exists never returns false for a null node.
            return node.Count(xpath) > 0;
        }

        /// <summary>
        /// Adds the root element to the xml document.
        /// </summary>
        public static XmlElement AddRootElement(this XmlDocument doc, string name)
        {
            if (doc == null)
            {
                throw new Exception("Document is null.");
            }

            // An XmlDocument can hold only one document element, so a second root is rejected up
            // front.
            if (doc.DocumentElement != null)
            {
                throw new Exception("Document already have a root element.");
            }

            if (name == "")
            {
                throw new Exception("Root element name must not be empty.");
            }

            // Slash and @ are rejected because AddElement and AddAttribute treat them as path and
            // attribute markers.
            if (name.Contains('/'))
            {
                throw new Exception("Root element name must not contain /.");
            }

            if (name.Contains('@'))
            {
                throw new Exception("Root element name must not contain @.");
            }

            XmlElement element = doc.CreateElement(name);
            doc.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Adds an element to the xml document.
        /// Hierarchical elements are specified by path delimeted by / character.
        /// The elements are added recursively and automatically.
        /// </summary>
        public static XmlElement AddElement(this XmlElement parent, string xpath)
        {
            if (parent == null)
            {
                throw new Exception("Element is null.");
            }

            if (xpath == "")
            {
                throw new Exception("Element path must not be empty.");
            }

            if (xpath.Contains('@'))
            {
                throw new Exception("Element path must not contain @.");
            }

            // Leading and trailing spaces and slashes are removed, so "/a/b/" is handled as "a/b".
            xpath = xpath.Trim(' ', '/');

            // Path with more than one step: split off the first step, reuse or create that child,
            // then recurse on the rest. Example: "a/b/c" gives element0 "a" and elementN "b/c";
            // the next call gives "b" and "c", and the last call creates "c".
            if (xpath.Contains("/"))
            {
                string element0 = xpath.Substring(0, xpath.IndexOf("/"));
                string elementN = xpath.Substring(xpath.IndexOf("/") + 1);

                // An existing first matching child is reused, so intermediate elements are shared
                // between calls and not duplicated.
                XmlElement el = parent.SelectSingleNode(element0) as XmlElement;

                if (el == null)
                {
                    // A step such as "item[2]" selects an existing element by its predicate; if
                    // none matches, the predicate is dropped and a plain "item" element is created
                    // and appended.
                    if (element0.Contains("["))
                    {
                        element0 = element0.Substring(0, element0.IndexOf("["));
                    }

                    el = parent.OwnerDocument.CreateElement(element0);
                    parent.AppendChild(el);
                }

                return AddElement(el, elementN);
            }
            else
            {
                // The last step is always created new, even when an element of that name exists,
                // so repeated calls with the same path add sibling elements.
                XmlElement last = parent.OwnerDocument.CreateElement(xpath);
                parent.AppendChild(last);
                return last;
            }
        }

        /// <summary>
        /// Adds an element and its value to the xml document.
        /// Hierarchical elements are specified by path delimeted by / character.
        /// The elements are added recursively and automatically.
        /// </summary>
        public static XmlElement AddElement(this XmlElement parent, string xpath, string value)
        {
            if (parent == null)
            {
                throw new Exception("Element is null.");
            }

            if (value == null)
            {
                throw new Exception("Value is null.");
            }

            // The element returned is always a newly created leaf, because the single-argument
            // AddElement creates the last step.
            XmlElement element = parent.AddElement(xpath);

            if (element.InnerText != value)
            {
                // Setting InnerText replaces any child nodes with one text node; it is written
                // only when the text differs.
                element.InnerText = value;
            }

            return element;
        }

        /// <summary>
        /// Adds an atribute with the provided name and value.
        /// </summary>
        public static XmlAttribute AddAttribute(this XmlElement parent, string name, string value, bool skipNull = true)
        {
            if (parent == null)
            {
                throw new Exception("Element is null.");
            }

            if (name == null)
            {
                throw new Exception("Attribute name is null.");
            }

            if (name == "")
            {
                throw new Exception("Attribute name must not be empty.");
            }

            if (name.Contains('@'))
            {
                throw new Exception("Attribute name must not contain @.");
            }

            if (name.Contains('/'))
            {
                throw new Exception("Attribute name must not contain /.");
            }

            // With skipNull (the default), a null value leaves the element untouched and returns
            // null instead of an attribute.
            if (value == null)
            {
                if (skipNull)
                {
                    return null;
                }
                else
                {
                    throw new Exception("Value is null.");
                }
            }

            // Looks up an existing attribute of this name first, so calling again updates the
            // value in place and never adds a duplicate.
            XmlAttribute attr = parent.SelectSingleNode("@" + name) as XmlAttribute;

            if (attr == null)
            {
                attr = parent.OwnerDocument.CreateAttribute(name);
                parent.Attributes.Append(attr);
            }

            if (attr.Value != value)
            {
                attr.Value = value;
            }

            return attr;
        }

        /// <summary>
        /// Copy XML element and its attributes to another XML document.
        /// </summary>
        public static XmlElement CloneTo(this XmlElement element, XmlDocument ownerOfClone)
        {
            if (element == null)
            {
                throw new Exception("Element is null.");
            }

            // The new element is created by ownerOfClone but not appended; the caller must insert
            // it where it belongs.
            XmlElement newElement = ownerOfClone.CreateElement(element.Name);

            // Attribute values are never null, so AddAttribute copies each one; only names and
            // values are carried over.
            foreach (XmlAttribute attribute in element.Attributes)
            {
                newElement.AddAttribute(attribute.Name, attribute.Value);
            }

            // Child elements are not copied as elements: InnerText flattens all descendant text
            // into one text node of the clone.
            newElement.InnerText = element.InnerText;

            return newElement;
        }

        /// <summary>
        /// Gets the value as a string (never null).
        /// </summary>
        public static string GetValueAsString(this XmlNode node)
        {
            if (node == null)
            {
                throw new Exception("Node is null.");
            }

            try
            {
                string value = "";

                // Only attributes and elements yield a value; other node kinds, such as text or
                // comment nodes, return the empty string.
                if (node is XmlAttribute)
                {
                    value = (node as XmlAttribute).Value;
                }

                if (node is XmlElement)
                {
                    value = (node as XmlElement).InnerText;
                }

                return value;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the value as a string (never null).
        /// </summary>
        public static string GetValueAsString(this XmlNode node, string xpath)
        {
            if (node == null)
            {
                throw new Exception("Node is null.");
            }

            try
            {
                string value = "";

                // An invalid XPath throws here and is caught below, returning the empty string,
                // the same as when nothing is selected.
                XmlNode selected = node.SelectSingleNode(xpath);

                if (selected != null)
                {
                    if (selected is XmlAttribute)
                    {
                        value = (selected as XmlAttribute).Value;
                    }

                    if (selected is XmlElement)
                    {
                        value = (selected as XmlElement).InnerText;
                    }
                }

                return value;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the value as Int32 (zero on error).
        /// </summary>
        public static int GetValueAsInt32(this XmlNode node)
        {
            try
            {
                // The null-node exception from GetValueAsString is thrown inside this try, so a
                // null node returns 0 as well. int.Parse uses the current culture.
                return int.Parse(GetValueAsString(node));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value as Int32 (zero on error).
        /// </summary>
        public static int GetValueAsInt32(this XmlNode node, string path)
        {
            // Unlike the single-argument overload, this call is outside the try block, so a null
            // node throws instead of returning 0.
            string value = GetValueAsString(node, path);

            // Empty or whitespace values return 0 directly, without parsing.
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            try
            {
                return int.Parse(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value as Double (zero on error).
        /// </summary>
        public static double GetValueAsDouble(this XmlNode node)
        {
            try
            {
                // The invariant culture makes "." the decimal separator whatever the machine's
                // regional settings are, so "1.5" reads as 1.5.
                return double.Parse(GetValueAsString(node), NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value as Double (zero on error).
        /// </summary>
        public static double GetValueAsDouble(this XmlNode node, string path)
        {
            // Called outside the try, so a null node throws here, as in GetValueAsInt32 with a
            // path.
            string value = GetValueAsString(node, path);

            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            try
            {
                return double.Parse(value, NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value as Boolean (false on error).
        /// </summary>
        public static bool GetValueAsBoolean(this XmlNode node)
        {
            try
            {
                // bool.Parse accepts only "True" or "False", ignoring case and surrounding white
                // space; "1" or "yes" fail and return false.
                return bool.Parse(GetValueAsString(node));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value as Boolean (false on error).
        /// </summary>
        public static bool GetValueAsBoolean(this XmlNode node, string path)
        {
            // Called outside the try, so a null node throws rather than returning false.
            string value = GetValueAsString(node, path);

            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                return bool.Parse(value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value as DateTime (minimum value on error).
        /// </summary>
        public static DateTime GetValueAsDateTime(this XmlNode node)
        {
            try
            {
                // DateTime.Parse uses the current culture, so the same text can parse differently
                // on machines with different settings.
                return DateTime.Parse(GetValueAsString(node));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the value as DateTime (minimum value on error).
        /// </summary>
        public static DateTime GetValueAsDateTime(this XmlNode node, string path)
        {
            try
            {
                // Here the lookup is inside the try, so a null node returns DateTime.MinValue
                // instead of throwing.
                return DateTime.Parse(GetValueAsString(node, path));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the value as a string (null on error).
        /// </summary>
        public static string GetValueAsStringNullable(this XmlNode node)
        {
            if (node == null)
            {
                throw new Exception("Node is null.");
            }

            try
            {
                // Starts as null, so nodes that are neither attribute nor element return null; an
                // empty element returns "" because, unlike the path overload, there is no
                // white-space check.
                string value = null;

                if (node is XmlAttribute)
                {
                    value = (node as XmlAttribute).Value;
                }

                if (node is XmlElement)
                {
                    value = (node as XmlElement).InnerText;
                }

                return value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as a string (null on error).
        /// </summary>
        public static string GetValueAsStringNullable(this XmlNode node, string xpath)
        {
            if (node == null)
            {
                throw new Exception("Node is null.");
            }

            try
            {
                string value = null;

                XmlNode selected = node.SelectSingleNode(xpath);

                if (selected != null)
                {
                    if (selected is XmlAttribute)
                    {
                        value = (selected as XmlAttribute).Value;
                    }

                    if (selected is XmlElement)
                    {
                        value = (selected as XmlElement).InnerText;
                    }
                }

                // With a path, an empty or white-space value is treated as absent and returned as
                // null.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }

                return value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as Int32 (null on error).
        /// </summary>
        public static int? GetValueAsInt32Nullable(this XmlNode node)
        {
            try
            {
                // An empty value makes int.Parse throw, so empty text, a null node and bad text
                // all give null.
                return int.Parse(GetValueAsString(node));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as Int32 (null on error).
        /// </summary>
        public static int? GetValueAsInt32Nullable(this XmlNode node, string path)
        {
            try
            {
                // The lookup is inside the try, so a null node or invalid XPath also give null.
                return int.Parse(GetValueAsString(node, path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as Double (null on error).
        /// </summary>
        public static double? GetValueAsDoubleNullable(this XmlNode node)
        {
            try
            {
                // Uses the invariant culture like GetValueAsDouble; any failure, including a null
                // node, gives null.
                return double.Parse(GetValueAsString(node), NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as Double (null on error).
        /// </summary>
        public static double? GetValueAsDoubleNullable(this XmlNode node, string path)
        {
            try
            {
                return double.Parse(GetValueAsString(node, path), NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as Boolean (null on error).
        /// </summary>
        public static bool? GetValueAsBooleanNullable(this XmlNode node)
        {
            try
            {
                // The same bool.Parse rules as GetValueAsBoolean apply, but failures give null
                // instead of false.
                return bool.Parse(GetValueAsString(node));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as Boolean (null on error).
        /// </summary>
        public static bool? GetValueAsBooleanNullable(this XmlNode node, string path)
        {
            try
            {
                return bool.Parse(GetValueAsString(node, path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as DateTime (null on error).
        /// </summary>
        public static DateTime? GetValueAsDateTimeNullable(this XmlNode node)
        {
            try
            {
                // Parses with the current culture; empty text or a null node give null.
                return DateTime.Parse(GetValueAsString(node));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value as DateTime (null on error).
        /// </summary>
        public static DateTime? GetValueAsDateTimeNullable(this XmlNode node, string path)
        {
            // Unlike the other path-based nullable readers, this lookup is outside the try, so a
            // null node throws.
            string value = GetValueAsString(node, path);

            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                return DateTime.Parse(value);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the byte array to string of decimal numbers.
        /// </summary>
        public static string ToDec(this byte[] data, string delimiter = null)
        {
            // Null or empty input gives null rather than an empty string.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            // Each byte is right-aligned to width 3. Example: [7, 255] with delimiter "," gives "
            // 7,255"; a null delimiter joins with nothing.
            return string.Join(delimiter, data.Select(b => b.ToString().PadLeft(3, ' ')));
        }

        /// <summary>
        /// Decodes bytes with Util.ExtendedASCII, can replace characters outside printable ASCII,
        /// and can insert a delimiter between characters; null or empty input gives null.
        /// </summary>
        public static string ToStr(this byte[] data, string ctrlCharReplacement = null, string delimiter = null)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            string result = Util.ExtendedASCII.GetString(data);

            if (!string.IsNullOrEmpty(ctrlCharReplacement))
            {
                // Each character outside 0x20 to 0x7E, including control characters and characters
                // above 0x7E, is replaced separately by the replacement string.
                result = Regex.Replace(result, @"[^\x20-\x7E]", ctrlCharReplacement);
            }

            if (string.IsNullOrEmpty(delimiter))
            {
                return result;
            }

            // Appends the delimiter after each matched character except the last, because the
            // lookahead rejects the end of the string. Example: "ABC" with "-" gives "A-B-C".
            return Regex.Replace(result, ".{1}(?!$)", "$0" + delimiter);
        }

        /// <summary>
        /// Encodes with the same Util.ExtendedASCII encoding that ToStr decodes with; null or empty
        /// input gives null.
        /// </summary>
        public static byte[] ToBytes(this string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            return Util.ExtendedASCII.GetBytes(data);
        }

        /// <summary>
        /// Converts the byte array to string of hexadecimal numbers.
        /// </summary>
        public static string ToHex(this byte[] data, string delimiter = null)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            // BitConverter gives upper-case pairs joined by hyphens, such as "0A-FF"; replacing
            // the hyphen with a null delimiter removes it, giving "0AFF", and " " gives "0A FF".
            return BitConverter.ToString(data).Replace("-", delimiter);
        }

        /// <summary>
        /// Converts a string of hexadecimal numbers to byte array.
        /// </summary>
        public static byte[] ToBytesFromHex(this string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return null;
            }

            // Spaces and hyphens are removed, so output from ToHex with either delimiter can be
            // read back.
            data = data.Replace(" ", "").Replace("-", "");

            if (data.Length % 2 != 0)
            {
                // An odd digit count gets a leading zero. Example: "ABC" becomes "0ABC" and yields
                // [0x0A, 0xBC].
                data = "0" + data;
            }

            int NumberChars = data.Length;

            byte[] bytes = new byte[NumberChars / 2];

            for (int i = 0; i < NumberChars; i += 2)
            {
                // Each pair of characters is parsed as base 16; a character that is not a hex
                // digit makes Convert.ToByte throw a FormatException.
                bytes[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// Encodes the string with Util.ExtendedASCII, then formats the bytes as hex separated by
        /// single spaces by default; a null or empty string passes null through both steps and
        /// returns null.
        /// </summary>
        public static string ToHex(this string str, string delimiter = " ")
        {
            return str.ToBytes().ToHex(delimiter);
        }
    }
}
