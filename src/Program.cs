/*
 * Chooses a run mode from the command line, checked in a fixed order: a diagnostic run, help text,
 * a windowless rename or undo that returns an exit code, or handing files to an already open
 * window over a named pipe. If none of these ends the process, the Avalonia desktop app starts.
 * Fichiers separates file paths from flags and flag values for every mode, and it reads list files
 * along the way. Main stores the raw arguments in Arguments before any mode runs, so later code
 * can read them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using RenommageFacile.Moteur;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace RenommageFacile;

/// <summary>Point d'entrée. /aide ou /? donne la ligne de commande.</summary>
public static class Program
{
    /// <summary>
    /// EnvoyerALaFenetre connects to a local pipe with this name. If no process is listening on it,
    /// the send fails.
    /// </summary>
    public const string NomTube = "RenommageFacile-ajout";

    public const string Aide =
        "Renommage Facile, en ligne de commande\n\n" +
        "  RenommageFacile <fichiers ou dossiers>              ouvre la fenêtre avec ces fichiers (jokers permis : C:\\Photos\\*.jpg)\n" +
        "  RenommageFacile /prereglage <nom> <fichiers>         charge un préréglage et les fichiers, sans renommer\n" +
        "  RenommageFacile /renommer <nom> <fichiers>           charge, montre l'aperçu et renomme ; la fenêtre se ferme si tout a marché\n" +
        "  RenommageFacile /silencieux /renommer <nom> <fich.>  renomme sans fenêtre ; code de sortie 1 s'il y a un problème\n" +
        "  RenommageFacile /ajouter <fichiers>                  ajoute à la fenêtre déjà ouverte\n" +
        "  RenommageFacile /liste <liste.txt ou .m3u>           ajoute les fichiers d'une liste (un chemin par ligne)\n" +
        "  RenommageFacile /annuler                             défait le dernier renommage (avec /silencieux : sans fenêtre)\n\n" +
        "<nom> = le nom d'un préréglage (ex. « Photos\\Date de la prise de vue ») ou le chemin d'un fichier .rfp.";

    /// <summary>
    /// Stays empty until Main assigns the raw arguments as its first step.
    /// </summary>
    public static string[] Arguments { get; private set; } = [];

    /// <summary>
    /// With -1, the process attaches to its parent's console, so Console output shows up in the
    /// terminal that launched it. The return value is ignored.
    /// </summary>
    [DllImport("kernel32.dll")] private static extern bool AttachConsole(int pid);

    /// <summary>Version du programme = numéro inscrit au projet (par défaut 1.0.0).</summary>
    public static string Version => typeof(Program).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";

    /// <summary>La valeur d'une option (/xxx valeur), peu importe la casse ; null si elle n'y est pas.</summary>
    public static string? Option(string[] args, string nom)
    {
        // Only the first case-insensitive match counts, and the next argument is returned even if
        // it is another flag. For example, ["/renommer","Photos"] gives "Photos", while
        // ["a.jpg","/renommer"] gives null.
        int i = Array.FindIndex(args, a => string.Equals(a, nom, StringComparison.OrdinalIgnoreCase));
        return i < 0 || i + 1 >= args.Length ? null : args[i + 1];
    }
    /// <summary>
    /// Returns true if any of the given names appears anywhere in args, ignoring case and position.
    /// </summary>
    public static bool A(string[] args, params string[] noms) =>
        args.Any(a => noms.Any(n => string.Equals(a, n, StringComparison.OrdinalIgnoreCase)));

    [STAThread]
    public static int Main(string[] args)
    {
        Arguments = args;
        // Mode diagnostic : RenommageFacile --essai <dossier>
        if (args.Length >= 2 && args[0] == "--essai")
        {
            if (OperatingSystem.IsWindows()) AttachConsole(-1);                  // sortie visible dans la console appelante (comme /aide)
            return Essais.Lancer(args[1]);
        }

        if (A(args, "/aide", "--aide", "/?", "-h", "--help"))
        {
            if (OperatingSystem.IsWindows()) AttachConsole(-1);
            Console.WriteLine(Aide);
            return 0;
        }

        // Mode en ligne de commande : pas de fenêtre Avalonia.
        if (A(args, "/silencieux", "--silencieux", "/silent"))
        {
            if (OperatingSystem.IsWindows()) AttachConsole(-1);
            return Silencieux(args);
        }

        // /ajouter : si la fenêtre est déjà ouverte, on lui envoie les fichiers et on ferme.
        if (A(args, "/ajouter", "--ajouter", "/enqueue")
            && EnvoyerALaFenetre(Fichiers(args)))
            return 0;

        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();

    /// <summary>Fichiers et dossiers passés sur la ligne de commande (ce qui ne commence pas par /).</summary>
    public static List<string> Fichiers(string[] args)
    {
        var l = new List<string>();
        // La valeur d'un drapeau (préréglage, liste, capture, thème…) n'est pas un fichier à ajouter.
        string[] valeurATerme = ["/prereglage", "--prereglage", "/preset", "/renommer", "--renommer", "/rename",
            "/liste", "--liste", "/list", "--capture", "--essai-ui", "--theme"];
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i];
            if (valeurATerme.Contains(a, StringComparer.OrdinalIgnoreCase))
            {
                // "--liste" matches through the substring test. Errors while reading the list are
                // swallowed, so an unreadable list adds nothing.
                if (a.Contains("liste", StringComparison.OrdinalIgnoreCase) || a == "/list")
                    if (i + 1 < args.Length)
                        try { l.AddRange(Ajout.LireListe(args[i + 1])); } catch { }
                // Skips the flag's value, so a preset name is never taken for a file.
                i++; continue;
            }
            // A lone / is ambiguous on Unix-like paths. "/home/user/photo.jpg" (20 characters)
            // counts as a path, but "/x.jpg" counts as an option and is dropped.
            bool option = (a.StartsWith('/') || a.StartsWith("--"))
                // Ce qui commence par / mais contient \ ou est assez long est pris pour un chemin.
                && !(a.StartsWith('/') && (a.Contains('\\') || a.Length >= 20));
            if (!option) l.Add(a);
        }
        return l;
    }

    private static int Silencieux(string[] args)
    {
        var reglages = Reglages.Charger();
        try
        {
            // Undo is checked first, so it wins when /renommer is also given.
            if (A(args, "/annuler", "--annuler"))
            {
                var op = Historique.DerniereAnnulable();
                if (op == null) { Console.Error.WriteLine("Rien à annuler."); return 1; }
                var r = Renommeur.Annuler(op);
                Console.WriteLine($"{r.Reussis} remis comme avant, {r.Echecs} échec(s).");
                return r.Echecs == 0 ? 0 : 1;
            }
            var nom = Option(args, "/renommer") ?? Option(args, "--renommer") ?? Option(args, "/rename");
            // Exit codes are 2 for a missing preset name or any exception, and 1 for failures,
            // warnings or nothing to undo.
            if (nom == null) { Console.Error.WriteLine("Il manque /renommer <préréglage>."); return 2; }
            var (regles, filtres) = Prereglages.Charger(nom);
            // Filters from the preset take priority over the saved settings. Paths are
            // de-duplicated ignoring case before elements are built, so the same file is not
            // renamed twice.
            var elements = Ajout.Chemins(Fichiers(args), filtres ?? reglages.Filtres, default)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                .Select(Element.Depuis).ToList();
            var balises = new Balises(reglages);
            // The order matters: the preview computes new names, optional conflict fixes adjust
            // them, Valider counts warnings, and only then does Renommer act.
            Renommeur.Apercu(elements, regles, reglages, balises);
            if (reglages.CorrigerConflitsAuto) Renommeur.CorrigerConflits(elements, reglages);
            int avert = Renommeur.Valider(elements, reglages);
            var resultat = Renommeur.Renommer(elements, reglages, _ => false);
            Console.WriteLine($"{elements.Count} élément(s) : {resultat.Texte}{(avert > 0 ? $", {avert} avertissement(s)" : "")}");
            foreach (var e in resultat.Erreurs) Console.Error.WriteLine("  " + e);
            // Warnings alone give exit code 1, even when every rename succeeded.
            return resultat.Echecs == 0 && avert == 0 ? 0 : 1;
        }
        catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 2; }
    }

    private static bool EnvoyerALaFenetre(List<string> fichiers)
    {
        try
        {
            // The connection waits at most 500 ms. A timeout or any other exception returns false.
            using var tube = new System.IO.Pipes.NamedPipeClientStream(".", NomTube, System.IO.Pipes.PipeDirection.Out);
            tube.Connect(500);
            // Paths are made absolute because the receiving window may have a different working
            // directory. They are joined with newlines and sent as UTF-8.
            byte[] data = Encoding.UTF8.GetBytes(string.Join("\n", fichiers.Select(System.IO.Path.GetFullPath)));
            tube.Write(data);
            return true;
        }
        catch { return false; }                 // pas de fenêtre : deuxième instance normale
    }
}
