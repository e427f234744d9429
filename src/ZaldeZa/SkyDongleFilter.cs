/*
 * Tells dongle names apart by their pattern: any text, then a hyphen, then exactly five digits at
 * the end. "ABC-12345" matches, while "ABC-1234" and "ABC-123456" do not, since the hyphen must
 * come right before the last five digits. Null or empty names are never dongles.
 */
using System.Text.RegularExpressions;

namespace ZaldeZa
{
    public class SkyDongleFilter
    {
        //匹配为 xxxx-12345
        private const string Regex_Filter = ".*-\\d{5}$";
        public static bool IsDongle(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return Regex.IsMatch(name, Regex_Filter);
        }

    }
}
