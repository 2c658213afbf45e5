/*
 * Renames a name by looking it up in a pasted two-column table. Paires reparses the "table"
 * setting into (from, to) pairs on every call. Appliquer walks those pairs in order and returns
 * the target of the first pair whose source equals the whole name. With "partiel" on, it can
 * instead replace every occurrence of the first source found inside the name. The utilisees set
 * records which row indices have matched since the last Debut, so when "reutiliser" is off each
 * row serves at most one file per batch.
 */
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>Un tableau ancien nom → nouveau nom.</summary>
public sealed class RegleCorrespondances : Regle
{
    public override string Code => "correspondances";
    public override string Nom => "Correspondances";

    public override string Description =>
        "Un tableau « ancien nom → nouveau nom ». Une paire par ligne, séparée par une tabulation "
        + "(copier deux colonnes d'Excel), un ; ou =>.";

    /// <summary>
    /// Indices into the list returned by Paires, so they stay meaningful only while the table text
    /// is unchanged between Debut and the last Appliquer.
    /// </summary>
    private readonly HashSet<int> utilisees = [];

    /// <summary>
    /// Called before a batch so earlier runs do not block rows.
    /// </summary>
    public override void Debut(int total) => utilisees.Clear();

    public List<(string De, string Vers)> Paires()
    {
        var res = new List<(string, string)>();
        foreach (string ligne in S("table").Replace("\r", "").Split('\n'))
        {
            if (ligne.Length == 0) continue;
            // The separator is chosen per line: a tab wins over "=>", and "=>" wins over ";". For
            // example, "a;b=>c" splits into "a;b" and "c". The count of 2 lets the target itself
            // contain the separator.
            string[] parties = ligne.Contains('\t') ? ligne.Split('\t', 2)
                : ligne.Contains("=>") ? ligne.Split("=>", 2)
                : ligne.Split(';', 2);
            if (parties.Length < 2) continue;
            string de = parties[0].Trim().Trim('"'), vers = parties[1].Trim().Trim('"');
            // With "inverse", the second column becomes the source, so the same pasted table can
            // rename in either direction.
            res.Add(B("inverse") ? (vers, de) : (de, vers));
        }
        return res;
    }

    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, s =>
    {
        var comp = B("casse") ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        var liste = Paires();
        for (int i = 0; i < liste.Count; i++)
        {
            if (!B("reutiliser") && utilisees.Contains(i)) continue;
            (string de, string vers) = liste[i];
            // An empty source is skipped because Contains("") is true for any name and would make
            // it match everything in partial mode.
            if (de.Length == 0) continue;
            if (string.Equals(s, de, comp)) { utilisees.Add(i); return vers; }
            if (B("partiel") && s.Contains(de, comp))
            {
                utilisees.Add(i);
                // Regex.Escape makes the source literal, and doubling "$" keeps the target from
                // being read as a group reference. All occurrences are replaced, but only one row
                // is consumed.
                return Regex.Replace(s, Regex.Escape(de), vers.Replace("$", "$$"),
                    B("casse") ? RegexOptions.None : RegexOptions.IgnoreCase);
            }
        }
        // No row matched, or every matching row was already used: the name is left unchanged.
        return s;
    });

    public override string Resume() => Fin(new System.Text.StringBuilder(
        $"Correspondances : {Paires().Count} paire(s)" + (B("partiel") ? ", à l'intérieur du nom" : "")));

    public override Champ[] Champs { get; } =
    [
        new Champ { Cle = "table", Libelle = "Tableau (ancien → nouveau, une paire par ligne)", Sorte = Sorte.Tableau },
        Champ.C("partiel", "Chercher aussi à l'intérieur du nom"),
        Champ.C("reutiliser", "Une même ligne peut servir à plusieurs fichiers", true),
        Champ.C("inverse", "Inverser les colonnes"),
        Champ.C("casse", "Respecter les majuscules"),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}
