/*
 * Turns arbitrary text into a string made only of ASCII letters, digits, underscores, spaces and
 * any extra characters the caller allows. Clean walks the text one UTF-16 char at a time. An
 * accepted char is kept as is. Otherwise the char is looked up first in the translates table,
 * which maps accented and special letters to plain spellings. Then it is looked up in the describe
 * table, which maps symbols to underscore-wrapped German words, and anything left becomes "_".
 * Radical runs Clean and then folds the result into a lowercase, underscore-joined identifier.
 */
using System;

namespace WPF_Smart
{
  /// <summary>
  /// Both methods and both lookup tables are static, so the class needs no instance to do its work.
  /// </summary>
  public class CleanString
  {
    /// <summary>
    /// This method works as follows: First it checks if any of the letters of the string is
    /// in the accepted characters string. If it's found there, the letter will stay in place.
    /// Otherwise it will check if the letter can be found in the translate tuple. If it is, it will be
    /// translated. If the letter isn't found there, the method will try to find it in the describe tuple.
    /// If it's there, the replacement string is added to the string. If it wasn't found at all, an underlining
    /// character is added to the string in its place.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="otherAcceptedCharacters"></param>
    /// <returns></returns>
    public static string Clean(string s, string otherAcceptedCharacters = "", bool alsoDescribe = true)
    {
      // The result is built by appending one piece per input char, and a piece may be empty of
      // nothing but longer than one char, e.g. "ß" adds "ss".
      string cleanout = "";
      // Only ASCII letters, digits, underscore and space pass by default. A null
      // otherAcceptedCharacters concatenates as nothing, so it behaves like "".
      string accepted = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_ 0123456789" + otherAcceptedCharacters;
      // Only spaces are trimmed, so a leading tab or newline stays and later turns into "_" unless
      // it is in otherAcceptedCharacters. A null s fails here.
      s = s.Trim(new char[] { ' ' }); // be sure to remove leading or trailing spaces.
      // Each iteration handles one UTF-16 char, so a character outside the basic plane is looked
      // up as its two surrogate halves separately.
      for (int i = 0; i < s.Length; i++)
      {
        // The char is turned into a one-char string so it can be searched for with the string
        // overload of IndexOf.
        string c = s[i].ToString();
        // found records whether any table supplied a replacement, which decides whether the "_"
        // fallback is appended.
        bool found = false;
        // The accepted check comes first, so a char listed in otherAcceptedCharacters is kept even
        // if a table would replace it. For example, passing "-" keeps "-" instead of producing
        // "_minus_". The search is ordinal, so case and exact code point matter.
        if (accepted.IndexOf(c, 0, accepted.Length, StringComparison.Ordinal) >= 0) cleanout += c;
        else
        {
          found = false;
          // Entries are tried in array order and the first entry whose key string contains the
          // char wins.
          foreach (var t in translates)
          {
            // Each key string holds every char that shares one replacement, so a match anywhere in
            // it counts. Entries with an empty key are skipped.
            if (t.Item1.Length > 0 && t.Item1.IndexOf(c, 0, t.Item1.Length, StringComparison.Ordinal) >= 0)
            {
              // The replacement may be longer than one char, e.g. "Ä" becomes "Ae" and "ß" becomes
              // "ss", so the output can be longer than the input.
              cleanout += t.Item2;
              found = true;
              // Stopping at the first match keeps a char from being replaced twice.
              break;
            }
          }
          // Only chars with no accepted or translated form reach the describe table and the
          // fallback.
          if (!found)
          {
            // With alsoDescribe false the describe table is not consulted, so "&" becomes "_"
            // instead of "_und_".
            if (alsoDescribe)
              foreach (var d in describe)
              {
                // Matching works the same way as for translates: ordinal search over the whole key
                // string, first matching entry in order wins.
                if (d.Item1.Length > 0 && d.Item1.IndexOf(c, 0, d.Item1.Length, StringComparison.Ordinal) >= 0)
                {
                  // The describe values are wrapped in underscores, so a described symbol stays
                  // separated from neighbouring letters. For example, "Gruesse&Co" becomes
                  // "Gruesse_und_Co".
                  cleanout += d.Item2;
                  found = true;
                  break;
                }
              }
            // A described char must not also receive the "_" fallback, so the loop moves on here.
            if (found) continue;
            // An unknown char becomes exactly one "_", which keeps its position visible in the
            // output.
            cleanout += "_";
          }
        }
      }
      // An empty or all-space input returns "". Worked example: Clean("Grüße & Co") gives "Gr" +
      // "ue" + "ss" + "e" + " " + "_und_" + " " + "Co", which is "Gruesse _und_ Co".
      return cleanout;
    }

