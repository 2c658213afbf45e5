using System.IO;
using System.Text;

namespace RenommageFacile.Moteur;

/// <summary>Sortir la table : dans le presse-papiers ou dans un fichier.</summary>
public static class Exports
{
    /// <summary>Un champ CSV entre guillemets, les guillemets intérieurs doublés.</summary>
    private static string Csv(string t) => "\"" + (t ?? "").Replace("\"", "\"\"") + "\"";

    /// <summary>Découpe une ligne : en tabulations, ou en champs séparés par virgule, point-virgule ou tabulation, avec guillemets.</summary>
    private static List<string> LireCsvLigne(string ligne)
    {
        List<string> champs = [];
        // A line with a tab that does not start with a quote is split on tabs only, and its quotes
        // stay as text. Otherwise tab, comma and semicolon all separate fields.
        if (ligne.Contains('\t') && !ligne.StartsWith('"'))
            return [.. ligne.Split('\t')];
        StringBuilder b = new();
        bool guille = false;
        for (int i = 0; i < ligne.Length; i++)
        {
            char c = ligne[i];
            if (guille)
            {
                // Inside quotes, "" gives one quote.
                if (c == '"' && i + 1 < ligne.Length && ligne[i + 1] == '"') { b.Append('"'); i++; }
                else if (c == '"') guille = false;
                else b.Append(c);
            }
            else
            {
                // A quote outside quotes opens quoting even in mid-field and is not kept.
                if (c == '"') guille = true;
                else if (c is '\t' or ',' or ';') { champs.Add(b.ToString()); b.Clear(); }
                else b.Append(c);
            }
        }
        // The last field is always added: "a," gives two fields, and an empty line gives one.
        champs.Add(b.ToString());
        return champs;
    }

    /// <summary>
    /// Only items with an old path are listed.
    /// </summary>
    public static string CheminsEtAnciens(IEnumerable<Element> el) =>
        "\"Chemin\",\"Ancien chemin\"\r\n" +
        string.Concat(el.Where(e => e.CheminAvant is not null).Select(e => Csv(e.Chemin) + "," + Csv(e.CheminAvant!) + "\r\n"));

    public static string CheminsEtNouveauxNoms(IEnumerable<Element> el) =>
        "\"Chemin\",\"Nouveau nom\"\r\n" +
        string.Concat(el.Select(e => Csv(e.Chemin) + "," + Csv(e.NouveauNom) + "\r\n"));

    /// <summary>Lit un fichier de chemins et de nouveaux noms ; un chemin relatif part du dossier du fichier.</summary>
    public static List<(string chemin, string nom)> LireCheminsEtNoms(string fichier)
    {
        string racine = Path.GetDirectoryName(Path.GetFullPath(fichier))!;
        List<(string, string)> l = [];
        foreach (string f in File.ReadAllLines(fichier))
        {
            if (f.Trim().Length == 0) continue;
            List<string> champs = LireCsvLigne(f);
            // Skips the header row and lines with fewer than two fields; extra fields are ignored.
            if (champs.Count < 2 || champs[0].Equals("Chemin", StringComparison.OrdinalIgnoreCase)) continue;
            // A relative path is taken from the list file's folder, not from the current
            // directory.
            string chemin = Path.IsPathFullyQualified(champs[0]) ? champs[0] : Path.GetFullPath(Path.Combine(racine, champs[0]));
            l.Add((chemin, champs[1]));
        }
        return l;
    }

    /// <summary>Le script de renommage pour les fichiers sélectionnés (Ancien nom → Nouveau nom).</summary>
    // annuler = le script sens inverse, qui remet les noms d'origine.
    public static string Bat(IEnumerable<Element> el, bool annuler = false)
    {
        StringBuilder b = new();
        b.AppendLine("@echo off");
        // Sets the console to UTF-8 so accented names read correctly, provided the script is saved
        // in UTF-8.
        b.AppendLine("chcp 65001 > nul");
        b.AppendLine("rem Fait par Renommage Facile le " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        // Only checked items that change are written.
        foreach (Element e in el.Where(x => x.Coche && x.Change))
        {
            string src = annuler ? e.NouveauChemin : e.Chemin;
            string dst = annuler ? e.Chemin : e.NouveauChemin;
            // Across folders, the target folder is created and the item moved. In the same folder,
            // ren is used, which takes only the new name.
            if (!string.Equals(Path.GetDirectoryName(src), Path.GetDirectoryName(dst), StringComparison.OrdinalIgnoreCase))
            {
                b.AppendLine($"if not exist \"{Esc(Path.GetDirectoryName(dst))}\" mkdir \"{Esc(Path.GetDirectoryName(dst))}\"");
                b.AppendLine($"move \"{Esc(src)}\" \"{Esc(dst)}\"");
            }
            else b.AppendLine($"ren \"{Esc(src)}\" \"{Esc(Path.GetFileName(dst))}\"");
        }
        // Le % se double dans un bat, sinon il y lance une variable.
        static string Esc(string t) => t.Replace("%", "%%");
        b.AppendLine("echo Fini.");
        b.AppendLine("pause");
        return b.ToString();
    }

    /// <summary>
    /// Lines are joined with CRLF, with none after the last one.
    /// </summary>
    public static string NouveauxNoms(IEnumerable<Element> el) =>
        string.Join("\r\n", el.Select(e => e.NouveauNom));

    public static string NomsEtNouveaux(IEnumerable<Element> el) =>
        string.Join("\r\n", el.Select(e => e.Nom + "\t" + e.NouveauNom));

    public static string Chemins(IEnumerable<Element> el) =>
        string.Join("\r\n", el.Select(e => e.Chemin));

    /// <summary>La table entière, en tabulations : colle droit sur le tableur.</summary>
    public static string Tout(IEnumerable<Element> el) =>
        "État\tNom\tNouveau nom\tDossier\tTaille\tModifié\tMessage\r\n" +
        string.Join("\r\n", el.Select(e => $"{e.TexteEtat}\t{e.Nom}\t{e.NouveauNom}\t{e.Dossier}\t{e.Taille}\t{e.Modifie:yyyy-MM-dd HH:mm}\t{e.Message}"));
}
