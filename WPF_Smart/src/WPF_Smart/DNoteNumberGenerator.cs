/*
 * Singleton whose IsOK reports whether a numbering scheme string is well formed; a null scheme is
 * rejected.
 */
using System.Text.RegularExpressions;

namespace WPF_Smart
{
    internal class DNoteNumberGenerator
    {
        private static DNoteNumberGenerator _instance = null;

        public static DNoteNumberGenerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DNoteNumberGenerator();
                }  
                return _instance;
            }
        }

        private DNoteNumberGenerator()
        {
        }

        public bool IsOK(string scheme)
        {
            if (scheme == null)
            {
                return false;
            }
            // The whole scheme must be a sequence of literal characters other than %, the escape
            // %%, the tokens %Y%, %YY%, %M%, %MM%, %D%, %DD%, %L0% to %L99%, %Z1% to %Z99%, or
            // %?text:text%, where the first text has no colon and the second has no %.
            return Regex.IsMatch(scheme, @"^([^\%]|\%\%|\%Y\%|\%YY\%|\%M\%|\%MM\%|\%D\%|\%DD\%|\%L(0|[1-9][0-9]?)\%|\%Z[1-9][0-9]?\%|\%\?[^\:]*:[^\%]*\%)*$");
        }
    }
}