    /// <summary>
    /// Same as the Clean() method with additional replacement of spaces, minus widths and lowering of all chars.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="otherAcceptedCharacters"></param>
    /// <param name="alsoDescribe"></param>
    /// <returns></returns>
    public static string Radical(string s, string otherAcceptedCharacters = "", bool alsoDescribe = true)
    {
      // Spaces and "-" become "_", and "-" only survives Clean when it was passed as accepted.
      // Each "__" pass halves a run of underscores rounding up, so runs of up to eight collapse to
      // one (8→4→2→1), while a run of nine ends as two. ToLower uses the current culture, and the
      // final Trim removes underscores at both ends. Worked example: "Gruesse _und_ Co" becomes
      // "Gruesse__und__Co", then "Gruesse_und_Co", then "gruesse_und_co".
      return Clean(s, otherAcceptedCharacters, alsoDescribe).Replace(' ', '_').Replace('-', '_')
            .Replace("__", "_").Replace("__", "_").Replace("__", "_").ToLower().Trim('_');
    }

    /// <summary>
    /// The constructor sets nothing, because everything the methods use is static.
    /// </summary>
    public CleanString() { }


    // TextTranslation Tables
    #region Tuples

    /// <summary>
    /// The translates tuple consists of a string with all chars that need to be translated and 
    /// the string they are supposed to be translated to.
    /// </summary>
    static Tuple<string, string>[] translates = {
            new Tuple<string, string>("ÄÆǢǼ", "Ae"),
            new Tuple<string, string>("äæǣǽ", "ae"),
            new Tuple<string, string>("ÖŒ", "Oe"),
            new Tuple<string, string>("öœ", "oe"),
            new Tuple<string, string>("Ü", "Ue"),
            new Tuple<string, string>("ü", "ue"),
            new Tuple<string, string>("ß", "ss"),
            new Tuple<string, string>("ÁÀÂÃÅĀĂǞǠǺȺẠẢẤẦẨẪẬẮẰẲẴẶ", "A"),
            new Tuple<string, string>("ƁƂƄ", "B"),
            new Tuple<string, string>("ĆĈĊČȻÇƇ", "C"),
            new Tuple<string, string>("ĎĐƉƊƋ", "D"),
            new Tuple<string, string>("ÉÈÊËƎẸẺẼẾỀỂỄỆɆ", "E"),
            new Tuple<string, string>("ƑḞ", "F"),
            new Tuple<string, string>("ĜĞĠĢǤƓǴ", "G"),
            new Tuple<string, string>("ĤĦǶȞ", "H"),
            new Tuple<string, string>("ÍÌÎÏĨĪĬĮİ", "I"),
            new Tuple<string, string>("ĴɈ", "J"),
            new Tuple<string, string>("ĶǨḴḲḰ", "K"),
            new Tuple<string, string>("ĹĻĽĿŁȽ", "L"),
            new Tuple<string, string>("ḾṀṂƜ", "M"),
            new Tuple<string, string>("ŃŅŇŊƝȠ", "N"),
            new Tuple<string, string>("ÓÒÔÕØƟƠǪǬǾṌṎṐṒỌỎỐỒỔỖỘỚỜỞỠỢ", "O"),
            new Tuple<string, string>("ṔṖƤ", "P"),
            new Tuple<string, string>("Ɋ", "Q"),
            new Tuple<string, string>("ȐȒɌṞṜṘ", "R"),
            new Tuple<string, string>("ŚŜŞŠȘṨṦṤṢṠ", "S"),
            new Tuple<string, string>("ŢŤŦƮƬȾȚ", "T"),
            new Tuple<string, string>("ÚÙÛŨŪŬŮŰŲǓǕǗǛǙỤỦỨỪỬỮỰɄ", "U"),
            new Tuple<string, string>("ṾṼɅ", "V"),
            new Tuple<string, string>("ẀẂẄẆẈŴẀẂẄẆẈ", "W"),
            new Tuple<string, string>("ẌẊ", "X"),
            new Tuple<string, string>("ÝŶɎ", "Y"),
            new Tuple<string, string>("ŹŻŽŻŽȤ", "Z"),
            
            new Tuple<string, string>("áàâãåǻɐạảấầẩẫậắằẳẵặ", "a"),
            new Tuple<string, string>("ƀƃƅ", "b"),
            new Tuple<string, string>("ćĉċčçȼ", "c"),
            new Tuple<string, string>("ďđȡ", "d"),
            new Tuple<string, string>("éèêëēĕėęěẹẻẽếềểễệɇ", "e"),
            new Tuple<string, string>("ḟ", "f"),
            new Tuple<string, string>("ĝğġģǥ", "g"),
            new Tuple<string, string>("ĥħȟ", "h"),
            new Tuple<string, string>("íìîïĩīĭįıỉị", "i"),
            new Tuple<string, string>("ĵɉ", "j"),
            new Tuple<string, string>("ķĸḱḳḵ", "k"),
            new Tuple<string, string>("ĺļľŀłȴ", "l"),
            new Tuple<string, string>("ḿṁṃ", "m"),
            new Tuple<string, string>("ńņňŉŋƞ", "n"),
            new Tuple<string, string>("óòôõøōŏǫǭǿṍṏṑṓọỏốồổỗộớờởỡợ", "o"),
            new Tuple<string, string>("ṕṗƥ", "p"),
            new Tuple<string, string>("ɋ", "q"),
            new Tuple<string, string>("ȑȓṟṝṙ", "r"),
            new Tuple<string, string>("șṡṣṥṧṩ", "s"),
            new Tuple<string, string>("ţťŧƫƭț", "t"),
            new Tuple<string, string>("úùûũūŭůűųụủứừửữự", "u"),
            new Tuple<string, string>("ṽṿ", "v"),
            new Tuple<string, string>("ẁẃẅẇẉŵẁẃẅẇẉ", "w"),
            new Tuple<string, string>("ẍẋẍ", "x"),
            new Tuple<string, string>("ŷẏɏ", "y"),
            new Tuple<string, string>("źżžɀẑẓẕ", "z"),
            
            new Tuple<string, string>("Ƣ", "Oi"),
            new Tuple<string, string>("ƣ", "oi"),
            new Tuple<string, string>("Ĳ", "Ij"),
            new Tuple<string, string>("ĳ", "ij"),
            new Tuple<string, string>("ʫ", "Lz"),
            new Tuple<string, string>("Ȣ", "Ou"),
            new Tuple<string, string>("ȣ", "ou")
            };

