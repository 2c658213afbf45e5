/*
 * Drives the main window through a scripted session and writes one OK or FAUTE line per check into
 * a report file. Lancer builds 14 sample files beside the report. It then checks adding, three
 * rules, previews, sorting, unchecked rows, every rule editor, a real rename and its undo, in that
 * order, since each step relies on the files and rules left by the one before. Photo renders any
 * window to PNG, and Regle builds a catalogue rule with option overrides.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using RenommageFacile.Moteur;
using System.Text;

namespace RenommageFacile;

/// Essai avec la fenêtre affichée, comme un utilisateur : on ajoute un dossier,
/// on met des règles, on regarde l'aperçu, on trie, on ouvre chaque fenêtre
/// de règle, on renomme, on annule. Tout est noté dans le rapport.
internal static class EssaiFenetre
{
    public static async Task Lancer(FenetrePrincipale f, string rapport)
    {
        var r = new StringBuilder();
        var fautes = 0;
        void Ok(bool ok, string t) { if (!ok) fautes++; r.AppendLine((ok ? "OK    " : "FAUTE ") + t); }
        try
        {
            // The folder is wiped first, so each run starts from exactly 12 photos and two
            // documents, whatever an earlier run renamed.
            var dossier = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(rapport))!, "essai-ui");
            if (Directory.Exists(dossier)) Directory.Delete(dossier, true);
            Directory.CreateDirectory(dossier);
            for (var i = 1; i <= 12; i++)
                File.WriteAllText(Path.Combine(dossier, $"IMG_{i:0000}.JPG"), "photo " + i);
            File.WriteAllText(Path.Combine(dossier, "le seigneur des anneaux.txt"), "x");
            File.WriteAllText(Path.Combine(dossier, "Rapport 25-12-2024 final.docx"), "x");

            // 1. Ajouter un dossier en glissant (ici on appelle directement).
            await f.Ajouter(new[] { dossier });
            Ok(f.Fichiers.Count == 14, $"{f.Fichiers.Count} fichiers ajoutés en glissant un dossier");
            // Adding the same folder again must keep the count at 14.
            await f.Ajouter(new[] { dossier });
            Ok(f.Fichiers.Count == 14, "les mêmes fichiers ne sont pas ajoutés deux fois");

            // 2. Les règles elles-mêmes.
            var num = Regle("numeroter", ("modele", "Vacances #"), ("ou", "remplacer"), ("longueur", "2"));
            // Limiting numbering to IMG_* names gives the 12 photos Vacances 01 to 12 and leaves
            // the two documents for the case and date checks.
            num.Si = "IMG_*";
            f.RemplacerRegles(new() { num,
                Regle("casse", ("mode", "titre"), ("ext", "min")),
                Regle("dates") });
            await f.Apercu();
            var noms = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(f.Fichiers, e => e.NouveauNom));
            Ok(noms.Contains("Vacances 01.jpg") && noms.Contains("Vacances 12.jpg"),
                "numérotation des photos seulement (règle « Seulement pour IMG_* »)");
            Ok(noms.Contains("Le Seigneur des Anneaux.txt"), "majuscules « Titre en français »");
            Ok(noms.Contains("Rapport 2024-12-25 Final.docx"), "date réécrite : " + noms.FirstOrDefault(n => n.StartsWith("Rapport")));

            // 3. Les cases de l'aperçu sont bien dessinées.
            await Task.Delay(400);
            // The delay above lets the grid lay out, and a cell counts as drawn once it holds at
            // least one inline.
            var cases = f.Grille.GetVisualDescendants().OfType<CelluleNouveau>().ToList();
            Ok(cases.Count > 5 && cases.Any(c => (c.Inlines?.Count ?? 0) > 0), $"{cases.Count} cases « Nouveau nom » dessinées dans la grille");

            // 4. La liste des règles, puis le tri à l'envers.
            var lignes = f.GrilleRegles.GetVisualDescendants().OfType<DataGridRow>().Count();
            Ok(lignes == 3, $"{lignes} règles montrées dans la liste");
            // Reversed name order makes IMG_0012 the first numbered file, so it must become
            // Vacances 01; ascending order is restored before step 5.
            f.Trier("Nom", true);
            await f.Apercu();
            Ok(f.Fichiers.First(e => e.Nom == "IMG_0012.JPG").NouveauNom == "Vacances 01.jpg",
                "trier à l'envers change la numérotation");
            f.Trier("Nom", false);
            await f.Apercu();

            // 5. Une ligne décochée est sautée.
            f.Fichiers.First(e => e.Nom == "IMG_0001.JPG").Coche = false;
            await f.Apercu();
            Ok(f.Fichiers.First(e => e.Nom == "IMG_0002.JPG").NouveauNom == "Vacances 01.jpg",
                "un fichier décoché est sauté");
            // Rechecked so the rename step still handles all 14 files.
            f.Fichiers.First(e => e.Nom == "IMG_0001.JPG").Coche = true;

            // 6. Chaque fenêtre de règle se construit sans erreur.
            var ouvertes = 0;
            foreach (var m in Catalogue.Modeles())
            {
                // A failing model is reported by name and the loop moves on.
                try { new EditeurRegle(m, new(), f.Fichiers.ToList(), f.Reg, f.Bal); ouvertes++; }
                catch (Exception ex) { r.AppendLine($"FAUTE fenêtre de la règle {m.Nom} : {ex.Message}"); fautes++; }
            }
            Ok(ouvertes == Catalogue.Toutes.Length, $"{ouvertes} fenêtres de règle construites sans erreur");
            var ed = new EditeurRegle(null, new(), f.Fichiers.ToList(), f.Reg, f.Bal);
            // ShowDialog completes only when the window closes, so the handler closes it after
            // half a second.
            ed.Opened += async (_, _) => { await Task.Delay(500); ed.Close(); };
            await ed.ShowDialog(f);
            Ok(true, "fenêtre « Ajouter une règle » ouverte et fermée");

            // 7. Renommer pour de vrai, puis annuler.
            var op = await f.Renommer();
            Ok(op is { Reussis: 14 } && File.Exists(Path.Combine(dossier, "Vacances 07.jpg")), "renommer : " + op?.Texte);
            await f.AnnulerOperation(op!.Operation, false);
            Ok(File.Exists(Path.Combine(dossier, "IMG_0007.JPG")) && File.Exists(Path.Combine(dossier, "le seigneur des anneaux.txt")),
                "annuler remet les vieux noms");
            Ok(f.Fichiers.All(e => File.Exists(e.Chemin)), "la liste suit les fichiers après l'annulation");

            // 8. Photos pour la documentation, si on en a demandées.
            var cap = Program.Option(Program.Arguments, "--capture");
            if (cap != null)
            {
                await f.Apercu();
                f.Grille.SelectedIndex = 2;                     // une ligne sélectionnée pour la photo
                // The main window stays open as owner of the editor photographed next.
                await Capture(f, cap, fermer: false);
                var editeur = new EditeurRegle(null, f.Regles.Take(0).ToList(), f.Fichiers.ToList(), f.Reg, f.Bal);
                // The editor image replaces the capture's extension with -regle.png, so shot.png
                // becomes shot-regle.png.
                editeur.Opened += async (_, _) => { await Task.Delay(1200); Photo(editeur, System.IO.Path.ChangeExtension(cap, null) + "-regle.png"); editeur.Close(); };
                await editeur.ShowDialog(f);
            }
        }
        catch (Exception ex) { fautes++; r.AppendLine("ERREUR " + ex); }
        // An exception above ends the remaining steps and counts as one fault. The report is
        // written without a byte order mark, and the window is closed in every case.
        r.AppendLine(fautes == 0 ? "TOUT EST BON" : $"{fautes} FAUTE(S)");
        File.WriteAllText(rapport, r.ToString(), new UTF8Encoding(false));
        f.Close();
    }

    /// Attend que la fenêtre soit peinte, enregistre la zone de rendu en PNG, puis ferme.
    public static async Task Capture(FenetrePrincipale f, string chemin, bool fermer = true)
    {
        // The delay lets the window paint first, and the render then runs on the UI thread at
        // background priority, behind pending layout work.
        await Task.Delay(1500);
        await Dispatcher.UIThread.InvokeAsync(() => Photo(f, chemin), DispatcherPriority.Background);
        if (fermer) f.Close();
    }

    private static void Photo(Window f, string chemin)
    {
        // Size and DPI both scale by RenderScaling: an 800 by 600 window at scaling 1.5 gives a
        // 1200 by 900 image at 144 DPI.
        var ech = f.RenderScaling;
        using var photo = new Avalonia.Media.Imaging.RenderTargetBitmap(
            new Avalonia.PixelSize((int)(f.Bounds.Width * ech), (int)(f.Bounds.Height * ech)), new(96 * ech, 96 * ech));
        photo.Render(f);
        photo.Save(chemin);
    }

    internal static Regle Regle(string code, params (string, string)[] o)
    {
        var r = Catalogue.Creer(code);
        // Later pairs overwrite earlier ones with the same name.
        foreach (var (n, v) in o) r.Options[n] = v;
        return r;
    }
}
