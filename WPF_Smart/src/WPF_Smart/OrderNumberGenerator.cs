/*
 * Validates order-number schemes through one lazily created shared instance. IsOK accepts a string
 * only if each percent sign belongs to an allowed token.
 */
namespace WPF_Smart
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// This class checks schemes used to generate
    /// order numbers (etc.).
    /// </summary>
    internal class OrderNumberGenerator
	{
        static OrderNumberGenerator _instance;
        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards.
        /// </summary>
        public static OrderNumberGenerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OrderNumberGenerator();
                }

                return _instance;
            }
        }
        OrderNumberGenerator()
        {
        }
		public bool IsOK(string scheme)
		{
            if (scheme == null) return false;

			// Allows non-percent characters, %%, the listed date tokens, %L with 0 or 1 to 99, and
			// %Z with 1 to 99, in any order. For example, "A%Z5%" passes, while "%Z0%" and "%X%"
			// fail.
			string pattern = "^([^\\%]|\\%\\%|\\%Y\\%|\\%YY\\%|\\%y\\%|\\%yy\\%|\\%M\\%|\\%MM\\%|\\%m\\%|\\%mm\\%|\\%D\\%|\\%DD\\%|\\%d\\%|\\%dd\\%|\\%L(0|[1-9][0-9]?)\\%|\\%Z[1-9][0-9]?\\%)*$";

			return Regex.IsMatch(scheme, pattern);
		}
	}
}
