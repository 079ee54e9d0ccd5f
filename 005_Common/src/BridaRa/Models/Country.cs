/*
 * One entry of the embedded country dial-code list: the country's name, ISO code, dial code and
 * the number format used to show a ten-digit phone number. Property names match the JSON keys.
 */
namespace BridaRa.Models
{
    public class Country
    {
        public string name { get; set; }
        public string code { get; set; }
        public string dial_code { get; set; }
        public string mask { get; set; }
    }
}
