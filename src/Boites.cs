using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;

namespace RenommageFacile;

/// <summary>Les petites boîtes de dialogue, le presse-papiers, les choix de fichiers, et ce qu'on confie à Windows.</summary>
public static class Boites
{
    /// <summary>L'icône des fenêtres ; null si elle ne se charge pas.</summary>
    public static WindowIcon? Icone()
    {
        try { return new WindowIcon(AssetLoader.Open(new Uri("avares://RenommageFacile/logo.ico"))); }
        catch { return null; }
    }

    public static Window Fenetre(string titre, double largeur, double hauteur, bool redimensionnable)
    {
        var w = new Window
        {
            Title = titre, Width = largeur, Height = hauteur, CanResize = redimensionnable, Icon = Icone(),
            ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        // Une fenêtre mise à la hauteur de son contenu oublie la hauteur donnée.
        w.PropertyChanged += (_, e) => { if (e.Property == Window.SizeToContentProperty && w.SizeToContent.HasFlag(SizeToContent.Height)) w.ClearValue(Window.HeightProperty); };
        return Themes.Lier(w, Window.BackgroundProperty, "hx.Fond");
    }

    public static TextBlock Texte(string texte, double taille, bool gras, string cleCouleur) =>
        Themes.Lier(new TextBlock { Text = texte, FontSize = taille, FontWeight = gras ? FontWeight.SemiBold : FontWeight.Normal, TextWrapping = TextWrapping.Wrap },
            TextBlock.ForegroundProperty, cleCouleur);

    public static Button Bouton(string texte, Action a, bool principal = false)
    {
        var b = new Button { Content = texte, Padding = new Thickness(14, 5) };
        if (principal)
        {
            b.Background = Themes.Accent;
            b.Foreground = Brushes.White;
        }
        b.Click += (_, _) => a();
        return b;
    }

    /// <summary>Une boîte modale : le texte du bouton cliqué, null si on la ferme.</summary>
    public static Task<string?> Message(Window parent, string titre, string texte, params string[] boutons)
    {
        var w = Fenetre(titre, 560, 200, false);
        var ligne = Ligne();
        foreach (string b in boutons.Length > 0 ? boutons : ["OK"])
            ligne.Children.Add(Bouton(b, () => w.Close(b), ligne.Children.Count == 0));
        return Montrer<string?>(w, parent, Texte(texte, 13.5, false, "hx.Encre"), ligne);
    }

    /// <summary>Demande un texte : null si on annule.</summary>
    public static async Task<string?> Demander(Window parent, string titre, string question, string defaut)
    {
        var w = Fenetre(titre, 560, 200, false);
        var t = new TextBox { Text = defaut };
        void Ok() => w.Close(t.Text ?? "");
        t.KeyDown += (_, e) => { if (e.Key == Key.Enter) Ok(); };
        w.Opened += (_, _) => { t.Focus(); t.SelectAll(); };
        return await Montrer<string?>(w, parent, Texte(question, 13.5, false, "hx.Encre"), t, Ligne(Bouton("OK", Ok, true), Bouton("Annuler", () => w.Close(null))));
    }

    static StackPanel Ligne(params Control[] boutons)
    {
        var l = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        l.Children.AddRange(boutons);
        return l;
    }

    static Task<T> Montrer<T>(Window w, Window parent, params Control[] contenu)
    {
        w.SizeToContent = SizeToContent.Height;
        var pile = new StackPanel { Margin = new Thickness(20), Spacing = 14 };
        pile.Children.AddRange(contenu);
        w.Content = pile;
        w.KeyDown += (_, e) => { if (e.Key == Key.Escape) w.Close(); };
        return w.ShowDialog<T>(parent);
    }

    public static async Task<string> LirePressePapiers(Visual parent)
    {
        var pp = TopLevel.GetTopLevel(parent)?.Clipboard;
        return (pp == null ? null : await pp.TryGetTextAsync()) ?? "";
    }

    public static async Task MettrePressePapiers(Visual parent, string texte)
    {
        var pp = TopLevel.GetTopLevel(parent)?.Clipboard;
        if (pp != null) await pp.SetTextAsync(texte);
    }

    public static async Task<List<string>> ChoisirFichiers(Visual parent, string titre, bool plusieurs, params (string Nom, string[] Motifs)[] sortes)
    {
        var choix = await TopLevel.GetTopLevel(parent)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = titre,
            AllowMultiple = plusieurs,
            FileTypeFilter = sortes.Length == 0 ? null : sortes.Select(s => new FilePickerFileType(s.Nom) { Patterns = s.Motifs }).ToList(),
        });
        return Locaux(choix);
    }

    public static async Task<List<string>> ChoisirDossiers(Visual parent, string titre)
    {
        var choix = await TopLevel.GetTopLevel(parent)!.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = titre });
        return Locaux(choix);
    }

    /// <summary>Le chemin où enregistrer ; null si on annule.</summary>
    public static async Task<string?> Enregistrer(Visual parent, string titre, string nomPropose, string ext, string description)
    {
        var f = await TopLevel.GetTopLevel(parent)!.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = titre,
            SuggestedFileName = nomPropose,
            DefaultExtension = ext,
            ShowOverwritePrompt = true,
            FileTypeChoices = [new FilePickerFileType(description) { Patterns = ["*." + ext] }],
        });
        return f?.TryGetLocalPath();
    }

    static List<string> Locaux(IEnumerable<IStorageItem> l) => l.Select(x => x.TryGetLocalPath()).OfType<string>().ToList();

    /// <summary>Ouvre avec le programme de Windows pour ce fichier, ou avec le programme donné.</summary>
    public static void Ouvrir(string chemin, string? programme = null) =>
        Lancer(programme == null ? new ProcessStartInfo(chemin) { UseShellExecute = true } : new ProcessStartInfo(programme, "\"" + chemin + "\"") { UseShellExecute = true });

    public static void MontrerDansExplorateur(string chemin) => Lancer(new ProcessStartInfo("explorer.exe", "/select,\"" + chemin + "\""));

    public static void Proprietes(string chemin) => Lancer(new ProcessStartInfo(chemin) { UseShellExecute = true, Verb = "properties" });

    /// <summary>Un programme qui ne démarre pas ne ferme pas la fenêtre.</summary>
    static void Lancer(ProcessStartInfo psi)
    {
        try { Process.Start(psi); }
        catch { /* rien à ouvrir */ }
    }

    /// <summary>À la corbeille de Windows ; lance une exception si ça ne marche pas.</summary>
    public static void Corbeille(string chemin) => Moteur.Renommeur.Jeter(chemin, true);

    /// <summary>Un raccourci « Renommage Facile - nom » sur le Bureau, qui lance le programme avec ces arguments.</summary>
    public static void Raccourci(string nom, string arguments)
    {
        string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Renommage Facile - " + nom.Replace('\\', ' ') + ".lnk");
        string exe = Environment.ProcessPath ?? "";
        string ps = $"$s=(New-Object -ComObject WScript.Shell).CreateShortcut('{lnk.Replace("'", "''")}');$s.TargetPath='{exe.Replace("'", "''")}';$s.Arguments='{arguments.Replace("'", "''")}';$s.Save()";
        var psi = new ProcessStartInfo("powershell.exe") { CreateNoWindow = true, UseShellExecute = false, ArgumentList = { "-NoProfile", "-Command", ps } };
        try { Process.Start(psi)?.WaitForExit(8000); }
        catch { /* pas de PowerShell : pas de raccourci */ }
    }
}
