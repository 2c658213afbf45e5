/*
 * Turns a search text and the rule's shared options into a regular expression, then applies it to
 * a string with a replacement supplied by the caller. It can act on every match, on the first one
 * only, or on the last one only. Options lists the fields that RegleEnlever and RegleRemplacer add
 * after their own fields. Faire and Dire read those same keys back through the rule's B and S
 * accessors, so the keys here and there must match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur
{
    /// <summary>Cherche et remplace, avec les lesquels/casse/mots entiers/jokers communs aux règles.</summary>
    internal static class Chercher
    {
        public static Champ[] Options => new[]
        {
            Champ.X("occ", "Lesquels", "tous", ("tous", "Tous"), ("premier", "Le premier"), ("dernier", "Le dernier")),
            Champ.C("casse", "Respecter les majuscules"),
            Champ.C("mots", "Mots entiers seulement"),
            Champ.C("jokers", "Comprendre les jokers  * ?  [a-z]"),
            Champ.C("sauter", "Sauter l'extension", true),
        };

        public static string Faire(string s, string cherche, Func<Match, string> remplace, Regle r)
        {
            // An empty search text leaves the string unchanged, so blank lines from a list never
            // match everywhere.
            if (string.IsNullOrEmpty(cherche)) return s;
            // Without jokers the text is escaped, so characters such as "." or "(" are matched
            // literally.
            string motif = r.B("jokers") ? Masques.VersMotif(cherche) : Regex.Escape(cherche);
            // The lookarounds treat only letters and digits as word characters, unlike \b. So "a"
            // still counts as a whole word in "a_b", because "_" is neither a letter nor a digit.
            if (r.B("mots")) motif = @"(?<![\p{L}\p{N}])" + motif + @"(?![\p{L}\p{N}])";
            var opts = RegexOptions.CultureInvariant | (r.B("casse") ? RegexOptions.None : RegexOptions.IgnoreCase);
            var reg = new Regex(motif, opts);
            switch (r.S("occ"))
            {
                case "premier":
                    // The count of 1 stops Regex.Replace after the first match.
                    return reg.Replace(s, x => remplace(x), 1);
                case "dernier":
                {
                    var ms = reg.Matches(s);
                    if (ms.Count == 0) return s;
                    // Only the last match is spliced out by index. For example, "a-b-c" with "-"
                    // replaced by "" gives "a-bc".
                    var m = ms[^1];
                    return s.Substring(0, m.Index) + remplace(m) + s.Substring(m.Index + m.Length);
                }
                default:
                    return reg.Replace(s, x => remplace(x));
            }
        }

        /// <summary>
        /// Adds nothing for "tous", and returns an empty string when no option is set, so summaries
        /// carry no empty parentheses.
        /// </summary>
        public static string Dire(Regle r)
        {
            var l = new List<string>();
            if (r.S("occ") == "premier") l.Add("le premier");
            if (r.S("occ") == "dernier") l.Add("le dernier");
            if (r.B("casse")) l.Add("majuscules respectées");
            if (r.B("mots")) l.Add("mots entiers");
            if (r.B("jokers")) l.Add("jokers");
            if (r.B("sauter")) l.Add("sans l'extension");
            return l.Count == 0 ? "" : " (" + string.Join(", ", l) + ")";
        }
    }
}
