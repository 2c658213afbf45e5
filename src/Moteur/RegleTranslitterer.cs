/*
 * Transliterates a name using pairs from one of the built-in alphabets or from the user's own
 * table. With "sens" set to "arriere", each pair is read in reverse. Paires reparses the table on
 * every call and sorts it by longest source first. Appliquer scans the name from left to right. At
 * each position it takes the first pair whose source matches regardless of case and appends its
 * target, with case adjusted when "casseAuto" is on. When no pair matches, the character is copied
 * as is.
 */
using System.Text;

namespace RenommageFacile.Moteur;

public sealed class RegleTranslitterer : Regle
{
    public override string Code => "translit";
    public override string Nom => "Translittérer";

    public override string Description =>
        "Écrit en lettres latines un nom en russe, en grec, en ukrainien… Ou l'inverse. "
        + "On peut aussi donner sa propre table (une paire par ligne : я=ya).";

    // Les tables sont au format « alphabet étranger=lettres latines », séparées par des espaces
    private static readonly Dictionary<string, string> Tables = new()
    {
        ["russe"] = "а=a б=b в=v г=g д=d е=e ё=yo ж=zh з=z и=i й=y к=k л=l м=m н=n о=o п=p р=r с=s т=t у=u ф=f х=kh ц=ts ч=ch ш=sh щ=shch ъ= ы=y ь= э=e ю=yu я=ya",
        ["ukrainien"] = "а=a б=b в=v г=h ґ=g д=d е=e є=ye ж=zh з=z и=y і=i ї=yi й=y к=k л=l м=m н=n о=o п=p р=r с=s т=t у=u ф=f х=kh ц=ts ч=ch ш=sh щ=shch ь= ю=yu я=ya '=",
        ["bulgare"] = "а=a б=b в=v г=g д=d е=e ж=zh з=z и=i й=y к=k л=l м=m н=n о=o п=p р=r с=s т=t у=u ф=f х=h ц=ts ч=ch ш=sh щ=sht ъ=a ь=y ю=yu я=ya",
        ["grec"] = "α=a β=v γ=g δ=d ε=e ζ=z η=i θ=th ι=i κ=k λ=l μ=m ν=n ξ=x ο=o π=p ρ=r σ=s ς=s τ=t υ=y φ=f χ=ch ψ=ps ω=o ά=a έ=e ή=i ί=i ό=o ύ=y ώ=o ϊ=i ϋ=y ΐ=i ΰ=y",
        ["allemand"] = "ä=ae ö=oe ü=ue ß=ss",
        ["hebreu"] = "א=a ב=b ג=g ד=d ה=h ו=v ז=z ח=ch ט=t י=y כ=k ך=k ל=l מ=m ם=m נ=n ן=n ס=s ע=a פ=p ף=f צ=ts ץ=ts ק=k ר=r ש=sh ת=t",
        ["arabe"] = "ا=a ب=b ت=t ث=th ج=j ح=h خ=kh د=d ذ=dh ر=r ز=z س=s ش=sh ص=s ض=d ط=t ظ=z ع=a غ=gh ف=f ق=q ك=k ل=l م=m ن=n ه=h و=w ي=y ى=a ة=a ء= أ=a إ=i آ=a ؤ=w ئ=y",
        ["turc"] = "ç=c ğ=g ı=i i̇=i ö=o ş=s ü=u",
        ["polonais"] = "ą=a ć=c ę=e ł=l ń=n ó=o ś=s ź=z ż=z",
        ["tcheque"] = "á=a č=c ď=d é=e ě=e í=i ň=n ó=o ř=r š=s ť=t ú=u ů=u ý=y ž=z ä=a ľ=l ĺ=l ô=o ŕ=r",
    };

