using Avalonia.Media;
using Avalonia.Controls.Documents;

namespace RenommageFacile;

/// Affiche le nouveau nom en mettant en valeur ce qui a changé.
public static class Differences
{
    public static IEnumerable<Run> Runs(string a, string b)
    {
        a ??= "";
        b ??= "";
        // Commun au début et à la fin, le reste est ce qui a été changé.
        var debut = 0;
        while (debut < a.Length && debut < b.Length && a[debut] == b[debut])
            debut++;
        var fin = 0;
        // Bounded by what is left after the prefix, so the two ends never overlap: "aa" to "aaa"
        // gives debut 2 and fin 0, with "a" as the changed part.
        while (fin < a.Length - debut && fin < b.Length - debut
           && a[a.Length - 1 - fin] == b[b.Length - 1 - fin])
            fin++;
        var encre = Themes.Pinceau("hx.Encre");
        if (debut > 0)
            yield return new Run(b[..debut]) { Foreground = encre };
        // Skipped when b only lost characters or is unchanged, because no new text is left to
        // highlight.
        if (b.Length - fin > debut)
            yield return new Run(b[debut..^fin]) { Foreground = Themes.Pinceau("hx.Texte"), FontWeight = FontWeight.SemiBold };
        if (fin > 0)
            yield return new Run(b[^fin..]) { Foreground = encre };
    }
}
