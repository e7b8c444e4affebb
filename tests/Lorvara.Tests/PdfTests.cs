/*
 * Builds a two-page PDF from JPEG pages with LorvaraPDF and checks the result with the pdfinfo and
 * pdfimages tools, then checks the bounds rule of AddToBuffer. Each page is sized as its pixel
 * count divided by its resolution, and the image is drawn to fill the page.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lorvara.PDF;
using Xunit;

namespace Lorvara.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// Runs an external tool with a single argument string and returns its output; the test
        /// fails if the tool exits with a non-zero code.
        /// </summary>
        private static string Tool(string name, string file)
        {
            var psi = new ProcessStartInfo(name, file) { RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        [Fact]
        public void LorvaraPDF_BuildsAJobPdfAsTheTrayProgramDoes()
        {
            // Pages as the driver hands them: image, pixel size and resolution.
            var pages = new[] { (File: NetTests.DataPath("pdf", "page1.jpg"), Width: 170, Height: 220, Dpi: 40), (File: NetTests.DataPath("pdf", "page2.jpg"), Width: 200, Height: 100, Dpi: 50) };
            var file = Path.GetTempFileName();
            using (var pdf = new LorvaraPDF())
            {
                // These two information entries are the ones pdfinfo later reports as Creator and
                // Producer.
                pdf.SetInformation(5, "TALVETOR");
                pdf.SetInformation(6, "TALVETOR");
                pdf.SetOrigin(1);
                for (var page = 0; page < pages.Length; page++)
                {
                    // The first page already exists; each later page is created and selected
                    // before it is sized.
                    if (page > 0)
                        pdf.SelectPage(pdf.NewPage());
                    // Page size is pixels divided by resolution, and the sizes pdfinfo must report
                    // show that the result is taken as inches: 170/40 = 4.25 and 220/40 = 5.5 give
                    // 306 by 396 points at 72 points per inch, and page two's 4 by 2 inches give
                    // 288 by 144.
                    double width = (double)pages[page].Width / pages[page].Dpi, height = (double)pages[page].Height / pages[page].Dpi;
                    pdf.SetMeasurementUnits(2);
                    pdf.SetPageDimensions(width, height);
                    // The image is added from its file bytes and selected, then drawn from the
                    // origin over the whole page.
                    pdf.SelectImage(pdf.AddImageFromString(File.ReadAllBytes(pages[page].File), 0));
                    pdf.DrawImage(0, 0, width, height);
                }
                // SaveToFile is expected to return 1 on success.
                Assert.Equal(1, pdf.SaveToFile(file));
            }

            var info = Tool("pdfinfo", $"-f 1 -l 2 \"{file}\"");
            Assert.Contains("Creator:         TALVETOR", info);
            Assert.Contains("Producer:        TALVETOR", info);
            Assert.Contains("Pages:           2", info);
            Assert.Matches(@"Page    1 size:\s+306 x 396 pts", info);
            Assert.Matches(@"Page    2 size:\s+288 x 144 pts", info);
            var images = Tool("pdfimages", $"-list \"{file}\"");
            // pdfimages lists each image on its page with its own pixel size, so the JPEGs must be
            // embedded at their original 170x220 and 200x100.
            Assert.Matches(@"\n\s+1\s+0 image\s+170\s+220 ", images);
            Assert.Matches(@"\n\s+2\s+1 image\s+200\s+100 ", images);
        }

        [Fact]
        public void AddToBuffer_TakesAnEmptyRangeAtTheEnd()
        {
            using (var pdf = new LorvaraPDF())
            using (var buffer = pdf.CreateSafeBuffer(4))
            {
                var data = new byte[] { 1, 2, 3, 4 };
                // The range (4, 0) is the empty range at the end of the four-byte array and is
                // accepted; (3, 2) reaches past the end of the array and throws.
                Assert.Equal(0, pdf.AddToBuffer(buffer, data, 4, 0));
                Assert.Equal(2, pdf.AddToBuffer(buffer, data, 2, 2));
                Assert.Throws<ArgumentOutOfRangeException>(() => pdf.AddToBuffer(buffer, data, 3, 2));
            }
        }
    }
}
