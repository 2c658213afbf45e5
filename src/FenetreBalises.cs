/*
 * Opens a dialog listing every tag with the value it takes for one file, filtered live by a search
 * box. Values are computed once when the dialog is built, and each keystroke then rebuilds the
 * visible rows from that cached list. When a choisir callback is given, double-clicking a row
 * passes the tag name to it and closes the dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using RenommageFacile.Moteur;

namespace RenommageFacile;

/// Liste des balises avec un exemple de valeur, prise sur le fichier donné.
/// Double-cliquer choisit la balise quand une règle l'a demandée.
public static class FenetreBalises
{
    public static void Montrer(Window parent, Element? e, Balises balises, Reglages reglages,
                               Action<string>? choisir = null)
    {
        var f = Boites.Fenetre("Balises" + (e != null ? " de « " + e.Nom + " »" : ""), 760, 620, true);
        var c = new Contexte { Element = e, Balises = balises, Reglages = reglages, Total = 1 };
        var filtre = new TextBox { Watermark = "Chercher une balise…", Margin = new Thickness(0, 0, 0, 8) };
        var liste = new ListBox();
        // A tag whose lookup throws is kept with a null value, which shows as its help text in
        // parentheses in a softer colour.
        var tout = Balises.Liste.Select(x =>
        {
            string? v;
            try { v = balises.Valeur(x.Nom, null, c); } catch { v = null; }
            return (Info: x, Valeur: v);
        }).ToList();
        void Remplir()
        {
            var q = filtre.Text ?? "";
            // An empty query shows every tag; otherwise a case-insensitive match on name, help or
            // group keeps the row.
            liste.ItemsSource = tout.Where(t => q.Length == 0
                || t.Info.Nom.Contains(q, StringComparison.OrdinalIgnoreCase)
                || t.Info.Aide.Contains(q, StringComparison.OrdinalIgnoreCase)
                || t.Info.Groupe.Contains(q, StringComparison.OrdinalIgnoreCase))
                .Select(t =>
                {
                    // The tag name is stored in Tag so the double-click handler can read it back
                    // from the selected row.
                    var g = new Grid { ColumnDefinitions = new ColumnDefinitions("230,*"), Tag = t.Info.Nom };
                    g.Children.Add(Themes.Lier(new TextBlock
                    {
                        Text = ":" + t.Info.Nom + ":",
                        FontFamily = new FontFamily("Cascadia Mono, Consolas"),
                    }, TextBlock.ForegroundProperty, "hx.Adresse"));
                    g.Children.Add(Themes.Lier(new TextBlock
                    {
                        Text = t.Valeur != null ? t.Valeur : "(" + t.Info.Aide + ")",
                        [Grid.ColumnProperty] = 1, TextTrimming = TextTrimming.CharacterEllipsis,
                    }, TextBlock.ForegroundProperty, t.Valeur != null ? "hx.Encre" : "hx.Doux"));
                    return g;
                }).ToList();
        }
        filtre.TextChanged += (_, _) => Remplir();
        Remplir();
        // Double-clic : choisit la balise quand une règle l'a demandée, puis ferme.
        liste.DoubleTapped += (_, _) =>
        {
            // Without a callback a double-click does nothing.
            if (liste.SelectedItem is Grid g && choisir != null)
            {
                choisir((string)g.Tag!);
                f.Close();
            }
        };
        var aide = Boites.Texte(choisir != null
                ? "Double-clic pour ajouter la balise."
                : "Les valeurs vides n'existent pas dans ce fichier.", 12, false, "hx.Doux");
        aide.Margin = new Thickness(0, 8, 0, 0);
        DockPanel.SetDock(filtre, Dock.Top);
        DockPanel.SetDock(aide, Dock.Bottom);
        // Filter and help text are docked top and bottom, and the list, added last, fills the
        // space between.
        f.Content = new DockPanel
        {
            Margin = new Thickness(14),
            Children =
            {
                filtre,
                aide,
                liste,
            },
        };
        f.ShowDialog(parent);
    }
}
