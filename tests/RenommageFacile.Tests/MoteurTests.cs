/*
 * Tests the renaming engine directly, without a window. Renommeur validates names, computes
 * previews, fixes conflicts, renames and undoes; Ajout gathers paths under Filtres; Prereglages,
 * Reglages and Historique are written to disk and read back; Balises takes values from file
 * contents. Element lists come either from rules through Apercu or from Manuel, which sets a fixed
 * new name and its path. Renommer returns counts, errors and an Operation, and Annuler takes that
 * Operation back, which the rename-then-undo tests share.
 */
using System.IO.Compression;
using System.Text.Json;
using RenommageFacile.Moteur;
using Xunit;

namespace RenommageFacile.Tests;

/// <summary>Ce sur quoi les renommages reposent : avertissements, conflits, ordre, copie, ajout, préréglages, historique, balises.</summary>
public class MoteurTests
{
    /// <summary>
    /// Builds an element with a new name set by hand and NouveauChemin computed from it, so Valider
    /// and Renommer can work on it without Apercu.
    /// </summary>
    static Element Manuel(string chemin, string nouveau)
    {
        var e = Element.Depuis(chemin);
        e.NomManuel = true; e.NouveauNom = nouveau; e.NouveauChemin = Renommeur.Chemin(e, nouveau);
        return e;
    }

    [Fact]
    public void AvertissementsDeValider()
    {
        string d = Outils.Dossier();
        foreach (var n in new[] { "a.txt", "b.txt", "c.txt", "d.txt", "pris.txt" }) Outils.Fichier(d, n);
        Directory.CreateDirectory(Path.Combine(d, "dossier"));
        // Five cases, one for each check: a forbidden character, a reserved device name, a name
        // held by a file that is itself moving, a folder's name, and a trailing dot.
        var l = new List<Element>
        {
            Manuel(Path.Combine(d, "a.txt"), "a?.txt"),
            Manuel(Path.Combine(d, "b.txt"), "NUL.txt"),
            Manuel(Path.Combine(d, "c.txt"), "pris.txt"),
            Manuel(Path.Combine(d, "d.txt"), "dossier"),
            Manuel(Path.Combine(d, "pris.txt"), "fin."),
        };
        var reg = new Reglages();
        // pris.txt part sous un autre nom : sa place se libère pour c.txt.
        Assert.Equal(4, Renommeur.Valider(l, reg));
        Assert.StartsWith("Caractère interdit", l[0].Message);
        Assert.Contains("nom réservé", l[1].Message);
        Assert.Equal(("", false), (l[2].Message, l[2].Bloque));
        Assert.Contains("dossier porte déjà", l[3].Message);
        Assert.Contains("finir par un espace ou un point", l[4].Message);
        // Validated alone, c.txt no longer sees pris.txt leaving, so the name counts as taken.
        Assert.Equal(1, Renommeur.Valider([l[2]], reg));
        Assert.Equal("Un fichier porte déjà ce nom", l[2].Message);

        // Deux fichiers vers le même nom ; un nom vide ; le remplacement permis n'est pas bloqué.
        var doublons = new List<Element> { Manuel(Path.Combine(d, "a.txt"), "z.txt"), Manuel(Path.Combine(d, "b.txt"), "z.txt"), Manuel(Path.Combine(d, "c.txt"), "") };
        // All three are counted: both files aiming at z.txt, and the empty name.
        Assert.Equal(3, Renommeur.Valider(doublons, reg));
        Assert.Contains("même nouveau nom", doublons[0].Message);
        Assert.Equal("Le nouveau nom est vide", doublons[2].Message);
        reg.Ecraser = true;
        var remplace = new List<Element> { Manuel(Path.Combine(d, "c.txt"), "pris.txt") };
        // With Ecraser on, replacing an existing file is still counted by Valider but is not
        // blocked.
        Assert.Equal(1, Renommeur.Valider(remplace, reg));
        Assert.False(remplace[0].Bloque);
    }

