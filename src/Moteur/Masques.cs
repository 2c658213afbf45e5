using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>
/// Les jokers * et ?, les classes entre crochets, et les listes de
/// masques séparés par un point-virgule.
/// </summary>
public static class Masques
{
    /// <summary>
    /// Le masque en expression ancrée : * vaut n'importe quelle suite,
    /// ? un seul caractère, [..] une classe. Sans casse par défaut.
    /// </summary>
    public static Regex VersRegex(string masque, bool casse = false)
    {
        StringBuilder b = new("^");
        for (int i = 0; i < masque.Length; i++)
        {
            char c = masque[i];
            if (c == '*') b.Append(".*");
            else if (c == '?') b.Append('.');
            else if (c == '[')
            {
                // Une classe : [abc], [a-z].
                int fin = masque.IndexOf(']', i + 1);
                // With no closing ']', the '[' is kept as a literal. Inside a class, '\' and '^'
                // are escaped, so "[^a]" means '^' or 'a', while '-' still makes ranges.
                if (fin > i)
                {
                    b.Append('[').Append(masque[(i + 1)..fin].Replace("\\", @"\\").Replace("^", @"\^")).Append(']');
                    i = fin;
                }
                else b.Append(@"\[");
            }
            else b.Append(Regex.Escape(c.ToString()));
        }
        b.Append('$');
        // Singleline lets * and ? match line breaks too.
        return new Regex(b.ToString(), (casse ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.Singleline);
    }

    /// <summary>
    /// Le motif du masque sans ses ancres, avec chaque * rendu paresseux.
    /// </summary>
    public static string VersMotif(string masque)
    {
        string re = VersRegex(masque).ToString();
        // Drops the ^ and $ added by VersRegex.
        return re[1..^1].Replace(".*", ".*?");
    }

    public static bool Correspond(string nom, string liste)
    {
        // An empty or blank list accepts every name.
        if (string.IsNullOrWhiteSpace(liste)) return true;
        // A list such as " ; " has no masks after splitting, so it accepts nothing. The first mask
        // that matches is enough.
        foreach (string m in liste.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (VersRegex(m).IsMatch(nom)) return true;
        return false;
    }
}
