/*
 * Each kind of rule from Catalogue is checked against real files in fresh temporary folders. A
 * rule is built from its code, its options are set from string pairs, and the Outils helpers
 * preview and then rename the file on disk. The other tests call rule and name methods directly:
 * the "only for" filter and rule copies, splitting a name into base and extension under different
 * settings, natural sorting, edge cases of insertion, countdown numbering, and the rule summary.
 */
using RenommageFacile.Moteur;
using Xunit;

namespace RenommageFacile.Tests;

/// <summary>Chaque sorte de règle du Catalogue, par Renommeur sur de vrais fichiers.</summary>
public class ReglesTests
{
    /// <summary>
    /// Each row gives the rule code, the name before, the expected name after, then flat option
    /// pairs. For example, the supprimer row with dePos 2 and nombre 2 turns "abcdef" into "adef",
    /// so deleting starts at the second character.
    /// </summary>
    [Theory]
    [InlineData("inserer", "a.txt", "x_a.txt", "texte", "x_")]
    [InlineData("supprimer", "abcdef.txt", "adef.txt", "dePos", "2", "nombre", "2")]
    [InlineData("enlever", "le chat.txt", "chat.txt", "texte", "le ")]
    [InlineData("remplacer", "a_b.txt", "a b.txt", "chercher", "_", "remplacer", " ")]
    [InlineData("reorganiser", "Artiste - Titre.mp3", "Titre - Artiste.mp3")]
    [InlineData("extension", "photo.jpeg", "photo.jpg", "nouvelle", "jpg")]
    [InlineData("retirer", "ab12.txt", "ab.txt", "chiffres", "1")]
    [InlineData("casse", "le chat.txt", "Le Chat.txt")]
    [InlineData("numeroter", "a.txt", "a 001.txt", "modele", " #", "ou", "suffixe")]
    [InlineData("hasard", "a.txt", "ZZZa.txt", "sorte", "perso", "perso", "Z", "longueur", "3", "unique", "0")]
    [InlineData("remplissage", "ep7.txt", "ep007.txt")]
    [InlineData("nettoyer", "Le.Film_2024.txt", "Le Film 2024.txt")]
    [InlineData("translit", "Москва.txt", "Moskva.txt")]
    [InlineData("dates", "R 25-12-2024.txt", "R 2024-12-25.txt")]
    [InlineData("regex", "S01E02.mkv", "01x02.mkv", "motif", @"S(\d+)E(\d+)", "remplacement", "$1x$2")]
    [InlineData("script", "a.txt", "A_1.TXT", "code", "nom = base.toUpperCase() + '_' + rang + ext.toUpperCase();")]
    [InlineData("liste", "a.txt", "Un.txt", "noms", "Un\n")]
    [InlineData("correspondances", "a.txt", "Alpha.txt", "table", "a\tAlpha")]
    [InlineData("dossier", "a.txt", "Rangé/txt/a.txt", "modele", @"Rangé\:Fichier_Extension:")]
    [InlineData("raccourcir", "Un titre beaucoup trop long.txt", "Un titre….txt", "max", "10")]
    public void ChaqueRegleRenommeSurLeDisque(string code, string avant, string apres, params string[] options)
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, avant, "contenu");
        var r = Catalogue.Creer(code);
        // Options are read two at a time, key then value, so each row must hold an even number of
        // option strings.
        for (int i = 0; i < options.Length; i += 2) r.Options[options[i]] = options[i + 1];
        var l = Outils.Elements(Path.Combine(d, avant));
        var res = Outils.Renommer(l, new Reglages(), r);
        Assert.Equal(1, res.Reussis);
        // The content is read under the new name and the old name must be gone, which shows the
        // file was moved rather than copied.
        Assert.Equal("contenu", File.ReadAllText(Path.Combine(d, apres)));
        Assert.False(File.Exists(Path.Combine(d, avant)));
        // There are twenty rows, one per catalogue kind, so a new kind needs both a row here and a
        // higher count.
        Assert.Equal(20, Catalogue.Toutes.Length);
    }

    [Fact]
    public void SeulementPourEtCopie()
    {
        var r = Outils.R("inserer", ("texte", "x"));
        // With SiRegex set, Si is a regular expression, so "^\d" accepts only names that start
        // with a digit.
        r.Si = @"^\d"; r.SiRegex = true;
        Assert.True(r.Concerne("1.txt"));
        Assert.False(r.Concerne("a.txt"));
        r.SiInverse = true;
        Assert.True(r.Concerne("a.txt"));
        r.Si = "*.jpg;*.png"; r.SiRegex = false;
        // SiInverse is still true, so this false result means "A.PNG" did match "*.png": the
        // wildcard list is split on semicolons and ignores case.
        Assert.False(r.Concerne("A.PNG"));
        // La copie ne partage pas ses options avec l'original.
        var c = r.Copie();
        c.Mettre("texte", "y");
        Assert.Equal("x", r.S("texte"));
        Assert.Equal(r.Si, c.Si);
        Assert.True(c.SiInverse);
        // Sans option, la valeur par défaut du champ.
        Assert.True(c.B("sauter"));
        Assert.Equal("prefixe", c.S("ou"));
        Assert.Equal(3, Outils.R("numeroter").I("longueur"));
    }

    [Fact]
    public void NomsEtPlaces()
    {
        var reg = new Reglages();
        var fichier = new Contexte { Reglages = reg };
        // The name is split at its last dot. A dot before a slash, a lone leading dot and a folder
        // name give no extension until the two settings below allow the last two.
        Assert.Equal(("archive.tar", ".gz"), Noms.Couper("archive.tar.gz", fichier));
        Assert.Equal((".gitignore", ""), Noms.Couper(".gitignore", fichier));
        Assert.Equal(("dossier.x/nom", ""), Noms.Couper("dossier.x/nom", fichier));
        var dossier = new Contexte { Reglages = reg, Element = new Element { Chemin = "/a/mon.dossier", EstDossier = true } };
        Assert.Equal(("mon.dossier", ""), Noms.Couper("mon.dossier", dossier));
        reg.DossiersAvecExtension = true; reg.PointAuDebutEstExtension = true;
        Assert.Equal(("mon", ".dossier"), Noms.Couper("mon.dossier", dossier));
        Assert.Equal(("", ".gitignore"), Noms.Couper(".gitignore", fichier));

        // Both "\r\n" and "\n" end a line, the empty middle line is kept, and the final newline
        // adds no item.
        Assert.Equal(["a", "", "b"], Noms.Liste("a\r\n\nb\n"));
        var tri = new List<string> { "b10", "B2", "a", "b1" };
        // Runs of digits compare as numbers and letter case is ignored, so b1 < B2 < b10.
        tri.Sort(Noms.Naturel);
        Assert.Equal(["a", "b1", "B2", "b10"], tri);

        var r = Outils.R("inserer", ("texte", "-"), ("ou", "position"), ("pos", "99"));
        // Position 99 lies past the end of "abc", so the text lands at the end of the base name,
        // before ".txt".
        Assert.Equal("abc-.txt", Renommeur.Essayer("abc.txt", [r], reg, new Balises(reg)));
        r.Options["ou"] = "apres"; r.Options["repere"] = "b"; r.Options["droite"] = "1";
        // With droite set, the marker is sought from the right: the last "b" in "abab" takes the
        // "-".
        Assert.Equal("abab-c.txt", Renommeur.Essayer("ababc.txt", [r], reg, new Balises(reg)));
        r.Options["repere"] = "absent";
        Assert.Equal("abc.txt", Renommeur.Essayer("abc.txt", [r], reg, new Balises(reg)));
        // Rien de trouvé dans le contenu, sans « ne rien faire » : l'extension écrite est prise.
        Assert.Equal("a.bin", Renommeur.Essayer("a.dat", [Outils.R("extension", ("nouvelle", "bin"), ("detecter", "1"), ("garder", "0"))], reg, new Balises(reg)));
        // À rebours de 10 à 1, la longueur automatique vient du plus long des deux bouts.
        var compte = (RegleNumeroter)Outils.R("numeroter", ("debut", "10"), ("pas", "-1"), ("auto", "1"));
        compte.Debut(10);
        Assert.Equal("09", compte.Ecrire(9));
        // Setting sauter to 0 is what adds "extension comprise" to the summary.
        Assert.Equal("Insérer « - » après « absent », extension comprise", Outils.R("inserer", ("texte", "-"), ("ou", "apres"), ("repere", "absent"), ("sauter", "0")).Resume());
    }
}
