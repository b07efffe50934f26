/*
 * Holds one company's details as settable properties: an integer ID plus string name, code,
 * contact, address, phone, mobile, fax, email and bank account.
 */
namespace seltalor.Util
{
    class CompanyClass
    {
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string CompanyCode { get; set; }
        public string Contact { get; set; }
        public string Address { get; set; }
        public string Tel { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string CompanyBankAccount { set; get; }
    }


}
