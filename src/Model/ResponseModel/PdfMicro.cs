using System;

namespace Model.ResponseModel
{
    /// <summary>
    /// File name and path of a generated PDF.
    /// </summary>
    public class PdfMicro
    {
        public String filename { get; set; }
        public String path { get; set; }
    }
}
