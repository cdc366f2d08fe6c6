/*
 * Checks the number extraction and the file-type mapping that the call and fax features use.
 */
using System.Linq;
using Common;
using Xunit;

namespace Core.Tests
{
    /// <summary>The rules that the outgoing call (a number from the selected text) and the faxes (file types) rest on.</summary>
    public class CommonTests
    {
        [Fact]
        public void PhoneFinderTakesTheNumbersOutOfText()
        {
            var phones = PhoneFinder.FindPhones("Jane Roe, mobile +1 (555) 123-4567, office 555.765.4321, room 12");
            // Spaces, brackets, dashes and dots are dropped and a leading plus is kept; short
            // digit runs such as "12" are not taken as numbers.
            Assert.Equal(new[] { "+15551234567", "5557654321" }, phones.Select(p => p.PhoneNumber));
            Assert.Empty(PhoneFinder.FindPhones("no number here, only 42"));
        }

        [Fact]
        public void FaxFileTypesMapToMimeTypesAndBackToAnExtensionWithoutItsDot()
        {
            // The extension is matched in any case and the rest of the path is ignored.
            Assert.Equal("application/pdf", MIMEAssistant.GetMIMEType("/tmp/Offer.PDF"));
            Assert.Equal("application/postscript", MIMEAssistant.GetMIMEType("a.ps"));
            Assert.Equal("image/tiff", MIMEAssistant.GetMIMEType("scan.tif"));
            Assert.Equal("tiff", MIMEAssistant.GetFileExt("image/tiff"));
            Assert.Equal("pdf", MIMEAssistant.GetFileExt("application/pdf"));
        }
    }
}
