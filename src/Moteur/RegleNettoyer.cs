/*
 * Cleans a name through a fixed sequence of optional steps, each gated by its own checkbox. The
 * steps remove bracketed text, decode %20, turn separators into spaces, normalise Unicode spaces,
 * drop emojis and accents, split glued words, and strip the characters listed for the sharepoint
 * option. The space cleanup comes last so it also tidies the spaces earlier steps created.
 * SansAccents is public and static, so it can be called without a rule instance.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

public sealed class RegleNettoyer : Regle
{
    public override string Code => "nettoyer";
    public override string Nom => "Nettoyer";

    public override string Description =>
        "Le grand ménage : enlève ce qui est entre parenthèses, change les points et les _ en espaces, enlève les accents et les émojis, corrige les espaces.";

    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, b =>
    {
        // 1. Ce qui est entre parenthèses, entre crochets ou entre accolades
        foreach ((string cle, char ouvrant, char fermant) in
            new[] { ("parentheses", '(', ')'), ("crochets", '[', ']'), ("accolades", '{', '}') })
        {
            if (!B(cle)) continue;
            // The pattern matches an opener, then any run without an opener or closer, then a
            // closer, so only innermost pairs match. Repeating until nothing changes peels nested
            // levels: "a (b (c) d)" becomes "a (b  d)" and then "a ".
            string motif = Regex.Escape(ouvrant + "") + @"[^" + Regex.Escape(ouvrant + "") + Regex.Escape(fermant + "") + @"]*" + Regex.Escape(fermant + "");
            string precedent;
            do { precedent = b; b = Regex.Replace(b, motif, ""); } while (b != precedent); // imbriqués
        }

        // 2. %20 (avant les points pour ne pas garder de % isolé)
        if (B("pourcent")) b = b.Replace("%20", " ");

        // 3. Les points → espaces (sans toucher aux numéros de version, en option)
        if (B("points"))
        {
            if (B("versions"))
            {
                var gardes = new List<string>();
                // Protects dotted numbers that do not touch a letter or digit. "Doc.5.1.final"
                // keeps "5.1" and becomes "Doc 5.1 final", but in "v1.2" the "v" blocks the
                // lookbehind, so it becomes "v1 2".
                b = Regex.Replace(b, @"(?<![\p{L}\d])\d+(?:\.\d+)+(?![\p{L}\d])",
                    m => { gardes.Add(m.Value); return "\x01" + (gardes.Count - 1) + "\x02"; });
                b = b.Replace('.', ' ');
                b = Regex.Replace(b, "\x01(\\d+)\x02", m => gardes[int.Parse(m.Groups[1].Value)]);
            }
            else b = b.Replace('.', ' ');
        }

        // 4. Les _ → espaces
        if (B("soulignes")) b = b.Replace('_', ' ');
        if (B("tirets")) b = b.Replace('-', ' ');
        if (B("plus")) b = b.Replace('+', ' ');

        // 5. Espaces spéciaux (insécables, fines, milieu de phrase…) → espaces normaux
        if (B("espacesUnicode")) b = Regex.Replace(b, @"[\p{Zs}\u200B\u00A0]", " ");

        // 6. Émojis
        if (B("emojis")) b = Emojis(b);

        // 7. Accents
        if (B("accents")) b = SansAccents(b);

        // 8. MonNomDeFichier → Mon Nom De Fichier
        if (B("chameau")) b = Regex.Replace(b, @"(?<=\p{Ll})(?=\p{Lu})|(?<=\p{Lu})(?=\p{Lu}\p{Ll})", " ");

        // 9. OneDrive / SharePoint
        if (B("sharepoint"))
        {
            // Braces become parentheses, then control characters and the listed symbols are
            // deleted, and runs of dots shrink to one.
            b = b.Replace('{', '(').Replace('}', ')');
            b = Regex.Replace(b, @"[\x00-\x1F/\\*?""<>|:#%~&]", "");
            b = Regex.Replace(b, @"\.{2,}", ".");
            b = b.Trim();
        }

        // 10. Doubles espaces, bords
        if (B("espaces")) b = Regex.Replace(b, @" {2,}", " ").Trim();

        return b;
    });

    // ------------------------------------------------------------------ accents

    /// <summary>Enlève les accents et les ligatures connues (œ→oe, ß→ss…).</summary>
    public static string SansAccents(string s)
    {
        s = s.Replace("œ", "oe").Replace("Œ", "OE").Replace("æ", "ae").Replace("Æ", "AE")
            .Replace("ß", "ss").Replace("ø", "o").Replace("Ø", "O").Replace("đ", "d").Replace("Đ", "D")
            .Replace("ł", "l").Replace("Ł", "L"); // ne se décomposent pas toujours

        // FormD splits letters such as "é" into the base letter followed by combining marks, which
        // the loop can then drop one by one.
        string norma = s.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(norma.Length);
        char precedent = '\0';
        foreach (char c in norma)
        {
            // Marks in U+0300–U+036F are dropped only when the last non-mark character is Latin.
            // "é" becomes "e", but Greek "ά" keeps its accent. Since precedent changes only on
            // non-marks, several marks stacked on one Latin letter all go.
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
            {
                // combinatoires latines sur une lettre latine → on les enlève
                if (c is >= '\u0300' and <= '\u036F' && Latine(precedent)) continue;
            }
            else precedent = c;
            sb.Append(c);
        }
        // Recomposing with FormC folds any kept marks back onto their letters.
        return sb.ToString().Normalize(NormalizationForm.FormC);

        static bool Latine(char c) => c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or
            (>= '\u00C0' and <= '\u024F') or (>= '\u1E00' and <= '\u1EFF');
    }

    /// <summary>Enlève les emojis : plages de caractères, modificateurs de ton et drapeaux.</summary>
    private static string Emojis(string s)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            // At a high surrogate, ConvertToUtf32 returns the full code point. paire then makes
            // the loop append or skip both halves and step past the low one.
            int cp = char.ConvertToUtf32(s, i);
            bool paire = char.IsSurrogatePair(s, i);
            // Besides the emoji ranges, this drops the variation selector U+FE0F, the zero-width
            // joiner and the tag characters, so flags and joined sequences leave no invisible
            // remains.
            bool emoji = cp is >= 0x1F000 and <= 0x1FAFF      // émojis modernes et drapeaux
                         || cp is >= 0x2600 and <= 0x27BF      // symboles divers
                         || cp is >= 0x2300 and <= 0x23FF      // symboles techniques
                         || cp is 0x2B50 or 0x2B55 or 0x3030 or 0x303D
                         || cp is 0xFE0F                       // sélecteur de présentation
                         || cp is 0x200D                       // collage d'émojis
                         || cp is >= 0xE0020 and <= 0xE007F;
            if (!emoji) sb.Append(s, i, paire ? 2 : 1);
            if (paire) i++;
        }
        return sb.ToString();
    }

    // ------------------------------------------------------------------ résumé

    public override string Resume()
    {
        // Lists the labels of ticked boxes in Dates.Fr lowercase. "sauter" and "versions" are left
        // out because they only modify other steps.
        var coches = Champs.Where(x => x.Sorte == Sorte.Case && x.Cle is not "sauter" and not "versions" && B(x.Cle)).Select(x => x.Libelle.ToLower(Dates.Fr)).ToList();
        return "Nettoyer : " + (coches.Count == 0 ? "rien de choisi" : Court(string.Join(", ", coches), 90));
    }

    public override Champ[] Champs { get; } =
    [
        Champ.C("parentheses", "Enlever ce qui est entre ( )"),
        Champ.C("crochets", "Enlever ce qui est entre [ ]"),
        Champ.C("accolades", "Enlever ce qui est entre { }"),
        Champ.C("points", "Changer les points en espaces", true),
        Champ.C("soulignes", "Changer les _ en espaces", true),
        Champ.C("pourcent", "Changer les %20 en espaces", true),
        Champ.C("tirets", "Changer les - en espaces"),
        Champ.C("plus", "Changer les + en espaces"),
        Champ.C("versions", "Garder les points des numéros (1.2.3, 5.1)", true),
        Champ.C("espaces", "Corriger les espaces (doubles, au début, à la fin)", true),
        Champ.C("espacesUnicode", "Changer les espaces spéciaux en espaces normaux", true),
        Champ.C("emojis", "Enlever les émojis"),
        Champ.C("accents", "Enlever les accents (é → e)"),
        Champ.C("chameau", "Séparer les MotsCollés par des espaces"),
        Champ.C("sharepoint", "Rendre compatible avec OneDrive et SharePoint"),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}
