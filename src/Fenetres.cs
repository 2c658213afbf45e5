/*
 * Builds the program's secondary windows with Avalonia: each public method takes the main window,
 * builds its controls in code, shows the window, and reads or writes the shared settings object
 * p.Reg. Small helpers at the top make checkboxes wired to a setter, labelled fields and
 * scrollable tabs, and the filter and settings windows use them. The filter and settings windows
 * are modal and save settings once they close, while the analyser stays open beside the main
 * window and reruns its rules on typed text. The presets and history windows list items from
 * engine classes, act on the selected row and then refresh the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using RenommageFacile.Moteur;

namespace RenommageFacile
{
    /// <summary>Les autres fenêtres du programme : réglages, filtres, historique, préréglages,
    /// analyseur.</summary>
    public static class Fenetres
    {
        // ===================== Aide =====================

        public const string AideTexte = """
            1. Ajoute des fichiers : glisse-les dans la fenêtre, ou F3 (fichiers) et F4 (dossier).
            2. Ajoute des règles (F7). Elles s'appliquent de haut en bas : chaque règle part du résultat de la précédente.
            3. Regarde la colonne « Nouveau nom » : la partie qui change est en couleur. Rien n'est encore touché sur le disque.
            4. Clique sur « Renommer » (F6).
            5. Une erreur ? « Annuler » (Ctrl+Maj+Z) remet tout comme avant, même le lendemain : l'historique est gardé.

            Astuces
            · Une règle peut viser seulement certains fichiers : « Seulement pour » *.jpg dans la fenêtre de la règle.
            · Les balises (:Photo_Date:, :Audio_Artiste:…) mettent dans le nom ce qui est écrit DANS le fichier.
            · « Ranger dans des dossiers » déplace les fichiers dans des dossiers faits à partir des balises.
            · Les échanges de noms (a devient b et b devient a) marchent tout seuls.
            · Mode copie (menu Options) : copie les fichiers avec leur nouveau nom sans toucher aux originaux.
            · Garde tes règles en préréglage (Ctrl+S) et recharge-les avec Ctrl+1 à Ctrl+9.
            · Clic sur un titre de colonne : trie la liste pour de vrai (la numérotation suit cet ordre).
            """;

        // ===================== petits outils d'écran =====================

        private static StackPanel Pile(double espace = 8) => new StackPanel { Spacing = espace };

        /// <summary>
        /// Makes a checkbox that pushes every change of its state into the given setter, so a
        /// settings window can edit an object directly with no OK step.
        /// </summary>
        private static CheckBox Case(string t, bool v, Action<bool> f)
        {
            // IsChecked is set in the initializer, before the handler is attached below, so
            // building the box does not call f with its starting value.
            var c = new CheckBox { Content = t, IsChecked = v };
            // An indeterminate (null) state is passed as false.
            c.IsCheckedChanged += (_, _) => f(c.IsChecked == true);
            return c;
        }

        /// <summary>
        /// Puts a label of fixed width to the left of a control, so that stacked fields line up on
        /// one column, and lets the control fill the rest of the row.
        /// </summary>
        private static Control Champ(string libelle, Control c, double largeur = 180)
        {
            // The width defaults to 180; the date and time fields in the settings window pass 200.
            var l = new TextBlock { Text = libelle, Width = largeur, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            DockPanel.SetDock(l, Dock.Left);
            // The label colour follows the theme key instead of a fixed brush, so it changes when
            // the theme changes.
            Themes.Lier(l, TextBlock.ForegroundProperty, "hx.Encre");
            var pan = new DockPanel();
            pan.Children.Add(l);
            // The control is added last and no dock is set on it, so the DockPanel gives it all
            // the space the label leaves.
            pan.Children.Add(c);
            return pan;
        }

        /// <summary>
        /// Stacks the given controls with 8 of spacing into a tab page that scrolls when its
        /// content is taller than the window.
        /// </summary>
        internal static TabItem Onglet(string t, params Control[] c)
        {
            var pile = Pile(8);
            foreach (var e in c) pile.Children.Add(e);
            return new TabItem
            {
                Header = t,
                Content = new ScrollViewer { Content = new Border { Padding = new Avalonia.Thickness(6, 12), Child = pile } },
            };
        }

        // ===================== Filtres d'ajout =====================

        public static async Task Filtres(FenetrePrincipale p)
        {
            // The window edits a copy of the filters, so cancelling or closing the window leaves
            // p.Reg.Filtres as it was.
            var f = p.Reg.Filtres.Copie();
            var w = Boites.Fenetre("Filtres pour l'ajout", 560, 560, false);
            // The width is fixed and the height follows the number of rows.
            w.SizeToContent = SizeToContent.Height;
            var inc = new TextBox { Text = f.Inclure };
            var exc = new TextBox { Text = f.Exclure, Watermark = "ex. : *.tmp;Thumbs.db;desktop.ini" };
            var re = new TextBox { Text = f.Regex, Watermark = "Facultatif" };
            // Sizes are stored in bytes but shown in kilobytes: 2048 stored bytes show as 2, and
            // the Maximum keeps the value the user can enter within bounds.
            var tmin = new NumericUpDown { Value = f.TailleMin / 1024, Minimum = 0, Maximum = 100000000, FormatString = "0", Width = 160, HorizontalAlignment = HorizontalAlignment.Left };
            var tmax = new NumericUpDown { Value = f.TailleMax / 1024, Minimum = 0, Maximum = 100000000, FormatString = "0", Width = 160, HorizontalAlignment = HorizontalAlignment.Left };
            // Set only by the OK button, so the copy is committed only when the window closes
            // through that button.
            bool ok = false;
            w.Content = new StackPanel
            {
                Margin = new Avalonia.Thickness(20),
                Spacing = 8,
                Children =
                {
                    Boites.Texte("Ces filtres servent quand on ajoute un dossier. Ils ne changent pas ce qui est déjà dans la liste.", 12.5, false, "hx.Doux"),
                    Case("Ajouter les fichiers qui sont dans les dossiers", f.FichiersDesDossiers, v => f.FichiersDesDossiers = v),
                    Case("Ajouter les dossiers eux-mêmes (pour renommer des dossiers)", f.DossiersCommeElements, v => f.DossiersCommeElements = v),
                    Case("Aller dans les sous-dossiers", f.SousDossiers, v => f.SousDossiers = v),
                    Case("Sauter le dossier de départ (seulement ses sous-dossiers)", f.SauterRacines, v => f.SauterRacines = v),
                    Case("Prendre les fichiers cachés", f.Caches, v => f.Caches = v),
                    Case("Prendre les fichiers système", f.Systeme, v => f.Systeme = v),
                    Champ("Garder seulement", inc),
                    Champ("Laisser de côté", exc),
                    Case("Les masques regardent le nom seulement (pas le chemin)", f.MasqueSurNomSeulement, v => f.MasqueSurNomSeulement = v),
                    Champ("Expression régulière", re),
                    Champ("Taille minimale (Ko)", tmin),
                    Champ("Taille maximale (Ko, 0 = aucune)", tmax),
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 8,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Avalonia.Thickness(0, 10, 0, 0),
                        Children =
                        {
                            Boites.Bouton("OK", () => { ok = true; w.Close(); }, true),
                            Boites.Bouton("Annuler", w.Close),
                        },
                    },
                },
            };
            // Blocks until the modal window closes, with the main window p as owner.
            await w.ShowDialog(p);
            if (!ok) return;
            // The checkbox values already sit in f through their setters, and only the text and
            // number fields are read here. An empty or blank include mask becomes "*", so
            // everything is kept.
            f.Inclure = string.IsNullOrWhiteSpace(inc.Text) ? "*" : inc.Text.Trim();
            f.Exclure = exc.Text?.Trim() ?? "";
            f.Regex = re.Text?.Trim() ?? "";
            // Converts back to bytes: entering 3 stores 3072, and an empty box counts as 0, which
            // for the maximum means no limit.
            f.TailleMin = (long)(tmin.Value ?? 0) * 1024;
            f.TailleMax = (long)(tmax.Value ?? 0) * 1024;
            // The edited copy replaces the live filters and is written to disk at once.
            p.Reg.Filtres = f;
            p.Reg.Enregistrer();
        }

        // ===================== Analyseur =====================

        /// <summary>Une règle graduée aussi longue que la plus longue ligne du texte (au moins
        /// 10) : un chiffre toutes les 10 positions, un « + » toutes les 5, un point ailleurs.</summary>
        internal static string RegleCaracteres(string t)
        {
            // Null text counts as empty. An empty string still splits into one empty line, so Max
            // always has an element and the result is at least 10 long.
            int l = Math.Max(10, (t ?? "").Replace("\r", "").Split('\n').Max(x => x.Length));
            var sb = new StringBuilder();
            // Traced for a 12-character line: positions 1–4 give '·', 5 gives '+', 6–9 give '·',
            // 10 gives '1', and 11–12 give '·'. Position 20 gives '2' and position 100 gives '0',
            // because only the tens digit is shown.
            for (int i = 1; i <= l; i++) sb.Append(i % 10 == 0 ? (char)('0' + (i / 10) % 10) : i % 5 == 0 ? '+' : '·');
            return sb.ToString();
        }

        /// <summary>
        /// A modeless test bench: the window opens with Show, so the main window stays usable. The
        /// text is passed through the main window's current rules p.Regles by Renommeur.Essayer,
        /// and the result appears below it. Each box has a ruler of positions above it.
        /// </summary>
        public static void Analyse(FenetrePrincipale p, string? texte)
        {
            var w = Boites.Fenetre("Analyser", 900, 560, true);
            // Both boxes use monospaced fonts and no wrapping, so each character lines up with its
            // mark on the ruler above.
            var entree = new TextBox { Text = texte ?? "Exemple de nom 01.txt", AcceptsReturn = true, FontFamily = new FontFamily("Cascadia Mono, Consolas"), FontSize = 14, TextWrapping = TextWrapping.NoWrap };
            var sortie = new TextBox { IsReadOnly = true, AcceptsReturn = true, FontFamily = new FontFamily("Cascadia Mono, Consolas"), FontSize = 14, TextWrapping = TextWrapping.NoWrap };
            // Une règle des caractères est posée au-dessus de chaque zone de texte.
            var regleEntree = Themes.Lier(new TextBlock { FontFamily = new FontFamily("Cascadia Mono, Consolas"), FontSize = 14 }, TextBlock.ForegroundProperty, "hx.Adresse");
            var regleSortie = Themes.Lier(new TextBlock { FontFamily = new FontFamily("Cascadia Mono, Consolas"), FontSize = 14 }, TextBlock.ForegroundProperty, "hx.Adresse");
            var position = Boites.Texte("", 12.5, false, "hx.Doux");
            // Starts from the saved choice; changing it is written back to p.Reg below.
            var parLigne = new CheckBox { Content = "Une ligne = un nom", IsChecked = p.Reg.AnalyseParLigne };
            var auto = new CheckBox { Content = "Appliquer en direct", IsChecked = true };
            // Runs the rules and refreshes both rulers. Every handler below goes through this
            // function.
            void Appliquer()
            {
                try
                {
                    string t = entree.Text ?? "";
                    if (parLigne.IsChecked == true)
                    {
                        // Per-line mode treats each line as a separate name and passes its index
                        // and the line count, the way a numbering rule would see the files of a
                        // list: three lines are run as index 0, 1 and 2 of 3.
                        string[] l = t.Replace("\r", "").Split('\n');
                        sortie.Text = string.Join('\n', l.Select((x, i) => Renommeur.Essayer(x, p.Regles, p.Reg, p.Bal, i, l.Length)));
                    }
                    else sortie.Text = Renommeur.Essayer(t, p.Regles, p.Reg, p.Bal, 0, 1);
                }
                catch (Exception ex) { sortie.Text = "Erreur : " + ex.Message; }
                // The rulers are rebuilt even after an error, so the output ruler then measures
                // the error text.
                regleEntree.Text = RegleCaracteres(entree.Text);
                regleSortie.Text = RegleCaracteres(sortie.Text);
            }
            // Live mode reruns on every keystroke; with it off, only the Appliquer button and the
            // per-line checkbox rerun the rules.
            entree.TextChanged += (_, _) => { if (auto.IsChecked == true) Appliquer(); };
            // La position du curseur et la longueur de la sélection s'affichent en haut.
            entree.PropertyChanged += (_, e) =>
            {
                // Both caret moves and selection changes refresh the position line; other property
                // changes are ignored.
                if (e.Property == TextBox.CaretIndexProperty || e.Property == TextBox.SelectionEndProperty)
                {
                    // The selection length is absolute because the selection end can come before
                    // its start when selecting backwards.
                    int c = entree.CaretIndex, sel = Math.Abs(entree.SelectionEnd - entree.SelectionStart);
                    // The caret index is 0-based, so 1 is added to match the ruler, whose first
                    // mark is position 1.
                    position.Text = $"Curseur à la position {c + 1}" + (sel > 0 ? $", {sel} caractère(s) choisi(s)" : "");
                }
            };
            parLigne.IsCheckedChanged += (_, _) => { p.Reg.AnalyseParLigne = parLigne.IsChecked == true; Appliquer(); };
            // Rows 3 and 6 share the extra height between the input and the output. Row 5 gets no
            // child.
            var g = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto,Auto,*"), Margin = new Avalonia.Thickness(16) };
            // Local helper that places a control on a grid row. The order of its calls fixes the
            // order in g.Children that the two margin lines below rely on.
            void Ligne(Control c, int r) { Grid.SetRow(c, r); g.Children.Add(c); }
            Ligne(new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                Spacing = 14,
                Children = { parLigne, auto, Boites.Bouton("Appliquer", Appliquer), position },
            }, 0);
            Ligne(Boites.Texte("Texte à essayer (les règles de la fenêtre principale lui sont appliquées)", 12.5, true, "hx.Doux"), 1);
            // The left padding of 13 moves the ruler right so that its marks sit over the
            // characters inside the text box.
            Ligne(new Border { Padding = new Avalonia.Thickness(13, 4, 0, 0), Child = regleEntree }, 2);
            Ligne(entree, 3);
            Ligne(Boites.Texte("Résultat", 12.5, true, "hx.Doux"), 4);
            // The output ruler is docked on top inside its own panel, so it stays attached to the
            // output box, which fills the rest of row 6.
            Ligne(new DockPanel
            {
                Children =
                {
                    new Border { [DockPanel.DockProperty] = Dock.Top, Padding = new Avalonia.Thickness(13, 4, 0, 0), Child = regleSortie },
                    sortie,
                },
            }, 6);
            ((TextBlock)g.Children[1]).Margin = new Avalonia.Thickness(0, 10, 0, 0);
            ((TextBlock)g.Children[4]).Margin = new Avalonia.Thickness(0, 10, 0, 0);
            // Children[1] and Children[4] are the two labels placed on rows 1 and 4; moving any
            // Ligne call would change those indexes and the casts above.
            w.Content = g;
            w.KeyDown += (_, e) => { if (e.Key == Key.Escape) w.Close(); };
            // Runs once before showing, so the window opens with a result and rulers already
            // filled.
            Appliquer();
            w.Show(p);
        }

        // ===================== Réglages =====================

        public static async Task Reglages(FenetrePrincipale p)
        {
            // Each checkbox writes straight into the live settings r as soon as it is clicked, so
            // there is no cancel. Only the two format boxes are read after the window closes.
            var r = p.Reg;
            var w = Boites.Fenetre("Réglages", 640, 600, true);
            var fd = new TextBox { Text = r.FormatDate, Width = 220 };
            var fh = new TextBox { Text = r.FormatHeure, Width = 220 };
            var onglets = new TabControl { Items =
            {
                Onglet("Aperçu", Case("Aperçu automatique quand une règle ou la liste change", r.ApercuAuto, v => r.ApercuAuto = v),
                    Case("Vérifier les nouveaux noms à chaque aperçu", r.ValiderAuto, v => r.ValiderAuto = v),
                    Case("Corriger tout seul les noms en double avec (2), (3)…", r.CorrigerConflitsAuto, v => r.CorrigerConflitsAuto = v),
                    Case("Colorer la partie du nom qui change", r.SurlignerChangements, v => r.SurlignerChangements = v),
                    Case("Tri naturel (Photo2 avant Photo10)", r.TriNaturel, v => r.TriNaturel = v)),
                Onglet("Renommage", Case("Montrer un message une fois fini", r.MessageApres, v => r.MessageApres = v),
                    Case("Fermer le programme quand tout a marché", r.FermerApres, v => r.FermerApres = v),
                    Case("Décocher les règles après", r.DecocherReglesApres, v => r.DecocherReglesApres = v),
                    Case("Enlever les règles après", r.ViderReglesApres, v => r.ViderReglesApres = v),
                    Case("Vider la liste des fichiers après", r.ViderFichiersApres, v => r.ViderFichiersApres = v),
                    Case("Enlever de la liste les fichiers renommés", r.EnleverRenommesApres, v => r.EnleverRenommesApres = v),
                    Case("Remplacer un fichier qui porte déjà le nouveau nom", r.Ecraser, v => r.Ecraser = v),
                    Case("    Demander avant chaque remplacement", r.ConfirmerEcrasement, v => r.ConfirmerEcrasement = v),
                    Case("    Mettre le fichier remplacé à la corbeille (sinon il est effacé)", r.CorbeillePourEcrases, v => r.CorbeillePourEcrases = v),
                    Case("Accepter les chemins de plus de 260 caractères", r.CheminsLongs, v => r.CheminsLongs = v)),
                Onglet("Noms et balises", Case("Les dossiers ont aussi une extension (mon.dossier → « .dossier »)", r.DossiersAvecExtension, v => r.DossiersAvecExtension = v),
                    Case("Un point au début du nom est une extension (.gitignore)", r.PointAuDebutEstExtension, v => r.PointAuDebutEstExtension = v),
                    Case("Remplacer les balises (:Photo_Date: …)", r.BalisesActives, v => r.BalisesActives = v),
                    Champ("Format des dates", fd, 200), Champ("Format des heures", fh, 200),
                    Boites.Texte("d jour · m mois · yyyy année · hh heure · nn minute · ss seconde · mmmm nom du mois · dddd nom du jour", 12, false, "hx.Doux")),
                Onglet("Général", Case("Garder les règles d'une fois à l'autre", r.GarderRegles, v => r.GarderRegles = v),
                    Case("Toujours au premier plan", r.PremierPlan, v => { r.PremierPlan = v; p.Topmost = v; }),
                    Boites.Bouton("Ajouter « Renommer avec Renommage Facile » au clic droit de l'Explorateur", async () => await MenuContextuel(p, true)),
                    Boites.Bouton("Enlever ce menu du clic droit", async () => await MenuContextuel(p, false)),
                    Boites.Bouton("Ajouter au menu « Envoyer vers »", () => EnvoyerVers(true)),
                    Boites.Bouton("Ouvrir le dossier des réglages", () => Boites.Ouvrir(Moteur.Reglages.DossierDonnees))),
            } };
            w.Content = new DockPanel
            {
                Margin = new Avalonia.Thickness(14),
                Children =
                {
                    new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Avalonia.Thickness(0, 10, 0, 0), Children = { Boites.Bouton("Fermer", w.Close, true) }, [DockPanel.DockProperty] = Dock.Bottom },
                    onglets,
                },
            };
            // No OK flag is checked: closing the window by any means saves everything.
            await w.ShowDialog(p);
            // A blank date or time format falls back to a built-in default instead of being saved
            // empty.
            r.FormatDate = string.IsNullOrWhiteSpace(fd.Text) ? "yyyy-mm-dd" : fd.Text!;
            r.FormatHeure = string.IsNullOrWhiteSpace(fh.Text) ? "hh.nn.ss" : fh.Text!;
            r.Enregistrer();
            // Les réglages changent tout : on oublie les noms mis en cache.
            p.Bal.ToutOublier();
            // Runs after the cache is cleared and the settings are saved.
            p.Planifier();
        }

        /// <summary>
        /// Adds or removes one shell verb under the current user's registry hive for three targets:
        /// any file, a folder, and the background of an open folder. Adding writes a display name,
        /// an icon from the running executable and a command line that passes the clicked item
        /// after /ajouter.
        /// </summary>
        private static async Task MenuContextuel(Avalonia.Controls.Window w, bool ajouter)
        {
            // Falls back to an empty path when the process path is unknown.
            string exe = Environment.ProcessPath ?? "";
            try
            {
                string[] cibles = { @"Software\Classes\*\shell\RenommageFacile", @"Software\Classes\Directory\shell\RenommageFacile",
                    @"Software\Classes\Directory\Background\shell\RenommageFacile" };
                foreach (var c in cibles)
                {
                    // Removing deletes each whole key tree. The false argument makes a missing key
                    // no error, so removing twice is harmless.
                    if (!ajouter) { Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(c, false); continue; }
                    using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(c);
                    key.SetValue("", "Renommer avec Renommage Facile");
                    key.SetValue("Icon", "\"" + exe + "\",0");
                    key.SetValue("MultiSelectModel", "Player");
                    using var cmd = key.CreateSubKey(@"command");
                    // The folder-background entry uses %V, the folder being shown, because there
                    // is no clicked item to pass as %1.
                    cmd.SetValue("", c.Contains("Background") ? $"\"{exe}\" /ajouter \"%V\"" : $"\"{exe}\" /ajouter \"%1\"");
                }
                await Boites.Message(w, "Clic droit", ajouter
                    ? "C'est fait. Clic droit sur des fichiers : « Renommer avec Renommage Facile ».\n(Sur Windows 11 : « Afficher plus d'options ».)"
                    : "Le menu a été enlevé.");
            }
            catch (Exception ex) { await Boites.Message(w, "Clic droit", ex.Message); }
        }

        /// <summary>
        /// With false, it deletes the shortcut and ignores any error, such as the file being
        /// absent; with true, it creates the shortcut through PowerShell.
        /// </summary>
        private static void EnvoyerVers(bool ajouter)
        {
            // Raccourci dans le dossier « Envoyer vers » : clic droit > Envoyer vers.
            string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), "Renommage Facile.lnk");
            if (!ajouter) { try { File.Delete(lnk); } catch { } return; }
            // Raccourci fait par Windows, sans bibliothèque dédiée.
            string exe = Environment.ProcessPath ?? "";
            // Single quotes inside the paths are doubled because both values are placed in
            // PowerShell single-quoted strings.
            string ps = $"$s=(New-Object -ComObject WScript.Shell).CreateShortcut('{lnk.Replace("'", "''")}');$s.TargetPath='{exe.Replace("'", "''")}';$s.Arguments='/ajouter';$s.Save()";
            var psi = new ProcessStartInfo("powershell.exe", "-NoProfile -Command \"" + ps + "\"") { CreateNoWindow = true, UseShellExecute = false };
            // Waits up to 8 seconds for PowerShell to finish. Start may return null, and then
            // nothing is waited for.
            Process.Start(psi)?.WaitForExit(8000);
        }

        // ===================== Préréglages =====================

        public static async Task GererPrereglages(FenetrePrincipale p)
        {
            // Lists the saved presets and acts on the selected one; most actions change files in
            // the presets folder and then refresh this list and the main window's preset menus.
            var w = Boites.Fenetre("Préréglages", 760, 520, true);
            var liste = new ListBox();
            var apercu = Themes.Lier(new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 }, TextBlock.ForegroundProperty, "hx.Doux");
            // Holds the names and paths shown in the list, by the same index; Remplir replaces it
            // whenever the files change.
            List<(string nom, string chemin)> tous = new();
            void Remplir(string? choisir = null)
            {
                tous = Prereglages.Tous();
                liste.ItemsSource = tous.Select(t => t.nom).ToList();
                // Selects a given name after a rename or copy; FindIndex gives -1 when the name is
                // not found, which leaves no row selected.
                if (choisir != null) liste.SelectedIndex = tous.FindIndex(t => t.nom == choisir);
            }
            (string nom, string chemin)? Choix()
            {
                // Checks the index against tous so that a selection left from an older list cannot
                // read past its end.
                if (liste.SelectedIndex < 0 || liste.SelectedIndex >= tous.Count) return null;
                return tous[liste.SelectedIndex];
            }
            liste.SelectionChanged += (_, _) =>
            {
                var c = Choix();
                if (c == null) { apercu.Text = ""; return; }
                try
                {
                    // Only the rules part of the loaded preset is used, shown as a numbered
                    // summary; a file that fails to load shows the error message instead.
                    var rs = Prereglages.Charger(c.Value.chemin).Item1;
                    apercu.Text = string.Join('\n', rs.Select((r, i) => $"{i + 1}. {r.Resume()}"));
                }
                catch (Exception ex) { apercu.Text = ex.Message; }
            };
            liste.DoubleTapped += (_, _) =>
            {
                var c = Choix();
                // A double-click loads the preset as a replacement, the same as the Charger
                // button, and closes the window.
                if (c != null) { p.ChargerPrereglage(c.Value.chemin, false, c.Value.nom); w.Close(); }
            };
            async Task Renommer((string nom, string chemin) choix)
            {
                // The name may contain backslashes; CheminDe turns it into a path, and the folder
                // is created first so a new subfolder works.
                var n = await Boites.Demander(w, "Renommer", "Nouveau nom (un \\ fait un sous-dossier) :", choix.nom);
                // A blank answer or the same name does nothing.
                if (string.IsNullOrWhiteSpace(n) || n == choix.nom) return;
                string nouveau = Prereglages.CheminDe(n);
                Directory.CreateDirectory(Path.GetDirectoryName(nouveau)!);
                // Moved without overwrite, so an existing preset with the target name is not
                // replaced.
                File.Move(choix.chemin, nouveau);
                Remplir(n);
                p.RemplirMenusPrereglages();
            }
            async Task Dupliquer((string nom, string chemin) choix)
            {
                string? n = await Boites.Demander(w, "Dupliquer", "Nom de la copie :", choix.nom + " (copie)");
                if (string.IsNullOrWhiteSpace(n)) return;
                string nouveau = Prereglages.CheminDe(n);
                Directory.CreateDirectory(Path.GetDirectoryName(nouveau)!);
                // Unlike a rename, a copy replaces an existing preset with the same name, because
                // overwrite is true.
                File.Copy(choix.chemin, nouveau, true);
                Remplir(n);
                p.RemplirMenusPrereglages();
            }
            async Task Supprimer((string nom, string chemin) choix)
            {
                string nom = choix.nom;
                // Goes on only when the button text returned is "Supprimer"; the file then goes to
                // the recycle bin rather than being erased.
                if (await Boites.Message(w, "Supprimer", $"Mettre le préréglage « {nom} » à la corbeille ?", new[] { "Supprimer", "Annuler" }) != "Supprimer") return;
                Boites.Corbeille(choix.chemin);
                Remplir();
                p.RemplirMenusPrereglages();
            }
            var boutons = new StackPanel
            {
                Spacing = 6,
                Width = 200,
                Margin = new Avalonia.Thickness(12, 0, 0, 0),
                Children =
                {
                    Boites.Bouton("Charger", () => { var c = Choix(); if (c != null) { p.ChargerPrereglage(c.Value.chemin, false, c.Value.nom); w.Close(); } }, true),
                    Boites.Bouton("Ajouter à la suite", () => { var c = Choix(); if (c != null) { p.ChargerPrereglage(c.Value.chemin, true); w.Close(); } }),
                    Boites.Bouton("Renommer…", async () => { var c = Choix(); if (c != null) await Renommer(c.Value); }),
                    Boites.Bouton("Dupliquer…", async () => { var c = Choix(); if (c != null) await Dupliquer(c.Value); }),
                    Boites.Bouton("Supprimer…", async () => { var c = Choix(); if (c != null) await Supprimer(c.Value); }),
                    Boites.Bouton("Raccourci sur le Bureau", () =>
                    {
                        var c = Choix(); if (c == null) return;
                        // The desktop shortcut starts the program with /renommer and the quoted
                        // preset name, so files dropped on it are renamed with that preset.
                        Boites.Raccourci(c.Value.nom, "/renommer \"" + c.Value.nom + "\"");
                        // Backslashes of subfolder names are shown as spaces in the shortcut name
                        // given in the message.
                        Boites.Message(w, "Raccourci", $"Le raccourci « Renommage Facile - {c.Value.nom.Replace('\\', ' ')} » est sur le Bureau.\nGlisse des fichiers dessus : ils seront renommés d'un coup avec ce préréglage.");
                    }),
                    Boites.Bouton("Ouvrir le dossier", () => Boites.Ouvrir(Prereglages.Dossier)),
                },
            };
            // Stretches the buttons so the column of actions shares one width of 200.
            foreach (var b in boutons.Children.OfType<Button>()) b.HorizontalAlignment = HorizontalAlignment.Stretch;
            var global = new DockPanel { Margin = new Avalonia.Thickness(14) };
            DockPanel.SetDock(boutons, Dock.Right);
            var cadre = new Border { Padding = new Avalonia.Thickness(10), Margin = new Avalonia.Thickness(0, 10, 0, 0), CornerRadius = new Avalonia.CornerRadius(6), Child = apercu, MinHeight = 90 };
            Themes.Lier(cadre, Border.BackgroundProperty, "hx.Vue");
            DockPanel.SetDock(cadre, Dock.Bottom);
            global.Children.Add(boutons);
            global.Children.Add(cadre);
            // The list is added last and has no dock, so it takes the space left by the buttons on
            // the right and the preview box at the bottom.
            global.Children.Add(liste);
            w.Content = global;
            // Fills the list before showing; nothing is selected yet, so the preview starts empty.
            Remplir();
            await w.ShowDialog(p);
        }

        // ===================== Historique =====================

        public static async Task Historique(FenetrePrincipale p)
        {
            // Shows the saved rename operations; the list rows follow the order of
            // Moteur.Historique.Liste, so a row index is used directly as an index into it.
            var w = Boites.Fenetre("Historique des renommages", 820, 560, true);
            var liste = new ListBox();
            var detail = new TextBox { IsReadOnly = true, AcceptsReturn = true, FontFamily = new FontFamily("Cascadia Mono, Consolas"), FontSize = 12, TextWrapping = TextWrapping.NoWrap };
            void Rafraichir()
            {
                liste.ItemsSource = Moteur.Historique.Liste.Select(o => o.Titre).ToList();
            }
            Operation? Choisie() => liste.SelectedIndex < 0 || liste.SelectedIndex >= Moteur.Historique.Liste.Count ? null : Moteur.Historique.Liste[liste.SelectedIndex];
            // The detail shows each old path over its new path, at most 2000 pairs, which keeps a
            // very large operation from filling the box.
            liste.SelectionChanged += (_, _) => { var o = Choisie(); detail.Text = o == null ? "" : string.Join('\n', o.Paires.Take(2000).Select(x => x[0] + "\n   → " + x[1])); };
            var defaire = Boites.Bouton("Défaire cette opération", async () =>
            {
                var o = Choisie();
                // Entries whose kind is "annulation" cannot be undone from here.
                if (o == null || o.Sorte == "annulation") return;
                // An operation already marked as undone can still be tried again, but only after
                // the user confirms it.
                if (o.Annulee && await Boites.Message(w, "Défaire", "Cette opération a déjà été défaite. Essayer quand même ?", new[] { "Essayer", "Annuler" }) != "Essayer") return;
                // The work is handed to the main window; the list is refreshed afterwards so that
                // changed titles show.
                await p.AnnulerOperation(o, true);
                Rafraichir();
            }, true);
            var vider = Boites.Bouton("Vider l'historique", async () =>
            {
                if (await Boites.Message(w, "Historique", "Oublier tout l'historique ? Les renommages passés ne pourront plus être défaits.", new[] { "Vider", "Annuler" }) != "Vider") return;
                // Clears the list in memory and writes the empty list to disk, so the cleared
                // history stays empty after a restart.
                Moteur.Historique.Liste.Clear();
                Moteur.Historique.Enregistrer();
                Rafraichir();
            });
            var boutons = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                Spacing = 8,
                Margin = new Avalonia.Thickness(0, 10, 0, 0),
                Children = { defaire, vider, Boites.Bouton("Fermer", w.Close) },
            };
            // The list takes a column of 320, a gap of 12 follows, and the details fill the rest;
            // the buttons span all three columns on the second row.
            var g = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("320,12,*"),
                RowDefinitions = new RowDefinitions("*,Auto"),
                Margin = new Avalonia.Thickness(14),
            };
            g.Children.Add(liste);
            Grid.SetColumn(detail, 2);
            g.Children.Add(detail);
            Grid.SetRow(boutons, 1);
            Grid.SetColumnSpan(boutons, 3);
            g.Children.Add(boutons);
            w.Content = g;
            Rafraichir();
            await w.ShowDialog(p);
        }

    }
}
