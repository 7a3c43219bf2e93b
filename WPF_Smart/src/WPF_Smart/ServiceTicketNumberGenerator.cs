/*
 * Lazily created single instance that checks whether a ticket-number scheme string is well formed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    class ServiceTicketNumberGenerator
    {
        static private ServiceTicketNumberGenerator _instance = null;
        static public ServiceTicketNumberGenerator Instance
        {
            get
            {
                if (_instance == null) 
                {
                    _instance = new ServiceTicketNumberGenerator();
                }

                return _instance;
            }
        }

        private ServiceTicketNumberGenerator()
        {
        }

        public bool IsOK(string scheme)
        {
            if (scheme == null)
            {
                return false;
            }
            // Allows plain characters other than %, a doubled %% escape, %Y%, %YY%, %M%, %MM%,
            // %D%, %DD%, %Ln% with n 0 or 1-99, and %Zn% with n 1-99; "%YY%-%L5%" passes, "%X%" or
            // a lone % fails.
            string pattern = @"^([^\%]|\%\%|\%Y\%|\%YY\%|\%M\%|\%MM\%|\%D\%|\%DD\%|\%L(0|[1-9][0-9]?)\%|\%Z[1-9][0-9]?\%)*$";
                              
            return Regex.IsMatch(scheme, pattern);
           
        }

    }
}
