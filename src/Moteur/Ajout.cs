using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>Ce qu'on ajoute à la liste : les chemins donnés, les dossiers parcourus selon les filtres, les jokers.</summary>
public static class Ajout
{
    /// <summary>Les chemins d'une liste : .txt et .lst (un par ligne), .m3u et .m3u8 (sans les #), .pls (FileN=).</summary>
    public static List<string> LireListe(string fichier)
    {
        string dossier = Path.GetDirectoryName(Path.GetFullPath(fichier))!;
        bool pls = fichier.EndsWith(".pls", StringComparison.OrdinalIgnoreCase);
        var l = new List<string>();
        foreach (string brut in File.ReadAllLines(fichier))
        {
            string ligne = brut.Trim().Trim('"');
            if (ligne.Length == 0 || ligne.StartsWith('#')) continue;
            if (pls)
            {
                var m = Regex.Match(ligne, @"^File\d+=(.+)$", RegexOptions.IgnoreCase);
                if (!m.Success) continue;
                ligne = m.Groups[1].Value.Trim();
            }
            // Un chemin relatif part du dossier de la liste.
            l.Add(Path.IsPathFullyQualified(ligne) ? ligne : Path.GetFullPath(Path.Combine(dossier, ligne)));
        }
        return l;
    }

    /// <summary>Les chemins complets à ajouter. Un fichier donné est pris tel quel ; un dossier est parcouru selon les filtres.</summary>
    public static IEnumerable<string> Chemins(IEnumerable<string> entrees, Filtres f, CancellationToken fin = default)
    {
        foreach (string entree in entrees)
        {
            fin.ThrowIfCancellationRequested();
            string nom = Path.GetFileName(entree);
            if (nom.Contains('*') || nom.Contains('?'))
            {
                string dossier = Path.GetFullPath(Path.GetDirectoryName(entree) is { Length: > 0 } d ? d : ".");
                if (!Directory.Exists(dossier)) continue;
                foreach (string p in Trier(Directory.EnumerateFileSystemEntries(dossier).Where(x => Masques.Correspond(Path.GetFileName(x), nom) && Visible(x, f))))
                    foreach (string x in Un(p, f, fin)) yield return x;
            }
            else foreach (string x in Un(Path.GetFullPath(entree), f, fin)) yield return x;
        }
    }

    static IEnumerable<string> Un(string chemin, Filtres f, CancellationToken fin)
    {
        if (File.Exists(chemin)) return [chemin];
        if (Directory.Exists(chemin)) return Dossier(chemin, f, true, fin);
        return [];
    }

    static IEnumerable<string> Dossier(string dossier, Filtres f, bool racine, CancellationToken fin)
    {
        fin.ThrowIfCancellationRequested();
        if (f.DossiersCommeElements && !(racine && f.SauterRacines)) yield return dossier;
        string[] fichiers = [], sous = [];
        try
        {
            if (f.FichiersDesDossiers) fichiers = Directory.GetFiles(dossier);
            if (f.SousDossiers) sous = Directory.GetDirectories(dossier);
        }
        catch (UnauthorizedAccessException) { }
        foreach (string x in Trier(fichiers.Where(x => Garder(x, f)))) yield return x;
        foreach (string d in Trier(sous.Where(x => Visible(x, f))))
            foreach (string x in Dossier(d, f, false, fin)) yield return x;
    }

    static IEnumerable<string> Trier(IEnumerable<string> l) => l.OrderBy(x => x, Comparer<string>.Create(Noms.Naturel));

    static bool Visible(string chemin, Filtres f)
    {
        var a = File.GetAttributes(chemin);
        return (f.Caches || !a.HasFlag(FileAttributes.Hidden)) && (f.Systeme || !a.HasFlag(FileAttributes.System));
    }

    /// <summary>Les masques, l'expression régulière et la taille ; tous doivent laisser passer le fichier.</summary>
    static bool Garder(string fichier, Filtres f)
    {
        if (!Visible(fichier, f)) return false;
        string nom = f.MasqueSurNomSeulement ? Path.GetFileName(fichier) : fichier;
        if (!Masques.Correspond(nom, f.Inclure)) return false;
        if (!string.IsNullOrWhiteSpace(f.Exclure) && Masques.Correspond(nom, f.Exclure)) return false;
        if (!string.IsNullOrWhiteSpace(f.Regex) && !Regex.IsMatch(nom, f.Regex, RegexOptions.IgnoreCase)) return false;
        long taille = new FileInfo(fichier).Length;
        return taille >= f.TailleMin && (f.TailleMax <= 0 || taille <= f.TailleMax);
    }
}
