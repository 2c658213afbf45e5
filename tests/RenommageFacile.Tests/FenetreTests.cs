/*
 * Drives the main window without a screen, through keys, menus and dialogs, and checks both the
 * on-screen lists and the files on disk. A test opens a window through Fenetre.Ouvrir, often on a
 * folder of IMG_n.jpg files. It waits with Fenetre.Jusqua until loading or renaming has settled,
 * then acts, asserts and closes the window. Rules reach the window through the clipboard in
 * Prereglages.Texte form, the same text used by presets. Dialogs are reached with Boite and
 * answered with Repondre or Ecrire; the text Repondre returns is the message that was shown.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using RenommageFacile.Moteur;
using Xunit;

namespace RenommageFacile.Tests;

/// <summary>W1-W12, C5 et C7-C9 : la fenêtre principale et ce qu'elle ouvre.</summary>
public class FenetreTests
{
    /// <summary>
    /// Creates IMG_1.jpg to IMG_n.jpg, each with different content, in the folder Outils.Dossier
    /// gives for photos, and returns that folder; with the default n = 3 the window later lists
    /// three files.
    /// </summary>
    static string Photos(int n = 3)
    {
        string d = Outils.Dossier("photos");
        for (int i = 1; i <= n; i++) Outils.Fichier(d, $"IMG_{i}.jpg", "photo " + i);
        return d;
    }

    [AvaloniaFact]
    public async Task FichiersDeLaLigneDeCommandeEtAjouts()
    {
        string d = Photos();
        Outils.Fichier(d, "note.tmp");
        // Ouvrir takes command-line arguments, and a folder argument has its files listed.
        var f = await Fenetre.Ouvrir(d);
        // Four entries: the three photos plus note.tmp, because no exclusion filter is set yet
        // when the folder is loaded.
        await Fenetre.Jusqua(() => f.Fichiers.Count == 4);
        // Ctrl+F : les filtres laissent de côté les .tmp.
        f.Touche(Key.F, RawInputModifiers.Control);
        var filtres = await f.Boite();
        // The second text box of the filters dialog is the exclusion mask; the wait below only
        // passes once OK has stored it in Reg.Filtres.Exclure, which the later additions obey.
        filtres.GetLogicalDescendants().OfType<TextBox>().ElementAt(1).Text = "*.tmp";
        filtres.Cliquer("OK");
        await Fenetre.Jusqua(() => f.Reg.Filtres.Exclure == "*.tmp");
        // Coller des chemins copiés (Ctrl+Maj+V) : un fichier n'est jamais deux fois dans la liste.
        string d2 = Photos(2);
        Outils.Fichier(d2, "autre.tmp");
        // The clipboard holds a quoted folder and then a file already listed, separated by \r\n
        // and ending with \n, so reading it must strip the quotes and accept both line endings.
        await Boites.MettrePressePapiers(f, $"\"{d2}\"\r\n{Path.Combine(d, "IMG_1.jpg")}\n");
        f.Touche(Key.V, RawInputModifiers.Control | RawInputModifiers.Shift);
        // 4 already listed + IMG_1 and IMG_2 from d2 = 6; autre.tmp is dropped by the new
        // exclusion, and the IMG_1.jpg of d is not added a second time.
        await Fenetre.Jusqua(() => f.Fichiers.Count == 6);
        Assert.DoesNotContain(f.Fichiers, e => e.Nom == "autre.tmp");
        f.Close();
    }
}

/// <summary>
/// Each test here starts from its own window, sets it up through rules, menus or keys, and closes
/// it at the end; rules are usually pasted with Coller.
/// </summary>
public class FenetreReglesTests
{
    /// <summary>
    /// Shorthand for Outils.R: a rule code followed by (option, value) pairs.
    /// </summary>
    static Regle R(string code, params (string, string)[] o) => Outils.R(code, o);

    /// <summary>
    /// Opens the window on a folder of n photos and waits until all n are listed, so the test never
    /// acts on a partly filled list.
    /// </summary>
    static async Task<FenetrePrincipale> AvecFichiers(int n = 3)
    {
        string d = Outils.Dossier("photos");
        for (int i = 1; i <= n; i++) Outils.Fichier(d, $"IMG_{i}.jpg", "photo " + i);
        var f = await Fenetre.Ouvrir(d);
        await Fenetre.Jusqua(() => f.Fichiers.Count == n);
        return f;
    }

    /// <summary>
    /// Pastes the rules through the Règles menu and waits until the list has grown by exactly
    /// regles.Length, which relies on pasted rules being added after those already present.
    /// </summary>
    static async Task Coller(FenetrePrincipale f, params Regle[] regles)
    {
        await Boites.MettrePressePapiers(f, Prereglages.Texte(regles));
        int avant = f.Regles.Count;
        f.Menu("Règles", "Coller des règles");
        await Fenetre.Jusqua(() => f.Regles.Count == avant + regles.Length);
    }

    [AvaloniaFact]
    public async Task ListeDesRegles()
    {
        var f = await Fenetre.Ouvrir();
        await Coller(f, R("inserer", ("texte", "a")), R("casse"));
        // Starting from [inserer, casse], duplicating row 0 gives [inserer, inserer, casse];
        // NotSame shows the copy is a separate object, not a second reference to the first.
        f.GrilleRegles.SelectedIndex = 0;
        f.Menu("Règles", "Dupliquer");
        Assert.Equal(["inserer", "inserer", "casse"], f.Regles.Select(r => r.Code));
        Assert.NotSame(f.Regles[0], f.Regles[1]);
        // Moving row 2 up one place swaps it with row 1, giving [inserer, casse, inserer].
        f.GrilleRegles.SelectedIndex = 2;
        f.Menu("Règles", "Monter");
        Assert.Equal(["inserer", "casse", "inserer"], f.Regles.Select(r => r.Code));
        f.Menu("Règles", "Tout décocher");
        Assert.All(f.Regles, r => Assert.False(r.Actif));
        // Copying takes all three rules, including the unchecked ones, as reading the clipboard
        // back with Prereglages.Lire shows.
        f.Menu("Règles", "Copier les règles");
        Assert.Equal(3, Prereglages.Lire(await f.PressePapiers()).Regles.Count);
        // Removing row 1 takes out casse and leaves [inserer, inserer].
        f.GrilleRegles.SelectedIndex = 1;
        f.Menu("Règles", "Enlever");
        Assert.Equal(["inserer", "inserer"], f.Regles.Select(r => r.Code));
        f.Menu("Règles", "Enlever toutes les règles");
        Assert.Empty(f.Regles);
        f.Close();
    }

    [AvaloniaFact]
    public async Task EditeurDeRegle()
    {
        var f = await AvecFichiers();
        // F7 opens the rule editor as a dialog owned by the window, which Boite returns.
        f.Touche(Key.F7);
        var ed = (EditeurRegle)await f.Boite();
        var champs = ed.GetLogicalDescendants().OfType<TextBox>().ToList();
        // Seulement pour IMG_1*, et le texte de la règle Insérer (par défaut).
        champs.First(t => t.Watermark?.StartsWith("Vide") == true).Text = "IMG_1*";
        champs.First(t => t.Watermark == null).Text = "Vacances ";
        // Gives the editor's live preview time to refresh before its text is read.
        await Fenetre.Attendre(300);
        // Flattens every TextBlock into one string: a block built from inline runs gives its run
        // texts joined, and any other block gives Text, so formatted preview lines can be
        // searched.
        var apercu = string.Join("\n", ed.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Inlines?.Count > 0 ? string.Concat(t.Inlines.OfType<Avalonia.Controls.Documents.Run>().Select(r => r.Text)) : t.Text));
        // Only IMG_1.jpg matches the IMG_1* mask, so it alone gets the prefix and IMG_2.jpg keeps
        // its name.
        Assert.Contains("IMG_1.jpg  →  Vacances IMG_1.jpg", apercu);
        Assert.Contains("IMG_2.jpg  →  IMG_2.jpg", apercu);
        ed.Cliquer("Ajouter la règle");
        await Fenetre.Jusqua(() => f.Regles.Count == 1);
        // After the main window's preview is refreshed, the mask stored with the rule still limits
        // the prefix to IMG_1.jpg.
        await f.Apercu(true);
        Assert.Equal(["Vacances IMG_1.jpg", "IMG_2.jpg", "IMG_3.jpg"], f.Fichiers.Select(e => e.NouveauNom));

        // Un script avec une erreur garde l'éditeur ouvert.
        f.Touche(Key.F7);
        ed = (EditeurRegle)await f.Boite();
        var sortes = ed.GetLogicalDescendants().OfType<ListBox>().First();
        // Picks the script kind by its index in Catalogue.Modeles(), which relies on the list box
        // showing the models in that same order.
        sortes.SelectedIndex = Catalogue.Modeles().ToList().FindIndex(m => m.Code == "script");
        // A parenthesis left open makes the script invalid.
        ed.GetLogicalDescendants().OfType<TextBox>().First(t => t.Watermark == null).Text = "nom = (";
        await Fenetre.Attendre();
        ed.Cliquer("Ajouter la règle");
        // Adding is refused with an error message; after OK the editor must still be visible.
        Assert.Contains("Le script a une erreur", await ed.Repondre("OK"));
        Assert.True(ed.IsVisible);
        ed.Cliquer("Annuler");
        // Cancelling closes the editor without adding anything, so only the rule from before
        // remains.
        await Fenetre.Jusqua(() => !f.OwnedWindows.Any(w => w.IsVisible));
        Assert.Single(f.Regles);
        f.Close();
    }

    [AvaloniaFact]
    public async Task Apercu()
    {
        var f = await AvecFichiers();
        // Replace mode with the text x turns every name into x.jpg, keeping the extension.
        await Coller(f, R("inserer", ("texte", "x"), ("ou", "remplacer")));
        // L'aperçu se fait tout seul ; F5 vérifie aussi les noms : les doublons sont signalés.
        await Fenetre.Jusqua(() => f.Fichiers.All(e => e.NouveauNom == "x.jpg"));
        f.Touche(Key.F5);
        // F5 marks all three files as warnings, including the first one, since every file sharing
        // the new name is flagged; the status text then counts them.
        await Fenetre.Jusqua(() => f.Fichiers.All(e => e.Etat == Etat.Avertissement));
        Assert.Equal("Deux fichiers auraient le même nouveau nom", f.Fichiers[0].Message);
        Assert.Contains(f.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text?.Contains("3 à vérifier") == true);
        f.Close();
    }

    [AvaloniaFact]
    public async Task RenommerEtModeCopie()
    {
        var f = await AvecFichiers();
        // Kept before renaming: the entries' paths change afterwards, but their folder does not.
        string d = f.Fichiers[0].Dossier;
        await Coller(f, R("inserer", ("texte", "x"), ("ou", "remplacer")));
        // F6 : des doublons ; on les corrige, puis on renomme.
        f.Touche(Key.F6);
        // Fixing the duplicates numbers them before the rename, giving x.jpg, x (2).jpg and x
        // (3).jpg, which the sorted listing below checks.
        await f.Repondre("Corriger les doublons");
        await Fenetre.Jusqua(() => File.Exists(Path.Combine(d, "x (3).jpg")));
        Assert.Equal(["x (2).jpg", "x (3).jpg", "x.jpg"], Directory.GetFiles(d).Select(Path.GetFileName).Order());

        // Mode copie : les copies ont les nouveaux noms, les originaux restent.
        string copies = Outils.Dossier("copies");
        // With ModeCopie set to a folder, F6 copies instead of renaming; the listed names are now
        // x.jpg, x (2).jpg and x (3).jpg, so the prefix c_ gives c_x (2).jpg among the copies
        // while d still holds its three files.
        f.Reg.ModeCopie = copies;
        // Removes the rule that made the duplicates, so only the prefix rule applies.
        f.Menu("Règles", "Enlever toutes les règles");
        await Coller(f, R("inserer", ("texte", "c_")));
        f.Touche(Key.F6);
        await Fenetre.Jusqua(() => Directory.GetFiles(copies).Length == 3);
        Assert.True(File.Exists(Path.Combine(copies, "c_x (2).jpg")));
        Assert.Equal(3, Directory.GetFiles(d).Length);
        f.Close();
    }

    [AvaloniaFact]
    public async Task AnnulerEtHistorique()
    {
        var f = await AvecFichiers();
        string d = f.Fichiers[0].Dossier;
        await Coller(f, R("inserer", ("texte", "x_")));
        // Renommer is awaited, so the renamed file can be checked at once.
        await f.Renommer();
        Assert.True(File.Exists(Path.Combine(d, "x_IMG_1.jpg")));
        // Ctrl+Maj+Z défait ; l'historique le garde et se vide.
        f.Touche(Key.Z, RawInputModifiers.Control | RawInputModifiers.Shift);
        // Two dialogs follow: a confirmation answered with Défaire, then a report saying the three
        // files were restored.
        Assert.Contains("Défaire ceci ?", await f.Repondre("Défaire"));
        Assert.Contains("3 remis comme avant.", await f.Repondre("OK"));
        Assert.True(File.Exists(Path.Combine(d, "IMG_1.jpg")));
        // The list entries point back at the old paths, and each of those files exists.
        Assert.All(f.Fichiers, e => Assert.True(File.Exists(e.Chemin)));
        f.Menu("Fichier", "Historique des renommages…");
        var h = await f.Boite();
        // The history dialog lists its entries as strings, and the undo shows up as an entry of
        // its own.
        Assert.Contains(h.GetLogicalDescendants().OfType<ListBox>().First().Items.OfType<string>(), t => t.Contains("annulation de 3"));
        h.Cliquer("Vider l'historique");
        // Clearing asks for confirmation; once it is answered, the history in memory is empty.
        await h.Repondre("Vider");
        Assert.Empty(Historique.Liste);
        h.Cliquer("Fermer");
        f.Close();
    }

    [AvaloniaFact]
    public async Task PrereglagesEtReglesGardees()
    {
        var f = await Fenetre.Ouvrir();
        await Coller(f, R("casse", ("mode", "maj")));
        // Ctrl+S saves the current rules as a preset under the name typed; the backslash separates
        // a group from the preset name, and CheminDe gives the matching file.
        f.Touche(Key.S, RawInputModifiers.Control);
        await f.Ecrire("0 Essai\\Majuscules");
        Assert.True(File.Exists(Prereglages.CheminDe("0 Essai\\Majuscules")));
        f.Close();

        // Au prochain lancement, les règles d'avant sont là ; Ctrl+1 charge le premier préréglage.
        var f2 = new FenetrePrincipale(Reglages.Charger());
        f2.Show();
        await Fenetre.Attendre();
        Assert.Equal("maj", Assert.Single(f2.Regles).S("mode"));
        f2.Menu("Règles", "Enlever toutes les règles");
        // Ctrl+1 loads the first preset in the list, which must be this one for the asserts to
        // hold; the title then names it.
        f2.Touche(Key.D1, RawInputModifiers.Control);
        Assert.Equal("casse", Assert.Single(f2.Regles).Code);
        Assert.Contains("Majuscules", f2.Title);

        // La fenêtre des préréglages : dupliquer.
        f2.Touche(Key.P, RawInputModifiers.Control);
        var g = await f2.Boite();
        g.GetLogicalDescendants().OfType<ListBox>().First().SelectedIndex = 0;
        g.Cliquer("Dupliquer…");
        await g.Ecrire("0 Essai\\Copie");
        Assert.True(File.Exists(Prereglages.CheminDe("0 Essai\\Copie")));
        g.Close();
        f2.Close();
    }

    [AvaloniaFact]
    public async Task OutilsDeLaListe()
    {
        var f = await AvecFichiers(4);
        // The fourth file gets extra bytes, and Rafraichir rereads it, so it is the largest for
        // the size sort.
        File.AppendAllText(f.Fichiers[3].Chemin, "plus long");
        f.Fichiers[3].Rafraichir();
        f.Menu("Liste", "Cocher", "Cocher selon un masque…");
        // The brackets match one character from the set, so only IMG_1 and IMG_2 are checked.
        await f.Ecrire("IMG_[12]*");
        Assert.Equal([true, true, false, false], f.Fichiers.Select(e => e.Coche));
        f.Menu("Liste", "Cocher", "Inverser");
        Assert.Equal([false, false, true, true], f.Fichiers.Select(e => e.Coche));
        // Sorting by size and then reversing the order puts the largest file, IMG_4.jpg, first.
        f.Menu("Liste", "Trier", "Par taille");
        f.Menu("Liste", "Trier", "Inverser l'ordre");
        Assert.Equal("IMG_4.jpg", f.Fichiers[0].Nom);
        // Ctrl+Haut : la grille montre les lignes dans le nouvel ordre.
        var ordre = f.Fichiers.ToList();
        // Ctrl+Up moves the selected row up one place: from the order [0, 1, 2, 3], row 2 ends up
        // before row 1.
        f.Grille.SelectedItem = ordre[2];
        f.Touche(Key.Up, RawInputModifiers.Control);
        await Fenetre.Attendre();
        Element[] attendu = [ordre[0], ordre[2], ordre[1], ordre[3]];
        Assert.Equal(attendu, f.Fichiers);
        // Checks the drawn rows as well: the visible DataGridRows, sorted by their Y position,
        // must show the same order as the list.
        Assert.Equal(attendu, f.Grille.GetVisualDescendants().OfType<DataGridRow>().Where(r => r.IsVisible).OrderBy(r => r.Bounds.Y).Select(r => r.DataContext));
        f.Touche(Key.E, RawInputModifiers.Control);
        // Ctrl+E selects by the text typed; all four .jpg files match JPG, so the match ignores
        // case.
        await f.Ecrire("JPG");
        Assert.Equal(4, f.Selection().Count);
        f.Grille.SelectedItems.Clear();
        f.Grille.SelectedItem = f.Fichiers[0];
        // F2 sets a name by hand, which marks NomManuel and becomes NouveauNom directly.
        f.Touche(Key.F2);
        await f.Ecrire("à la main.jpg");
        Assert.True(f.Fichiers[0].NomManuel);
        Assert.Equal("à la main.jpg", f.Fichiers[0].NouveauNom);
        // After the inversion only IMG_3 and IMG_4 were checked; removing the unchecked files
        // keeps these two in the current list order.
        f.Menu("Liste", "Enlever de la liste", "Les décochés");
        Assert.Equal(["IMG_4.jpg", "IMG_3.jpg"], f.Fichiers.Select(e => e.Nom));
        f.Close();
    }

    [AvaloniaFact]
    public async Task Exports()
    {
        var f = await AvecFichiers(2);
        // Pasted names go to the listed files in order, one line each; the wait is for the second
        // line reaching the second file.
        await Boites.MettrePressePapiers(f, "un.jpg\r\ndeux.jpg\r\n");
        f.Menu("Exporter", "Coller des nouveaux noms (un par ligne)");
        await Fenetre.Jusqua(() => f.Fichiers[1].NouveauNom == "deux.jpg");
        f.Menu("Exporter", "Copier les noms et nouveaux noms (pour Correspondances)");
        // The copied text uses \r\n between lines with no line break at the end, and each pair is
        // tab-separated with the old name first.
        Assert.Equal("IMG_1.jpg\tun.jpg\r\nIMG_2.jpg\tdeux.jpg", await f.PressePapiers());
        f.Menu("Exporter", "Copier les nouveaux noms");
        Assert.Equal("un.jpg\r\ndeux.jpg", await f.PressePapiers());
        f.Menu("Exporter", "Copier tout le tableau (pour Excel)");
        // The table export begins with a tab-separated header row.
        Assert.StartsWith("État\tNom\tNouveau nom", await f.PressePapiers());
        f.Close();
    }

    [AvaloniaFact]
    public async Task Options()
    {
        var f = await AvecFichiers(1);
        await Coller(f, R("casse", ("mode", "maj")));
        // The rules apply to the clipboard line by line: the empty middle line stays empty, and
        // the result joins lines with \r\n whatever the input used.
        await Boites.MettrePressePapiers(f, "un\n\ndeux");
        f.Menu("Options", "Appliquer les règles au presse-papiers");
        await Fenetre.Jusqua(() => f.PressePapiers().Result == "UN\r\n\r\nDEUX");
        f.Grille.SelectedItem = f.Fichiers[0];
        // Shift+A opens the analysis of the selected file, and its read-only box shows the file's
        // name.
        f.Touche(Key.A, RawInputModifiers.Shift);
        var analyse = await f.Boite();
        Assert.Equal("IMG_1.jpg", analyse.GetLogicalDescendants().OfType<TextBox>().First(t => t.IsReadOnly).Text);
        analyse.Close();
        f.Touche(Key.F8);
        var reglages = await f.Boite();
        // Finds the option by its label and checks it; reading the settings back after the dialog
        // closes shows the choice was saved.
        reglages.GetLogicalDescendants().OfType<CheckBox>().First(c => c.Content as string == "Fermer le programme quand tout a marché").IsChecked = true;
        reglages.Cliquer("Ajouter au menu « Envoyer vers »");
        reglages.Cliquer("Ajouter « Renommer avec Renommage Facile » au clic droit de l'Explorateur");
        // Le registre n'existe que sur Windows : la boîte le dit, la fenêtre reste.
        await f.Repondre("OK");
        reglages.Cliquer("Fermer");
        // Waits until no owned window is visible before reading the settings back from disk.
        await Fenetre.Jusqua(() => !f.OwnedWindows.Any(w => w.IsVisible));
        Assert.True(Reglages.Charger().FermerApres);
        f.Close();
    }

    [AvaloniaFact]
    public async Task AffichageEtAide()
    {
        var f = await Fenetre.Ouvrir();
        // Choosing the light theme stores clair in the settings and swaps the brushes, so hx.Fond
        // becomes white.
        f.Menu("Affichage", "Thème", "Clair");
        Assert.Equal("clair", Reglages.Charger().Theme);
        Assert.Equal(Avalonia.Media.Colors.White, ((Avalonia.Media.ISolidColorBrush)Themes.Pinceau("hx.Fond")).Color);
        f.Menu("Affichage", "Thème", "Bleu nuit");
        // After this menu item the window is Topmost.
        f.Menu("Affichage", "Toujours au premier plan");
        Assert.True(f.Topmost);
        f.Menu("Aide", "À propos");
        Assert.Contains("Renommage Facile 1.0.0", await f.Repondre("OK"));
        f.Close();
    }

    [AvaloniaFact]
    public async Task MenuDesFichiers()
    {
        var f = await AvecFichiers(2);
        f.Grille.SelectedItem = f.Fichiers[0];
        string chemin = f.Fichiers[0].Chemin;
        // The grid's context menu acts on the selected row, and menu.Menu invokes an item by its
        // label.
        var menu = f.Grille.ContextMenu!;
        menu.Menu("Copier les chemins");
        Assert.Equal(chemin, await f.PressePapiers());
        // These four items are only invoked; no assertion follows them.
        menu.Menu("Ouvrir");
        menu.Menu("Ouvrir avec le Bloc-notes");
        menu.Menu("Montrer dans l'Explorateur");
        menu.Menu("Propriétés");
        // Moving a file to the trash asks for confirmation; afterwards the entry leaves the list
        // and the file is gone from its folder.
        menu.Menu("Mettre à la corbeille…");
        await f.Repondre("Mettre à la corbeille");
        await Fenetre.Jusqua(() => f.Fichiers.Count == 1);
        Assert.False(File.Exists(chemin));
        f.Close();
    }
}

/// <summary>
/// Starts the program with arguments while a window is involved, either through Fenetre.Ouvrir or
/// through a direct call to Program.Main.
/// </summary>
public class FenetreLigneDeCommandeTests
{
    [AvaloniaFact]
    public async Task AjouterALaFenetreOuverte()
    {
        string d = Outils.Dossier("ajout");
        string a = Outils.Fichier(d, "a.txt");
        var f = await Fenetre.Ouvrir();
        // Le tube s'ouvre quand la fenêtre s'affiche ; on lui laisse le temps d'écouter.
        await Fenetre.Attendre(1500);
        // A second Program.Main call with /ajouter returns 0 and passes the file to the window
        // already open, which then lists it.
        Assert.Equal(0, Program.Main(["/ajouter", a]));
        await Fenetre.Jusqua(() => f.Fichiers.Count == 1);
        f.Close();
    }

    [AvaloniaFact]
    public async Task PrereglageEtRenommerAuLancement()
    {
        string d = Outils.Dossier("lancement");
        Outils.Fichier(d, "a.txt"); Outils.Fichier(d, "b.jpg");
        // The preset file is written in the parent folder, beside d, so it is not among the files
        // listed from d.
        string rfp = Path.Combine(d, "..", "r-" + Path.GetFileName(d) + ".rfp");
        // The preset carries an Inclure *.txt filter, so only a.txt of the two files is listed.
        File.WriteAllText(rfp, Prereglages.Texte([Outils.R("inserer", ("texte", "z_"))], new Filtres { Inclure = "*.txt" }));
        // /prereglage loads the rules and filters without renaming, so a.txt still has its name
        // after the window closes.
        var f = await Fenetre.Ouvrir("/prereglage", rfp, d);
        await Fenetre.Jusqua(() => f.Fichiers.Count == 1 && f.Regles.Count == 1);
        f.Close();
        Assert.True(File.Exists(Path.Combine(d, "a.txt")));

        // /renommer renames at start-up, and the window hides once it is done; b.jpg is outside
        // the filter and keeps its name.
        f = await Fenetre.Ouvrir("/renommer", rfp, d);
        await Fenetre.Jusqua(() => !f.IsVisible);
        Assert.True(File.Exists(Path.Combine(d, "z_a.txt")));
        Assert.True(File.Exists(Path.Combine(d, "b.jpg")));
    }

    [AvaloniaFact]
    public async Task RenommerAuLancementQuiNeVaPasJusquauBout()
    {
        string d = Outils.Dossier("lancement");
        string a = Outils.Fichier(d, "a.txt"), b = Outils.Fichier(d, "b.txt");
        // z_b.txt already exists, so the target name for b.txt is taken.
        Outils.Fichier(d, "z_b.txt");
        string rfp = Path.Combine(d, "..", "r-" + Path.GetFileName(d) + ".rfp");
        File.WriteAllText(rfp, Prereglages.Texte([Outils.R("inserer", ("texte", "z_"))]));
        // b.txt ne peut pas prendre un nom déjà pris : la fenêtre reste ouverte, a.txt reste « Renommé ».
        var f = await Fenetre.Ouvrir("/renommer", rfp, a, b);
        // A report dialog is answered; because not every file was renamed, the window stays
        // visible, and the entry for a.txt shows the Renomme state and its new name.
        await f.Repondre("OK");
        await Fenetre.Attendre(400);
        Assert.True(f.IsVisible);
        Assert.Equal((Etat.Renomme, "z_a.txt"), (f.Fichiers[0].Etat, f.Fichiers[0].Nom));
        f.Close();
        // Un préréglage introuvable : les fichiers sont listés, rien n'est renommé avec les règles gardées.
        string c = Outils.Fichier(d, "c.txt");
        // A preset path that does not exist: the message names it, the file is still listed, and
        // c.txt is not renamed even though the window still holds the rule kept from before.
        f = await Fenetre.Rouvrir("/renommer", Path.Combine(d, "absent.rfp"), c);
        Assert.Contains("absent.rfp", await f.Repondre("OK"));
        await Fenetre.Jusqua(() => f.Fichiers.Count == 1);
        await Fenetre.Attendre(400);
        Assert.True(f.IsVisible && File.Exists(c) && f.Regles.Count == 1);
        f.Close();
    }

    [AvaloniaFact]
    public async Task LogoEssaiDeLaFenetreEtCapture()
    {
        string d = Outils.Dossier("ui");
        // --logo writes logo.png and logo.ico into d, and the window then hides; only the first
        // bytes of each file are checked.
        var f = await Fenetre.Ouvrir("--logo", d);
        await Fenetre.Jusqua(() => !f.IsVisible);
        Assert.Equal([0x89, (byte)'P'], File.ReadAllBytes(Path.Combine(d, "logo.png"))[..2]);
        Assert.Equal([0, 0, 1, 0], File.ReadAllBytes(Path.Combine(d, "logo.ico"))[..4]);

        string rapport = Path.Combine(d, "rapport.txt");
        f = await Fenetre.Ouvrir("--essai-ui", rapport, "--capture", Path.Combine(d, "capture.png"));
        // Waits first for either the window hiding or the report appearing, then for the report
        // itself, so the read below finds the file.
        await Fenetre.Jusqua(() => !f.IsVisible || File.Exists(rapport));
        await Fenetre.Jusqua(() => File.Exists(rapport));
        // \r is removed so the check holds with either line ending; the report must end with its
        // success line.
        Assert.EndsWith("TOUT EST BON\n", File.ReadAllText(rapport).Replace("\r", ""));
        // A capture of more than 1000 bytes shows that an image was written, not an empty file.
        Assert.True(new FileInfo(Path.Combine(d, "capture.png")).Length > 1000);
    }
}