    [Fact]
    public void CorrigerLesConflits()
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, "a.txt"); Outils.Fichier(d, "b.txt"); Outils.Fichier(d, "c.txt"); Outils.Fichier(d, "z.txt");
        var l = Outils.Elements(Path.Combine(d, "a.txt"), Path.Combine(d, "b.txt"), Path.Combine(d, "c.txt"));
        var reg = new Reglages();
        Renommeur.Apercu(l, [Outils.R("inserer", ("texte", "z"), ("ou", "remplacer"))], reg, new Balises(reg));
        // z.txt already exists outside the list, so the numbering starts at (2): z (2), z (3) and
        // z (4).
        Assert.Equal(3, Renommeur.CorrigerConflits(l, reg));
        Assert.Equal(["z (2).txt", "z (3).txt", "z (4).txt"], l.Select(e => e.NouveauNom));
        Assert.Equal(0, Renommeur.Valider(l, reg));
        Assert.Equal(3, Renommeur.Renommer(l, reg).Reussis);
        // The existing z.txt keeps its content, so the fixed names never overwrote it.
        Assert.Equal("x", File.ReadAllText(Path.Combine(d, "z.txt")));
    }

    [Fact]
    public void EchangeATroisEtAnnulation()
    {
        string d = Outils.Dossier();
        foreach (var n in new[] { "a", "b", "c" }) Outils.Fichier(d, n + ".txt", n);
        var l = Outils.Elements(Path.Combine(d, "a.txt"), Path.Combine(d, "b.txt"), Path.Combine(d, "c.txt"));
        var reg = new Reglages();
        // The table maps a to b, b to c and c to a, a cycle where every target is held by another
        // member, so no file can move straight to its target; the check below shows no ~rf names
        // are left behind.
        var res = Outils.Renommer(l, reg, Outils.R("correspondances", ("table", "a\tb\nb\tc\nc\ta"), ("reutiliser", "0")));
        Assert.Equal(3, res.Reussis);
        Assert.Equal("a", File.ReadAllText(Path.Combine(d, "b.txt")));
        Assert.Equal("c", File.ReadAllText(Path.Combine(d, "a.txt")));
        Assert.Empty(Directory.GetFiles(d, "~rf*"));
        // Undoing gives each content back its first name and also moves l[0].Chemin back.
        Assert.Equal(3, Renommeur.Annuler(res.Operation!, l).Reussis);
        Assert.Equal("a", File.ReadAllText(Path.Combine(d, "a.txt")));
        Assert.Equal(Path.Combine(d, "a.txt"), l[0].Chemin);

        // Un maillon qui échoue (x est un fichier) ou qui est bloqué garde sa place : rien n'est écrasé.
        Outils.Fichier(d, "d.txt", "d"); Outils.Fichier(d, "x");
        // A chain a→b, b→x/b.txt, c→c?.txt, d→c: b cannot move because x is a file, and c is
        // blocked by the ?, so neither a nor d ever gets a free target.
        var chaine = new List<Element> { Manuel(Path.Combine(d, "a.txt"), "b.txt"), Manuel(Path.Combine(d, "b.txt"), "x/b.txt"), Manuel(Path.Combine(d, "c.txt"), "c?.txt"), Manuel(Path.Combine(d, "d.txt"), "c.txt") };
        res = Renommeur.Renommer(chaine, new Reglages { Ecraser = true, CorbeillePourEcrases = false });
        // Nothing succeeds, three failures are reported, and every file keeps its content, so
        // nothing is overwritten even with Ecraser on.
        Assert.Equal((0, 3), (res.Reussis, res.Echecs));
        Assert.Equal(["a", "b", "c", "d"], new[] { "a", "b", "c", "d" }.Select(n => File.ReadAllText(Path.Combine(d, n + ".txt"))));
    }

    [Fact]
    public void AnnulationEnPlusieursFois()
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, "a.txt", "a"); Outils.Fichier(d, "b.txt", "b");
        var l = Outils.Elements(Path.Combine(d, "a.txt"), Path.Combine(d, "b.txt"));
        var op = Outils.Renommer(l, new Reglages(), Outils.R("inserer", ("texte", "z_"))).Operation!;
        // A new a.txt now holds the old name of z_a.txt, so undoing that pair must fail.
        Outils.Fichier(d, "a.txt", "bouchon");
        var res = Renommeur.Annuler(op, l);
        // La paire bloquée reste pour plus tard ; l'autre est défaite.
        Assert.Equal((1, 1), (res.Reussis, res.Echecs));
        Assert.Contains("Un autre fichier porte déjà l'ancien nom", res.Erreurs[0]);
        // The operation stays undoable, with only the failed pair left in it.
        Assert.Equal((false, 1), (op.Annulee, op.Paires.Count));
        File.Delete(Path.Combine(d, "a.txt"));
        // Once the blocking file is gone, a second Annuler completes the undo and marks the
        // operation Annulee.
        Assert.Equal(1, Renommeur.Annuler(op, l).Reussis);
        Assert.True(op.Annulee);
        Assert.Equal("a", File.ReadAllText(Path.Combine(d, "a.txt")));
    }

    [Fact]
    public void ModeCopieEtSonAnnulation()
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, "src/a.txt", "A");
        var reg = new Reglages { ModeCopie = Path.Combine(d, "copies") };
        var l = Outils.Elements(Path.Combine(d, "src/a.txt"));
        // In copy mode, the dossier rule with x\y puts the copy under copies/x/y, and the source
        // stays where it was.
        var res = Outils.Renommer(l, reg, Outils.R("dossier", ("modele", @"x\y")));
        Assert.Equal(1, res.Reussis);
        Assert.Equal("copie", res.Operation!.Sorte);
        Assert.Equal("A", File.ReadAllText(Path.Combine(d, "copies", "x", "y", "a.txt")));
        Assert.True(File.Exists(Path.Combine(d, "src", "a.txt")));
        // Undoing a copy deletes the copy.
        Assert.Equal(1, Renommeur.Annuler(res.Operation).Reussis);
        Assert.False(File.Exists(Path.Combine(d, "copies", "x", "y", "a.txt")));
        Assert.True(res.Operation.Annulee);

        // Un fichier déjà là n'est remplacé qu'après accord, et reste si la copie échoue.
        string cible = Outils.Fichier(d, "copies/x/y/a.txt", "ancien");
        reg.Ecraser = true; reg.CorbeillePourEcrases = false;
        // The third argument decides each replacement; answering false leaves it refused, with an
        // error.
        Assert.Contains("Remplacement refusé", Renommeur.Renommer(l, reg, _ => false).Erreurs[0]);
        File.Delete(Path.Combine(d, "src", "a.txt"));
        // With the source deleted, the copy fails even though replacing was allowed, and the
        // existing target keeps its content.
        Assert.Equal(1, Renommeur.Renommer(l, reg, _ => true).Echecs);
        Assert.Equal("ancien", File.ReadAllText(cible));
    }

    [Fact]
    public void AjoutSelonLesFiltres()
    {
        string d = Outils.Dossier();
        Outils.Fichier(d, "a.jpg", "12345");
        Outils.Fichier(d, "b.JPG", "1");
        Outils.Fichier(d, "c.tmp");
        Outils.Fichier(d, ".cache.jpg");
        Outils.Fichier(d, "sous/d.jpg");
        // Gives the paths from Ajout.Chemins, relative to d and joined with commas, for the paths
        // passed in, or for d itself when none are passed.
        string Noms(Filtres f, params string[] e) => string.Join(",", Ajout.Chemins(e.Length > 0 ? e : [d], f).Select(p => Path.GetRelativePath(d, p)));

        // The default filters skip the dot-named .cache.jpg and go down into sous.
        Assert.Equal("a.jpg,b.JPG,c.tmp,sous/d.jpg", Noms(new Filtres()));
        Assert.Equal(".cache.jpg,a.jpg,b.JPG,c.tmp,sous/d.jpg", Noms(new Filtres { Caches = true }));
        Assert.Equal("a.jpg,b.JPG,sous/d.jpg", Noms(new Filtres { Exclure = "*.tmp" }));
        // a.jpg holds five bytes and b.JPG one, so TailleMin 2 keeps only a.jpg.
        Assert.Equal("a.jpg", Noms(new Filtres { Inclure = "*.jpg", TailleMin = 2 }));
        // TailleMax 1 drops a.jpg, the only file here over one byte.
        Assert.Equal("b.JPG,c.tmp,sous/d.jpg", Noms(new Filtres { TailleMax = 1 }));
        // The regex ^d, applied to the name alone, matches d.jpg inside sous.
        Assert.Equal("sous/d.jpg", Noms(new Filtres { Regex = "^d", MasqueSurNomSeulement = true }));
        // The folder sous is listed as an element of its own, while d, the root that was passed,
        // is skipped.
        Assert.Equal("sous,sous/d.jpg", Noms(new Filtres { DossiersCommeElements = true, SauterRacines = true, Inclure = "d*" }));
        // A wildcard path also matches b.JPG and does not go into sous, and a path that does not
        // exist is dropped.
        Assert.Equal("a.jpg,b.JPG", Noms(new Filtres(), Path.Combine(d, "*.jpg"), Path.Combine(d, "absent.txt")));

        // Lines starting with # are skipped; a relative entry is resolved from the list's folder,
        // and an absolute one is kept.
        File.WriteAllLines(Path.Combine(d, "liste.m3u"), ["#EXTM3U", "a.jpg", "#EXTINF:1,x", Path.Combine(d, "sous", "d.jpg")]);
        // Only the FileN= entries of a .pls list count; the Title and NumberOfEntries lines are
        // ignored.
        File.WriteAllLines(Path.Combine(d, "liste.pls"), ["[playlist]", "File1=b.JPG", "Title1=x", "NumberOfEntries=1"]);
        Assert.Equal([Path.Combine(d, "a.jpg"), Path.Combine(d, "sous", "d.jpg")], Ajout.LireListe(Path.Combine(d, "liste.m3u")));
        Assert.Equal([Path.Combine(d, "b.JPG")], Ajout.LireListe(Path.Combine(d, "liste.pls")));
    }

    [Fact]
    public void PrereglagesReglagesEtHistoriqueSurLeDisque()
    {
        var f = new Filtres { Inclure = "*.jpg", SousDossiers = false };
        // A slash in the name puts the preset in a group; Tous may give it back with a backslash,
        // hence the Replace.
        Prereglages.Enregistrer("Essais/Sous dossier", [Outils.R("casse", ("mode", "maj")), Outils.R("numeroter", ("debut", "5"))], f);
        Assert.Contains(Prereglages.Tous(), p => p.Nom.Replace('\\', '/') == "Essais/Sous dossier");
        var (regles, filtres) = Prereglages.Charger("Essais/Sous dossier");
        Assert.Equal(["casse", "numeroter"], regles.Select(r => r.Code));
        Assert.Equal(5, regles[1].I("debut"));
        Assert.Equal("*.jpg", filtres!.Inclure);
        Assert.False(filtres.SousDossiers);
        // Reading drops a rule code it does not know and keeps the known one.
        Assert.Single(Prereglages.Lire("""{"Regles":[{"Code":"inconnue"},{"Code":"casse"}]}""").Regles);
        Assert.Throws<FileNotFoundException>(() => Prereglages.Charger("n'existe pas"));

        var reg = new Reglages { Theme = "clair", Ecraser = true };
        reg.Filtres.Exclure = "*.tmp";
        reg.Enregistrer();
        var relu = Reglages.Charger();
        Assert.Equal(("clair", true, "*.tmp"), (relu.Theme, relu.Ecraser, relu.Filtres.Exclure));
        // Unreadable JSON in reglages.json makes Charger fall back to the defaults, whose theme is
        // bleu.
        File.WriteAllText(Path.Combine(Reglages.DossierDonnees, "reglages.json"), "{ pas du json");
        Assert.Equal("bleu", Reglages.Charger().Theme);

        string d = Outils.Dossier();
        Outils.Fichier(d, "h.txt");
        // Renommer also writes historique.json; the first pair read back equals the one in memory,
        // and the same Operation is the last undoable one.
        var op = Outils.Renommer(Outils.Elements(Path.Combine(d, "h.txt")), new Reglages(), Outils.R("inserer", ("texte", "H"))).Operation!;
        var lu = JsonSerializer.Deserialize<List<Operation>>(File.ReadAllText(Path.Combine(Reglages.DossierDonnees, "historique.json")))!;
        Assert.Equal(op.Paires[0], lu[0].Paires[0]);
        Assert.Same(op, Historique.DerniereAnnulable());
    }

    [Fact]
    public void BalisesLuesDansLesFichiers()
    {
        string d = Outils.Dossier();
        string docx = Path.Combine(d, "rapport.docx");
        // A zip holding only docProps/core.xml is enough for the document title and author tags.
        using (var z = ZipFile.Open(docx, ZipArchiveMode.Create))
        using (var w = new StreamWriter(z.CreateEntry("docProps/core.xml").Open()))
            w.Write("""<cp:coreProperties xmlns:cp="x" xmlns:dc="y"><dc:title>Bilan</dc:title><dc:creator>Léa</dc:creator></cp:coreProperties>""");
        // The Subject header is an encoded word, and the expected name shows it decoded.
        Outils.Fichier(d, "m.eml", "Subject: =?utf-8?B?w6l0w6k=?=\r\nFrom: Paul <p@x.fr>\r\n\r\ncorps");
        string wav = Path.Combine(d, "son.wav");
        using (var b = new BinaryWriter(File.Create(wav)))
        {
            // 8000 data bytes at a byte rate of 8000 per second last one second, the 1s in the
            // expected name; the RIFF size 36 + data counts everything after its first eight
            // bytes.
            int donnees = 8000;
            b.Write("RIFF"u8); b.Write(36 + donnees); b.Write("WAVEfmt "u8); b.Write(16); b.Write((short)1); b.Write((short)1);
            b.Write(8000); b.Write(8000); b.Write((short)1); b.Write((short)8); b.Write("data"u8); b.Write(donnees); b.Write(new byte[donnees]);
        }
        // TagLib then writes a title and a performer into the file.
        using (var t = TagLib.File.Create(wav)) { t.Tag.Title = "Chanson"; t.Tag.Performers = ["Artiste"]; t.Save(); }

        string jpg = Path.Combine(d, "photo.jpg");
        File.WriteAllBytes(jpg, Jpeg());

        var reg = new Reglages();
        var photo = Outils.Elements(jpg);
        // In the date format, mm is the month and nn the minutes; latitude and longitude come out
        // in decimal degrees with six places.
        Renommeur.Apercu(photo, [Outils.R("inserer", ("ou", "remplacer"), ("texte", ":Photo_Date(yyyy-mm-dd hh.nn): :Photo_Latitude: :Photo_Longitude:"))], reg, new Balises(reg));
        Assert.Equal("2021-07-14 10.30 45.500000 -73.570000.jpg", photo[0].NouveauNom);
        var l = Outils.Elements(docx, Path.Combine(d, "m.eml"), wav);
        Renommeur.Apercu(l, [Outils.R("inserer", ("ou", "remplacer"), ("texte",
            ":Doc_Titre::Courriel_Sujet::Audio_Artiste: - :Audio_Titre: :Audio_DureeSecondes:s :Doc_Auteur::Courriel_De:"))], reg, new Balises(reg));
        // A tag that does not apply to a file's kind becomes empty while the literal text around
        // it stays, hence the double spaces and the lone s.
        Assert.Equal(["Bilan -  s Léa.docx", "été -  s Paul p@x.fr.eml", "Artiste - Chanson 1s .wav"], l.Select(e => e.NouveauNom));
        reg.BalisesActives = false;
        // With BalisesActives off, the tag text is kept exactly as typed.
        Assert.Equal(":Fichier_Nom:.txt", Renommeur.Essayer("a.txt", [Outils.R("inserer", ("texte", ":Fichier_Nom:"), ("ou", "remplacer"))], reg, new Balises(reg)));
    }

    /// <summary>Une photo JPEG réduite à son EXIF : la date de prise de vue et la position GPS.</summary>
    static byte[] Jpeg()
    {
        var t = new MemoryStream();
        var w = new BinaryWriter(t);
        // Writes one 12-byte directory entry: tag, type, count, then the value itself or an offset
        // to it.
        void Entree(ushort tag, ushort sorte, int nombre, int valeur) { w.Write(tag); w.Write(sorte); w.Write(nombre); w.Write(valeur); }
        // Little-endian TIFF header; the first directory begins at offset 8.
        w.Write("II"u8); w.Write((short)42); w.Write(8);
        // A directory takes 2 + 12 per entry + 4 bytes, so this one, with two entries, runs from 8
        // to 38; its pointers give 38 for the next directory and 56 (38 + 2 + 12 + 4) for the one
        // after that.
        w.Write((short)2); Entree(0x8769, 4, 1, 38); Entree(0x8825, 4, 1, 56); w.Write(0);
        // A single text entry of 20 bytes at offset 110 (56 + 2 + 4×12 + 4), which is where the
        // date string is written.
        w.Write((short)1); Entree(0x9003, 2, 20, 110); w.Write(0);
        // Four entries: the N and W letters fit inside the value field, and the two groups of
        // three rationals sit at 130 (110 + 20) and 154 (130 + 24).
        w.Write((short)4); Entree(1, 2, 2, 'N'); Entree(2, 5, 3, 130); Entree(3, 2, 2, 'W'); Entree(4, 5, 3, 154); w.Write(0);
        w.Write("2021:07:14 10:30:00\0"u8);
        // Each rational is a numerator over 1: 45, 30, 0 gives 45.5, and 73, 34, 12 gives 73 +
        // 34/60 + 12/3600 = 73.57, which W makes negative, as the expected name shows.
        foreach (int n in new[] { 45, 30, 0, 73, 34, 12 }) { w.Write(n); w.Write(1); }
        byte[] tiff = t.ToArray();
        // The segment length counts its own two bytes, the six-byte Exif header and the TIFF data,
        // and is written high byte first.
        int longueur = 2 + 6 + tiff.Length;
        return [0xFF, 0xD8, 0xFF, 0xE1, (byte)(longueur >> 8), (byte)longueur, .. "Exif\0\0"u8, .. tiff, 0xFF, 0xD9];
    }
}
