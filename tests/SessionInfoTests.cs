/*
 * Unit tests for SessionInfo's lookup of registered programs by name or product code and for its
 * PDF cover licence flag. Each test sets the static Programs list directly, without signing in.
 */
using System.Collections.Generic;
using Xunit;

namespace PDF_Cover.Tests
{
    public class SessionInfoTests
    {
        [Fact]
        public void NamesAndCodesMatchOnceSpacesUnderscoresAndDashesAreDropped()
        {
            // The null entry checks that lookups skip missing items instead of throwing.
            SessionInfo.Programs = new List<RegisteredProgram>
            {
                null,
                new RegisteredProgram { Name = " Pdf-표지 제작 " },
                new RegisteredProgram { Name = "이미지 변환기", ProductCode = "img_convert" }
            };

            // Differences in case, spaces, dashes and underscores are all ignored, so " Pdf-표지 제작
            // " matches.
            Assert.True(SessionInfo.HasProgram("PDF 표지제작"));
            Assert.True(SessionInfo.HasProductCode("IMG-CONVERT"));
            // A prefix is not enough: the whole normalized strings must be equal.
            Assert.False(SessionInfo.HasProgram("PDF 표지"));
            Assert.False(SessionInfo.HasProductCode("IMG"));
            // Blank or empty queries never match, even against entries that have no code.
            Assert.False(SessionInfo.HasProgram(" "));
            Assert.False(SessionInfo.HasProductCode(""));

            // A null list gives false rather than an exception.
            SessionInfo.Programs = null;
            Assert.False(SessionInfo.HasProgram("PDF 표지제작"));
        }

        [Fact]
        public void LicenceFlagCountsPdfCoverByNameOrCodeAndClearResetsIt()
        {
            SessionInfo.Programs = new List<RegisteredProgram>
            {
                new RegisteredProgram { Name = "PDF 병합기" },
                new RegisteredProgram { Name = "문서 뷰어", ProductCode = "DOC_VIEWER" }
            };
            // Neither a name nor a code here refers to the PDF cover, so the flag stays false.
            SessionInfo.UpdatePdfCoverLicenseFlag();
            Assert.False(SessionInfo.IsPdfCoverRegistered);

            SessionInfo.Programs = new List<RegisteredProgram> { new RegisteredProgram { Name = "pdf cover maker" } };
            SessionInfo.UpdatePdfCoverLicenseFlag();
            Assert.True(SessionInfo.IsPdfCoverRegistered);

            // A matching product code is enough even when the name does not match.
            SessionInfo.Programs = new List<RegisteredProgram> { new RegisteredProgram { Name = "표지", ProductCode = "pdf-cover-pro" } };
            SessionInfo.UpdatePdfCoverLicenseFlag();
            Assert.True(SessionInfo.IsPdfCoverRegistered);

            SessionInfo.UserId = "hong";
            // Clear must reset the flag, leave Programs as an empty list rather than null, and
            // blank the user ID.
            SessionInfo.Clear();
            Assert.False(SessionInfo.IsPdfCoverRegistered);
            Assert.Empty(SessionInfo.Programs);
            Assert.Equal("", SessionInfo.UserId);
        }
    }
}
