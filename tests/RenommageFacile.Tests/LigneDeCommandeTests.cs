/*
 * Runs the program as a user would from a shell: Outils.Lancer calls Program.Main with the
 * arguments and gives back the exit code and the printed output. The tests cover the help text,
 * the engine's self-test, a silent rename with a preset followed by an undo, and the exit codes 0,
 * 1 and 2. The undo works on the history left by the earlier rename in the same test.
 */
using RenommageFacile.Moteur;
using Xunit;

namespace RenommageFacile.Tests;

/// <summary>C1-C4 : la ligne de commande, par Program.Main comme un utilisateur la lance.</summary>
public class LigneDeCommandeTests
{
    [Fact]
    public void Aide()
    {
        var (code, sortie) = Outils.Lancer("/aide");
        Assert.Equal(0, code);
        Assert.Contains("/silencieux /renommer", sortie);
    }

    [Fact]
    public void EssaiDuMoteur()
    {
        string d = Outils.Dossier();
        // --essai writes its report to rapport.txt in d and prints the same text, as the equality
        // check shows.
        var (_, sortie) = Outils.Lancer("--essai", d);
        string rapport = File.ReadAllText(Path.Combine(d, "rapport.txt"));
        Assert.Equal(rapport, sortie);
        // Seuls les essais qui nomment des chemins C:\x\… échouent ici : Linux y voit un seul nom de fichier.
        string[] cheminsWindows = ["Numéroter avec un modèle", "Numéroter par dossier", "Numéroter en chiffres romains",
            "Numéroter en lettres de colonnes", "Numéroter à rebours en répétant", "Liste de noms", "Correspondances"];
        // Any line starting with FAUTE or ERREUR must be a FAUTE from one of the listed tests, so
        // no ERREUR line is allowed.
        var fautes = rapport.Split('\n').Where(l => l.StartsWith("FAUTE") || l.StartsWith("ERREUR")).ToList();
        Assert.All(fautes, l => Assert.Contains(cheminsWindows, n => l.StartsWith("FAUTE " + n + " :")));
        // More than 100 OK lines shows that the self-test ran through rather than stopping early.
        Assert.True(rapport.Split('\n').Count(l => l.StartsWith("OK")) > 100);
    }

    [Fact]
    public void RenommerPuisAnnulerSansFenetre()
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, "photos/a.txt", "A");
        Outils.Fichier(d, "photos/b.txt", "B");
        string rfp = Path.Combine(d, "prefixe.rfp");
        // The a* filter limits the rename to a.txt, hence a single element, while b.txt keeps its
        // name.
        File.WriteAllText(rfp, Prereglages.Texte([Outils.R("inserer", ("texte", "x_"))], new Filtres { Inclure = "a*" }));

        var (code, sortie) = Outils.Lancer("/silencieux", "/renommer", rfp, Path.Combine(d, "photos"));
        Assert.Equal(0, code);
        Assert.Contains("1 élément(s) : 1 renommé(s)", sortie);
        Assert.Equal("A", File.ReadAllText(Path.Combine(d, "photos", "x_a.txt")));
        Assert.True(File.Exists(Path.Combine(d, "photos", "b.txt")));

        (code, sortie) = Outils.Lancer("/silencieux", "/annuler");
        Assert.Equal(0, code);
        Assert.True(File.Exists(Path.Combine(d, "photos", "a.txt")));

        // With the history emptied in this process, a further undo finds nothing to take back and
        // exits with 1.
        Historique.Liste.Clear();
        (code, sortie) = Outils.Lancer("/silencieux", "/annuler");
        Assert.Equal(1, code);
        Assert.Contains("Rien à annuler.", sortie);
    }

    [Fact]
    public void CodesDeSortieDesProblemes()
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, "a.txt");
        Outils.Fichier(d, "b.txt");
        string rfp = Path.Combine(d, "pareil.rfp");
        File.WriteAllText(rfp, Prereglages.Texte([Outils.R("inserer", ("texte", "pareil"), ("ou", "remplacer"))]));
        // Deux fichiers vers le même nom : sautés, code 1.
        Assert.Equal(1, Outils.Lancer("/silencieux", "/renommer", rfp, Path.Combine(d, "*.txt")).Code);
        Assert.True(File.Exists(Path.Combine(d, "a.txt")));
        // A file given with no /renommer, and a preset that does not exist, both exit with 2, a
        // different code from the skipped renames.
        Assert.Equal(2, Outils.Lancer("/silencieux", Path.Combine(d, "a.txt")).Code);
        Assert.Equal(2, Outils.Lancer("/silencieux", "/renommer", Path.Combine(d, "absent.rfp"), d).Code);
    }
}
