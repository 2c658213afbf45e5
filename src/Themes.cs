using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Styling;
using System;
using System.Collections.Generic;

namespace RenommageFacile;

/// <summary>Thèmes de l'interface (menu Affichage). Les pinceaux vivent dans les
/// ressources de l'Application.</summary>
public static class Themes
{
    public static readonly (string Code, string Nom)[] Liste =
    [
        ("bleu", "Bleu nuit"),
        ("clair", "Clair"),
        ("sombre", "Sombre"),
    ];

    /// <summary>
    /// Index i of each palette is the colour for Cles[i]. A new key needs a colour in every
    /// palette, or Appliquer goes out of range.
    /// </summary>
    private static readonly string[] Cles =
        ["hx.Fond", "hx.Barre", "hx.Colonne", "hx.Vue", "hx.Encre", "hx.Doux", "hx.Filet",
         "hx.Adresse", "hx.Modif", "hx.Selection", "hx.Curseur", "hx.Zero", "hx.Texte", "hx.Entete"];
    /// <summary>Une couleur par clé de Cles, dans le même ordre.</summary>
    private static readonly Dictionary<string, string[]> Palettes = new()
    {
        ["bleu"] = ["#13233A", "#0F1D31", "#172A45", "#102036", "#E8EFF8", "#A9BBD3", "#2A4366",
                    "#7FA7D9", "#FF9A5C", "#2D5C93", "#D9622F", "#5E7594", "#BFE0A6", "#0C192B"],
        ["clair"] = ["#FFFFFF", "#F4F3EF", "#FAF8F4", "#FFFFFF", "#2A1A12", "#6B5A4E", "#E2D8CC",
                     "#2E5E9E", "#C0392B", "#CFE0F7", "#B8471F", "#B0A79E", "#3E6B2E", "#F4F3EF"],
        ["sombre"] = ["#1F2023", "#18191C", "#232428", "#1B1C1F", "#ECECEC", "#A8A8AE", "#34363B",
                      "#8AB4F8", "#FF8A50", "#3A4A63", "#D9622F", "#5C5D63", "#A8D08D", "#151618"],
    };

    public static string Actuel { get; private set; } = "bleu";

    /// <summary>Applique un thème (bleu si le code est inconnu) puis prévient via Change.</summary>
    public static void Appliquer(string code)
    {
        // A null code also falls back to "bleu".
        if (!Palettes.ContainsKey(code ?? "")) code = "bleu";
        Actuel = code;
        var app = Application.Current;
        // With no Application, Actuel is still updated, but no brush changes and Change is not
        // raised.
        if (app == null) return;
        var c = Palettes[code];
        for (int i = 0; i < Cles.Length; i++)
            app.Resources[Cles[i]] = new SolidColorBrush(Color.Parse(c[i]));
        // Only "clair" uses the light variant; every other theme is dark.
        app.RequestedThemeVariant = code == "clair" ? ThemeVariant.Light : ThemeVariant.Dark;
        Change?.Invoke();
    }
    public static event Action? Change;

    public static T Lier<T>(this T c, AvaloniaProperty propriete, string cle) where T : Control
    {
        c.Bind(propriete, c.GetResourceObservable(cle));
        return c;
    }

    /// <summary>Pinceau d'un thème, repli neutre si clé absente.</summary>
    public static IBrush Pinceau(string cle) =>
        Application.Current?.Resources.TryGetValue(cle, out var r) == true && r is IBrush b ? b : Brushes.Gray;

    /// <summary>Orange d'accent, identique dans tous les thèmes.</summary>
    public static readonly IBrush Accent = new SolidColorBrush(Color.Parse("#C4521F"));
}
