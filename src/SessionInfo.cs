using System;
using System.Collections.Generic;

namespace PDF_Cover
{
    /// <summary>
    /// 로그인 성공 후 전역으로 사용할 사용자 정보 저장용 클래스
    /// </summary>
    public static class SessionInfo
    {
        public static string UserId { get; set; } = "";
        public static string UserName { get; set; } = "";
        public static string UserType { get; set; } = "";

        /// <summary>
        /// /getUserPrograms 응답을 파싱해서 받은 등록 프로그램 목록
        /// </summary>
        public static List<RegisteredProgram> Programs { get; set; } = new List<RegisteredProgram>();

        /// <summary>
        /// 로그인한 사용자의 프로그램 등록 여부
        /// - 프로램 이름에 특정 값이 포함되는지로 판정할 때 사용
        /// </summary>
        public static bool IsPdfCoverRegistered { get; set; } = false;

        /// <summary>
        /// 사용자가 특정 프로그램을 가지고 있는지 확인
        /// 예: SessionInfo.HasProgram("PDF 표지제작")
        /// </summary>
        public static bool HasProgram(string programName)
        {
            // Compares after Normalize and requires full equality, not a substring match, so "PDF
            // Cover", "pdf_cover" and "PDF-Cover" all match each other.
            if (string.IsNullOrWhiteSpace(programName) || Programs == null)
                return false;

            string target = Normalize(programName);

            foreach (var p in Programs)
            {
                if (p == null) continue;

                string name = Normalize(p.Name);

                if (name == target)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// productCode 기반으로 확인
        /// 예: SessionInfo.HasProductCode("PDF_COVER")
        /// </summary>
        public static bool HasProductCode(string productCode)
        {
            if (string.IsNullOrWhiteSpace(productCode) || Programs == null)
                return false;

            string target = Normalize(productCode);

            foreach (var p in Programs)
            {
                if (p == null) continue;

                string code = Normalize(p.ProductCode);

                if (code == target)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// PDF 표지제작 프로그램 등록 여부 계산
        /// - 프로그램 이름이 아래 값 중 하나면 true
        ///   1) PDF 표지제작
        ///   2) PDF_Cover
        ///   3) PDF Cover
        ///   4) PDF Cover Maker
        /// - 또는 productCode 가 PDF_COVER 이어도 true
        /// </summary>
        public static void UpdatePdfCoverLicenseFlag()
        {
            // After normalization several of these are one key: "PDF 표지제작" equals "PDF표지제작", and
            // "PDF_Cover" equals "PDF Cover".
            bool byName =
                HasProgram("PDF 표지제작") ||
                HasProgram("PDF표지제작") ||
                HasProgram("PDF_Cover") ||
                HasProgram("PDF Cover") ||
                HasProgram("PDF Cover Maker");

            // "PDF_COVER" and "PDFCOVER" both normalize to "pdfcover".
            bool byCode =
                HasProductCode("PDF_COVER") ||
                HasProductCode("PDF_COVER_PRO") ||
                HasProductCode("PDFCOVER");

            // Computed only when this is called, so later changes to Programs do not update the
            // flag.
            IsPdfCoverRegistered = byName || byCode;
        }

        /// <summary>
        /// 로그인 정보 초기화
        /// </summary>
        public static void Clear()
        {
            UserId = "";
            UserName = "";
            UserType = "";
            // Reset to an empty list rather than null, so the lookups keep working after logout.
            Programs = new List<RegisteredProgram>();
            IsPdfCoverRegistered = false;
        }

        /// <summary>
        /// Null or whitespace input becomes "". Example: " PDF_Cover-Maker " becomes
        /// "pdfcovermaker".
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            return value
                .Trim()
                .Replace(" ", "")
                .Replace("_", "")
                .Replace("-", "")
                .ToLowerInvariant();
        }
    }
}
