/*
 * Plain, settable text fields for a brand's company, product, contact details and main window
 * title, filled by a brand builder and read back through the brand's BrandInfo.
 */
namespace LanvaVo.Services.Brandings
{
    public class BrandCommonInformation
    {
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public string ShortCompanyName { get; set; }
        public string ProductName { get; set; }
        public string Adress1 { get; set; }
        public string Adress2 { get; set; }
        public string Telefon { get; set; }
        public string WWW { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// IxnoroBrandBuilder does not set this, so for that brand it stays null.
        /// </summary>
        public string RevisionHistory { get; set; }
        public string MainWindowTitle { get; set; }
    }
}