    /// <summary>
    /// The describe tuple consists of a string with all chars that need to be described and the 
    /// describing string they are supposed to be replaced with.
    /// </summary>
    static Tuple<string, string>[] describe = {
            new Tuple<string, string>("©", "_Copyright_"),
            new Tuple<string, string>("®", "_Registered_Trade_Mark_"),
            new Tuple<string, string>("@", "_at_"),
            new Tuple<string, string>("=", "_gleich_"),
            new Tuple<string, string>("<", "_kleiner_"),
            new Tuple<string, string>(">", "_groesser_"),
            new Tuple<string, string>("+", "_plus_"),
            new Tuple<string, string>("&", "_und_"),
            new Tuple<string, string>("-", "_minus_"),
            new Tuple<string, string>("*", "_mal_"),
            new Tuple<string, string>("/", "_geteilt_"),
            new Tuple<string, string>("(", "_Klammer_auf_"),
            new Tuple<string, string>(")", "_Klammer_zu_"),
            new Tuple<string, string>("[", "_eckige_Klammer_auf_"),
            new Tuple<string, string>("]", "_eckige_Klammer_zu_"),
            new Tuple<string, string>("§", "_Paragraph_"),
            new Tuple<string, string>("²", "_hoch_2_"),
            new Tuple<string, string>("³", "_hoch_3_"),
            new Tuple<string, string>("?", "_Fragezeichen_"),
            new Tuple<string, string>(",", "_Komma_"),
            new Tuple<string, string>(".", "_Punkt_"),
            new Tuple<string, string>(";", "_Strichpunkt_"),
            new Tuple<string, string>(":", "_Doppelpunkt_"),
            new Tuple<string, string>("%", "_Prozent_"),
            new Tuple<string, string>("{", "_geschweifte_Klammer_auf_"),
            new Tuple<string, string>("}", "_geschweifte_Klammer_zu_"),
            new Tuple<string, string>("'", "_Apostroph_"),
            new Tuple<string, string>("~", "_Tilde_"),
            new Tuple<string, string>("°", "_Grad_"),
            new Tuple<string, string>("^", "_Zirkumflex_"),
            new Tuple<string, string>("´", "_Akut_"),
            new Tuple<string, string>("`", "_Gravis_"),
            new Tuple<string, string>("\\", "_Backslash_"),
            new Tuple<string, string>("#", "_Doppelkreuz_"),
            new Tuple<string, string>("±", "_Plusminus_"),

            new Tuple<string, string>("Ωωώ", "_Omega_"),
            new Tuple<string, string>("αΑ", "_Alpha_"),
            new Tuple<string, string>("βϐΒ", "_Beta_"),
            new Tuple<string, string>("γΓ", "_Gamma_"),
            new Tuple<string, string>("δΔ", "_Delta_"),
            new Tuple<string, string>("εϵΕ", "_Epsilon_"),
            new Tuple<string, string>("ζΖ", "_Zeta_"),
            new Tuple<string, string>("ηΗ", "_Eta_"),
            new Tuple<string, string>("θϑΘ", "_Teta_"),
            new Tuple<string, string>("ιϊΙ", "_Iota_"),
            new Tuple<string, string>("κΚ", "_Kappa_"),
            new Tuple<string, string>("λΛ", "_Lambda_"),
            new Tuple<string, string>("μΜ", "_Mu_"),
            new Tuple<string, string>("νΝ", "_Nu_"),
            new Tuple<string, string>("ξΞ", "_Xi_"),
            new Tuple<string, string>("οόΟ", "_Omicron_"),
            new Tuple<string, string>("πΠ", "_Pi_"),
            new Tuple<string, string>("ρΡ", "_Rho_"),
            new Tuple<string, string>("σΣ", "_Sigma_"),
            new Tuple<string, string>("τΤ", "_Tau_"),
            new Tuple<string, string>("υϋύΥ", "_Upsilon_"),
            new Tuple<string, string>("φϕΦ", "_Phi_"),
            new Tuple<string, string>("χΧ", "_Chi_"),
            new Tuple<string, string>("ψΨ", "_Psi_"),

            new Tuple<string, string>("¶¶❡", "_Absatz_"),
            new Tuple<string, string>("€", "_Euro_"),
            new Tuple<string, string>("$", "_Dollar_"),
            new Tuple<string, string>("£", "_Pfund_"),
            new Tuple<string, string>("¥", "_Yen_"),
            new Tuple<string, string>("¢", "_Cent_"),
            new Tuple<string, string>("♀", "_weiblich_"), // female = woman
            new Tuple<string, string>("♂", "_männlich_"), // male  = man
            new Tuple<string, string>("♥", "_Herz_"), 
            new Tuple<string, string>("♠", "_Pik_"), 
            new Tuple<string, string>("♣", "_Kreuz_"), 
            new Tuple<string, string>("♦", "_Raute_"), 
            new Tuple<string, string>("∑", "_Summe_"), 
            new Tuple<string, string>("∏", "_Produkt_"), 
            new Tuple<string, string>("√", "_Wurzel_"),
            new Tuple<string, string>("‰", "_Promille_"),
            new Tuple<string, string>("∞", "_Unendlich_"),
            new Tuple<string, string>("≠", "_ungleich_"),
            new Tuple<string, string>("≡", "_identisch_"),
            new Tuple<string, string>("≈", "_fast_gleich_"),
            new Tuple<string, string>("≤", "_kleiner_gleich_"),
            new Tuple<string, string>("≥", "_groesser_gleich_"),
            new Tuple<string, string>("½", "_ein_Halb_"),
            new Tuple<string, string>("¼", "_ein_Viertel_"),
            new Tuple<string, string>("¾", "_drei_Viertel_"),
            new Tuple<string, string>("∀", "_fuer_Alle_"),
            new Tuple<string, string>("∃", "_es_existiert_"),
            new Tuple<string, string>("∄", "_es_existiert_kein_"),
            new Tuple<string, string>("∅", "_leere_Menge_"),
            new Tuple<string, string>("∈∊", "_ist_Element_von_"),
            new Tuple<string, string>("∉", "_ist_nicht_Element_von_"),
            new Tuple<string, string>("∩", "_Schnittmenge_"),
            new Tuple<string, string>("∪", "_Vereinigung_"),
            new Tuple<string, string>("∫", "_Integral_"),
            new Tuple<string, string>("⊂", "_ist_echte_Teilmenge_von_"),
            new Tuple<string, string>("⊃", "_ist_echte_Obermenge_von_"),
            new Tuple<string, string>("⊆", "_ist_Teilmenge_von_"),
            new Tuple<string, string>("⊇", "_ist_Obermenge_von_"),
            new Tuple<string, string>("ℕ", "_natuerliche_Zahlen_"),
            new Tuple<string, string>("ℤ", "_ganze_Zahlen_"),
            new Tuple<string, string>("ℚ", "_rationale_Zahlen_"),
            new Tuple<string, string>("ℝ", "_reelle_Zahlen_"),
            new Tuple<string, string>("ℂ", "_komplexe_Zahlen_"),
            new Tuple<string, string>("ℍ", "_Quaternionen_"),
            new Tuple<string, string>("ℙ", "_Primzahlen_"),
            new Tuple<string, string>("ⅅ", "_Definitionsbereich_"),
            new Tuple<string, string>("𝕃", "_Loesungsmenge_"),
            new Tuple<string, string>("𝕎", "_Wertemenge_") };

    #endregion
  }
}
