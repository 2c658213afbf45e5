using System.Runtime.CompilerServices;
using RenommageFacile.Moteur;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenommageFacile.Tests;

/// <summary>Les essais n'écrivent jamais dans le vrai dossier des données ; les programmes Windows sont ceux de stubs/.</summary>
static class Outils
{
    [ModuleInitializer]
    internal static void Preparer()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dossier("donnees"));
        string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>Un dossier neuf, au chemin assez long pour que Program.Fichiers le prenne pour un chemin.</summary>
    public static string Dossier(string nom = "essai")
    {
        string d = Path.Combine(Path.GetTempPath(), "renommage-facile-essais", nom + "-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(d);
        return d;
    }

    public static string Fichier(string dossier, string nom, string contenu = "x")
    {
        string p = Path.Combine(dossier, nom);
        Directory.CreateDirectory(Path.GetDirectoryName(p)!);
        File.WriteAllText(p, contenu);
        return p;
    }

    public static Regle R(string code, params (string, string)[] o)
    {
        var r = Catalogue.Creer(code);
        foreach (var (k, v) in o) r.Options[k] = v;
        return r;
    }

    /// <summary>Aperçu puis renommage sur le disque, comme le fait le programme.</summary>
    public static Resultat Renommer(List<Element> l, Reglages reg, params Regle[] regles)
    {
        Renommeur.Apercu(l, regles, reg, new Balises(reg));
        return Renommeur.Renommer(l, reg);
    }

    public static List<Element> Elements(params string[] chemins) => chemins.Select(Element.Depuis).ToList();

    /// <summary>Lance Program.Main comme en console ; rend le code de sortie et ce qui a été écrit.</summary>
    public static (int Code, string Sortie) Lancer(params string[] args)
    {
        var avant = (Console.Out, Console.Error);
        var sortie = new StringWriter();
        Console.SetOut(sortie); Console.SetError(sortie);
        try { return (Program.Main(args), sortie.ToString()); }
        finally { Console.SetOut(avant.Out); Console.SetError(avant.Error); }
    }
}
