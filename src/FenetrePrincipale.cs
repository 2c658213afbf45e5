/*
 * Runs the main window of a batch renamer. It builds the Avalonia layout (rules grid, files grid,
 * detail line, status bar) and routes menu items, buttons and keys to methods that edit the rule
 * list `Regles` and the observable file list `Fichiers`. Edits call Planifier, which restarts a
 * short timer whose tick runs Apercu; Apercu, Renommer and AnnulerOperation share the semaphore
 * `verrou`, so only one of them changes the elements at a time, and Renommer also sets `occupe`.
 * Calculer copies both lists and runs the Renommeur work on a background task, then notifies the
 * elements on the UI thread. The constructor restores the last rules, Opened starts a named-pipe
 * listener and processes the command line, and Closing saves the window size, the columns and the
 * rules.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Pipes;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using RenommageFacile.Moteur;

namespace RenommageFacile;

/// <summary>
/// La fenêtre principale : les règles en haut, la liste des fichiers dessous, et en bas le détail du fichier choisi.
/// </summary>
public sealed class FenetrePrincipale : Window
{
    /// <summary>
    /// Settings shared with dialogs and the engine; they are read everywhere here and written back
    /// to disk by Garder when the window closes, or right away by the menus that call
    /// Reg.Enregistrer.
    /// </summary>
    public readonly Reglages Reg;
    public readonly Balises Bal;
    /// <summary>
    /// The grid's ItemsSource. Its order is the order the rules number the files in, so sorting and
    /// moving rebuild this collection itself rather than only the view.
    /// </summary>
    public readonly ObservableCollection<Element> Fichiers = new();
    /// <summary>
    /// Applied top to bottom, each rule starting from the result of the previous one; the grid
    /// shows LigneRegle wrappers rebuilt from this list by RafraichirRegles.
    /// </summary>
    public readonly List<Regle> Regles = new();

    /// <summary>
    /// Paths currently in Fichiers, compared without case; Ajouter uses a copy of it to refuse
    /// duplicates. Each removal path removes the path here too, and Renommer and AnnulerOperation
    /// rebuild it because paths change on disk.
    /// </summary>
    private readonly HashSet<string> connus = new(StringComparer.OrdinalIgnoreCase);

    public readonly DataGrid GrilleRegles = new();
    public readonly DataGrid Grille = new();
    /// <summary>
    /// Status line: MettreStatut rewrites it from the counts, and several actions then overwrite it
    /// with a one-off message until the next MettreStatut.
    /// </summary>
    private readonly TextBlock statut = new() { VerticalAlignment = VerticalAlignment.Center, FontSize = 12.5 };
    private readonly TextBlock detail = new()
    {
        FontFamily = new FontFamily("Cascadia Mono, Consolas, Inter"),
        FontSize = 12.5,
        TextTrimming = TextTrimming.CharacterEllipsis,
        VerticalAlignment = VerticalAlignment.Center
    };
    /// <summary>
    /// Hints laid over their grid in the same Panel; they are shown only while the matching list is
    /// empty.
    /// </summary>
    private readonly TextBlock videFichiers;
    private readonly TextBlock videRegles;
    private readonly TextBlock nomPrereglage = new() { VerticalAlignment = VerticalAlignment.Center, FontSize = 12.5 };
    private readonly ProgressBar progres = new() { Width = 160, Height = 6, IsVisible = false, VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Debounce for the automatic preview: every Planifier restarts it, so a burst of edits yields
    /// a single preview 160 ms after the last one.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer minuterie = new() { Interval = TimeSpan.FromMilliseconds(160) };
    /// <summary>
    /// Lets only one preview or rename compute at a time; Apercu and Renommer wait for it.
    /// </summary>
    private readonly SemaphoreSlim verrou = new(1, 1);
    /// <summary>
    /// Cancelled by Garder when the window closes; it ends the pipe-listening loop and the folder
    /// scan started by Ajouter.
    /// </summary>
    private readonly CancellationTokenSource fin = new();
    /// <summary>
    /// Created as fields before Menus() places them, so that RemplirMenusPrereglages and
    /// PreparerGrille can fill them later and refill them at any time.
    /// </summary>
    private readonly MenuItem menuCharger = new() { Header = "_Charger" };
    private readonly MenuItem menuAjouterSuite = new() { Header = "Ajouter à la _suite" };
    private readonly MenuItem menuColonnes = new() { Header = "_Colonnes" };
    /// <summary>
    /// Name of the loaded preset, or null when the rules come from nowhere in particular; it is
    /// shown in the title and the status bar, and a plain save reuses it without asking.
    /// </summary>
    private string? prereglageActuel;
    /// <summary>
    /// True for the whole run of Renommer; Apercu returns at once while it is set, and a second
    /// Renommer returns null.
    /// </summary>
    private bool occupe;
    /// <summary>
    /// The last sort key and direction; clicking the same column header again flips the direction.
    /// </summary>
    private string? ordreTri;
    private bool triInverse;
    /// <summary>
    /// Set by an Apercu call that found another preview computing; the running one loops once more
    /// while it is true.
    /// </summary>
    private bool encore;

    /// <summary>
    /// Builds the window from the saved settings. The order matters: the controls exist before the
    /// handlers that touch them, and the example presets are installed before the menus list them.
    /// </summary>
    public FenetrePrincipale(Reglages reglages)
    {
        Reg = reglages;
        Bal = new Balises(Reg);
        Title = "Renommage Facile";
        Icon = Boites.Icone();
        Width = Reg.Largeur;
        Height = Reg.Hauteur;
        MinWidth = 900;
        MinHeight = 560;
        // The maximized state is applied after the normal size, so the restored size keeps the
        // saved width and height.
        if (Reg.Maximise)
            WindowState = WindowState.Maximized;
        Topmost = Reg.PremierPlan;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // On peint le fond de la fenêtre nous-mêmes, selon le thème.
        Themes.Lier(this, BackgroundProperty, "hx.Fond");

        // The timer is stopped before the preview starts, so it fires only once per burst; the
        // task is discarded because Apercu catches its own errors.
        minuterie.Tick += (_, _) => { minuterie.Stop(); _ = Apercu(); };

        // This hint ignores hit testing so that clicks and drops reach the grid behind it.
        videFichiers = Themes.Lier(new TextBlock
        {
            Text = "Glisse tes fichiers ou tes dossiers ici\nou appuie sur F3 (fichiers) ou F4 (dossier)",
            TextAlignment = TextAlignment.Center,
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false
        }, TextBlock.ForegroundProperty, "hx.Doux");
        videRegles = Themes.Lier(new TextBlock
        {
            Text = "Aucune règle. Clique ici ou appuie sur F7 pour en ajouter une.",
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = new Cursor(StandardCursorType.Hand)
        }, TextBlock.ForegroundProperty, "hx.Doux");
        // Clicking the empty-rules hint opens the rule editor, the same as F7.
        videRegles.PointerPressed += (_, _) => _ = AjouterRegle();

        // Construire also builds the menus, so menuCharger and menuAjouterSuite are in place
        // before RemplirMenusPrereglages fills them just below.
        Content = Construire();
        // Les préréglages d'exemple.
        RenommageFacile.Moteur.Prereglages.InstallerExemples();
        RemplirMenusPrereglages();
        // Les règles de la dernière fois sont là dès l'ouverture : on peut voir, corriger, et renommer tout de suite.
        if (Reg.GarderRegles && Program.Option(Program.Arguments, "--essai-ui") == null)
        {
            // Reading the saved rules is skipped when the "--essai-ui" option is present. Any
            // error while reading is ignored, and the window then opens with no rules.
            try
            {
                var dernieres = Path.Combine(Reglages.DossierDonnees, "dernieres-regles.rfp");
                if (File.Exists(dernieres))
                    Regles.AddRange(RenommageFacile.Moteur.Prereglages.Lire(File.ReadAllText(dernieres)).Regles);
            }
            catch
            {
            }
        }
        // Shows the restored rules; RafraichirRegles also calls Planifier, so a preview follows
        // once files are added.
        RafraichirRegles();
        MettreStatut();
        MontrerDetail();

        // Each element that arrives is watched for changes of Coche, once even when a sort clears
        // the list and adds it back; the empty-files hint follows the item count.
        Fichiers.CollectionChanged += (_, e) =>
        {
            if (e.NewItems != null)
                foreach (Element f in e.NewItems)
                {
                    // Removing before adding keeps one subscription per element: Trier and
                    // Remplacer clear the list and add the same elements back, and each re-add
                    // raises NewItems again.
                    f.PropertyChanged -= ElementChange;
                    f.PropertyChanged += ElementChange;
                }
            if (e.OldItems != null)
                foreach (Element f in e.OldItems)
                    f.PropertyChanged -= ElementChange;
            // Runs after every change of the collection, including the Clear that a sort does, so
            // the hint flickers on and off with the count.
            videFichiers.IsVisible = Fichiers.Count == 0;
        };
        // Tunnel routing lets the window see keys before the focused grid or text box handles
        // them; Touches marks them handled so they stop there.
        AddHandler(KeyDownEvent, Touches, RoutingStrategies.Tunnel, handledEventsToo: false);
        DragDrop.SetAllowDrop(this, true);
        // Only drags that carry files are accepted, and as a copy; anything else shows the no-drop
        // cursor.
        AddHandler(DragDrop.DragOverEvent, (_, e) =>
            e.DragEffects = e.Data.Contains(DataFormats.Files) ? DragDropEffects.Copy : DragDropEffects.None, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, async (_, e) =>
        {
            // Items that have no local path, for which TryGetLocalPath gives null, are dropped
            // from the list before anything is added.
            var f = e.Data.GetFiles()?.Select(x => x.TryGetLocalPath()).Where(p => p != null).ToList();
            if (f?.Count > 0)
            {
                // Un préréglage déposé sur la fenêtre : on le charge, comme s'il avait été ouvert avec.
                if (f.Count == 1 && f[0]!.EndsWith(".rfp", StringComparison.OrdinalIgnoreCase))
                {
                    // Loaded with suite false, so the rules and filters of the dropped preset
                    // replace the current ones instead of being appended.
                    ChargerPrereglage(f[0]!, false);
                    return;
                }
                await Ajouter(f!);
            }
        }, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        Opened += async (_, _) =>
        {
            // The listener starts before Demarrage, so a second launch can hand over files even
            // while the command line of this one is still being processed.
            EcouterTube();
            await Demarrage();
        };
        // Saving happens on Closing, while the grid and the window state can still be read.
        Closing += (_, _) => Garder();
        Themes.Change += () =>
        {
            // Cells read their brushes when they are notified, so each element is notified again
            // to repaint with the new theme; the detail line is rebuilt because its Runs hold
            // brushes fetched when they were made.
            foreach (Element el in Fichiers)
                el.Notifier();
            MontrerDetail();
        };
    }

    /// <summary>
    /// Only a change of Coche matters here: it changes which files the rules number and count, so
    /// it schedules a preview and refreshes the counts; other property changes, such as those from
    /// Notifier, are ignored.
    /// </summary>
    private void ElementChange(object? s, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Coche")
        {
            Planifier();
            MettreStatut();
        }
    }

    // ----------------------------------------------------------------- fenêtre

    private void Garder()
    {
        // Cancelled first, so the pipe loop and any scan stop even when the settings below are not
        // saved.
        fin.Cancel();
        if (Program.Option(Program.Arguments, "--essai-ui") != null)
            return; // une vue rangée pour la maquette ne doit pas écraser les vraies dimensions
        // The size is stored only in the normal state; a window closed while maximized keeps the
        // earlier restored size for next time.
        if (WindowState == WindowState.Normal)
        {
            Reg.Largeur = Width;
            Reg.Hauteur = Height;
        }
        Reg.Maximise = WindowState == WindowState.Maximized;
        // Stores the tags of the visible columns; "Coche" is among them, but PreparerGrille always
        // shows that column anyway.
        Reg.Colonnes = Grille.Columns.Where(c => c.IsVisible && c.Tag is string).Select(c => (string)c.Tag!).ToList();
        Reg.Enregistrer();
        // Les règles en cours sont gardées, pour les retrouver à la prochaine ouverture.
        if (Reg.GarderRegles)
        {
            try
            {
                // Written as UTF-8 without a byte-order mark; a failure to write is ignored, and
                // the constructor then finds the older file or none.
                File.WriteAllText(Path.Combine(Reglages.DossierDonnees, "dernieres-regles.rfp"),
                    RenommageFacile.Moteur.Prereglages.Texte(Regles), new UTF8Encoding(false));
            }
            catch
            {
            }
        }
    }

    // ----------------------------------------------------------------- ce qu'on voit

    private Control Construire()
    {
        // Menus and toolbar are built first because they are docked before the centre area, which
        // takes the remaining space.
        var menu = Menus();
        var outils = BarreOutils();

        // ---- règles
        GrilleRegles.AutoGenerateColumns = false;
        // The rules grid is fixed in order and read-only: its order is the order of application,
        // which only the Monter and Descendre actions change.
        GrilleRegles.CanUserSortColumns = false;
        GrilleRegles.CanUserReorderColumns = false;
        GrilleRegles.IsReadOnly = true;
        GrilleRegles.SelectionMode = DataGridSelectionMode.Extended;
        GrilleRegles.GridLinesVisibility = DataGridGridLinesVisibility.None;
        GrilleRegles.HeadersVisibility = DataGridHeadersVisibility.Column;
        // The check box is bound two-way to Actif on the LigneRegle row; RafraichirRegles hands
        // every row Planifier as its Change callback.
        GrilleRegles.Columns.Add(new DataGridTemplateColumn
        {
            Header = "",
            Width = new DataGridLength(36),
            CellTemplate = new FuncDataTemplate<LigneRegle>((_, _) => new CheckBox
            {
                [!ToggleButton.IsCheckedProperty] = new Binding("Actif") { Mode = BindingMode.TwoWay },
                HorizontalAlignment = HorizontalAlignment.Center
            })
        });
        GrilleRegles.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new Binding("Numero"), Width = new DataGridLength(36) });
        GrilleRegles.Columns.Add(new DataGridTextColumn { Header = "Règle", Binding = new Binding("Nom"), Width = new DataGridLength(170) });
        GrilleRegles.Columns.Add(new DataGridTextColumn { Header = "Ce qu'elle fait", Binding = new Binding("Resume"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        // Double-clicking an empty part of the grid, with nothing selected, does nothing.
        GrilleRegles.DoubleTapped += (_, _) => { if (GrilleRegles.SelectedItem != null) _ = ModifierRegle(); };
        GrilleRegles.ContextMenu = MenuRegles();

        var apRegles = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(0, 0, 0, 4) };
        apRegles.Children.Add(Titre("Règles"));
        apRegles.Children.Add(PetitBouton("Ajouter", () => _ = AjouterRegle(), "F7"));
        apRegles.Children.Add(PetitBouton("Modifier", () => _ = ModifierRegle(), "Double-clic"));
        apRegles.Children.Add(PetitBouton("Dupliquer", DupliquerRegles, null));
        apRegles.Children.Add(PetitBouton("Enlever", EnleverRegles, "Suppr"));
        apRegles.Children.Add(PetitBouton("Monter", () => DeplacerRegles(-1), "Ctrl+Haut"));
        apRegles.Children.Add(PetitBouton("Descendre", () => DeplacerRegles(1), "Ctrl+Bas"));
        // The grid and the hint share one Panel, so the hint is drawn on top of the grid.
        var panneauRegles = new DockPanel { Margin = new Thickness(10, 6, 10, 4), Children = { apRegles, new Panel { Children = { Cadre(GrilleRegles), videRegles } } } };
        DockPanel.SetDock(apRegles, Dock.Top);

        // ---- fichiers
        PreparerGrille();

        var apFichiers = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(0, 0, 0, 4) };
        apFichiers.Children.Add(Titre("Fichiers"));
        apFichiers.Children.Add(PetitBouton("Fichiers…", () => _ = AjouterFichiers(), "F3"));
        apFichiers.Children.Add(PetitBouton("Dossier…", () => _ = AjouterDossiers(), "F4"));
        apFichiers.Children.Add(PetitBouton("Filtres", () => Fenetres.Filtres(this), "Ctrl+F"));
        apFichiers.Children.Add(PetitBouton("Analyser", () => Fenetres.Analyse(this, Selection().FirstOrDefault()?.Nom), "Maj+A"));
        apFichiers.Children.Add(PetitBouton("Vider la liste", () => Effacer(_ => true), "Ctrl+Suppr"));
        var panneauFichiers = new DockPanel { Margin = new Thickness(10, 4, 10, 4) };
        DockPanel.SetDock(apFichiers, Dock.Top);
        panneauFichiers.Children.Add(apFichiers);

        // ---- détail
        var zoneDetail = new Border { Padding = new Thickness(10, 6), Margin = new Thickness(0, 4, 0, 0), CornerRadius = new CornerRadius(6), Child = detail };
        Themes.Lier(zoneDetail, Border.BackgroundProperty, "hx.Vue");
        DockPanel.SetDock(zoneDetail, Dock.Bottom);
        panneauFichiers.Children.Add(zoneDetail);
        // Added last, the grid fills what is left after the buttons above and the detail strip
        // below.
        panneauFichiers.Children.Add(new Panel { Children = { Cadre(Grille), videFichiers } });

        // Rules take 210 pixels, the splitter 6, and the files the rest; dragging the splitter
        // moves the boundary between the first and last rows.
        var haut = new Grid
        {
            RowDefinitions = new RowDefinitions("210,6,*"),
            Children =
            {
                panneauRegles,
                new GridSplitter { ResizeDirection = GridResizeDirection.Rows, Background = Brushes.Transparent, [Grid.RowProperty] = 1 },
                panneauFichiers
            }
        };
        Grid.SetRow(panneauFichiers, 2);

        // The progress bar and preset name are docked right; the status text fills the rest of the
        // footer.
        var barre = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { progres, nomPrereglage } };
        DockPanel.SetDock(barre, Dock.Right);
        var piedDePage = new Border { Padding = new Thickness(12, 5), Child = new DockPanel { Children = { barre, statut } } };
        Themes.Lier(piedDePage, Border.BackgroundProperty, "hx.Barre");
        Themes.Lier(statut, TextBlock.ForegroundProperty, "hx.Doux");
        Themes.Lier(nomPrereglage, TextBlock.ForegroundProperty, "hx.Doux");

        var panel = new DockPanel();
        DockPanel.SetDock(menu, Dock.Top);
        DockPanel.SetDock(outils, Dock.Top);
        DockPanel.SetDock(piedDePage, Dock.Bottom);
        panel.Children.Add(menu);
        panel.Children.Add(outils);
        panel.Children.Add(piedDePage);
        // The rules-and-files grid is added last so that the DockPanel gives it all the space left
        // between the bars.
        panel.Children.Add(haut);
        return panel;
    }

    /// <summary>
    /// Sets up the files grid and its columns. Each column's Tag is the key used for visibility,
    /// for the saved column list and for sorting.
    /// </summary>
    private void PreparerGrille()
    {
        Grille.ItemsSource = Fichiers;
        Grille.AutoGenerateColumns = false;
        Grille.IsReadOnly = true;
        Grille.SelectionMode = DataGridSelectionMode.Extended;
        Grille.CanUserReorderColumns = true;
        Grille.CanUserResizeColumns = true;
        Grille.CanUserSortColumns = true;
        Grille.GridLinesVisibility = DataGridGridLinesVisibility.None;
        // A fixed row height lets the grid size its rows without measuring each cell.
        Grille.RowHeight = 26;

        // A width of 0 gives a star column that shares the free space; for example "Nom" and
        // "NouveauNom" split it equally. "Coche" is always visible, and any other column only when
        // its tag is in Reg.Colonnes.
        void Col(string tag, string titre, DataGridColumn c, double largeur)
        {
            c.Header = titre;
            c.Tag = tag;
            c.Width = largeur > 0 ? new DataGridLength(largeur) : new DataGridLength(1, DataGridLengthUnitType.Star);
            c.IsVisible = tag == "Coche" || Reg.Colonnes.Contains(tag);
            // Setting a SortMemberPath makes the header clickable for sorting; the grid's own sort
            // is cancelled in the Sorting handler, which only reads the Tag.
            if (tag != "Coche" && c.SortMemberPath == null) c.SortMemberPath = tag;
            Grille.Columns.Add(c);
        }
        // A plain text column bound to one property of Element.
        DataGridTextColumn Txt(string prop) => new() { Binding = new Binding(prop) };

        // A check box bound two-way to Coche; the change reaches ElementChange through
        // PropertyChanged.
        Col("Coche", "", new DataGridTemplateColumn
        {
            CanUserSort = false,
            CellTemplate = new FuncDataTemplate<Element>((_, _) => new CheckBox
            {
                [!ToggleButton.IsCheckedProperty] = new Binding("Coche") { Mode = BindingMode.TwoWay },
                HorizontalAlignment = HorizontalAlignment.Center
            })
        }, 36);
        Col("Etat", "État", new DataGridTemplateColumn
        {
            CellTemplate = new FuncDataTemplate<Element>((_, _) => new CelluleEtat())
        }, 92);
        Col("Nom", "Nom", Txt("Nom"), 0);
        // A template cell built with the settings, unlike the plain text columns.
        Col("NouveauNom", "Nouveau nom", new DataGridTemplateColumn
        {
            CellTemplate = new FuncDataTemplate<Element>((_, _) => new CelluleNouveau(Reg))
        }, 0);
        Col("Dossier", "Dossier", Txt("Dossier"), 260);
        // The tag is "Extension" while the cell shows ExtensionTexte; Trier receives the tag and
        // chooses its comparison from it.
        Col("Extension", "Ext.", Txt("ExtensionTexte"), 70);
        Col("Taille", "Taille", Txt("TailleTexte"), 90);
        Col("Modifie", "Modifié", Txt("ModifieTexte"), 135);
        Col("Cree", "Créé", Txt("CreeTexte"), 135);
        Col("NouveauChemin", "Nouveau chemin", Txt("NouveauChemin"), 300);
        Col("Message", "Message", Txt("Message"), 260);

        // Choix des colonnes visibles, dans le menu Options.
        foreach (var c in Grille.Columns.Where(c => (string?)c.Tag != "Coche"))
        {
            // One check item per column except "Coche"; clicking flips the column's visibility,
            // and Garder saves the result when the window closes.
            var mi = new MenuItem { Header = c.Header, ToggleType = MenuItemToggleType.CheckBox, IsChecked = c.IsVisible };
            mi.Click += (_, _) => { c.IsVisible = !c.IsVisible; mi.IsChecked = c.IsVisible; };
            menuColonnes.Items.Add(mi);
        }

        // Le DataGrid ne trie que l'affichage, mais la numérotation doit suivre cet ordre : on trie la liste nous-mêmes.
        Grille.Sorting += (_, e) =>
        {
            // Handled stops the grid from sorting only its view. Clicking "Nom" once sorts
            // ascending (ordreTri was not "Nom"), a second click gives inverse = !false = true,
            // and a third gives back ascending.
            e.Handled = true;
            if (e.Column.Tag is not string sorte || sorte == "Coche")
                return;
            Trier(sorte, inverse: ordreTri == sorte && !triInverse);
        };

        Grille.SelectionChanged += (_, _) => { MontrerDetail(); MettreStatut(); };
        Grille.DoubleTapped += (_, e) =>
        {
            // A double-click on a column header has already sorted, so it must not also open the
            // analysis window.
            if (e.Source is Avalonia.Visual v && v.FindAncestorOfType<DataGridColumnHeader>() != null)
                return;
            if (Grille.SelectedItem is Element el)
                Fenetres.Analyse(this, el.Nom);
        };
        // The context menu works on Selection(), so right-clicking a row that is not selected acts
        // on the previous selection.
        Grille.ContextMenu = MenuFichiers();
    }

    private Control BarreOutils()
    {
        // If the logo asset cannot be loaded the error is ignored, and the toolbar simply starts
        // with an empty image slot.
        var logo = new Image { Width = 34, Height = 34, Margin = new Thickness(0, 0, 10, 0) };
        try
        {
            logo.Source = new Bitmap(AssetLoader.Open(new Uri("avares://RenommageFacile/logo.png")));
        }
        catch
        {
        }
        var boutons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        boutons.Children.Add(logo);
        boutons.Children.Add(GrosBouton("Ajouter des fichiers", "F3", () => _ = AjouterFichiers()));
        boutons.Children.Add(GrosBouton("Ajouter un dossier", "F4", () => _ = AjouterDossiers()));
        boutons.Children.Add(GrosBouton("Ajouter une règle", "F7", () => _ = AjouterRegle()));
        boutons.Children.Add(GrosBouton("Aperçu", "F5", () => _ = Apercu(true)));
        // Only Renommer is drawn with the accent colour, as the one action that changes files on
        // disk.
        boutons.Children.Add(GrosBouton("Renommer", "F6", () => _ = Renommer(), true));
        boutons.Children.Add(GrosBouton("Annuler", "Ctrl+Maj+Z", () => _ = AnnulerDernier()));
        var b = new Border { Padding = new Thickness(10, 8), Child = boutons };
        return Themes.Lier(b, Border.BackgroundProperty, "hx.Barre");
    }

    /// <summary>
    /// Section heading in the theme's ink colour, bound so that it follows theme changes.
    /// </summary>
    private static TextBlock Titre(string t) => Themes.Lier(new TextBlock
    {
        Text = t,
        FontWeight = FontWeight.SemiBold,
        FontSize = 14,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(2, 0, 10, 0)
    }, TextBlock.ForegroundProperty, "hx.Encre");

    private static Control Cadre(Control c)
    {
        // ClipToBounds keeps the grid inside the rounded corners of its frame.
        var b = new Border { ClipToBounds = true, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Child = c };
        return Themes.Lier(Themes.Lier(b, Border.BackgroundProperty, "hx.Vue"), Border.BorderBrushProperty, "hx.Filet");
    }

    private static Button PetitBouton(string t, Action a, string? astuce = null)
    {
        // The tooltip shows the shortcut as text only; the key itself is handled in Touches.
        var b = new Button { Content = t, Padding = new Thickness(10, 3), FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
        if (astuce != null)
            ToolTip.SetTip(b, astuce);
        b.Click += (_, _) => a();
        return b;
    }

    /// <summary>Un bouton de la barre d'outils : le titre, et dessous en petit la touche.</summary>
    internal static Button GrosBouton(string t, string sous, Action a, bool accent = false)
    {
        // The second line of text is a label only; the key it names is handled by Touches.
        var b = new Button
        {
            Padding = new Thickness(14, 6),
            MinWidth = 104,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = new StackPanel
            {
                Children =
                {
                    new TextBlock { Text = t, FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Center },
                    new TextBlock { Text = sous, FontSize = 11, Opacity = 0.75, HorizontalAlignment = HorizontalAlignment.Center }
                }
            }
        };
        if (accent)
        {
            // The accent brush is set once here, not bound like the other colours.
            b.Background = Themes.Accent;
            b.Foreground = Brushes.White;
        }
        b.Click += (_, _) => a();
        return b;
    }

    // ---------------------------------------------------------------- menus

    private Menu Menus()
    {
        // ---- Thèmes
        var themes = new MenuItem { Header = "_Thème" };
        // One radio item per theme; a click applies the theme and saves the setting at once.
        foreach (var (id, nom) in Themes.Liste)
        {
            var m = new MenuItem { Header = nom, ToggleType = MenuItemToggleType.Radio, GroupName = "theme", IsChecked = Reg.Theme == id };
            m.Click += (_, _) => { Reg.Theme = id; Themes.Appliquer(id); Reg.Enregistrer(); };
            themes.Items.Add(m);
        }
        var dessus = new MenuItem { Header = "Toujours au premier _plan", ToggleType = MenuItemToggleType.CheckBox, IsChecked = Reg.PremierPlan };
        // Topmost is toggled here, and the setting is written to disk with the rest in Garder.
        dessus.Click += (_, _) => { Reg.PremierPlan = !Reg.PremierPlan; Topmost = Reg.PremierPlan; dessus.IsChecked = Reg.PremierPlan; };

        // Menu shortcuts are display text, passed to M; the keys they name are handled by Touches.
        var menu = new Menu
        {
            Items =
            {
                S("_Fichier",
                    M("_Nouveau (tout vider)", Nouveau, "Ctrl+N"),
                    Sep(),
                    M("Ajouter des _fichiers…", () => _ = AjouterFichiers(), "F3"),
                    M("Ajouter un _dossier…", () => _ = AjouterDossiers(), "F4"),
                    M("_Coller des fichiers (chemins copiés)", () => _ = CollerFichiers(), "Ctrl+Shift+V"),
                    M("Ajouter depuis une _liste (txt, m3u, pls)…", () => _ = ImporterListe()),
                    Sep(),
                    M("_Aperçu", () => _ = Apercu(true), "F5"),
                    M("_Renommer", () => _ = Renommer(), "F6"),
                    M("A_nnuler le dernier renommage", () => _ = AnnulerDernier(), "Ctrl+Shift+Z"),
                    M("_Historique des renommages…", () => Fenetres.Historique(this)),
                    Sep(),
                    M("_Quitter", Close, "Alt+F4")),
                S("_Règles",
                    M("_Ajouter une règle…", () => _ = AjouterRegle(), "F7"),
                    M("_Modifier", () => _ = ModifierRegle()),
                    M("_Dupliquer", DupliquerRegles),
                    M("_Enlever", EnleverRegles),
                    M("Monter", () => DeplacerRegles(-1)),
                    M("Descendre", () => DeplacerRegles(1)),
                    Sep(),
                    M("Tout cocher", () => { foreach (Regle r in Regles) r.Actif = true; RafraichirRegles(); }),
                    M("Tout décocher", () => { foreach (Regle r in Regles) r.Actif = false; RafraichirRegles(); }),
                    M("_Copier les règles", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Prereglages.Texte(Regles))),
                    M("Co_ller des règles", () => _ = CollerRegles()),
                    M("Enlever _toutes les règles", () => { Regles.Clear(); prereglageActuel = null; RafraichirRegles(); MettreStatut(); })),
                S("_Préréglages",
                    menuCharger,
                    menuAjouterSuite,
                    Sep(),
                    M("_Enregistrer", () => _ = EnregistrerPrereglage(false), "Ctrl+Shift+S"),
                    M("Enregistrer _sous…", () => _ = EnregistrerPrereglage(true), "Ctrl+S"),
                    M("_Gérer les préréglages…", () => Fenetres.GererPrereglages(this), "Ctrl+P"),
                    Sep(),
                    M("_Importer un préréglage…", () => _ = ImporterPrereglage()),
                    M("_Ouvrir le dossier des préréglages", () => Boites.Ouvrir(RenommageFacile.Moteur.Prereglages.Dossier)),
                    M("Re_lire la liste", RemplirMenusPrereglages)),
                S("_Liste",
                    S("_Cocher",
                        M("Tout cocher", () => Cocher(_ => true)),
                        M("Tout décocher", () => Cocher(_ => false)),
                        M("Inverser", () => Cocher(e => !e.Coche), "Insert"),
                        M("Cocher les choisis", () => { foreach (Element e in Selection()) e.Coche = true; Planifier(); }, "Shift+M"),
                        M("Décocher les choisis", () => { foreach (Element e in Selection()) e.Coche = false; Planifier(); }, "Shift+U"),
                        M("Cocher seulement les choisis", () => { var sel = Selection(); Cocher(e => sel.Contains(e)); }),
                        M("Cocher seulement ceux qui changent", () => Cocher(e => e.Change)),
                        M("Cocher seulement ceux qui changent (sans compter les majuscules)", () => Cocher(e => e.ChangeSansCasse)),
                        M("Cocher selon un masque…", () => _ = ParMasque(true))),
                    S("_Enlever de la liste",
                        M("Les choisis", () => EnleverDeLaListe(Selection()), "Delete"),
                        M("Tout", () => Effacer(_ => true), "Ctrl+Delete"),
                        M("Ceux qui ne changent pas", () => Effacer(e => !e.Change), "Ctrl+D"),
                        M("Les renommés", () => Effacer(e => e.Etat == Etat.Renomme)),
                        M("Les échecs", () => Effacer(e => e.Etat == Etat.Echec)),
                        M("Ceux à vérifier", () => Effacer(e => e.Etat == Etat.Avertissement)),
                        M("Ceux qui sont prêts", () => Effacer(e => e.Etat == Etat.Pret)),
                        M("Les cochés", () => Effacer(e => e.Coche)),
                        M("Les décochés", () => Effacer(e => !e.Coche)),
                        M("Ceux qui n'existent plus", () => Effacer(e => !File.Exists(e.Chemin) && !Directory.Exists(e.Chemin)))),
                    S("C_hoisir",
                        M("Tout", () => Choisir(_ => true), "Ctrl+A"),
                        M("Inverser", () => { var sel = Selection(); Choisir(e => !sel.Contains(e)); }, "Ctrl+I"),
                        M("Par longueur du nom…", () => _ = ParLongueur(), "Ctrl+L"),
                        M("Par extension…", () => _ = ParExtension(), "Ctrl+E"),
                        M("Selon un masque…", () => _ = ParMasque(false), "Ctrl+M"),
                        M("Ceux à vérifier", () => Choisir(e => e.Etat == Etat.Avertissement))),
                    S("_Trier",
                        M("Par nom", () => Trier("Nom", false)),
                        M("Par chemin", () => Trier("Dossier", false)),
                        M("Par extension", () => Trier("Extension", false)),
                        M("Par taille", () => Trier("Taille", false)),
                        M("Par date de modification", () => Trier("Modifie", false)),
                        M("Par date de création", () => Trier("Cree", false)),
                        M("Par nouveau nom", () => Trier("NouveauNom", false)),
                        M("Dans l'ordre d'ajout", () => Trier("Ordre", false)),
                        M("Au hasard", () => Trier("Hasard", false)),
                        M("Inverser l'ordre", () =>
                        {
                            // Reversal rebuilds the collection by Clear and re-add, so the
                            // selection is not kept, and ordreTri is left unchanged.
                            var inverse = Fichiers.Reverse().ToList();
                            Fichiers.Clear();
                            foreach (Element e in inverse) Fichiers.Add(e);
                            // The numbering follows the list order, so reversing it needs a new
                            // preview.
                            Planifier();
                        }),
                        M("Dossiers en dernier (pour renommer des dossiers)", () => Trier("Dossier", true))),
                    M("Monter les choisis", () => DeplacerFichiers(-1), "Ctrl+Up"),
                    M("Descendre les choisis", () => DeplacerFichiers(1), "Ctrl+Down"),
                    Sep(),
                    M("Changer le nouveau nom à la main…", () => _ = ModifierNouveauNom(), "F2"),
                    M("Remettre aux règles les noms changés à la main", () => { foreach (Element e in Fichiers) e.NomManuel = false; Planifier(); })),
                S("_Options",
                    M("_Vérifier les nouveaux noms", () => { Renommeur.Valider(Fichiers.ToList(), Reg); foreach (Element e in Fichiers) e.Notifier(); MettreStatut(); }),
                    M("_Corriger les noms en double (2), (3)…", () =>
                    {
                        // Conflicts are fixed on a copy of the list; the elements inside it are
                        // the same objects, so notifying them updates the grid.
                        var l = Fichiers.ToList();
                        Renommeur.CorrigerConflits(l, Reg);
                        Renommeur.Valider(l, Reg);
                        foreach (Element e in l) e.Notifier();
                        // Only the counts are refreshed; no new preview is scheduled, which would
                        // recompute the names.
                        MettreStatut();
                    }),
                    M("_Analyser un texte…", () => Fenetres.Analyse(this, Selection().FirstOrDefault()?.Nom), "Shift+A"),
                    M("Appliquer les règles au _presse-papiers", () => _ = ReglesSurPressePapiers()),
                    M("Voir les _balises du fichier choisi…", () => FenetreBalises.Montrer(this, Selection().FirstOrDefault() ?? Fichiers.FirstOrDefault(), Bal, Reg)),
                    Sep(),
                    M("_Filtres pour l'ajout…", () => Fenetres.Filtres(this), "Ctrl+F"),
                    M("Mode _copie (copier au lieu de renommer)…", () => _ = ModeCopie()),
                    menuColonnes,
                    Sep(),
                    M("_Réglages…", () => Fenetres.Reglages(this), "F8")),
                S("_Exporter",
                    M("Chemins et anciens chemins (pour défaire plus tard)…", () => _ = Exporter(RenommageFacile.Moteur.Exports.CheminsEtAnciens(Fichiers), "anciens-noms.csv", "csv", "CSV")),
                    M("Chemins et nouveaux noms…", () => _ = Exporter(RenommageFacile.Moteur.Exports.CheminsEtNouveauxNoms(Fichiers), "nouveaux-noms.csv", "csv", "CSV")),
                    M("Importer des chemins et des nouveaux noms…", () => _ = ImporterCheminsEtNoms()),
                    Sep(),
                    M("Script .bat qui fait ce renommage…", () => _ = Exporter(RenommageFacile.Moteur.Exports.Bat(Fichiers, false), "renommer.bat", "bat", "Script Windows")),
                    M("Script .bat qui le défait…", () => _ = Exporter(RenommageFacile.Moteur.Exports.Bat(Fichiers, true), "defaire.bat", "bat", "Script Windows")),
                    Sep(),
                    M("Copier les nouveaux noms", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Exports.NouveauxNoms(Fichiers))),
                    M("Copier les noms et nouveaux noms (pour Correspondances)", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Exports.NomsEtNouveaux(Fichiers))),
                    M("Copier les chemins", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Exports.Chemins(Fichiers))),
                    M("Copier tout le tableau (pour Excel)", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Exports.Tout(Fichiers))),
                    M("Coller des nouveaux noms (un par ligne)", () => _ = CollerNouveauxNoms())),
                S("_Affichage", themes, dessus),
                S("_Aide",
                    M("_Comment ça marche", () => Boites.Message(this, "Comment ça marche",
                        "1. Ajoute des fichiers : glisse-les dans la fenêtre, ou F3 (fichiers) et F4 (dossier).\n" +
                        "2. Ajoute des règles (F7). Elles s'appliquent de haut en bas : chaque règle part du résultat de la précédente.\n" +
                        "3. Regarde la colonne « Nouveau nom » : la partie qui change est en couleur. Rien n'est encore touché sur le disque.\n" +
                        "4. Clique sur « Renommer » (F6).\n" +
                        "5. Une erreur ? « Annuler » (Ctrl+Maj+Z) remet tout comme avant, même le lendemain : l'historique est gardé.\n\n" +
                        "Astuces\n" +
                        "· Une règle peut viser seulement certains fichiers : « Seulement pour » *.jpg dans la fenêtre de la règle.\n" +
                        "· Les balises (:Photo_Date:, :Audio_Artiste:…) mettent dans le nom ce qui est écrit DANS le fichier.\n" +
                        "· « Ranger dans des dossiers » déplace les fichiers dans des dossiers faits à partir des balises.\n" +
                        "· Les échanges de noms (a devient b et b devient a) marchent tout seuls.\n" +
                        "· Mode copie (menu Options) : copie les fichiers avec leur nouveau nom sans toucher aux originaux.\n" +
                        "· Garde tes règles en préréglage (Ctrl+S) et recharge-les avec Ctrl+1 à Ctrl+9.\n" +
                        "· Clic sur un titre de colonne : trie la liste pour de vrai (la numérotation suit cet ordre).")),
                    M("Ligne de _commande", () => Boites.Message(this, "Ligne de commande",
                        "Renommage Facile, en ligne de commande\n\n" +
                        "  RenommageFacile <fichiers ou dossiers>              ouvre la fenêtre avec ces fichiers (jokers permis : C:\\Photos\\*.jpg)\n" +
                        "  RenommageFacile /prereglage <nom> <fichiers>         charge un préréglage et les fichiers, sans renommer\n" +
                        "  RenommageFacile /renommer <nom> <fichiers>           charge, montre l'aperçu et renomme ; la fenêtre se ferme si tout a marché\n" +
                        "  RenommageFacile /silencieux /renommer <nom> <fich.>  renomme sans fenêtre ; code de sortie 1 s'il y a un problème\n" +
                        "  RenommageFacile /ajouter <fichiers>                  ajoute à la fenêtre déjà ouverte\n" +
                        "  RenommageFacile /liste <liste.txt ou .m3u>           ajoute les fichiers d'une liste (un chemin par ligne)\n" +
                        "  RenommageFacile /annuler                             défait le dernier renommage (avec /silencieux : sans fenêtre)\n\n" +
                        "<nom> = le nom d'un préréglage (ex. « Photos\\Date de la prise de vue ») ou le chemin d'un fichier .rfp.")),
                    M("_À propos", () => Boites.Message(this, "À propos", "Renommage Facile " + Program.Version + "\nLes logiciels de Cynovia\n\n" +
                        "Renomme des milliers de fichiers d'un coup, avec un aperçu avant de toucher à quoi que ce soit, et un bouton pour tout défaire."),
                        "Alt+F1"))
            }
        };
        // Background bound to the theme like the toolbar, so menu and toolbar match.
        Themes.Lier(menu, BackgroundProperty, "hx.Barre");
        return menu;
    }

    private ContextMenu MenuRegles()
    {
        var m = new ContextMenu();
        m.Items.Add(M("Ajouter une règle…", () => _ = AjouterRegle()));
        m.Items.Add(M("Modifier", () => _ = ModifierRegle()));
        m.Items.Add(M("Dupliquer", DupliquerRegles));
        m.Items.Add(M("Enlever", EnleverRegles));
        m.Items.Add(new Separator());
        m.Items.Add(M("Monter", () => DeplacerRegles(-1)));
        m.Items.Add(M("Descendre", () => DeplacerRegles(1)));
        m.Items.Add(new Separator());
        // ReglesChoisies returns indices in ascending order, so the copied rules keep their order
        // of application.
        m.Items.Add(M("Copier les règles choisies", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Prereglages.Texte(ReglesChoisies().Select(i => Regles[i])))));
        m.Items.Add(M("Coller des règles", () => _ = CollerRegles()));
        return m;
    }

    private ContextMenu MenuFichiers()
    {
        var m = new ContextMenu();
        m.Items.Add(M("Analyser le nom", () => Fenetres.Analyse(this, Selection().FirstOrDefault()?.Nom)));
        m.Items.Add(M("Changer le nouveau nom à la main…", () => _ = ModifierNouveauNom()));
        m.Items.Add(M("Enlever de la liste", () => EnleverDeLaListe(Selection())));
        m.Items.Add(new Separator());
        // Opening is limited to the first ten selected files, so a large selection cannot launch
        // hundreds of programs at once.
        m.Items.Add(M("Ouvrir", () => { foreach (Element e in Selection().Take(10)) Boites.Ouvrir(e.Chemin); }));
        m.Items.Add(M("Ouvrir avec le Bloc-notes", () => { foreach (Element e in Selection().Take(10)) Boites.Ouvrir(e.Chemin, "notepad.exe"); }));
        // Only the first selected file is shown or described.
        m.Items.Add(M("Montrer dans l'Explorateur", () => { if (Selection().FirstOrDefault() is { } e) Boites.MontrerDansExplorateur(e.Chemin); }));
        m.Items.Add(M("Propriétés", () => { if (Selection().FirstOrDefault() is { } e) Boites.Proprietes(e.Chemin); }));
        m.Items.Add(M("Voir les balises…", () => FenetreBalises.Montrer(this, Selection().FirstOrDefault(), Bal, Reg)));
        m.Items.Add(M("Copier les chemins", () => Boites.MettrePressePapiers(this, RenommageFacile.Moteur.Exports.Chemins(Selection()))));
        m.Items.Add(M("Mettre à la corbeille…", () => _ = Corbeille()));
        m.Items.Add(new Separator());
        // Same as Shift+M and Shift+U: checks or unchecks the selection, then schedules a preview.
        m.Items.Add(M("Cocher", () => { foreach (Element e in Selection()) e.Coche = true; Planifier(); }));
        m.Items.Add(M("Décocher", () => { foreach (Element e in Selection()) e.Coche = false; Planifier(); }));
        m.Items.Add(M("Monter", () => DeplacerFichiers(-1)));
        m.Items.Add(M("Descendre", () => DeplacerFichiers(1)));
        return m;
    }

    // ---------------------------------------------------------------- touches

    private void Touches(object? s, KeyEventArgs e)
    {
        // While a text box has focus, only the function keys below act; all other keys are left
        // for typing.
        bool dansTexte = FocusManager?.GetFocusedElement() is TextBox;
        var touches = e.KeyModifiers;
        // Modifiers are compared for equality, so Ctrl+Shift+S is not taken as Ctrl+S; each case
        // sees exactly one combination.
        bool ctrl = touches == KeyModifiers.Control;
        bool maj = touches == KeyModifiers.Shift;
        bool alt = touches == KeyModifiers.Alt;
        bool aucune = touches == KeyModifiers.None;
        bool ctrlMaj = touches == (KeyModifiers.Control | KeyModifiers.Shift);
        // Ctrl+flèches agissent sur les règles quand on travaille dedans, sinon sur les fichiers.
        bool dansRegles = GrilleRegles.IsKeyboardFocusWithin;

        // Marks the key handled after the action, so it does not reach the focused control as
        // well.
        void act(Action a)
        {
            a();
            e.Handled = true;
        }

        // Les touches de fonction marchent même quand on écrit dans une zone de texte.
        switch (e.Key)
        {
            // Plain function keys, with no modifier held; F2 to F8 each call the same method as
            // the matching toolbar button or menu item.
            case Key.F2 when aucune:
                act(() => _ = ModifierNouveauNom());
                return;
            case Key.F3 when aucune:
                act(() => _ = AjouterFichiers());
                return;
            case Key.F4 when aucune:
                act(() => _ = AjouterDossiers());
                return;
            case Key.F5 when aucune:
                act(() => _ = Apercu(true));
                return;
            case Key.F6 when aucune:
                act(() => _ = Renommer());
                return;
            case Key.F7 when aucune:
                act(() => _ = AjouterRegle());
                return;
            case Key.F8 when aucune:
                act(() => Fenetres.Reglages(this));
                return;
            case Key.F1 when alt:
                act(() => _ = Boites.Message(this, "À propos", "Renommage Facile " + Program.Version));
                return;
        }
        // Text boxes keep letters, Delete, arrows and Enter for themselves.
        if (dansTexte)
            return;
        // The first matching case wins; a key that matches none is left unhandled and reaches the
        // focused control.
        switch (e.Key)
        {
            // Ctrl+chiffre : charger un préréglage.
            case >= Key.D1 and <= Key.D9 when ctrl:
            {
                // Ctrl+3 gives i = 2, the third entry of Prereglages.Tous();
                // RemplirMenusPrereglages numbers its Ctrl gestures in the same order, so the key
                // matches the menu.
                var l = RenommageFacile.Moteur.Prereglages.Tous();
                int i = e.Key - Key.D1;
                // A key past the last preset, such as Ctrl+9 with four presets, does nothing and
                // is not handled.
                if (i < l.Count)
                    act(() => ChargerPrereglage(l[i].Item2, false, l[i].Item1));
                return;
            }

            case Key.A when maj:
                act(() => Fenetres.Analyse(this, Selection().FirstOrDefault()?.Nom));
                return;
            case Key.D when ctrl:
                act(() => Effacer(x => !x.Change));
                return;
            case Key.E when ctrl:
                act(() => _ = ParExtension());
                return;
            case Key.F when ctrl:
                act(() => Fenetres.Filtres(this));
                return;
            case Key.I when ctrl:
                act(() => { var sel = Selection(); Choisir(x => !sel.Contains(x)); });
                return;
            case Key.L when ctrl:
                act(() => _ = ParLongueur());
                return;
            case Key.M when maj:
                act(() => { foreach (Element el in Selection()) el.Coche = true; Planifier(); });
                return;
            case Key.M when ctrl:
                act(() => _ = ParMasque(false));
                return;
            case Key.N when ctrl:
                act(Nouveau);
                return;
            case Key.P when ctrl:
                act(() => Fenetres.GererPrereglages(this));
                return;
            // Ctrl+Shift+S saves under the current name; Ctrl+S always asks for a name.
            case Key.S when ctrlMaj:
                act(() => _ = EnregistrerPrereglage(false));
                return;
            case Key.S when ctrl:
                act(() => _ = EnregistrerPrereglage(true));
                return;
            case Key.U when maj:
                act(() => { foreach (Element el in Selection()) el.Coche = false; Planifier(); });
                return;
            case Key.V when ctrlMaj:
                act(() => _ = CollerFichiers());
                return;
            case Key.Z when ctrlMaj:
                act(() => _ = AnnulerDernier());
                return;

            // Insert flips every element's check mark, selected or not.
            case Key.Insert when aucune:
                act(() => Cocher(x => !x.Coche));
                return;
            // If every selected file is checked, all are unchecked; otherwise all are checked.
            // With three selected and two checked, tout is false and all three end up checked.
            // Space in the rules grid is left to the grid.
            case Key.Space when aucune && !dansRegles:
                act(() =>
                {
                    var sel = Selection();
                    bool tout = sel.All(x => x.Coche);
                    foreach (Element el in sel) el.Coche = !tout;
                    Planifier();
                });
                return;
            case Key.Delete when ctrl:
                act(() => Effacer(_ => true));
                return;
            case Key.Delete when aucune:
                // Delete acts on the rules when the rules grid has focus, otherwise on the
                // selected files.
                act(() => { if (dansRegles) EnleverRegles(); else EnleverDeLaListe(Selection()); });
                return;

            // Ctrl+arrows move selected rules or selected files, depending on where the focus is.
            case Key.Up when ctrl:
                act(() => { if (dansRegles) DeplacerRegles(-1); else DeplacerFichiers(-1); });
                return;
            case Key.Down when ctrl:
                act(() => { if (dansRegles) DeplacerRegles(1); else DeplacerFichiers(1); });
                return;

            // Enter edits a rule in the rules grid and opens the analysis in the files grid; Enter
            // with a modifier opens, shows or describes the first selected file.
            case Key.Enter when aucune && dansRegles:
                act(() => _ = ModifierRegle());
                return;
            case Key.Enter when aucune && Grille.IsKeyboardFocusWithin:
                act(() => Fenetres.Analyse(this, Selection().FirstOrDefault()?.Nom));
                return;
            case Key.Enter when ctrl:
                act(() => { foreach (Element el in Selection().Take(10)) Boites.Ouvrir(el.Chemin); });
                return;
            case Key.Enter when maj:
                act(() => { if (Selection().FirstOrDefault() is { } el) Boites.MontrerDansExplorateur(el.Chemin); });
                return;
            case Key.Enter when alt:
                act(() => { if (Selection().FirstOrDefault() is { } el) Boites.Proprietes(el.Chemin); });
                return;
        }
    }

    // ---------------------------------------------------------------- fichiers

    private void Nouveau()
    {
        // Clears the rules and the preset name, then the list of files; Effacer also empties
        // connus.
        Regles.Clear();
        prereglageActuel = null;
        RafraichirRegles();
        Effacer(_ => true);
        MettreStatut();
    }

    /// <summary>
    /// Reads paths from the clipboard, one per line. Each line loses surrounding spaces and quotes
    /// and is kept only if it exists as a file or folder or contains '*', which is handed on to
    /// Ajouter as is.
    /// </summary>
    private async Task CollerFichiers()
    {
        // Les chemins que l'Explorateur sait donner : « Copier en tant que chemin » entoure de guillemets.
        var chemins = (await Boites.LirePressePapiers(this)).Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim().Trim('"'))
            .Where(x => File.Exists(x) || Directory.Exists(x) || x.Contains('*')).ToList();
        // Nothing usable on the clipboard: a hint explains how to copy paths.
        if (chemins.Count == 0)
        {
            await Boites.Message(this, "Coller", "Le presse-papiers ne contient pas de chemins de fichiers.\n(Dans l'Explorateur : Maj + clic droit, « Copier en tant que chemin ».)");
            return;
        }
        await Ajouter(chemins);
    }

    /// <summary>
    /// Adds every path listed in a text or playlist file read by Ajout.LireListe.
    /// </summary>
    private async Task ImporterListe()
    {
        var f = await Boites.ChoisirFichiers(this, "Liste de fichiers", false,
            ("Listes", new[] { "*.txt", "*.m3u", "*.m3u8", "*.pls", "*.lst" }),
            ("Tous", new[] { "*" }));
        // The list is taken as given: these filters replace Reg.Filtres for this call only,
        // keeping listed folders as items instead of opening them, and keeping hidden and system
        // entries.
        if (f.Count > 0)
            await Ajouter(Ajout.LireListe(f[0]), new Filtres { DossiersCommeElements = true, FichiersDesDossiers = false, SousDossiers = false, Caches = true, Systeme = true });
    }

    private async Task ImporterPrereglage()
    {
        var f = await Boites.ChoisirFichiers(this, "Importer des préréglages", true, ("Préréglages", new[] { "*.rfp" }));
        // An imported preset with the same file name replaces the existing one.
        foreach (string p in f)
            File.Copy(p, Path.Combine(Prereglages.Dossier, Path.GetFileName(p)), true);
        RemplirMenusPrereglages();
        // Reports the count only; the menus were already rebuilt above.
        if (f.Count > 0)
            statut.Text = $"{f.Count} préréglage(s) importé(s).";
    }

    /// <summary>
    /// Inserts rules read from clipboard text in preset format.
    /// </summary>
    private async Task CollerRegles()
    {
        string texte = await Boites.LirePressePapiers(this);
        try
        {
            var nouv = Prereglages.Lire(texte).Regles;
            // Text that parses but has no rules is turned into an error, so it gets the same
            // message as text that is not a preset.
            if (nouv.Count == 0)
                throw new Exception();
            // With rules 1 and 4 selected the new rules go at 5, right after the last selected
            // one; with none selected the default is Count - 1, so pos = Count and they go at the
            // end; an empty list gives 0.
            int pos = ReglesChoisies().DefaultIfEmpty(Regles.Count - 1).Max() + 1;
            Regles.InsertRange(pos, nouv);
            RafraichirRegles(pos);
        }
        catch
        {
            await Boites.Message(this, "Coller des règles", "Le presse-papiers ne contient pas de règles. (Copie-les d'abord avec « Copier les règles ».)");
        }
    }

    /// <summary>
    /// Le contraire de « Copier les nouveaux noms » : on colle une liste de noms et ils deviennent les nouveaux noms des
    /// fichiers cochés, un par ligne.
    /// </summary>
    private async Task CollerNouveauxNoms()
    {
        // A trailing newline is trimmed so it does not add an empty last name.
        string[] noms = (await Boites.LirePressePapiers(this)).Replace("\r", "").TrimEnd('\n').Split('\n');
        var choisis = Fichiers.Where(e => e.Coche).ToList();
        for (int i = 0; i < choisis.Count; i++)
        {
            // Names are set by hand so the preview does not overwrite them. Checked files beyond
            // the number of lines get an empty name: 3 lines and 5 checked leave the last two with
            // "".
            choisis[i].NomManuel = true;
            choisis[i].NouveauNom = i < noms.Length ? noms[i] : "";
        }
        await Apercu(true);
    }

    /// <summary>
    /// Runs the current rules over each line of the clipboard text and puts the result back.
    /// </summary>
    private async Task ReglesSurPressePapiers()
    {
        string texte = await Boites.LirePressePapiers(this);
        if (string.IsNullOrEmpty(texte))
            return;
        var lignes = texte.Replace("\r", "").Split('\n');
        // Each non-empty line is passed with its index and the total line count; empty lines stay
        // empty. The lines are joined with CRLF whatever the input used.
        string res = string.Join("\r\n", lignes.Select((x, i) => x.Length == 0 ? x : Renommeur.Essayer(x, Regles, Reg, Bal, i, lignes.Length)));
        await Boites.MettrePressePapiers(this, res);
        statut.Text = "Les règles ont été appliquées au texte du presse-papiers.";
    }

    /// <summary>
    /// Saves an export text through a save dialog; cancelling the dialog writes nothing.
    /// </summary>
    private async Task Exporter(string texte, string nom, string ext, string description)
    {
        string? chemin = await Boites.Enregistrer(this, "Exporter", nom, ext, description);
        if (chemin == null)
            return;
        // Batch scripts are written without a byte-order mark and CSV files with one.
        File.WriteAllText(chemin, texte, ext == "bat" ? new UTF8Encoding(false) : new UTF8Encoding(true));
        statut.Text = "Enregistré : " + chemin;
    }

    /// <summary>
    /// Reprend un fichier de chemins et de nouveaux noms : le nouveau nom est mis à la main, sans passer par les règles.
    /// </summary>
    private async Task ImporterCheminsEtNoms()
    {
        // Reads pairs of path and new name, adds the paths, then sets the names by hand.
        var f = await Boites.ChoisirFichiers(this, "Chemins et nouveaux noms", false, ("CSV ou texte", new[] { "*.csv", "*.txt", "*.tsv" }));
        if (f.Count == 0)
            return;
        var lien = RenommageFacile.Moteur.Exports.LireCheminsEtNoms(f[0]);
        // The paths are added first so that their elements exist; the filters keep folders as
        // items and include hidden and system entries.
        await Ajouter(lien.Select(x => x.Item1), new Filtres { DossiersCommeElements = true, FichiersDesDossiers = false, SousDossiers = false, Caches = true, Systeme = true });
        foreach ((string chemin, string nom) in lien)
        {
            // A path that was filtered out or no longer exists has no element and its name is
            // skipped.
            var e = Fichiers.FirstOrDefault(x => string.Equals(x.Chemin, chemin, StringComparison.OrdinalIgnoreCase));
            if (e != null)
            {
                e.NomManuel = true;
                // An absolute new name is made relative to the file's folder: with folder C:\A and
                // name C:\A\B\x.txt the new name becomes B\x.txt.
                e.NouveauNom = Path.IsPathFullyQualified(nom) ? Path.GetRelativePath(e.Dossier, nom) : nom;
            }
        }
        // Validation is asked for, so names taken from the file are checked before renaming.
        await Apercu(true);
    }

    // ---------------------------------------------------------------- choix

    private async Task ParLongueur()
    {
        // The default answer is 60; cancelling or typing something that is not a number does
        // nothing.
        var rep = await Boites.Demander(this, "Choisir par longueur", "Choisir les noms plus longs que (nombre de caractères, extension comprise) :", "60");
        // Strictly longer: with 60, a name of 61 characters or more is selected.
        if (int.TryParse(rep, out int n))
            Choisir(e => e.Nom.Length > n);
    }

    private async Task ParExtension()
    {
        // The first selected file's extension is offered as the default answer.
        string? rep = await Boites.Demander(this, "Choisir par extension", "Extensions, séparées par des ; (ex. : jpg;png) :", Selection().FirstOrDefault()?.ExtensionTexte ?? "");
        if (rep == null)
            return;
        // " *.jpg; .PNG" becomes {"jpg","png"}: the parts are split on ; , and space, trimmed,
        // stripped of leading '*' and '.', and lower-cased; empty parts are dropped.
        var exts = rep.Split(new[] { ';', ',', ' ' }).Select(x => x.Trim().TrimStart('*', '.').ToLowerInvariant()).Where(x => x.Length > 0).ToHashSet();
        // Compared with ExtensionTexte as it is; an empty set clears the selection.
        Choisir(e => exts.Contains(e.ExtensionTexte));
    }

    private async Task ParMasque(bool cocher)
    {
        // The same mask question serves checking and selecting; "*" is the default.
        string? rep = await Boites.Demander(this, cocher ? "Cocher selon un masque" : "Choisir selon un masque", "Masque (ex. : *vacances*;IMG_*.jpg) :", "*");
        string? masque = rep;
        if (masque == null)
            return;
        // Checking sets every file: matching ones are checked and all others unchecked, since the
        // lambda never returns null.
        if (cocher)
            Cocher(e => Masques.Correspond(e.Nom, masque));
        else
            Choisir(e => Masques.Correspond(e.Nom, masque));
    }

    // ---------------------------------------------------------------- fichiers (bis)

    private async Task Corbeille()
    {
        // Sends the selected files to the recycle bin after a confirmation.
        var sel = Selection();
        if (sel.Count == 0)
            return;
        // The answer is compared with the button's text; closing the dialog gives something else
        // and cancels.
        if (await Boites.Message(this, "Corbeille", $"Mettre {sel.Count} élément(s) à la corbeille ?\n(Ils pourront être récupérés dans la corbeille de Windows.)",
            "Mettre à la corbeille", "Annuler") != "Mettre à la corbeille")
            return;
        var erreurs = new List<string>();
        // Each file leaves the list only after it went to the bin; failures are gathered and shown
        // in one message at the end.
        foreach (Element e in sel)
        {
            try
            {
                Boites.Corbeille(e.Chemin);
                Fichiers.Remove(e);
                connus.Remove(e.Chemin);
            }
            catch (Exception x)
            {
                erreurs.Add(e.Nom + " : " + x.Message);
            }
        }
        if (erreurs.Count > 0)
            await Boites.Message(this, "Corbeille", string.Join("\n", erreurs));
        Planifier();
        MettreStatut();
    }

    /// <summary>
    /// Switches the copy mode on, off, or to another folder; an empty Reg.ModeCopie means the mode
    /// is off.
    /// </summary>
    private async Task ModeCopie()
    {
        if (!string.IsNullOrWhiteSpace(Reg.ModeCopie))
        {
            // Déjà en marche : on peut s'arrêter, ou changer de dossier.
            var rep = await Boites.Message(this, "Mode copie", "Le mode copie est en marche : les fichiers sont COPIÉS dans\n" + Reg.ModeCopie
                + "\navec leur nouveau nom, et les originaux ne bougent pas.", "Arrêter le mode copie", "Changer de dossier", "Garder");
            // Stopping clears the folder and refreshes the status only; "Garder" or closing the
            // dialog leaves the mode as it was.
            if (rep == "Arrêter le mode copie")
            {
                Reg.ModeCopie = "";
                MettreStatut();
                return;
            }
            if (rep != "Changer de dossier")
                return;
        }
        // Choosing a folder turns the mode on, or changes the folder when it was already on;
        // cancelling keeps the previous state.
        var d = await Boites.ChoisirDossiers(this, "Où copier les fichiers renommés ?");
        if (d.Count == 0)
            return;
        Reg.ModeCopie = d[0];
        Reg.Enregistrer();
        MettreStatut();
    }

    // ---------------------------------------------------------------- règles

    private void RafraichirRegles(int choisir = -1)
    {
        // New LigneRegle wrappers are built on every call, numbered from 1; ReglesChoisies turns
        // Numero back into an index by subtracting 1.
        int n = 0;
        var lignes = Regles.Select(r => new LigneRegle { R = r, Numero = ++n, Change = Planifier }).ToList();
        // The selected index is read before ItemsSource is replaced, because replacing it loses
        // the selection.
        var sel = GrilleRegles.SelectedIndex;
        GrilleRegles.ItemsSource = lignes;
        videRegles.IsVisible = Regles.Count == 0;
        // An explicit index wins over the previous selection; one out of range, such as -1 or
        // Count after a removal, leaves nothing selected.
        int garder = choisir >= 0 ? choisir : sel;
        if (garder >= 0 && garder < lignes.Count)
            GrilleRegles.SelectedIndex = garder;
        // Any change to the rules calls for a new preview.
        Planifier();
    }

    /// <summary>
    /// Indices of the selected rules, sorted ascending whatever order they were clicked in.
    /// </summary>
    private List<int> ReglesChoisies()
        => GrilleRegles.SelectedItems.OfType<LigneRegle>().Select(l => l.Numero - 1).OrderBy(x => x).ToList();

    /// <summary>
    /// Sample files for the rule editor: the selection when more than one file is selected,
    /// otherwise the checked files.
    /// </summary>
    private List<Element> Exemples()
        => Selection().Count > 1 ? Selection().ToList() : Fichiers.Where(e => e.Coche).ToList();

    public async Task AjouterRegle()
    {
        // La nouvelle règle va juste après celles qui sont choisies, ou à la fin.
        int pos = ReglesChoisies().DefaultIfEmpty(Regles.Count - 1).Max() + 1;
        // The editor is given only the rules that come before the new one, the ones applied before
        // it; a null Resultat means it was cancelled.
        var ed = new EditeurRegle(null, Regles.Take(pos).ToList(), Exemples(), Reg, Bal);
        await ed.ShowDialog(this);
        if (ed.Resultat == null)
            return;
        Regles.Insert(pos, ed.Resultat);
        RafraichirRegles(pos);
    }

    private async Task ModifierRegle()
    {
        var sel = ReglesChoisies();
        if (sel.Count == 0)
            return;
        // Only the first selected rule is edited, with the rules above it as context.
        int i = sel[0];
        var ed = new EditeurRegle(Regles[i], Regles.Take(i).ToList(), Exemples(), Reg, Bal);
        await ed.ShowDialog(this);
        if (ed.Resultat == null)
            return;
        Regles[i] = ed.Resultat;
        RafraichirRegles(i);
    }

    /// <summary>Les règles choisies sont copiées juste après la dernière d'entre elles.</summary>
    private void DupliquerRegles()
    {
        // Copies the selected rules after the last selected one.
        var sel = ReglesChoisies();
        if (sel.Count == 0)
            return;
        // Copies are inserted at the same place in reverse order, so they keep the original order.
        // With rules 1 and 3 selected, place is 4: the copy of 3 goes in at 4, then the copy of 1
        // at 4, which gives 3, copy of 1, copy of 3. The sources are all before place, so the
        // inserts do not shift them.
        int place = sel.Max() + 1;
        foreach (int i in sel.AsEnumerable().Reverse())
            Regles.Insert(place, Regles[i].Copie());
        RafraichirRegles(place);
    }

    private void EnleverRegles()
    {
        var sel = ReglesChoisies();
        if (sel.Count == 0)
            return;
        // Removing from the highest index down keeps the lower indices valid: with 0 and 2
        // selected, 2 goes first, then 0.
        foreach (int i in sel.AsEnumerable().Reverse())
            Regles.RemoveAt(i);
        // Selects the rule now at the first removed position, or the last one; an empty list gives
        // -1 and nothing is selected.
        RafraichirRegles(Math.Min(sel.Min(), Regles.Count - 1));
    }

    private void DeplacerRegles(int sens)
    {
        var sel = ReglesChoisies();
        if (sel.Count == 0)
            return;
        // A block already at the top or the bottom does not move at all, so the selected rules
        // keep their gaps.
        if ((sens < 0 && sel[0] == 0) || (sens > 0 && sel[^1] == Regles.Count - 1))
            return;
        // The rule objects are kept to restore the selection, because RafraichirRegles builds new
        // rows.
        var une = sel.Select(i => Regles[i]).ToList();
        // Going up, rules are moved in ascending order, and going down in descending order, so a
        // selected neighbour has moved before its turn comes. With 2 and 3 selected going up: 2
        // goes to 1, then 3 to 2.
        foreach (int i in sens < 0 ? sel : sel.AsEnumerable().Reverse())
        {
            Regle r = Regles[i];
            Regles.RemoveAt(i);
            Regles.Insert(i + sens, r);
        }
        RafraichirRegles();
        // Every moved rule is selected again by matching the new rows' R against the kept rules.
        GrilleRegles.SelectedItems.Clear();
        foreach (var l in GrilleRegles.ItemsSource!.Cast<LigneRegle>())
            if (une.Contains(l.R))
                GrilleRegles.SelectedItems.Add(l);
    }

    /// <summary>
    /// Replaces the rules, or appends to them when suite is true; appending keeps the current
    /// preset name.
    /// </summary>
    public void RemplacerRegles(List<Regle> l, string? nom = null, bool suite = false)
    {
        if (!suite)
            Regles.Clear();
        Regles.AddRange(l);
        if (!suite)
            prereglageActuel = nom;
        // The first rule is selected, which also schedules a preview.
        RafraichirRegles(0);
        MettreStatut();
    }

    // ---------------------------------------------------------------- préréglages

    public void RemplirMenusPrereglages()
    {
        // Both menus are built the same way; only Charger items load with replacement and carry
        // Ctrl+1 to Ctrl+9.
        foreach (var (menu, suite) in new[] { (menuCharger, false), (menuAjouterSuite, true) })
        {
            menu.Items.Clear();
            // Submenus are keyed by their full path prefix, compared without case, so "Photos\A"
            // and "photos\B" share one "Photos" submenu within a menu.
            var groupes = new Dictionary<string, MenuItem>(StringComparer.OrdinalIgnoreCase);
            int n = 0;
            foreach (var (nom, chemin) in Prereglages.Tous())
            {
                var morceaux = nom.Split('\\');
                var cible = menu.Items;
                string prefixe = "";
                // "Photos\Vacances\Plage" yields submenu Photos, inside it Vacances, and the item
                // Plage; each level is created the first time its prefix is met.
                for (int i = 0; i < morceaux.Length - 1; i++)
                {
                    prefixe += morceaux[i] + "\\";
                    if (!groupes.TryGetValue(prefixe, out MenuItem? g))
                    {
                        g = new MenuItem { Header = morceaux[i] };
                        groupes[prefixe] = g;
                        cible.Add(g);
                    }
                    cible = g.Items;
                }
                // n counts presets in the order of Prereglages.Tous(), the same order the
                // Ctrl+digit keys in Touches use.
                n++;
                var item = new MenuItem
                {
                    Header = morceaux[^1],
                    InputGesture = n <= 9 && !suite ? new KeyGesture(Key.D0 + n, KeyModifiers.Control) : null
                };
                item.Click += (_, _) => ChargerPrereglage(chemin, suite, nom);
                cible.Add(item);
            }
            // An empty menu shows one disabled line instead of nothing.
            if (n == 0)
            {
                var m = new MenuItem { Header = "(aucun préréglage)", IsEnabled = false };
                menu.Items.Add(m);
            }
        }
    }

    /// <summary>
    /// Loads a preset file; with suite false its rules replace the current ones, and its filters
    /// replace Reg.Filtres when it has any.
    /// </summary>
    public void ChargerPrereglage(string chemin, bool suite, string? nom = null)
    {
        try
        {
            var (l, filtres) = RenommageFacile.Moteur.Prereglages.Charger(chemin);
            // Les filtres du préréglage remplacent ceux d'avant, comme les règles — sauf si on « ajoute à la suite ».
            if (filtres != null && !suite)
                Reg.Filtres = filtres;
            // Without a display name, the file name without extension names the preset.
            RemplacerRegles(l, nom ?? Path.GetFileNameWithoutExtension(chemin), suite);
        }
        catch (Exception x)
        {
            // The error box is not awaited; the rules stay as they were, because the exception
            // comes from Charger before anything is replaced.
            _ = Boites.Message(this, "Préréglage", "Je n'arrive pas à lire ce préréglage :\n" + x.Message);
        }
    }

    public async Task EnregistrerPrereglage(bool sous)
    {
        // Without "save as" and with a preset already loaded, it saves under that name without
        // asking.
        string? nom = prereglageActuel;
        if (sous || nom == null)
        {
            nom = await Boites.Demander(this, "Enregistrer le préréglage", "Nom du préréglage. Un \\ fait un sous-dossier (ex. : Photos\\Vacances).", prereglageActuel ?? "");
            if (string.IsNullOrWhiteSpace(nom))
                return;
            // Chaque morceau est un dossier des préréglages ; on enlève les caractères interdits et les morceaux vides.
            nom = string.Join("\\", nom.Split(new[] { '\\', '/' }).Select(p => string.Concat(p.Split(Path.GetInvalidFileNameChars())).Trim())
                .Where(p => p.Length > 0));
            // A name made only of invalid characters or separators ends empty and saves nothing; "
            // Photos / Vacances " becomes "Photos\Vacances".
            if (nom.Length == 0)
                return;
            // Overwriting is confirmed only on the path that asked for a name; a plain save
            // replaces the file silently.
            if (File.Exists(RenommageFacile.Moteur.Prereglages.CheminDe(nom))
                && await Boites.Message(this, "Enregistrer", $"Le préréglage « {nom} » existe déjà. Le remplacer ?", "Remplacer", "Annuler") != "Remplacer")
                return;
        }
        Prereglages.Enregistrer(nom, Regles);
        prereglageActuel = nom;
        RemplirMenusPrereglages();
        MettreStatut();
        // Set after MettreStatut so the confirmation replaces the counts until the next refresh.
        statut.Text = $"Préréglage « {nom} » enregistré.";
    }

    // ---------------------------------------------------------------- tri et sélection

    /// <summary>Trie vraiment la liste (la numérotation suit cet ordre). À égalité, l'ordre d'avant reste.</summary>
    public void Trier(string sorte, bool inverse)
    {
        ordreTri = sorte;
        triInverse = inverse;
        // Unknown keys, "Nom" included, compare names, naturally or by culture without case
        // depending on Reg.TriNaturel. "Extension" compares "ext|name", so equal extensions fall
        // back to the name.
        Comparison<Element> cmp = sorte switch
        {
            "Dossier" => (a, b) => Noms.Naturel(a.Chemin, b.Chemin),
            "Taille" => (a, b) => a.Taille.CompareTo(b.Taille),
            "Modifie" => (a, b) => a.Modifie.CompareTo(b.Modifie),
            "Cree" => (a, b) => a.Cree.CompareTo(b.Cree),
            "Extension" => (a, b) => Noms.Naturel(a.ExtensionTexte + "|" + a.Nom, b.ExtensionTexte + "|" + b.Nom),
            "NouveauNom" => (a, b) => Noms.Naturel(a.NouveauNom, b.NouveauNom),
            "NouveauChemin" => (a, b) => Noms.Naturel(a.NouveauChemin, b.NouveauChemin),
            "Etat" => (a, b) => a.Etat.CompareTo(b.Etat),
            "Message" => (a, b) => string.Compare(a.Message, b.Message, StringComparison.CurrentCulture),
            "Ordre" => (a, b) => a.Ordre.CompareTo(b.Ordre),
            _ when Reg.TriNaturel => (a, b) => Noms.Naturel(a.Nom, b.Nom),
            _ => (a, b) => string.Compare(a.Nom, b.Nom, StringComparison.CurrentCultureIgnoreCase)
        };
        var liste = Fichiers.ToList();
        // "Hasard" orders by a random key per element and ignores cmp and the inverse flag.
        if (sorte == "Hasard")
        {
            var r = new Random();
            liste = liste.OrderBy(_ => r.Next()).ToList();
        }
        else
        {
            // List.Sort is not stable, so ties are broken by the original index; equal items keep
            // their earlier order.
            var v = liste.Select((e, i) => (e, i)).ToList();
            v.Sort((x, y) =>
            {
                int c = cmp(x.e, y.e);
                return c == 0 ? x.i.CompareTo(y.i) : c;
            });
            liste = v.Select(x => x.e).ToList();
            // Reversing after the sort also reverses the order of equal items.
            if (inverse)
                liste.Reverse();
        }
        // The list is rebuilt and the selection put back; the numbering changed, so a preview is
        // scheduled.
        Remplacer(liste);
        Planifier();
    }

    /// <summary>
    /// Replaces the contents of Fichiers in the new order, keeping the selected elements selected.
    /// </summary>
    private void Remplacer(List<Element> l)
    {
        // The selection is read before Clear, which empties it.
        var sel = Selection();
        Fichiers.Clear();
        foreach (Element e in l)
            Fichiers.Add(e);
        foreach (Element e in sel)
            Grille.SelectedItems.Add(e);
    }

    /// <summary>
    /// A snapshot, so callers may change Fichiers while going through it.
    /// </summary>
    public List<Element> Selection() => Grille.SelectedItems.OfType<Element>().ToList();

    private void MontrerDetail()
    {
        var el = Grille.SelectedItem as Element;
        // A fresh collection is set each time, so old Runs never stay behind.
        detail.Inlines = new InlineCollection();
        if (el == null)
        {
            // With no file selected, a hint is shown instead.
            detail.Inlines.Add(new Run("Choisis un fichier pour voir ce qui change. Double-clic pour l'essayer dans Analyser.") { Foreground = Themes.Pinceau("hx.Doux") });
            return;
        }
        detail.Inlines.Add(new Run(el.Nom) { Foreground = Themes.Pinceau("hx.Doux") });
        detail.Inlines.Add(new Run("  →  ") { Foreground = Themes.Pinceau("hx.Adresse") });
        // Dans le même dossier, le nouveau nom suffit ; sinon on montre tout le nouveau chemin.
        string nouveau = string.Equals(Path.GetDirectoryName(el.NouveauChemin), el.Dossier, StringComparison.OrdinalIgnoreCase) ? el.NouveauNom : el.NouveauChemin;
        // Differences.Runs colours the parts of the new name that differ from the old one.
        foreach (Run r in Differences.Runs(el.Nom, nouveau))
            detail.Inlines.Add(r);
        // The element's message, when there is one, follows in the "changed" colour.
        if (el.Message.Length > 0)
            detail.Inlines.Add(new Run("    " + el.Message) { Foreground = Themes.Pinceau("hx.Modif") });
    }

    // ---------------------------------------------------------------- aperçu

    /// <summary>Relance l'aperçu un peu plus tard, si l'aperçu automatique est en marche.</summary>
    public void Planifier()
    {
        // When the automatic preview is off, edits only wait for F5 or Renommer.
        if (!Reg.ApercuAuto)
            return;
        // Stop and Start restart the countdown, so the preview runs 160 ms after the last call.
        minuterie.Stop();
        minuterie.Start();
    }

    /// <summary>
    /// Recalcule les nouveaux noms. Quand c'est demandé (F5, avant « Renommer »), les noms sont aussi vérifiés.
    /// </summary>
    public async Task Apercu(bool demande = false)
    {
        // Renommer holds `verrou` and computes for itself; a preview now would compete with it.
        if (occupe)
            // Un renommage est en cours : il fait son propre calcul.
            return;
        // If a preview is already computing, it is told to run once more and this call waits for
        // it; if that pass has already computed this request, this call returns without computing,
        // unless it asked for the names to be checked, which that pass may not have done.
        if (!await verrou.WaitAsync(0))
        {
            encore = true;
            await verrou.WaitAsync();
            if (!encore && !demande)
            {
                verrou.Release();
                return;
            }
        }
        try
        {
            do
            {
                // encore is reset before each pass, so only requests that arrive during that pass
                // cause another.
                encore = false;
                await Calculer(demande);
            }
            while (encore);
            // Counts and the detail line are refreshed once, after the last pass.
            MettreStatut();
            MontrerDetail();
        }
        catch (Exception x)
        {
            // Any error ends up in the status line; the finally below still releases the
            // semaphore.
            statut.Text = "Erreur pendant l'aperçu : " + x.Message;
        }
        finally
        {
            verrou.Release();
        }
    }

    /// <summary>
    /// Reads the clipboard, runs the rules on copies of both lists in the background, and notifies
    /// the elements afterwards on the UI thread.
    /// </summary>
    private async Task Calculer(bool demande)
    {
        // Le contenu du presse-papiers se lit ici, le temps du recalcul seulement.
        Balises.PressePapiers = await Boites.LirePressePapiers(this);
        // The Element objects themselves are shared: the background work writes to them, and the
        // grid sees it only through Notifier below.
        var liste = Fichiers.ToList();
        var regles = Regles.ToList(); // pas d'accès à l'interface depuis le travail en fond
        // Names are checked when the setting asks for it or the caller demands it, as F5 and
        // Renommer do.
        bool valider = Reg.ValiderAuto || demande;
        bool corriger = Reg.CorrigerConflitsAuto;
        await Task.Run(() =>
        {
            Renommeur.Apercu(liste, regles, Reg, Bal);
            if (corriger)
                Renommeur.CorrigerConflits(liste, Reg);
            if (valider)
                Renommeur.Valider(liste, Reg);
        });
        // Back on the UI thread, each element tells its bindings to reread everything it changed.
        foreach (Element e in liste)
            e.Notifier();
    }

    public void MettreStatut()
    {
        // Example: "12 élément(s) · 8 coché(s) · 5 changent de nom · 1 à vérifier"; the optional
        // parts appear only when their count is above zero.
        int total = Fichiers.Count;
        int coches = Fichiers.Count(e => e.Coche);
        int changeront = Fichiers.Count(e => e.Coche && e.Change);
        int aVerifier = Fichiers.Count(e => e.Etat == Etat.Avertissement);
        int echecs = Fichiers.Count(e => e.Etat == Etat.Echec);
        var t = new StringBuilder($"{total} élément(s) · {coches} coché(s) · {changeront} changent de nom");
        if (aVerifier > 0) t.Append($" · {aVerifier} à vérifier");
        if (echecs > 0) t.Append($" · {echecs} échec(s)");
        // The selection count appears only when more than one file is selected.
        if (Grille.SelectedItems.Count > 1) t.Append($" · {Grille.SelectedItems.Count} choisi(s)");
        if (!string.IsNullOrWhiteSpace(Reg.ModeCopie)) t.Append($" · MODE COPIE vers {Reg.ModeCopie}");
        statut.Text = t.ToString();
        // The preset name goes in both the footer and the window title.
        nomPrereglage.Text = prereglageActuel != null ? "Préréglage : " + prereglageActuel : "";
        Title = "Renommage Facile" + (prereglageActuel != null ? " · " + prereglageActuel : "");
    }

    // ---------------------------------------------------------------- actions

    public async Task AjouterFichiers()
    {
        // Picks files in a dialog; cancelling adds nothing.
        var f = await Boites.ChoisirFichiers(this, "Ajouter des fichiers", true);
        if (f.Count > 0)
            await Ajouter(f);
    }

    public async Task AjouterDossiers()
    {
        // Picks a folder; its contents are added by Ajouter through the filters.
        var d = await Boites.ChoisirDossiers(this, "Ajouter un dossier");
        if (d.Count > 0)
            await Ajouter(d);
    }

    /// <summary>Ajoute des chemins (qui peuvent être des dossiers) en appliquant les filtres.</summary>
    public async Task Ajouter(IEnumerable<string> chemins, Filtres? filtres = null)
    {
        // Without explicit filters the saved Reg.Filtres apply.
        filtres ??= Reg.Filtres;
        var entrees = chemins.ToList();
        statut.Text = "J'ajoute les fichiers…";
        progres.IsVisible = true;
        progres.IsIndeterminate = true;
        try
        {
            // Numbering of the adding order carries on from the highest one present: with values 0
            // to 4, new files start at 5. Max is used because removed files leave gaps.
            int ordre = Fichiers.Count == 0 ? 0 : Fichiers.Max(e => e.Ordre) + 1;
            // The background task works on its own copy of connus, which also stops the same path
            // from being added twice within one batch.
            var deja = new HashSet<string>(connus, StringComparer.OrdinalIgnoreCase);
            var ajoutes = await Task.Run(() =>
            {
                var l = new List<Element>();
                // The scan stops when fin is cancelled; the exception is swallowed below and the
                // partial batch is thrown away.
                foreach (string p in Ajout.Chemins(entrees, filtres, fin.Token))
                    if (deja.Add(p))
                    {
                        var el = Element.Depuis(p);
                        el.Ordre = ordre++;
                        l.Add(el);
                    }
                return l;
            });
            // Elements are added on the UI thread, because the collection is bound to the grid.
            foreach (Element e in ajoutes)
            {
                Fichiers.Add(e);
                connus.Add(e.Chemin);
            }
            // When something was asked for and nothing came, the status says why.
            if (ajoutes.Count == 0 && entrees.Count > 0)
                statut.Text = "Rien de nouveau à ajouter (déjà dans la liste, ou enlevé par les filtres).";
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            progres.IsVisible = false;
        }
        // A preview is run after every add, even when the automatic preview is off.
        await Apercu();
    }

    public void EnleverDeLaListe(IEnumerable<Element> l)
    {
        // ToList first: Effacer passes a lazy query over Fichiers, which would fail when Fichiers
        // changes while it is being read.
        foreach (Element e in l.ToList())
        {
            Fichiers.Remove(e);
            connus.Remove(e.Chemin);
        }
        Planifier();
        MettreStatut();
    }

    /// <summary>
    /// Removes every file that matches; with a predicate that is always true this empties the list.
    /// </summary>
    public void Effacer(Func<Element, bool> quoi)
        => EnleverDeLaListe(Fichiers.Where(quoi));

    public void Cocher(Func<Element, bool?> f)
    {
        foreach (Element e in Fichiers)
        {
            // Null leaves that file's check mark as it is.
            bool? v = f(e);
            if (v.HasValue)
                e.Coche = v.Value;
        }
        Planifier();
        MettreStatut();
    }

    public void Choisir(Func<Element, bool> f)
    {
        // Replaces the selection with the files that match.
        Grille.SelectedItems.Clear();
        foreach (Element e in Fichiers.Where(f))
            Grille.SelectedItems.Add(e);
        MettreStatut();
    }

    private void DeplacerFichiers(int sens)
    {
        var sel = Selection();
        if (sel.Count == 0)
            return;
        // Moving down, the file nearest the bottom goes first, so it does not land on a selected
        // neighbour that has not moved yet.
        var ordre = sel.OrderBy(e => Fichiers.IndexOf(e)).ToList();
        if (sens > 0)
            ordre.Reverse();
        foreach (Element e in ordre)
        {
            int i = Fichiers.IndexOf(e);
            int j = i + sens;
            // A file at the edge, or next to a selected file that could not move, stays put: with
            // the files at 0 and 2 selected, moving up leaves 0 and puts 2 at 1.
            if (j < 0 || j >= Fichiers.Count || sel.Contains(Fichiers[j]))
                continue;
            // La grille ne suit pas un Move : on enlève puis on remet.
            Fichiers.RemoveAt(i);
            // The remove clears the grid's selection; it is restored below.
            Fichiers.Insert(j, e);
        }
        Grille.SelectedItems.Clear();
        foreach (Element e in sel)
            Grille.SelectedItems.Add(e);
        Planifier();
    }

    private async Task ModifierNouveauNom()
    {
        // Only the current row is changed.
        if (Grille.SelectedItem is not Element e)
            return;
        // Cancel gives null and changes nothing; an empty answer hands the name back to the rules.
        string? rep = await Boites.Demander(this, "Nouveau nom", $"Nouveau nom pour « {e.Nom} ».\nLes règles n'y toucheront plus. Vide = rendre le fichier aux règles.", e.NouveauNom);
        if (rep == null)
            return;
        if (rep.Length == 0)
            e.NomManuel = false;
        else
        {
            e.NomManuel = true;
            e.NouveauNom = rep;
        }
        // The hand-set name is checked by a new preview.
        await Apercu();
    }

    // ---------------------------------------------------------------- renommage

    /// <summary>Applique les nouveaux noms. Retourne null s'il n'y a rien à faire.</summary>
    public async Task<Resultat?> Renommer(bool sansQuestion = false)
    {
        // A second call while one runs returns null at once.
        if (occupe)
            return null;
        // From here on, Apercu returns without computing.
        occupe = true;
        // Un aperçu planifié ne doit pas repasser sur les noms déjà renommés.
        minuterie.Stop();
        // On attend l'aperçu en cours pour ne pas avoir deux qui tournent à la fois.
        await verrou.WaitAsync();
        Resultat res;
        try
        {
            // The names are computed and checked once more under the lock, so the rename works on
            // fresh names.
            await Calculer(true);
            MettreStatut();
            // Only checked files whose name changes are counted.
            var aFaire = Fichiers.Where(e => e.Coche && e.Change).ToList();
            if (aFaire.Count == 0)
            {
                if (!sansQuestion)
                    await Boites.Message(this, "Renommer",
                        Fichiers.Count == 0 ? "Ajoute d'abord des fichiers."
                        : Regles.Count == 0 ? "Ajoute d'abord une règle."
                        : "Aucun nom ne change.");
                return null;
            }
            // Warnings count only among the files to rename. With sansQuestion there is no
            // question, and those files are left to Renommeur.
            int viser = aFaire.Count(e => e.Etat == Etat.Avertissement);
            if (viser > 0 && !sansQuestion)
            {
                string? rep = await Boites.Message(this, "Renommer",
                    $"{viser} nom(s) ont un problème (voir la colonne Message).\n\n" +
                    "Je peux ajouter (2), (3)… aux noms en double, ou renommer quand même : ceux qui posent problème seront sautés (un fichier qui sera remplacé, lui, est fait).",
                    "Corriger les doublons", "Renommer quand même", "Annuler");
                if (rep == null || rep == "Annuler")
                    return null;
                // Fixes duplicates on a copy of the list, then checks again; "Renommer quand même"
                // goes on without that.
                if (rep == "Corriger les doublons")
                {
                    var liste = Fichiers.ToList();
                    Renommeur.CorrigerConflits(liste, Reg);
                    Renommeur.Valider(liste, Reg);
                    foreach (Element e in liste) e.Notifier();
                }
            }
            progres.IsVisible = true;
            progres.IsIndeterminate = false;
            // The bar is measured in files: 40 files to do gives a maximum of 40.
            progres.Maximum = aFaire.Count;
            progres.Value = 0;
            statut.Text = string.IsNullOrWhiteSpace(Reg.ModeCopie) ? "Je renomme…" : "Je copie…";
            // The whole list is passed, not only aFaire; the Progress object posts its values back
            // to the UI thread.
            var liste2 = Fichiers.ToList();
            var p = new Progress<int>(v => progres.Value = v);
            // La question vient du travail de fond : on la pose sur le fil de l'interface.
            Func<string, bool> confirmer = cible => Dispatcher.UIThread.InvokeAsync(() =>
                Boites.Message(this, "Remplacer ?", $"« {cible} » existe déjà.\nLe remplacer ? L'ancien ira à la corbeille.",
                    "Remplacer", "Garder l'ancien")).Result == "Remplacer";
            // Without questions, every replacement is refused; otherwise each one waits for the
            // user's answer on the UI thread.
            res = await Task.Run(() => Renommeur.Renommer(liste2, Reg, sansQuestion ? _ => false : confirmer, p));
            // Paths changed on disk, so connus is rebuilt from the elements.
            connus.Clear();
            foreach (Element e in Fichiers)
            {
                connus.Add(e.Chemin);
                e.Notifier();
            }
        }
        finally
        {
            // Released whatever happened, so previews can run again.
            verrou.Release();
            occupe = false;
            progres.IsVisible = false;
        }
        // The after-rename settings run in this order: remove renamed files, empty the list if
        // nothing failed, uncheck the rules, then clear the rules.
        if (Reg.EnleverRenommesApres)
            Effacer(e => e.Etat == Etat.Renomme);
        if (Reg.ViderFichiersApres && res.Echecs == 0)
            Effacer(_ => true);
        if (Reg.DecocherReglesApres)
        {
            foreach (Regle r in Regles)
                r.Actif = false;
            RafraichirRegles();
        }
        if (Reg.ViderReglesApres)
        {
            Regles.Clear();
            RafraichirRegles();
        }
        MettreStatut();
        MontrerDetail();
        // The result is put in front of the fresh counts.
        statut.Text = res.Texte + ".  " + statut.Text;
        if (!sansQuestion && (Reg.MessageApres || res.Echecs > 0))
        {
            string t = res.Texte + ".";
            if (res.Erreurs.Count > 0)
                t += "\n\n" + string.Join("\n", res.Erreurs.Take(15)) + (res.Erreurs.Count > 15 ? $"\n… et {res.Erreurs.Count - 15} autre(s)" : "");
            if (res.Reussis > 0)
                t += "\n\nPour tout remettre comme avant : Annuler (Ctrl+Maj+Z).";
            await Boites.Message(this, "C'est fait", t);
        }
        // Closing on success applies only to a rename started by the user.
        if (Reg.FermerApres && res.Echecs == 0 && !sansQuestion)
            Close();
        return res;
    }

    /// <summary>
    /// Undoes the most recent renaming or copy found in the history that is not yet undone, after
    /// asking.
    /// </summary>
    public async Task AnnulerDernier()
    {
        // La dernière opération (renommage ou copie) qui n'a pas déjà été défaite.
        var op = Historique.Liste.FirstOrDefault(o => !o.Annulee && o.Sorte is "renommage" or "copie");
        if (op == null)
        {
            await Boites.Message(this, "Annuler", "Il n'y a rien à annuler.");
            return;
        }
        // Up to eight pairs are shown, each from its second path to its first, by file name only.
        if (await Boites.Message(this, "Annuler", "Défaire ceci ?\n\n" + op.Titre + "\n\n" +
            string.Join("\n", op.Paires.Take(8).Select(p => Path.GetFileName(p[1]) + "  →  " + Path.GetFileName(p[0]))) + (op.Paires.Count > 8 ? "\n…" : ""),
            "Défaire", "Garder") != "Défaire")
            return;
        await AnnulerOperation(op);
    }

    /// <summary>
    /// Undoes one operation on the disk, then refreshes the elements and the preview.
    /// </summary>
    public async Task AnnulerOperation(Operation op, bool message = true)
    {
        var liste = Fichiers.ToList();
        // Works on a copy of the list; the elements are shared and are updated by the undo, so no
        // preview runs meanwhile.
        await verrou.WaitAsync();
        Resultat res;
        // Holding `verrou` stops a preview from writing to the elements while the undo changes
        // them in the background.
        try { res = await Task.Run(() => Renommeur.Annuler(op, liste)); }
        finally { verrou.Release(); }
        connus.Clear();
        foreach (Element e in Fichiers)
        {
            // Each element rereads its state after the undo, and connus is rebuilt from the new
            // paths.
            e.Rafraichir();
            connus.Add(e.Chemin);
            e.Notifier();
        }
        // Names are computed again for the restored files.
        await Apercu();
        if (message)
            await Boites.Message(this, "Annuler", $"{res.Reussis} remis comme avant."
                + (res.Echecs > 0 ? $"\n{res.Echecs} n'ont pas pu l'être :\n" + string.Join("\n", res.Erreurs.Take(15)) : ""));
    }

    // ---------------------------------------------------------------- démarrage et tube

    private async Task Demarrage()
    {
        // Handles the command line once the window has opened.
        string[] args = Program.Arguments;
        // La fenêtre finit de s'ouvrir avant qu'on puisse la fermer.
        await Task.Yield();
        // "--logo" writes its output to the given folder and closes the window.
        if (Program.Option(args, "--logo") is { } dossier)
        {
            Logo.Fabriquer(dossier);
            Close();
            return;
        }
        // Several spellings of each option are accepted; the first one found wins.
        string? prereglage = Program.Option(args, "/prereglage") ?? Program.Option(args, "--prereglage") ?? Program.Option(args, "/preset");
        string? renommer = Program.Option(args, "/renommer") ?? Program.Option(args, "--renommer") ?? Program.Option(args, "/rename");
        Filtres? filtres = null;
        // "/renommer name" also serves as the preset to load when no /prereglage is given.
        if (renommer != null)
            prereglage ??= renommer;
        if (prereglage != null)
        {
            try
            {
                var (regles, f) = RenommageFacile.Moteur.Prereglages.Charger(prereglage);
                filtres = f; // /prereglage apporte aussi ses filtres, sans toucher à ceux du réglage
                RemplacerRegles(regles, Path.GetFileNameWithoutExtension(prereglage));
            }
            catch (Exception x)
            {
                // A preset that cannot be read is reported, and the files are still added, but not
                // renamed with rules the user did not name.
                await Boites.Message(this, "Préréglage", x.Message);
                renommer = null;
            }
        }
        // Files given on the command line go through the preset's filters when it had any,
        // otherwise through Reg.Filtres.
        var chemins = Program.Fichiers(args);
        if (chemins.Count > 0)
            await Ajouter(chemins, filtres);

        // /renommer : fait le renommage tout seul, avec l'aperçu à l'écran.
        if (renommer != null)
        {
            // Renames without questions: replacements are refused and warnings do not stop it.
            var res = await Renommer(true);
            // La fenêtre ne se ferme toute seule que si le renommage a marché et qu'il ne reste rien à vérifier.
            if (res is { Echecs: 0 } && Fichiers.All(e => e.Etat != Etat.Avertissement))
            {
                Close();
                return;
            }
            // Null means nothing was renamed, so there is nothing to report.
            if (res != null)
                await Boites.Message(this, "Renommer",
                    res.Texte + (res.Erreurs.Count > 0 ? "\n\n" + string.Join("\n", res.Erreurs.Take(15)) : ""));
        }
        // /annuler asks before undoing, as Ctrl+Maj+Z does.
        if (Program.A(args, "/annuler", "--annuler"))
            await AnnulerDernier();
        // These options hand the open window to EssaiFenetre.
        if (Program.Option(args, "--essai-ui") is { } img)
            await EssaiFenetre.Lancer(this, img);
        else if (Program.Option(args, "--capture") is { } captDossier)
            await EssaiFenetre.Capture(this, captDossier, true);
    }

    /// <summary>
    /// Listens on a named pipe for paths sent by another launch and adds them to this window.
    /// </summary>
    private void EcouterTube()
    {
        // Un second lancement envoie ses fichiers ici plutôt que d'ouvrir une deuxième fenêtre.
        _ = Task.Run(async () =>
        {
            while (!fin.IsCancellationRequested)
            {
                try
                {
                    // One server instance at a time, inbound only; each pass takes one client,
                    // reads all its text, and then a new server is made.
                    using var tube = new NamedPipeServerStream("RenommageFacile-ajout", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await tube.WaitForConnectionAsync(fin.Token);
                    using var r = new StreamReader(tube, Encoding.UTF8);
                    string texte = await r.ReadToEndAsync();
                    // One path per line; empty lines are dropped.
                    var chemins = texte.Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Adding runs on the UI thread, and the window is brought to the front first.
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        Activate();
                        await Ajouter(chemins);
                    });
                }
                catch (OperationCanceledException)
                {
                    // Cancellation by fin ends the loop when the window closes.
                    return;
                }
                catch
                {
                    // Any other error waits one second before trying again; a cancellation during
                    // the wait also ends the loop.
                    try { await Task.Delay(1000, fin.Token); } catch { return; }
                }
            }
        });
    }

    // ---------------------------------------------------------------- petits outils

    private static MenuItem M(string titre, Action a, string? touche = null)
    {
        // Builds a menu item that runs an action when clicked.
        var m = new MenuItem { Header = titre };
        if (touche != null)
            try { m.InputGesture = KeyGesture.Parse(touche); } catch { }
        m.Click += (_, _) => a();
        return m;
    }

    private static MenuItem S(string titre, params object[] enfants)
    {
        // Children may be MenuItem or Separator, which is why they are passed as objects.
        var m = new MenuItem { Header = titre };
        foreach (object e in enfants)
            m.Items.Add(e);
        return m;
    }

    private static Separator Sep() => new();
}