    private List<(string Source, string Cible)> Paires()
    {
        // An unknown alphabet key gives an empty table, which leaves the name unchanged.
        string brut = S("alphabet") == "perso" ? S("table") : Tables.GetValueOrDefault(S("alphabet"), "");
        var paires = new List<(string Source, string Cible)>();
        // Built-in tables split on spaces; the personal table splits on lines, so its entries may
        // contain spaces.
        foreach (string ligne in brut.Replace("\r", "").Split(S("alphabet") == "perso" ? '\n' : ' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // The search starts at index 1 so the source may itself be "=": the line "==" gives
            // source "=" and an empty target. A one-character line returns -1 and is skipped.
            int egal = ligne.IndexOf('=', 1);
            if (egal <= 0) continue;
            string gauche = ligne[..egal].Trim();
            // Built-in targets are not trimmed, so "ъ=" maps to an empty string and the letter is
            // dropped.
            string droite = ligne[(egal + 1)..];
            if (S("alphabet") == "perso") droite = droite.Trim();
            // When reversed, an empty target becomes an empty source and is skipped below. Several
            // letters sharing one target compete in reverse. In Russian, "y" comes from й before
            // ы, and the stable sort keeps й first.
            if (S("sens") == "arriere") (gauche, droite) = (droite, gauche);
            if (gauche.Length > 0) paires.Add((gauche.ToLower(Dates.Fr), droite));
        }
        // Les plus longs d'abord (sch avant s…)
        return [.. paires.OrderByDescending(x => x.Source.Length)];
    }

    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, s =>
    {
        var paires = Paires();
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length;)
        {
            bool trouve = false;
            foreach ((string source, string cible) in paires)
            {
                if (i + source.Length > s.Length) continue;
                // Compares case-insensitively with Dates.Fr, so one lowercase entry covers both
                // cases in the name.
                if (string.Compare(s, i, source, 0, source.Length, true, Dates.Fr) != 0) continue;
                string morceau = s.Substring(i, source.Length);
                string sortie = cible;
                // Majuscule au début du mot → majuscule au début de la traduction
                if (B("casseAuto") && char.IsUpper(morceau[0]) && cible.Length > 0)
                {
                    int fin = i + source.Length;
                    bool enMajuscules = (fin < s.Length && char.IsLetter(s[fin]) ? char.IsUpper(s[fin])
                                   : i > 0 && char.IsUpper(s[i - 1]));
                    // Because && binds tighter than ||, a match longer than one character that is
                    // entirely uppercase also yields an all-caps target.
                    if (enMajuscules || morceau.All(x => !char.IsLetter(x) || char.IsUpper(x)) && morceau.Length > 1)
                        sortie = cible.ToUpper(Dates.Fr);
                    else sortie = char.ToUpper(cible[0], Dates.Fr) + cible[1..];
                }
                sb.Append(sortie);
                i += source.Length;
                trouve = true;
                break;
            }
            // Without a match the scan advances by one char, so surrogate halves are copied one at
            // a time.
            if (!trouve) sb.Append(s[i++]);
        }
        return sb.ToString();
    });

    /// <summary>
    /// Shows the label of the chosen alphabet from the first field's choices, with a note when the
    /// direction is reversed.
    /// </summary>
    public override string Resume() => Fin(new StringBuilder(
        "Translittérer : " + Champs[0].Choix!.FirstOrDefault(x => x.Valeur == S("alphabet")).Libelle
        + (S("sens") == "arriere" ? " (à l'inverse)" : "")));

    public override Champ[] Champs { get; } =
    [
        Champ.X("alphabet", "Alphabet", "russe",
            ("russe", "Russe (cyrillique)"), ("ukrainien", "Ukrainien"), ("bulgare", "Bulgare"),
            ("grec", "Grec"), ("allemand", "Allemand (ä → ae)"), ("hebreu", "Hébreu"),
            ("arabe", "Arabe"), ("turc", "Turc"), ("polonais", "Polonais"),
            ("tcheque", "Tchèque et slovaque"), ("perso", "Ma propre table")),
        Champ.L("table", "Ma table (une paire par ligne : я=ya)").Si("alphabet=perso"),
        Champ.X("sens", "Sens", "avant", ("avant", "Vers les lettres latines"), ("arriere", "À l'inverse")),
        Champ.C("casseAuto", "Ajuster les majuscules toutes seules", true),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}
