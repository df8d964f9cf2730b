/*
 * Keeps an entry's text shaped by a mask. On every change it pulls out the digits, drops the
 * digits of Prefix from the front, stores Prefix plus the bare digits in StringWithoutFormat, and
 * then rewrites Text by filling the '#' slots of Format. With no Format it only mirrors Text into
 * StringWithoutFormat. When an empty entry gets focus it is seeded with Prefix.
 */
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class FormattedEntry : ExtendedEntry
    {
        /// <summary>
        /// Mask in which each '#' takes one digit and every other character is copied as is; null
        /// turns formatting off.
        /// </summary>
        public static readonly BindableProperty FormatProperty =
            BindableProperty.Create("Format", typeof(string), typeof(FormattedEntry), null, BindingMode.OneWay);

        public static readonly BindableProperty PrefixProperty =
            BindableProperty.Create("Prefix", typeof(string), typeof(FormattedEntry), null, BindingMode.OneWay);

        /// <summary>
        /// Prefix as set, followed by the entered digits without the prefix digits; it is written
        /// on every change, even when Text is not rewritten.
        /// </summary>
        public static readonly BindableProperty StringWithoutFormatProperty =
            BindableProperty.Create("StringWithoutFormat", typeof(string), typeof(FormattedEntry), null, BindingMode.OneWay);


        public FormattedEntry()
        {
            TextChanged += OnTextChanged;
        }


        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        public string StringWithoutFormat
        {
            get { return (string)GetValue(StringWithoutFormatProperty); }
            set { SetValue(StringWithoutFormatProperty, value); }
        }


        // This fires when the entry gets focus
        public override void OnFocused()
        {
            base.OnFocused();

            // Only a blank entry is seeded, so a typed value is never replaced; a null Prefix
            // leaves Text null.
            if(string.IsNullOrWhiteSpace(Text))
            {
                Text = Prefix;
            }
        }


        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue == null)
            {
                return;
            }

            if (Format == null)
            {
                StringWithoutFormat = Text;
                return;
            }

            var number = e.NewTextValue.Trim();

            // Digits first, so a prefix whose digits Format has split with literals is still found.
            number = StringWithOnlyDigits(number); // nx123p400v0 --> 123400
            number = StringWithoutPrefix(number, StringWithOnlyDigits(Prefix)); // 0813
            StringWithoutFormat = Prefix + number;

            // When nothing is typed beyond the prefix, Text is left as typed, so deleting back
            // into the prefix is not undone.
            if (string.IsNullOrEmpty(number))
            {
                return;
            }

            // Example: Prefix "+1", Format "+# (###) ###-####", typed "+1 (555) 12" gives digits
            // 155512, then 55512 without the prefix, then 155512 again, formatted as "+1 (555)
            // 12".
            number = StringWithOnlyDigits(Prefix + number); // 0813000123
            number = ApplyFormat(Format, number);

            // Assigning Text raises TextChanged, so this handler runs again on its own output.
            Text = number;
        }

        private static string StringWithOnlyDigits(string s)
        {
            if (s != null) s = Regex.Replace(s, @"\D", string.Empty);
            return s;
        }

        private static string StringWithoutPrefix(string s, string prefix)
        {
            if (s != null && prefix != null && s.StartsWith(prefix))
                s = s.Substring(prefix.Length);
            return s;
        }

        private static string ApplyFormat(string format, string digits)
        {
            if (format == null || digits == null)
            {
                return digits;
            }

            var sb = new StringBuilder();

            // Stops when either the mask or the digits run out. Surplus digits are dropped, and
            // literals after the last filled slot are not written, so 1555 under the mask above
            // gives "+1 (555" with no closing bracket.
            for (int i = 0, j = 0; j < format.Length && i < digits.Length; j++)
            {
                char formatSymbol = format[j];

                if (RequiresSubstitute(formatSymbol))
                {
                    sb.Append(digits[i++]);
                }
                else
                {
                    sb.Append(formatSymbol);
                }
            }

            return sb.ToString();
        }

        private static bool RequiresSubstitute(char c)
        {
            return c == '#';
        }
    }
}
