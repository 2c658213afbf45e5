/*
 * Runs a user-written .NET regular expression over the name. Appliquer first expands the
 * replacement text through c.Balises when it is set, then calls Regex.Replace with a one-second
 * timeout. Parse errors surface as ErreurRegle with the parser's message, so callers can show them
 * to the user. Exemples offers ready-made pattern and replacement pairs.
 */
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>
/// Les expressions régulières : pour ceux qui savent déjà s'en servir.
/// Le remplacement accepte $1, $2… (les groupes) et $0 (tout ce qui a été trouvé).
/// </summary>
public sealed class RegleRegex : Regle
{
    public override string Code => "regex";
    public override string Nom => "Expression régulière";

    public override string Description =>
        "Pour les connaisseurs : cherche avec une expression régulière (.NET) et remplace. "
        + "$1, $2… = les groupes, $0 = tout ce qui a été trouvé.";

    /// <summary>Exemples prêts à l'emploi.</summary>
    public static readonly (string Libelle, string Motif, string Remplacement)[] Exemples =
    [
        ("Enlever les chiffres au début", @"^\d+\s*[-._ ]*", ""),
        ("« Artiste - Titre » devient « Titre - Artiste »", @"^(.+?)\s*-\s*(.+)$", "$2 - $1"),
        ("Enlever tout ce qui suit le premier tiret", @"\s*-.*$", ""),
        ("Garder seulement les chiffres", @"\D", ""),
        ("Série : S01E02 → 1x02", @"[Ss](\d+)[Ee](\d+)", "${1}x$2"),
        ("Mettre l'année entre parenthèses", @"(?<![\d(])((?:19|20)\d{2})(?![\d)])", "($1)"),
        ("Enlever les espaces en double", @"\s{2,}", " "),
        ("Enlever les mots en double qui se suivent", @"\b(\w+)(\s+\1\b)+", "$1"),
    ];

    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, s =>
    {
        // An empty pattern returns the name unchanged instead of matching everywhere.
        if (S("motif").Length == 0) return s;
        string rempl = c.Balises?.Remplacer(S("remplacement"), c) ?? S("remplacement");
        try
        {
            // Case is ignored unless "casse" is ticked. A match that runs past one second throws
            // RegexMatchTimeoutException, which is not an ArgumentException and so is not caught
            // below.
            return Regex.Replace(s, S("motif"), rempl,
                B("casse") ? RegexOptions.None : RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
        }
        catch (ArgumentException ex)
        {
            // Regex parse errors derive from ArgumentException, so a malformed pattern lands here.
            throw new ErreurRegle("Expression invalide : " + ex.Message);
        }
    });

    public override string Resume() => Fin(new System.Text.StringBuilder(
        $"Expression « {Court(S("motif"), 35)} » → « {Court(S("remplacement"), 25)} »"));

    /// <summary>
    /// The default pattern and replacement turn "01 - Intro" into "Intro (01)".
    /// </summary>
    public override Champ[] Champs { get; } =
    [
        Champ.T("motif", "Expression", @"^(\d+)\s*-\s*(.+)$"),
        Champ.T("remplacement", "Remplacer par", "$2 ($1)", null, true),
        Champ.C("casse", "Respecter les majuscules"),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}

/// <summary>
/// Exception carrying a message meant for the user when a rule cannot run.
/// </summary>
public sealed class ErreurRegle(string message) : Exception(message);
