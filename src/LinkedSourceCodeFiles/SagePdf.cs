/*
 * Holds shared settings for a PDF print driver: a driver name, a company name, an activation code
 * and option flags.
 */
namespace Sage.LinkedSourceCodeFiles
{
    public static class SagePdf
    {
        public static string PdfPrintDriverName = "TS PDF Generator"; 
        public static string PdfCompanyName = "Sage Software";        
        public static string PdfActivationCode = "<PDF_ACTIVATION_CODE>";
        /// <summary>
        /// Each option is a distinct bit, so options combine with bitwise OR; for example, NoPrompt
        /// | EmbedFonts gives 0x11.
        /// </summary>
        public static int NoPrompt = 0x1;
        public static int UseFileName = 0x2;
        public static int Concatenate = 0x4;
        public static int DisableCompression = 0x8;
        public static int EmbedFonts = 0x10;
        public static int ConvertHyperlinks = 0x100000;
    }
}
