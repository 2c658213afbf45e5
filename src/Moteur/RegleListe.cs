/*
 * Gives each file a new name taken from the "noms" list at the file's position c.Index, optionally
 * expanded through c.Balises. That name replaces the old one or is put before or after it,
 * according to "ou". Files beyond the end of the list keep their name.
 */
namespace RenommageFacile.Moteur;

public sealed class RegleListe : Regle
{
    public override string Code => "liste";
    public override string Nom => "Liste de noms";

    public override string Description =>
        "Donne une liste de noms, un par ligne : la 1re ligne va au 1er fichier, la 2e au 2e… "
        + "Coller depuis Excel ou un fichier texte marche aussi.";

    public override string Appliquer(string nom, Contexte c)
    {
        string[] noms = S("noms").Replace("\r", "").Split('\n');
        // Une ligne vide à la fin (fréquent au collage)
        if (noms.Length > 0 && noms[^1].Length == 0) noms = noms[..^1];
        if (c.Index >= noms.Length) return nom; // plus de nom prévu : on garde le nom d'origine

        // Blank lines in the middle still occupy a position and give an empty name. Without
        // c.Balises the line is used as written.
        string neuf = c.Balises?.Remplacer(noms[c.Index], c) ?? noms[c.Index];
        // Any "ou" value other than "prefixe" or "suffixe" replaces the whole name.
        return SansExt(nom, c, ancien => S("ou") switch
        {
            "prefixe" => neuf + ancien,
            "suffixe" => ancien + neuf,
            _ => neuf,
        });
    }

    public override string Resume() => Fin(new System.Text.StringBuilder(
        $"Liste de {S("noms").Replace("\r", "").Split('\n').Count(x => x.Length > 0)} nom(s)"));

    public override Champ[] Champs { get; } =
    [
        Champ.L("noms", "Nouveaux noms (un par ligne)"),
        Champ.X("ou", "Mettre", "remplacer",
            ("remplacer", "À la place du nom"), ("prefixe", "Au début du nom"), ("suffixe", "À la fin du nom")),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}
