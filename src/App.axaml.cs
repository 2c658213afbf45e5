/*
 * Starts the Avalonia desktop application and provides the row wrapper and grid cells used by the
 * main window. App adds the Fluent and DataGrid styles, loads the settings, applies a theme and
 * opens FenetrePrincipale with those same settings. LigneRegle exposes a rule to the "Rules" tab
 * and reports each checkbox toggle through its Change callback. Both cell classes follow the
 * Element bound as their DataContext: they unsubscribe from the previous one, subscribe to the new
 * one, and rebuild their display on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;

namespace RenommageFacile;

/// <summary>L'application : le thème Fluent, celui de la grille, les réglages et la fenêtre principale.</summary>
public sealed class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        // The DataGrid ships its own theme, which Fluent does not include, so it is pulled in here
        // from the DataGrid assembly.
        Styles.Add(new StyleInclude(new System.Uri("avares://RenommageFacile/")) { Source = new System.Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Settings are loaded before the theme is applied so the saved theme can act as the
        // fallback; this same instance is then handed to the window.
        var reglages = Moteur.Reglages.Charger();
        // --theme <code> passe avant le thème des réglages, sans le changer.
        Themes.Appliquer(Program.Option(Program.Arguments, "--theme") ?? reglages.Theme);
        // A window is created only under the classic desktop lifetime.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime bureau)
            bureau.MainWindow = new FenetrePrincipale(reglages);
        base.OnFrameworkInitializationCompleted();
    }
}

/// <summary>Une règle de l'onglet « Règles », avec sa case.</summary>
public sealed class LigneRegle
{
    /// <summary>
    /// Invoked after every set of Actif, even when the value does not change.
    /// </summary>
    public System.Action? Change;
    public Moteur.Regle R { get; init; } = null!;
    public int Numero { get; init; }
    public string Nom => R.Nom;
    /// <summary>
    /// Example: Si "*.jpg", SiInverse true and Commentaire "x" give the summary followed by "
    /// [seulement sauf *.jpg]   · x".
    /// </summary>
    public string Resume => R.Resume()
        + (string.IsNullOrWhiteSpace(R.Si) ? "" : "   [seulement " + (R.SiInverse ? "sauf " : "") + R.Si + "]")
        + (string.IsNullOrWhiteSpace(R.Commentaire) ? "" : "   · " + R.Commentaire);
    public bool Actif
    {
        get => R.Actif;
        set { R.Actif = value; Change?.Invoke(); }
    }
}

/// <summary>Case « État » : texte stylé d'après l'état de la ligne.</summary>
public sealed class CelluleEtat : TextBlock
{
    Moteur.Element? e;
    public CelluleEtat()
    {
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
        Margin = new Thickness(8, 0);
        FontSize = 12.5;
    }

    protected override void OnDataContextChanged(System.EventArgs ev)
    {
        base.OnDataContextChanged(ev);
        // A recycled cell must stop listening to the row it showed before, or its refreshes would
        // follow the wrong element.
        if (e is not null) e.PropertyChanged -= Change;
        e = DataContext as Moteur.Element;
        if (e is not null) e.PropertyChanged += Change;
        Refaire();
    }

    void Change(object? s, System.ComponentModel.PropertyChangedEventArgs a)
        => Dispatcher.UIThread.Post(Refaire);

    void Refaire()
    {
        if (e is null) { Text = ""; return; }
        Text = e.TexteEtat;
        // Warnings and failures share one brush and are also drawn semibold; any state not listed
        // gets the muted brush.
        var couleur = e.Etat switch
        {
            Moteur.Etat.Pret => Themes.Pinceau("hx.Texte"),
            Moteur.Etat.Renomme => Themes.Pinceau("hx.Adresse"),
            Moteur.Etat.Avertissement or Moteur.Etat.Echec => Themes.Pinceau("hx.Modif"),
            _ => Themes.Pinceau("hx.Doux"),
        };
        Foreground = couleur;
        FontWeight = e.Etat is Moteur.Etat.Avertissement or Moteur.Etat.Echec
            ? FontWeight.SemiBold : FontWeight.Normal;
        // An empty message removes the tooltip instead of showing an empty one.
        ToolTip.SetTip(this, e.Message.Length > 0 ? e.Message : null);
    }
}

/// <summary>Case « Nouveau nom » : met en couleur les parties changées par rapport à l'original.</summary>
public sealed class CelluleNouveau : TextBlock
{
    readonly Moteur.Reglages reg;
    Moteur.Element? e;
    public CelluleNouveau(Moteur.Reglages r)
    {
        reg = r;
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
        Margin = new Thickness(8, 0);
        TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
    }

    protected override void OnDataContextChanged(System.EventArgs ev)
    {
        base.OnDataContextChanged(ev);
        if (e is not null) e.PropertyChanged -= Change;
        e = DataContext as Moteur.Element;
        if (e is not null) e.PropertyChanged += Change;
        Refaire();
    }

    void Change(object? s, System.ComponentModel.PropertyChangedEventArgs a)
        => Dispatcher.UIThread.Post(Refaire);

    void Refaire()
    {
        // A new collection on each refresh keeps earlier runs from piling up.
        Inlines = new InlineCollection();
        if (e is null) return;
        var nouveau = e.NouveauNom ?? "";
        // Si la cible est dans un autre dossier : le chemin relatif au dossier d'origine.
        var dossierCible = System.IO.Path.GetDirectoryName(e.NouveauChemin ?? "") ?? "";
        // Example: with Dossier C:\a and NouveauChemin C:\a\b\x.txt, the target folder is C:\a\b,
        // so the cell shows b\x.txt; folders are compared ignoring case.
        if (!string.Equals(dossierCible, e.Dossier, System.StringComparison.OrdinalIgnoreCase)
            && e.NouveauChemin?.Length > 0)
        {
            // If the relative path cannot be computed, the plain new name is kept.
            try { nouveau = System.IO.Path.GetRelativePath(e.Dossier, e.NouveauChemin); } catch { }
        }

        // Unchecked rows (muted), rows with highlighting turned off and rows already renamed get a
        // single plain run.
        if (!e.Coche || !reg.SurlignerChangements || e.Etat == Moteur.Etat.Renomme)
        {
            Inlines.Add(new Run(nouveau) { Foreground = Themes.Pinceau(e.Coche ? "hx.Encre" : "hx.Doux") });
        }
        else
        {
            // Differences.Runs compares the original name with the text shown, which may be the
            // relative path.
            foreach (var tr in Differences.Runs(e.Nom, nouveau)) Inlines.Add(tr);
        }
        // Added in both branches, so a manually edited name is flagged whether or not highlighting
        // is on.
        if (e.NomManuel)
            Inlines.Add(new Run("  (à la main)") { Foreground = Themes.Pinceau("hx.Doux"), FontSize = 11 });
    }
}
