/*
 * Turns WPF elements into a PDF whose pages are images. Each element is put on a fixed page,
 * written to an in-memory XPS package, and rendered to a BMP. Those bitmaps are then drawn one per
 * page into a PdfSharp document, which is saved to a byte array, so any text ends up as pixels.
 */
namespace VelteRa3
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;
    using System.Windows.Xps;
    using System.Windows.Xps.Packaging;
    using System.Windows.Markup;
    using PdfSharp.Drawing;
    using PdfSharp.Pdf;

    public static class Pdf
    {
        public static byte[] Create(UIElement page)
        {
            return Pdf.Create(new UIElement[] { page });
        }
        public static byte[] Create(UIElement[] pages)
        {
            byte[] data = null;
            // Every element is turned into a bitmap before the PDF is opened, and pages keep the
            // order of the input array.
            List<byte[]> pagesBmp = new List<byte[]>();
            foreach (UIElement page in pages)
            {
                pagesBmp.Add(SaveToBitmap(page));
            }
            using (PdfDocument doc = new PdfDocument())
            {
                foreach (byte[] pageData in pagesBmp)
                {
                    AddBitmapPage(doc, pageData);
                }
                using (MemoryStream mm = new MemoryStream())
                {
                    doc.Save(mm);
                    // ToArray copies the saved bytes out, so the result stays usable after the
                    // stream and document are disposed.
                    data = mm.ToArray();
                }
            }
            return data;
        }

        /// <summary>
        /// The page size is copied from the element's Width and Height, so it must be a
        /// FrameworkElement with both values set.
        /// </summary>
        public static byte[] SaveToBitmap(UIElement ControlToPrint)
        {
            byte[] data = null;
            // Create visual.
            FixedDocument doc = new FixedDocument();
            PageContent content = new PageContent();
            FixedPage page = new FixedPage();

            page.Width = (ControlToPrint as FrameworkElement).Width;
            page.Height = (ControlToPrint as FrameworkElement).Height;

            // This gives the element a new parent, so it must not already be the child of another
            // element.
            page.Children.Add(ControlToPrint);
            ((IAddChild)content).AddChild(page);
            doc.Pages.Add(content);

            // Layout visual.
            using (MemoryStream stream = new MemoryStream())
            {
                using (Package package = Package.Open(stream, FileMode.Create))
                {
                    // A random number varies the URI between calls, because PackageStore keys
                    // registered packages by URI and the XPS document reads its parts through it.
                    String packageUriString = "memorystream://myXps" + App.Rnd.Next(10000000) + ".xps";
                    Uri packageUri = new Uri(packageUriString);
                    PackageStore.AddPackage(packageUri, package);

                    using (XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.Maximum, packageUriString))
                    {
                        XpsDocumentWriter xw = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                        xw.Write(doc.DocumentPaginator);

                        FixedDocumentSequence fixedDocumentSequence = xpsDocument.GetFixedDocumentSequence();
                        // Only page 0 is rendered, which matches the single FixedPage built above.
                        DocumentPage documentPage = fixedDocumentSequence.DocumentPaginator.GetPage(0);
                        // At 96 DPI one device-independent unit is one pixel, so an element 794 by
                        // 1123 gives a 794 by 1123 bitmap, and fractions are dropped by the int
                        // cast.
                        RenderTargetBitmap rtb = new RenderTargetBitmap((int)documentPage.Size.Width, (int)documentPage.Size.Height, 96, 96, System.Windows.Media.PixelFormats.Default);
                        rtb.Render(documentPage.Visual);

                        BitmapEncoder encoder = new BmpBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(rtb));
                        using (MemoryStream mm = new MemoryStream())
                        {
                            encoder.Save(mm);
                            data = mm.ToArray();
                        }

                        PackageStore.RemovePackage(packageUri);
                        xpsDocument.Close();
                    }
                }
            }
            return data;
        }

        private static void AddBitmapPage(PdfDocument doc, byte[] pageBuffer)
        {
            PdfPage page = doc.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page, PdfSharp.Drawing.XGraphicsUnit.Millimeter);
            using (MemoryStream ms = new MemoryStream(pageBuffer))
            {
                XImage img = XImage.FromStream(ms);
                // In millimeter units, the image is stretched from the top-left corner to 209 by
                // 296 whatever its own aspect ratio.
                gfx.DrawImage(
                                img,
                                0,
                                0,
                                209,
                                296
                            );
            }
        }
    }
}
