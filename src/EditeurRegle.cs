/*
 * Edits one renaming rule in a modal window: it builds a form from the rule's field list, writes
 * every edit straight into a working copy of the rule, and shows a live preview on the user's own
 * files. The constructor lays out the window and calls Construire, which rebuilds the form again
 * whenever the rule kind changes or a regex example is picked. Each field change goes through
 * Changer, which updates the rows that depend on other choices and restarts a 180 ms timer whose
 * tick refreshes the preview, so a burst of typing costs one preview. Valider copies the note and
 * condition boxes into the rule, checks scripts, then sets Resultat and closes; closing any other
 * way leaves Resultat null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using RenommageFacile.Moteur;
using static RenommageFacile.Boites;

namespace RenommageFacile;

/// Fenêtre « Ajouter une règle / Modifier la règle » : un formulaire construit à
/// partir de la fiche de la règle. Aperçu immédiat sur les vrais fichiers.
public sealed class EditeurRegle : Window
{
    /// <summary>
    /// Rules that come before this one in the list; the preview runs copies of them first, so the
    /// preview never changes these objects.
    /// </summary>
    private readonly List<Regle> avant;
    /// <summary>
    /// The user's current files, used for the preview sample, for "fill with the current names" and
    /// as the first file shown in the full tag list.
    /// </summary>
    private readonly List<Element> exemples;
    private readonly Reglages reglages;
    private readonly Balises balises;
    /// <summary>
    /// True when no existing rule was given; it picks the title, the confirm label, and whether the
    /// rule kind can still be changed.
    /// </summary>
    private readonly bool ajout;

    /// <summary>
    /// Working rule being edited. An existing rule is copied on entry, so the caller's rule only
    /// changes if it takes Resultat. Choosing another kind replaces this object.
    /// </summary>
    private Regle regle;
    private readonly StackPanel formulaire = new() { Spacing = 8 };
    private readonly TextBlock description = Boites.Texte("", 13, false, "hx.Doux");
    private readonly StackPanel apercu = new() { Spacing = 2 };
    private readonly TextBox commentaire = new() { Watermark = "Une note pour toi (facultatif)" };
    private readonly TextBox condition = new() { Watermark = "Vide = tous les fichiers. Ex. : *.jpg;*.png" };
    private readonly CheckBox conditionRegex = new() { Content = "Expression régulière" };
    private readonly CheckBox conditionInverse = new() { Content = "Tous SAUF ceux-là" };
    private readonly ListBox sortes = new();
    /// <summary>
    /// Maps each field key to its row so Visibilites can show or hide it; cleared and refilled by
    /// Construire.
    /// </summary>
    private readonly Dictionary<string, Control> rangees = [];

    /// <summary>
    /// Debounce timer for the preview: each change restarts it, and the tick stops it before
    /// refreshing so it fires once per pause.
    /// </summary>
    private readonly DispatcherTimer minuterie = new() { Interval = TimeSpan.FromMilliseconds(180) };

    /// <summary>
    /// Set only by Valider, so it stays null when the window is cancelled or closed.
    /// </summary>
    public Regle Resultat { get; private set; }

    public EditeurRegle(Regle existante, List<Regle> avant, List<Element> exemples, Reglages reglages, Balises balises)
    {
        this.avant = avant;
        this.exemples = exemples;
        this.reglages = reglages;
        this.balises = balises;
        // A null rule means adding: a new rule of kind "inserer" is created, otherwise the given
        // rule is copied.
        ajout = existante is null;
        regle = existante?.Copie() ?? Catalogue.Creer("inserer");

        Title = ajout ? "Ajouter une règle" : $"Modifier la règle « {regle.Nom} »";
        Width = 1040; Height = 720;
        MinWidth = 760; MinHeight = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        Icon = Boites.Icone();
        Themes.Lier(this, BackgroundProperty, "hx.Fond");

        // On rafraîchit l'aperçu un peu après la dernière frappe.
        minuterie.Tick += (_, _) => { minuterie.Stop(); MettreAJourApercu(); };

        var modeles = Catalogue.Modeles().ToList();
        sortes.ItemsSource = modeles.Select(m => m.Nom).ToList();
        // Preselects the kind whose code matches the working rule.
        sortes.SelectedIndex = modeles.FindIndex(m => m.Code == regle.Code);
        sortes.IsEnabled = ajout;   // on ne change pas le type d'une règle existante
        sortes.SelectionChanged += (_, _) =>
        {
            // Ignores the deselected state that has no index to look up.
            if (sortes.SelectedIndex < 0) return;
            // A new kind starts from a fresh rule with default values, so settings of the previous
            // kind are dropped; the note and condition boxes keep their text because they are
            // outside formulaire.
            regle = Catalogue.Creer(modeles[sortes.SelectedIndex].Code);
            Construire();
        };

        var gauche = new Border { Width = 230, Padding = new Thickness(6), Child = new DockPanel
        {
            Children =
            {
                Themes.Lier(new TextBlock { Text = ajout ? "Sorte de règle" : "Règle", FontWeight = FontWeight.SemiBold, Margin = new Thickness(6,4,6,8), [DockPanel.DockProperty] = Dock.Top }, TextBlock.ForegroundProperty, "hx.Encre"),
                sortes,
            },
        }};
        var barre = Themes.Lier(gauche, Border.BackgroundProperty, "hx.Barre");

        // Condition d'application.
        commentaire.Text = regle.Commentaire;
        // The condition and note live only in these boxes while editing: their handlers just call
        // Changer, and the values reach the rule in Valider and the preview copy in
        // MettreAJourApercu.
        condition.Text = regle.Si;
        conditionRegex.IsChecked = regle.SiRegex;
        conditionInverse.IsChecked = regle.SiInverse;
        condition.TextChanged += (_, _) => Changer();
        conditionRegex.IsCheckedChanged += (_, _) => Changer();
        conditionInverse.IsCheckedChanged += (_, _) => Changer();

        // Cancel closes without setting Resultat; the confirm button goes through Valider.
        var boutons = new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { Boites.Bouton(ajout ? "Ajouter la règle" : "OK", Valider, true), Boites.Bouton("Annuler", Close, false) },
        };

        var bas = new StackPanel
        {
            Spacing = 8, Margin = new Thickness(0, 10, 0, 0),
            Children =
            {
                Rangee("Seulement pour", new DockPanel
                {
                    Children =
                    {
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal, Spacing = 10, Margin = new Thickness(10,0,0,0),
                            Children = { conditionRegex, conditionInverse },
                            [DockPanel.DockProperty] = Dock.Right,
                        },
                        condition,
                    },
                }),
                Rangee("Note", commentaire),
                Themes.Lier(new Border { Padding = new Thickness(10, 8), CornerRadius = new CornerRadius(6), Child = new StackPanel
                {
                    Spacing = 4,
                    Children = { Boites.Texte("Aperçu sur tes fichiers", 12, true, "hx.Doux"), apercu },
                }}, Border.BackgroundProperty, "hx.Vue"),
                boutons,
            },
        };

        // Docking order matters: the bottom block and the title are added first so the scroll
        // viewer, added last, fills the remaining space.
        var haut = new DockPanel { Margin = new Thickness(16, 12, 16, 14) };
        bas.SetValue(DockPanel.DockProperty, Dock.Bottom);
        haut.Children.Add(bas);

        var titre = new StackPanel { Spacing = 6, Margin = new Thickness(0, 0, 0, 10), Children = { description } };
        titre.SetValue(DockPanel.DockProperty, Dock.Top);
        haut.Children.Add(titre);
        haut.Children.Add(new ScrollViewer { Content = formulaire, Padding = new Thickness(0, 0, 12, 0) });

        var racine = new DockPanel();
        // The kind list is docked left before the main panel, which then fills the rest of the
        // window.
        barre.SetValue(DockPanel.DockProperty, Dock.Left);
        racine.Children.Add(barre);
        racine.Children.Add(haut);
        Content = racine;

        // Escape cancels; Control+Enter confirms, same as the confirm button.
        KeyDown += (_, e) => { if (e.Key == Avalonia.Input.Key.Escape) Close(); if (e.Key == Avalonia.Input.Key.Enter && e.KeyModifiers == Avalonia.Input.KeyModifiers.Control) Valider(); };
        // Builds the form only after every shared control exists, since Construire refreshes the
        // preview that reads the condition boxes.
        Construire();
    }

    private void Valider()
    {
        // Copies the boxes into the rule first, so the script check and the returned rule both see
        // the final settings.
        regle.Commentaire = commentaire.Text ?? "";
        regle.Si = condition.Text ?? "";
        regle.SiRegex = conditionRegex.IsChecked == true;
        regle.SiInverse = conditionInverse.IsChecked == true;
        if (regle is RegleScript script)
        {
            string erreur = script.Verifier();
            // A script error keeps the window open and Resultat unchanged until the user corrects
            // it or cancels.
            if (erreur is not null)
            {
                Boites.Message(this, "Script", "Le script a une erreur, il faut la corriger :\n\n" + erreur);
                return;
            }
        }
        Resultat = regle;
        Close();
    }

    // ------------------------------------------------------- construction

    /// Libellé à gauche, le reste à droite : alignement net dans toutes les règles.
    private Control Rangee(string libelle, Control c, string aide = null)
    {
        // The 200-pixel label column matches the 200-pixel left padding given to checkboxes in
        // Construire and to the regex examples button, so every control starts at the same edge.
        var grille = new Grid { ColumnDefinitions = new ColumnDefinitions("200,*") };
        var nom = Themes.Lier(new TextBlock { Text = libelle, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 10, 0) }, TextBlock.ForegroundProperty, "hx.Encre");
        grille.Children.Add(nom);
        // With a help text, the control and its help are stacked in the right column, and the
        // label moves to the top with a 6-pixel offset to line up with the control rather than the
        // whole stack.
        if (aide is not null)
        {
            var pile = new StackPanel { Spacing = 2, Children = { c, Themes.Lier(new TextBlock { Text = aide, FontSize = 11.5, TextWrapping = TextWrapping.Wrap }, TextBlock.ForegroundProperty, "hx.Doux") } };
            pile.SetValue(Grid.ColumnProperty, 1);
            grille.Children.Add(pile);
            nom.VerticalAlignment = VerticalAlignment.Top;
            nom.Margin = new Thickness(0, 6, 10, 0);
        }
        else
        {
            Grid.SetColumn(c, 1);
            grille.Children.Add(c);
        }
        return grille;
    }

    private void Construire()
    {
        // Rebuilds from scratch: each control reads its value from the rule when created and
        // writes back with Mettre, so a rebuild is how outside changes to the rule become visible.
        formulaire.Children.Clear();
        rangees.Clear();
        description.Text = regle.Description;

        foreach (var champ in regle.Champs)
        {
            // Tableau fields share the multiline editor; any other kind without its own case gets
            // a single-line text box.
            Control c = champ.Sorte switch
            {
                Sorte.Case => CaseA(champ),
                Sorte.Choix => Liste(champ),
                Sorte.Entier => Nombre(champ),
                Sorte.TexteLong or Sorte.Tableau => Long(champ),
                _ => Texte(champ),
            };

            // Checkboxes carry their own label, so they get padding instead of a label column.
            var ligne = champ.Sorte == Sorte.Case
                ? (Control)new Border { Padding = new Thickness(200, 0, 0, 0), Child = c }
                : Rangee(champ.Libelle, c, champ.Aide);
            rangees[champ.Cle] = ligne;
            formulaire.Children.Add(ligne);
        }

        // Options propres à certaines règles.
        Extras();
        Visibilites();
        MettreAJourApercu();
    }

    private void Changer()
    {
        // Visibility updates at once while the preview waits for the timer.
        Visibilites();
        minuterie.Stop();
        minuterie.Start();
    }

    /// Affiche ou cache les lignes selon les autres choix (« VisibleSi »).
    private void Visibilites()
    {
        foreach (var champ in regle.Champs)
        {
            // Fields without a condition, or with no row, are left as they are.
            if (champ.VisibleSi is null || !rangees.TryGetValue(champ.Cle, out var ligne)) continue;
            // The condition reads "key=value1|value2": with a value such as "mode=a|b" the row is
            // shown only while the rule's "mode" value is exactly a or b.
            int egal = champ.VisibleSi.IndexOf('=');
            string cle = champ.VisibleSi[..egal];
            var valeurs = champ.VisibleSi[(egal + 1)..].Split('|');
            ligne.IsVisible = valeurs.Contains(regle.S(cle));
        }
    }

    // ------------------------------------------------------------ champs

    private Control CaseA(Champ ch)
    {
        // The tooltip carries the help text, since a checkbox row has no help line below it.
        var b = new CheckBox { Content = ch.Libelle, IsChecked = regle.B(ch.Cle) };
        if (ch.Aide is not null) ToolTip.SetTip(b, ch.Aide);
        b.IsCheckedChanged += (_, _) => { regle.Mettre(ch.Cle, b.IsChecked == true); Changer(); };
        return b;
    }

    private Control Liste(Champ ch)
    {
        var c = new ComboBox
        {
            ItemsSource = ch.Choix.Select(x => x.Libelle).ToList(),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            SelectedIndex = Math.Max(0, Array.FindIndex(ch.Choix, x => x.Valeur == regle.S(ch.Cle))),
        };
        c.SelectionChanged += (_, _) =>
        {
            // Writes the choice's value, not its label, into the rule.
            if (c.SelectedIndex >= 0) { regle.Mettre(ch.Cle, ch.Choix[c.SelectedIndex].Valeur); Changer(); }
        };
        return c;
    }

    private Control Nombre(Champ ch)
    {
        // Unbounded limits (int.MinValue or int.MaxValue) are replaced by plus or minus one
        // billion for the spinner; an empty spinner is written back as 0.
        var c = new NumericUpDown
        {
            Value = regle.I(ch.Cle), Increment = 1, FormatString = "0",
            Width = 160, HorizontalAlignment = HorizontalAlignment.Left,
            Minimum = ch.Min == int.MinValue ? -1000000000 : ch.Min,
            Maximum = ch.Max == int.MaxValue ? 1000000000 : ch.Max,
        };
        c.ValueChanged += (_, _) => { regle.Mettre(ch.Cle, (int)(c.Value ?? 0)); Changer(); };
        return c;
    }

    private Control Texte(Champ ch)
    {
        var t = new TextBox { Text = regle.S(ch.Cle), FontFamily = new FontFamily("Cascadia Mono, Consolas, Inter") };
        t.TextChanged += (_, _) => { regle.Mettre(ch.Cle, t.Text ?? ""); Changer(); };

        // Only fields that take tags, and the "formats" and "vers" keys, get a button; the others
        // are a bare text box.
        if (!ch.Balises && ch.Cle != "formats" && ch.Cle != "vers")
            return t;

        // Des boutons autour du champ : balises des fichiers, ou exemples de dates.
        var pile = new DockPanel();
        Button bouton;
        if (ch.Balises)
        {
            bouton = BoutonBalises(t);
        }
        else
        {
            bouton = new Button { Content = "Exemples", Margin = new Thickness(6, 0, 0, 0) };
            var menu = new MenuFlyout();
            // Each example format is shown with its result on one fixed sample date-time so the
            // user sees what it produces.
            foreach (var f in Dates.Exemples)
            {
                var ex = Dates.Formater(new DateTime(2024, 12, 25, 16, 30, 5), f, null, null);
                var item = new MenuItem { Header = $"{f}     ({ex})" };
                item.Click += (_, _) =>
                {
                    // For "formats" a pick is appended after a "|" when the box already has text,
                    // so "A" then picking "B" gives "A|B"; otherwise the pick replaces the text.
                    if (ch.Cle == "formats" && !string.IsNullOrEmpty(t.Text)) t.Text = t.Text + "|" + f;
                    else t.Text = f;
                };
                menu.Items.Add(item);
            }
            bouton.Flyout = menu;
        }
        DockPanel.SetDock(bouton, Dock.Right);
        pile.Children.Add(bouton);
        pile.Children.Add(t);
        return pile;
    }

    private Control Long(Champ ch)
    {
        // Scripts get a taller box; tabs are typed into the text only for Tableau fields.
        var t = new TextBox
        {
            Text = regle.S(ch.Cle),
            AcceptsReturn = true,
            AcceptsTab = ch.Sorte == Sorte.Tableau,
            Height = regle is RegleScript ? 300 : 130,
            TextWrapping = TextWrapping.NoWrap,
            FontFamily = new FontFamily("Cascadia Mono, Consolas, Inter"),
        };
        t.TextChanged += (_, _) => { regle.Mettre(ch.Cle, t.Text ?? ""); Changer(); };

        var boutons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Margin = new Thickness(0, 4, 0, 0) };
        if (ch.Balises) boutons.Children.Add(BoutonBalises(t));

        // Des aides pour remplir la liste : coller, charger un fichier, reprendre les noms.
        if (regle is RegleListe or RegleCorrespondances or RegleEnlever or RegleRemplacer)
        {
            boutons.Children.Add(Petit("Coller", async () =>
            {
                var clip = await Boites.LirePressePapiers(this);
                // Trailing line breaks are trimmed from pasted or loaded lists.
                if (!string.IsNullOrEmpty(clip)) t.Text = clip.TrimEnd('\r', '\n');
            }));
            boutons.Children.Add(Petit("Charger un fichier…", async () =>
            {
                var f = await Boites.ChoisirFichiers(this, "Charger une liste", false,
                    [("Texte ou CSV", ["*.txt", "*.csv", "*.tsv"]), ("Tous", ["*"])]);
                if (f.Count > 0) t.Text = File.ReadAllText(f[0]).TrimEnd('\r', '\n');
            }));
        }

        if (regle is RegleListe or RegleCorrespondances)
            boutons.Children.Add(Petit("Remplir avec les noms actuels", () =>
            {
                // When "sauter" is set, file names lose their extension while folders keep their
                // full name.
                bool sansExt = regle.B("sauter");
                IEnumerable<string> noms = exemples.Select(e => sansExt && !e.EstDossier ? System.IO.Path.GetFileNameWithoutExtension(e.Nom) : e.Nom);
                // For correspondences each name is paired with itself, tab separated, so "a.jpg"
                // becomes "a.jpg\ta.jpg", ready to edit the right side.
                t.Text = string.Join("\n", regle is RegleCorrespondances ? noms.Select(n => n + "\t" + n) : noms);
            }));
        if (regle is RegleCorrespondances corres)
            boutons.Children.Add(Petit("Enregistrer en CSV…", async () =>
            {
                var f = await Boites.Enregistrer(this, "Enregistrer le tableau", "correspondances.csv", "csv", "CSV");
                if (f is not null)
                    File.WriteAllText(f, string.Join("\r\n", corres.Paires().Select(p => $"\"{p.De.Replace("\"", "\"\"")}\";\"{p.Vers.Replace("\"", "\"\"")}\"")), new UTF8Encoding(true));
            }));

        // Pour un script : exemples, vérification et balises.
        if (regle is RegleScript script)
        {
            var exemplesMenu = new MenuFlyout();
            foreach (var (nom, code) in RegleScript.Exemples)
            {
                var item = new MenuItem { Header = nom };
                // Picking an example replaces the whole script, headed by a comment with the
                // example's name.
                item.Click += (_, _) => t.Text = $"// {nom}\n{code}";
                exemplesMenu.Items.Add(item);
            }
            var boutonExemples = new Button { Content = "Exemples" };
            boutonExemples.Flyout = exemplesMenu;
            boutons.Children.Add(boutonExemples);
            boutons.Children.Add(Petit("Vérifier", () =>
            {
                // Checks the working rule, which the text box has already updated through Mettre.
                string err = script.Verifier();
                Boites.Message(this, "Script",
                    err is null ? "Le script est correct." : "Erreur :\n\n" + err);
            }));
            boutons.Children.Add(Petit("Balises…", () => { }));
            ((Button)boutons.Children[^1]).Flyout = MenuBalises(n => Inserer(t, $"balise('{n}')"));
        }

        // Without any helper button the text box is returned alone.
        if (boutons.Children.Count == 0) return t;
        var pile = new StackPanel();
        pile.Children.Add(t);
        pile.Children.Add(boutons);
        return pile;
    }

    private static Button Petit(string texte, Action a)
    {
        var b = new Button { Content = texte, Padding = new Thickness(10, 4), FontSize = 12.5 };
        b.Click += (_, _) => a();
        return b;
    }

    /// Options propres à certaines règles : exemples d'expressions régulières.
    private void Extras()
    {
        // Picking a regex example overwrites "motif" and "remplacement" and rebuilds the form,
        // because the existing text boxes would not pick up values written behind them.
        if (regle is RegleRegex)
        {
            var bouton = new Button { Content = "Exemples d'expressions…", Margin = new Thickness(200, 0, 0, 0) };
            var menu = new MenuFlyout();
            foreach (var (nom, motif, rp) in RegleRegex.Exemples)
            {
                var item = new MenuItem { Header = nom };
                item.Click += (_, _) => { regle.Mettre("motif", motif); regle.Mettre("remplacement", rp); Construire(); };
                menu.Items.Add(item);
            }
            bouton.Flyout = menu;
            formulaire.Children.Insert(0, bouton);
        }

    }

    // ------------------------------------------------------ balises et champs

    private Button BoutonBalises(TextBox t)
    {
        var b = new Button { Content = "Balises…", Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Top };
        // In ordinary text fields a tag is inserted as :name: at the caret.
        b.Flyout = MenuBalises(n => Inserer(t, $":{n}:"));
        ToolTip.SetTip(b, "Ajoute une valeur lue dans le fichier : date de la photo, artiste, taille…\nPour une date, on peut donner le format : :Photo_Date(yyyy-mm-dd):");
        return b;
    }

    private MenuFlyout MenuBalises(Action<string> choisir)
    {
        var menu = new MenuFlyout();
        // The first file is taken when the menu is built and passed to the full tag window.
        var premier = exemples.FirstOrDefault();

        // Tags are shown as one submenu per group, keeping the catalogue's order inside each
        // group.
        foreach (var groupe in Balises.Liste.GroupBy(x => x.Groupe))
        {
            var sous = new MenuItem { Header = groupe.Key };
            foreach (var x in groupe)
            {
                var item = new MenuItem { Header = $"{x.Nom}    {x.Aide}" };
                item.Click += (_, _) => choisir(x.Nom);
                sous.Items.Add(item);
            }
            menu.Items.Add(sous);
        }

        // Liste complète des balises d'un fichier réel, avec leurs valeurs.
        var toutes = new MenuItem { Header = "Voir toutes les balises du 1er fichier…" };
        toutes.Click += (_, _) => FenetreBalises.Montrer(this, premier, balises, reglages, choisir);
        menu.Items.Add(new Separator());
        menu.Items.Add(toutes);

        return menu;
    }

    private static void Inserer(TextBox t, string texte)
    {
        // The caret is clamped to the text length; with "ab", caret 1 and ":x:", the text becomes
        // "a:x:b" and the caret moves to 4, just after the insert.
        int i = Math.Clamp(t.CaretIndex, 0, (t.Text ?? "").Length);
        t.Text = (t.Text ?? "").Insert(i, texte);
        t.CaretIndex = i + texte.Length;
        t.Focus();
    }

    // ------------------------------------------------------------ aperçu

    private void MettreAJourApercu()
    {
        apercu.Children.Clear();

        // La règle en cours de réglage, placée à sa place dans la liste.
        var liste = avant.Select(r => r.Copie()).ToList();
        var essai = regle.Copie();
        essai.Actif = true;
        essai.Si = condition.Text ?? "";
        essai.SiRegex = conditionRegex.IsChecked == true;
        essai.SiInverse = conditionInverse.IsChecked == true;
        liste.Add(essai);

        // Pas plus de 400 noms : assez pour juger, instantané à taper.
        var echantillon = exemples.Take(400)
            .Select(e => new Element { Chemin = e.Chemin, EstDossier = e.EstDossier, Taille = e.Taille, Modifie = e.Modifie, Cree = e.Cree, NouveauNom = e.Nom, NouveauChemin = e.Chemin })
            .ToList();

        // With no files, the rules run on a single sample name instead, and any error from the
        // rules is shown in place of the result.
        if (echantillon.Count == 0)
        {
            string ex = "Exemple de fichier 01.txt";
            try { apercu.Children.Add(Ligne(ex, Renommeur.Essayer(ex, liste, reglages, balises, 0, 1), null)); }
            catch (Exception e) { apercu.Children.Add(Boites.Texte(e.Message, 12.5, false, "hx.Modif")); }
            apercu.Children.Add(Boites.Texte("(Ajoute des fichiers dans la liste pour voir l'aperçu sur les vrais noms.)", 12, false, "hx.Doux"));
            return;
        }

        // An error thrown by a rule replaces the whole preview with its message.
        try { Renommeur.Apercu(echantillon, liste, reglages, balises); }
        catch (Exception e) { apercu.Children.Add(Boites.Texte(e.Message, 12.5, false, "hx.Modif")); return; }

        // Only the first seven results are listed, followed by a count line when more exist.
        foreach (var e in echantillon.Take(7))
            apercu.Children.Add(Ligne(e.Nom, e.NouveauNom, e.Message));
        if (echantillon.Count > 7)
            apercu.Children.Add(Boites.Texte($"… et {exemples.Count - 7} autre(s)", 12, false, "hx.Doux"));
    }

    /// Un exemple : « ancien → nouveau », avec les différences en couleur.
    private static Control Ligne(string a, string b, string message)
    {
        // Shows the old name muted, an arrow, then the new name split into runs by
        // Differences.Runs, with any per-file message appended in the change colour.
        var t = new TextBlock { FontFamily = new FontFamily("Cascadia Mono, Consolas, Inter"), FontSize = 12.5, TextTrimming = TextTrimming.CharacterEllipsis };
        t.Inlines = new Avalonia.Controls.Documents.InlineCollection
        {
            new Avalonia.Controls.Documents.Run(a) { Foreground = Themes.Pinceau("hx.Doux") },
            new Avalonia.Controls.Documents.Run("  →  ") { Foreground = Themes.Pinceau("hx.Adresse") },
        };
        foreach (var s in Differences.Runs(a, b)) t.Inlines.Add(s);
        if (!string.IsNullOrEmpty(message))
            t.Inlines.Add(new Avalonia.Controls.Documents.Run("   " + message) { Foreground = Themes.Pinceau("hx.Modif") });
        return t;
    }
}
