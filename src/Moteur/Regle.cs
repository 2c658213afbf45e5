using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>Les sortes de champs du formulaire d'une règle.</summary>
public enum Sorte { Texte, TexteLong, Case, Choix, Entier, Tableau }

/// <summary>Un champ du formulaire d'une règle, avec sa valeur par défaut.</summary>
public sealed class Champ
{
    public string Cle { get; init; } = "";
    public string Libelle { get; init; } = "";
    public Sorte Sorte { get; init; }
    public bool Balises { get; init; }
    public string? Aide { get; init; }
    public (string Valeur, string Libelle)[]? Choix { get; init; }
    public int Min { get; init; } = int.MinValue;
    public int Max { get; init; } = int.MaxValue;
    /// <summary>« cle=v1|v2 » : le champ ne se montre que pour ces valeurs.</summary>
    public string? VisibleSi { get; private set; }
    public string Defaut { get; init; } = "";

    public Champ Si(string condition) { VisibleSi = condition; return this; }

    public static Champ T(string cle, string libelle, string defaut = "", string? aide = null, bool balises = false) =>
        new() { Cle = cle, Libelle = libelle, Sorte = Sorte.Texte, Defaut = defaut, Aide = aide, Balises = balises };
    public static Champ L(string cle, string libelle, string defaut = "") =>
        new() { Cle = cle, Libelle = libelle, Sorte = Sorte.TexteLong, Defaut = defaut };
    public static Champ C(string cle, string libelle, bool defaut = false) =>
        new() { Cle = cle, Libelle = libelle, Sorte = Sorte.Case, Defaut = defaut ? "1" : "0" };
    public static Champ N(string cle, string libelle, int defaut = 0, int min = int.MinValue, int max = int.MaxValue, string? aide = null) =>
        new() { Cle = cle, Libelle = libelle, Sorte = Sorte.Entier, Defaut = defaut.ToString(), Min = min, Max = max, Aide = aide };
    public static Champ X(string cle, string libelle, string defaut, params (string Valeur, string Libelle)[] choix) =>
        new() { Cle = cle, Libelle = libelle, Sorte = Sorte.Choix, Defaut = defaut, Choix = choix };
}

/// <summary>Ce qu'une règle sait du fichier qu'elle renomme.</summary>
public sealed class Contexte
{
    public Element? Element { get; init; }
    public int Index { get; init; }
    public int Total { get; init; }
    public Balises? Balises { get; init; }
    public Reglages? Reglages { get; init; }
    public string CheminActuel => Element?.Chemin ?? "";
    public bool EstDossier => Element?.EstDossier == true;
}

/// <summary>Une règle de renommage : ses options sont du texte, "1"/"0" pour les cases.</summary>
public abstract class Regle
{
    public abstract string Code { get; }
    public abstract string Nom { get; }
    public abstract string Description { get; }
    public abstract Champ[] Champs { get; }
    public abstract string Appliquer(string nom, Contexte c);
    public abstract string Resume();

    /// <summary>Appelée avant chaque passe, avec le nombre de fichiers.</summary>
    public virtual void Debut(int total) { }

    public bool Actif { get; set; } = true;
    public string Si { get; set; } = "";
    public bool SiRegex { get; set; }
    public bool SiInverse { get; set; }
    public string Commentaire { get; set; } = "";
    public Dictionary<string, string> Options { get; set; } = new();

    /// <summary>Vrai si la règle vise ce nom (« Seulement pour »). Vide = tous les fichiers.</summary>
    public bool Concerne(string nom)
    {
        if (string.IsNullOrWhiteSpace(Si)) return true;
        bool oui = SiRegex ? Regex.IsMatch(nom, Si, RegexOptions.IgnoreCase) : Masques.Correspond(nom, Si);
        return oui != SiInverse;
    }

    /// <summary>L'option, ou la valeur par défaut de son champ.</summary>
    public string S(string cle) => Options.TryGetValue(cle, out var v) ? v : Champs.FirstOrDefault(x => x.Cle == cle)?.Defaut ?? "";
    public int I(string cle) => int.TryParse(S(cle), out int n) ? n : 0;
    public bool B(string cle) => S(cle) == "1";

    public void Mettre(string cle, string v) => Options[cle] = v;
    public void Mettre(string cle, bool v) => Options[cle] = v ? "1" : "0";
    public void Mettre(string cle, int v) => Options[cle] = v.ToString();

    public Regle Copie()
    {
        var r = Catalogue.Creer(Code);
        r.Actif = Actif; r.Si = Si; r.SiRegex = SiRegex; r.SiInverse = SiInverse; r.Commentaire = Commentaire;
        r.Options = new Dictionary<string, string>(Options);
        return r;
    }

    /// <summary>Travaille sur le nom sans son extension quand l'option est cochée.</summary>
    protected string SansExt(string nom, Contexte c, Func<string, string> f, string cle = "sauter")
    {
        if (!B(cle)) return f(nom);
        var (b, e) = Noms.Couper(nom, c);
        return f(b) + e;
    }

    protected static string Court(string s, int max) => s.Length <= max ? s : s[..Noms.Bord(s, max - 1, false)] + "…";

    /// <summary>La fin d'un résumé : on dit quand l'extension est touchée aussi.</summary>
    protected string Fin(StringBuilder r)
    {
        if (Champs.Any(x => x.Cle == "sauter") && !B("sauter")) r.Append(", extension comprise");
        return r.ToString();
    }
}
