/*
 * Turns a date format such as "yyyy-mm-dd hh.nn.ss" into a list of tokens, then uses that list in
 * two directions. Formater writes a DateTime through the tokens. Motif builds a case-insensitive
 * Regex whose named groups (d, m, mc, ml, y, y2, h, n, s, z, ap) capture each field. Lire reads a
 * Match from that Regex back into a DateTime. Motif and Lire should receive the same month-name
 * arrays, because Lire looks the captured name up in them. Day names always come from the Fr
 * culture, whatever month arrays are passed.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>Gestion découpée des balises de date ou d'heure. Par exemple aaaa-mm-jj hh-nn-ss.</summary>
public static class Dates
{
    // La culture des noms de jours et de mois.
    public static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

    // Les formats tout prêts.
    public static readonly string[] Exemples =
    [
        "yyyy-mm-dd",            "dd-mm-yyyy",          "dd.mm.yyyy",         "mm-dd-yyyy",
        "yyyymmdd",              "yyyy-mm-dd hh.nn.ss", "yyyymmdd_hhnnss",    "d mmmm yyyy",
        "dd mmm yyyy",           "mmmm d, yyyy",        "dddd d mmmm yyyy",   "yy-mm-dd",
        "hh'h'nn"
    ];

    /// <summary>
    /// Token kinds: a kind ending in 2 is padded to two digits and Milli3 to three, Court and Long
    /// kinds are names, and Texte carries its literal text in the tuple's string.
    /// </summary>
    private enum J
    {
        Texte, Jour, Jour2, JourCourt, JourLong, Mois, Mois2, MoisCourt, MoisLong,
        An2, An4, Heure, Heure2, Minute, Minute2, Seconde, Seconde2,
        Milli, Milli3, AmPm, AP
    }

    /// <summary>
    /// Découpe le format en jetons. m et mm sont le mois, sauf juste
    /// après une heure où ils deviennent la minute ; n et nn sont
    /// toujours la minute.
    /// </summary>
    private static List<(J, string)> Jetons(string f)
    {
        List<(J, string)> jetons = [];
        int i = 0;
        bool Commence(string t) =>
            string.Compare(f, i, t, 0, t.Length, StringComparison.OrdinalIgnoreCase) == 0;

        // Set by an h run and kept across quoted text and across whitespace, ':', '.', '-' and
        // '_', so "hh:mm", "hh mm" and "hh'h'mm" all read mm as minutes.
        bool h = false;                       // vrai juste après une heure

        while (i < f.Length)
        {
            char c = f[i];

            // Entre apostrophes ou guillemets : du texte tel quel.
            if (c is '\'' or '"')
            {
                int fin = f.IndexOf(c, i + 1);
                // An unclosed quote takes the rest of the format as text; i then passes the end
                // and the loop stops.
                if (fin < 0) fin = f.Length;
                jetons.Add((J.Texte, f[(i + 1)..fin]));
                i = fin + 1;
                continue;
            }

            // Tested before letter runs so the a of am/pm is not taken as literal text; the
            // original spelling is kept so Garder can copy its case.
            if (Commence("am/pm")) { jetons.Add((J.AmPm, f.Substring(i, 5))); i += 5; continue; }
            if (Commence("a/p"))   { jetons.Add((J.AP,   f.Substring(i, 3))); i += 3; continue; }

            char bas = char.ToLowerInvariant(c);
            // Counts how many times the same letter repeats, ignoring case: "yyyy" gives n=4 and
            // An4, and "yyy" also gives An4. Any other repeated character, such as "--", becomes a
            // single Texte token.
            int n = 1;
            while (i + n < f.Length && char.ToLowerInvariant(f[i + n]) == bas) n++;

            switch (bas)
            {
                case 'd' : jetons.Add((n >= 4 ? J.JourLong : n == 3 ? J.JourCourt : n == 2 ? J.Jour2 : J.Jour, "")); h = false; break;
                // Only m and mm become minutes after an hour; "mmm" and "mmmm" stay month names
                // even there.
                case 'm' : jetons.Add((h && n <= 2 ? (n == 2 ? J.Minute2 : J.Minute) : n >= 4 ? J.MoisLong : n == 3 ? J.MoisCourt : n == 2 ? J.Mois2 : J.Mois, "")); h = false; break;
                case 'y' : jetons.Add((n >= 3 ? J.An4 : J.An2, "")); h = false; break;
                case 'h' : jetons.Add((n >= 2 ? J.Heure2 : J.Heure, "")); h = true;  break;
                case 'n' : jetons.Add((n >= 2 ? J.Minute2 : J.Minute, "")); h = false; break;
                case 's' : jetons.Add((n >= 2 ? J.Seconde2 : J.Seconde, "")); h = false; break;
                case 'z' : jetons.Add((n >= 3 ? J.Milli3 : J.Milli, "")); h = false; break;
                // Literal runs other than spaces and the separators ':', '.', '-' and '_' end the
                // after-hour context.
                default  : jetons.Add((J.Texte, f.Substring(i, n))); if (!char.IsWhiteSpace(c) && c != ':' && c != '.' && c != '-' && c != '_') h = false; break;
            }
            i += n;
        }
        return jetons;
    }

    /// <summary>Les mois courts, sans le point final.</summary>
    public static string[] MoisCourts(CultureInfo ci) =>
        ci.DateTimeFormat.AbbreviatedMonthNames.Take(12).Select(x => x.TrimEnd('.')).ToArray();

    /// <summary>
    /// MonthNames holds 13 entries (the last one is empty for 12-month calendars), so only the
    /// first 12 are kept.
    /// </summary>
    public static string[] MoisLongs(CultureInfo ci) =>
        ci.DateTimeFormat.MonthNames.Take(12).ToArray();

    // --- écrire
    public static string Formater(DateTime d, string format, string[]? moisCourts = null, string[]? moisLongs = null)
    {
        // With no arrays given, month names fall back to the Fr culture.
        moisCourts ??= MoisCourts(Fr);
        moisLongs  ??= MoisLongs(Fr);
        List<(J j, string t)> jetons = Jetons(format);
        // One am/pm or a/p token anywhere switches every hour token in the format to the 12-hour
        // clock.
        bool ampm = jetons.Any(x => x.j is J.AmPm or J.AP);
        StringBuilder s = new();
        // Hour 0 gives 12 and hour 13 gives 1.
        int h12 = d.Hour % 12; if (h12 == 0) h12 = 12;
        foreach ((J j, string t) in jetons)
        {
            s.Append(j switch {
                J.Texte    => t,
                J.Jour     => d.Day.ToString(),                                J.Jour2 => d.Day.ToString("00"),
                J.JourCourt=> Fr.DateTimeFormat.GetAbbreviatedDayName(d.DayOfWeek).TrimEnd('.'),
                J.JourLong => Fr.DateTimeFormat.GetDayName(d.DayOfWeek),
                J.Mois     => d.Month.ToString(),                              J.Mois2 => d.Month.ToString("00"),
                J.MoisCourt=> moisCourts[d.Month - 1],                          J.MoisLong => moisLongs[d.Month - 1],
                J.An2      => (d.Year % 100).ToString("00"),                    J.An4   => d.Year.ToString("0000"),
                J.Heure    => (ampm ? h12 : d.Hour).ToString(),                J.Heure2=> (ampm ? h12 : d.Hour).ToString("00"),
                J.Minute   => d.Minute.ToString(),                             J.Minute2 => d.Minute.ToString("00"),
                J.Seconde  => d.Second.ToString(),                             J.Seconde2 => d.Second.ToString("00"),
                J.Milli    => d.Millisecond.ToString(),                         J.Milli3 => d.Millisecond.ToString("000"),
                J.AmPm     => Garder(t, d.Hour < 12 ? "am" : "pm"),             J.AP => Garder(t, d.Hour < 12 ? "a" : "p"),
                _          => ""
            });
        }
        return s.ToString();
    }

    /// <summary>En majuscules si le modèle commence par une majuscule : AM/PM donne AM ou PM.</summary>
    private static string Garder(string modele, string v) => char.IsUpper(modele[0]) ? v.ToUpperInvariant() : v;

    /// <summary>
    /// L'expression pour aller retrouver les dates dans un nom existant.
    /// Avec motsEntiers, la date ne doit être collée ni à une lettre
    /// ni à un chiffre.
    /// </summary>
    public static Regex Motif(string format, string[] moisCourts, string[] moisLongs, bool motsEntiers)
    {
        // Puts longer names first in the alternation so a longer month name is not cut short by a
        // shorter one that is its prefix; empty names are dropped and the rest escaped.
        static string Alt(string[] l) =>
            string.Join("|", l.Where(x => x.Length > 0).OrderByDescending(x => x.Length).Select(Regex.Escape));

        StringBuilder b = new();
        foreach ((J j, string t) in Jetons(format))
        {
            // Day names match any letters plus an optional period, without a group, so Lire never
            // uses the weekday.
            b.Append(j switch {
                J.Texte    => Regex.Escape(t),
                J.Jour     => @"(?<d>\d{1,2})",        J.Jour2  => @"(?<d>\d{2})",
                J.JourCourt or J.JourLong => @"\p{L}+\.?",   // le nom du jour, non retenu
                J.Mois     => @"(?<m>\d{1,2})",        J.Mois2  => @"(?<m>\d{2})",
                J.MoisCourt=> @"(?<mc>" + Alt(moisCourts) + @")\.?",
                J.MoisLong => @"(?<ml>" + Alt(moisLongs) + @")",
                J.An2      => @"(?<y2>\d{2})",         J.An4    => @"(?<y>\d{4})",
                J.Heure    => @"(?<h>\d{1,2})",        J.Heure2 => @"(?<h>\d{2})",
                J.Minute   => @"(?<n>\d{1,2})",        J.Minute2=> @"(?<n>\d{2})",
                J.Seconde  => @"(?<s>\d{1,2})",        J.Seconde2=> @"(?<s>\d{2})",
                J.Milli    => @"(?<z>\d{1,3})",        J.Milli3 => @"(?<z>\d{3})",
                J.AmPm     => "(?<ap>am|pm)",          J.AP     => "(?<ap>a|p)",
                _          => ""
            });
        }
        string m = b.ToString();
        // These lookarounds reject a match that touches a letter or digit on either side.
        if (motsEntiers)
            m = @"(?<![\p{L}\p{N}])" + m + @"(?![\p{L}\p{N}])";
        return new Regex(m, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>La date lue dans le fichier. false s'il n'y en a pas.</summary>
    public static bool Lire(Match m, string[] moisCourts, string[] moisLongs, out DateTime d)
    {
        // Gives the default when the group did not take part in the match or its text is not a
        // number.
        int G(string o, int def) => m.Groups[o].Success && int.TryParse(m.Groups[o].Value, out int v) ? v : def;
        // Maps the found index to a month with t % 12 + 1, so index 14 gives month 3; -1 means the
        // name is not in the array.
        int Trouver(string[] s, string v) { int t = Array.FindIndex(s, x => string.Equals(x, v, StringComparison.OrdinalIgnoreCase)); return t >= 0 ? t % 12 + 1 : -1; }
        // The out parameter must be set before any false return.
        d = default;

        int an = G("y", -1);
        // Two-digit years under 50 go to the 2000s and the rest to the 1900s (49 gives 2049, 50
        // gives 1950); with no year at all, the current year is used.
        if (an < 0) { int a2 = G("y2", -1); an = a2 < 0 ? DateTime.Today.Year : a2 < 50 ? 2000 + a2 : 1900 + a2; }
        int mo = G("m", -1);
        if (mo < 0 && m.Groups["mc"].Success) mo = Trouver(moisCourts, m.Groups["mc"].Value);
        if (mo < 0 && m.Groups["ml"].Success) mo = Trouver(moisLongs,  m.Groups["ml"].Value);
        // An unknown name or a captured "00" leaves the month at January.
        if (mo <= 0) mo = 1;
        // Missing day defaults to 1, and missing time parts to 0.
        int jo = G("d", 1), h = G("h", 0), mi = G("n", 0), s = G("s", 0), z = G("z", 0);
        // Afternoon adds 12 to hours 1 to 11; 12 am becomes 0, while 12 pm stays 12.
        if (m.Groups["ap"].Success) { bool p = m.Groups["ap"].Value.StartsWith("p", StringComparison.OrdinalIgnoreCase); if (p && h < 12) h += 12; if (!p && h == 12) h = 0; }
        // The constructor throws on impossible values such as month 13 or February 30, and that
        // becomes false with d left at default.
        try { d = new DateTime(an, mo, jo, h, mi, s, z); return true; } catch { return false; }
    }
}
