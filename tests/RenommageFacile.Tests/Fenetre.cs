using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using RenommageFacile.Moteur;

[assembly: AvaloniaTestApplication(typeof(RenommageFacile.Tests.Fenetre))]

namespace RenommageFacile.Tests;

/// <summary>La vraie fenêtre, sans écran : on l'ouvre comme App, on tape les touches, on clique les menus et on répond aux boîtes.</summary>
public static class Fenetre
{
    static readonly List<Window> ouvertes = [];

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>La fenêtre comme App la construit, avec ces arguments de ligne de commande et les réglages par défaut.</summary>
    public static async Task<FenetrePrincipale> Ouvrir(params string[] args)
    {
        // Une fenêtre laissée ouverte par un essai raté écouterait encore le tube.
        foreach (var w in ouvertes) w.Close();
        File.Delete(Path.Combine(Reglages.DossierDonnees, "reglages.json"));
        File.Delete(Path.Combine(Reglages.DossierDonnees, "dernieres-regles.rfp"));
        return await Rouvrir(args);
    }

    /// <summary>La fenêtre avec ces arguments, et les réglages et les règles gardés à la dernière fermeture.</summary>
    public static async Task<FenetrePrincipale> Rouvrir(params string[] args)
    {
        typeof(Program).GetProperty(nameof(Program.Arguments))!.SetValue(null, args);
        var f = new FenetrePrincipale(Reglages.Charger());
        f.Show();
        ouvertes.Add(f);
        await Attendre();
        return f;
    }

    /// <summary>Laisse tourner la fenêtre jusqu'à ce que la condition soit vraie (5 s au plus).</summary>
    public static async Task Jusqua(Func<bool> condition)
    {
        for (int i = 0; i < 250 && !condition(); i++) await Attendre(20);
        if (!condition()) throw new TimeoutException();
    }

    public static async Task Attendre(int ms = 50)
    {
        Dispatcher.UIThread.RunJobs();
        await Task.Delay(ms);
        Dispatcher.UIThread.RunJobs();
    }

    public static void Touche(this Window f, Key k, RawInputModifiers m = RawInputModifiers.None)
    {
        f.KeyPress(k, m, PhysicalKey.None, null);
        f.KeyRelease(k, m, PhysicalKey.None, null);
    }

    static string Texte(object? o) => (o as string ?? "").Replace("_", "");

    /// <summary>Clique un menu par ses titres (sans les _), dans la barre de menus ou dans un menu contextuel.</summary>
    public static void Menu(this Control racine, params string[] titres)
    {
        IEnumerable<object?> items = racine is ItemsControl ic ? ic.Items : racine.GetLogicalDescendants().OfType<Menu>().First().Items;
        MenuItem? m = null;
        foreach (string t in titres)
        {
            m = items.OfType<MenuItem>().First(x => Texte(x.Header) == t);
            items = m.Items;
        }
        m!.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
    }

    /// <summary>La dernière boîte ouverte par cette fenêtre.</summary>
    public static async Task<Window> Boite(this Window parent)
    {
        await Jusqua(() => parent.OwnedWindows.Any(w => w.IsVisible));
        return parent.OwnedWindows.Last(w => w.IsVisible);
    }

    public static void Cliquer(this Control w, string bouton)
    {
        var boutons = w.GetLogicalDescendants().OfType<Button>().ToList();
        var b = boutons.FirstOrDefault(b => b.Content as string == bouton)
            ?? throw new InvalidOperationException($"Pas de bouton « {bouton} » : " + string.Join(" | ", boutons.Select(x => x.Content))
                + " ; " + string.Join(" | ", w.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text)));
        b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>Clique un bouton de la boîte qui s'ouvre, et rend son texte.</summary>
    public static async Task<string> Repondre(this Window parent, string bouton)
    {
        var w = await parent.Boite();
        string texte = string.Join("\n", w.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
        w.Cliquer(bouton);
        await Jusqua(() => !w.IsVisible);
        return texte;
    }

    /// <summary>Tape une réponse dans la boîte de Boites.Demander, puis OK.</summary>
    public static async Task Ecrire(this Window parent, string reponse)
    {
        var w = await parent.Boite();
        w.GetLogicalDescendants().OfType<TextBox>().First().Text = reponse;
        w.Cliquer("OK");
        await Jusqua(() => !w.IsVisible);
    }

    public static async Task<string> PressePapiers(this Window f) => await Boites.LirePressePapiers(f);
}
