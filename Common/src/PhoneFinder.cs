using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common
{
    /// <summary>
    /// Finds phone numbers in free text, such as the text selected in a mail or contact.
    /// </summary>
    public static class PhoneFinder
    {
        public class PhoneItem
        {
            /// <summary>The number as found, reduced to its digits and a leading plus.</summary>
            public string PhoneNumber { get; set; }
        }

        /// <summary>
        /// A run of at least seven digits, optionally led by a plus and split by spaces, dots,
        /// dashes or brackets. Example: "Call +1 (555) 123-4567 now" gives "+15551234567".
        /// </summary>
        private static readonly Regex _PhoneRegex = new Regex(@"\+?\(?\d[\d\s().-]{5,}\d");

        public static List<PhoneItem> FindPhones(string text)
        {
            return _PhoneRegex.Matches(text).Cast<Match>()
                .Select(m => new string(m.Value.Where(c => char.IsDigit(c) || c == '+').ToArray()))
                .Where(n => n.Count(char.IsDigit) >= 7)
                .Select(n => new PhoneItem { PhoneNumber = n })
                .ToList();
        }
    }
}
