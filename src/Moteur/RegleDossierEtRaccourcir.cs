using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RenommageFacile.Moteur;

public sealed class RegleDossier : Regle
{
    public override string Code => "dossier";
    public override string Nom => "Ranger dans des dossiers";
    public override string Description => "Déplace le fichier dans un dossier fait à partir des balises. Ex. : « :Photo_Date(yyyy):\\:Photo_Date(mm): » range les photos par année puis par mois. Les dossiers manquants sont créés.";

    public override string Appliquer(string nom, Contexte c)
    {
        // Each segment split on \ or / is expanded through the tags, or kept literal if the
        // context has none. It is trimmed of spaces and trailing dots, and characters invalid in
        // file names become '_'. A segment left empty takes the 'vide' value, and any segment
        // still empty is dropped.
        string[] parties = [.. S("modele").Split('\\', '/').Select(x =>
        {
            string v = (c.Balises?.Remplacer(x, c) ?? x).Trim().TrimEnd('.');
            foreach (char ch in Path.GetInvalidFileNameChars()) v = v.Replace(ch, '_');
            return v.Length > 0 ? v : S("vide");
        }).Where(x => x.Length > 0)];
        string rel = string.Join("\\", parties);
        // Only the file-name part of the current name is kept, so any folder already in it is
        // replaced by the built one.
        string fichier = Path.GetFileName(nom.Replace('/', '\\'));
        // Example: a template giving '2021' with name 'a.jpg' combines to 2021 then a.jpg for
        // 'ici', the same under '..' for 'parent', or under dossierBase for 'absolu'.
        return S("base") switch
        {
            "parent" => Path.Combine("..", rel, fichier),
            "absolu" => Path.Combine(S("dossierBase"), rel, fichier),
            _ => Path.Combine(rel, fichier),
        };
    }

    public override string Resume()
    {
        string rel = Court(S("modele"), 50);
        string ou = S("base") switch { "parent" => " (à côté du dossier actuel)", "absolu" => " sous " + Court(S("dossierBase"), 30), _ => "" };
        return $"Ranger dans « {rel} »{ou}";
    }

    public override Champ[] Champs { get; } = [
        Champ.T("modele", "Dossier", ":Photo_Date(yyyy):\\:Photo_Date(mm):", "Des balises et des \\ pour les sous-dossiers", true),
        Champ.X("base", "À partir de", "ici", ("ici", "Le dossier actuel du fichier"), ("parent", "Le dossier au-dessus"), ("absolu", "Ce dossier précis")),
        Champ.T("dossierBase", "Dossier précis", @"C:\Rangement").Si("base=absolu"),
        Champ.T("vide", "Si une balise est vide", "Autres", "Nom du dossier quand il manque une valeur"),
    ];
}

public sealed class RegleRaccourcir : Regle
{
    public override string Code => "raccourcir";
    public override string Nom => "Raccourcir";
    public override string Description => "Coupe les noms trop longs à une longueur maximale, sans couper un mot en deux si on veut.";

    /// <summary>
    /// The body receives the name that SansExt hands it, and the 'sauter' key is passed to SansExt
    /// with it.
    /// </summary>
    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, s =>
    {
        int max = I("max");
        if (s.Length <= max) return s;
        string marque = S("marque");
        // Room left for kept text beside the marker, clamped to at least 1 so that a marker longer
        // than max still keeps a character. Example: with max 60 and '…', 59 remain; 'bouts' keeps
        // 30 from the start and 29 from the end.
        int reste = Math.Max(1, max - marque.Length);
        return S("garder") switch
        {
            "fin" => marque + Droite(reste),
            "bouts" => Gauche(reste - reste / 2) + marque + Droite(reste / 2),
            _ => Gauche(reste) + marque,
        };

        string Gauche(int n)
        {
            // The cut position is first adjusted by Noms.Bord before slicing.
            n = Noms.Bord(s, n, false);
            string r = s[..n];
            // When the cut lands inside a word, it backs up to the last space, but only if that
            // space lies past half the kept length, so a single very long word is still cut.
            if (B("mots") && n < s.Length && char.IsLetterOrDigit(s[n]))
            {
                int mot = r.LastIndexOf(' ');
                if (mot > n / 2) r = r[..mot];
            }
            // Trailing spaces and punctuation are stripped so the marker does not follow a
            // separator.
            return r.TrimEnd(' ', '-', '_', ',', '.');
        }
        string Droite(int n)
        {
            // Mirrors Gauche: the kept length becomes a start index for Noms.Bord, then goes back
            // to a count from the end.
            n = s.Length - Noms.Bord(s, s.Length - n, true);
            string r = s[^n..];
            // Looks at the character just before the kept tail; if it continues a word, text up to
            // the first space is dropped when that space falls in the first half of the tail.
            if (B("mots") && s.Length - n - 1 >= 0 && char.IsLetterOrDigit(s[s.Length - n - 1]))
            {
                int mot = r.IndexOf(' ');
                if (mot >= 0 && mot < n / 2) r = r[(mot + 1)..];
            }
            return r.TrimStart(' ', '-', '_', ',', '.');
        }
    }, "sauter");

    public override string Resume() => Fin(new StringBuilder($"Raccourcir à {I("max")} caractères"));

    public override Champ[] Champs { get; } = [
        Champ.N("max", "Longueur maximale", 60, 1, 255),
        Champ.X("garder", "Garder", "debut", ("debut", "Le début"), ("fin", "La fin"), ("bouts", "Le début et la fin")),
        Champ.T("marque", "Ajouter à la coupure", "…"),
        Champ.C("mots", "Ne pas couper un mot en deux", true),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}
