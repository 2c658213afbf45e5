/*
 * Runs a user-written JavaScript snippet through Jint to compute each new name. Debut creates one
 * engine per run with memory, statement, recursion and timeout limits, parses the script once, and
 * creates a shared etat object. Appliquer then sets the per-item variables and helper functions,
 * runs the parsed script and reads back nom. A parse error is stored and reported on every item
 * rather than when the run starts.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native;

namespace RenommageFacile.Moteur;

public sealed class RegleScript : Regle
{
    public override string Code => "script";
    public override string Nom => "Script";
    public override string Description => "Pour aller plus loin : un petit programme en JavaScript qui change la variable « nom ». Des exemples sont dans le menu.";

    /// <summary>
    /// Ready-made snippets that rely on the variables and helpers Appliquer defines, such as
    /// balise, zeros, etat, base and ext.
    /// </summary>
    public static readonly (string Nom, string Code)[] Exemples =
    [
        ("Mettre en minuscules", "nom = nom.toLowerCase();"),
        ("Numéro de rang au début", "nom = zeros(rang, 3) + ' - ' + nom;"),
        ("Date de la photo, sinon date du fichier", "var d = balise('Photo_Date', 'yyyy-mm-dd hh.nn.ss');\nif (!d) d = balise('Fichier_DateModif', 'yyyy-mm-dd hh.nn.ss');\nnom = d + ext;"),
        ("Inverser « Nom, Prénom »", "var m = base.match(/^(.+?),\\s*(.+)$/);\nif (m) nom = m[2] + ' ' + m[1] + ext;"),
        ("Compter les fichiers pareils", "etat.vus = etat.vus || {};\nvar k = base.toLowerCase();\netat.vus[k] = (etat.vus[k] || 0) + 1;\nif (etat.vus[k] > 1) nom = base + ' (' + etat.vus[k] + ')' + ext;"),
        ("Musique : Piste - Artiste - Titre", "var t = balise('Audio_Titre'), a = balise('Audio_Artiste'), p = balise('Audio_Piste2');\nif (t && a) nom = (p ? p + ' - ' : '') + a + ' - ' + t + ext;"),
        ("Taille en Mo à la fin", "nom = base + ' [' + balise('Fichier_TailleMo') + ' Mo]' + ext;"),
        ("Enlever les accents", "nom = sansAccents(nom);"),
        ("Inverser l'ordre des mots", "nom = base.split(' ').reverse().join(' ') + ext;"),
        ("Pair ou impair", "nom = (rang % 2 == 0 ? 'pair' : 'impair') + ' - ' + nom;"),
    ];

    public override Champ[] Champs { get; } = [
        Champ.L("code", "Script (JavaScript)", "// « nom » contient le nom actuel avec l'extension.\n// Change-le, et c'est tout.\nnom = nom.toLowerCase();")
    ];

    private Prepared<Acornima.Ast.Script>? prepare;
    private JsValue etat = JsValue.Undefined;
    private Engine? moteur;
    private string? erreurCompilation;

    public override void Debut(int total)
    {
        prepare = null;
        erreurCompilation = null;
        // The same engine is reused for every item of the run, so global variables set by the
        // script outlive a single item.
        moteur = new Engine(o => o.LimitMemory(64_000_000).MaxStatements(2_000_000).LimitRecursion(200).TimeoutInterval(TimeSpan.FromSeconds(2)));
        // etat is an empty object made in this engine and set again on each item, so scripts can
        // keep counters across items, as the duplicate-counting example does.
        etat = moteur.Evaluate("({})");
        try { prepare = Engine.PrepareScript(Bloc(S("code"))); }
        catch (Exception ex) { erreurCompilation = ex.Message; }
    }

    /// <summary>
    /// Wraps the code in a block; the newline before the closing brace stops a trailing // comment
    /// from swallowing it.
    /// </summary>
    private static string Bloc(string code) => "{" + code + "\n}";

    /// <summary>
    /// Parses without running and returns the parser message, or null; it touches no field, so it
    /// works without Debut.
    /// </summary>
    public string? Verifier()
    {
        try { Engine.PrepareScript(Bloc(S("code"))); return null; }
        catch (Exception ex) { return ex.Message; }
    }

    public override string Appliquer(string nom, Contexte c)
    {
        // Starts lazily when Appliquer is called without Debut.
        if (moteur == null) Debut(c.Total);
        if (erreurCompilation != null) throw new ErreurRegle("Erreur dans le script : " + erreurCompilation);

        var (b, e) = Noms.Couper(nom, c);
        var m = moteur!;
        m.SetValue("nom", nom);
        m.SetValue("base", b);
        m.SetValue("ext", e);
        m.SetValue("chemin", c.CheminActuel);
        m.SetValue("dossier", c.Element?.Dossier ?? "");
        m.SetValue("rang", c.Index + 1);
        m.SetValue("total", c.Total);
        m.SetValue("estDossier", c.EstDossier);
        m.SetValue("etat", etat);
        // An empty format is passed as null, and a context without tags gives an empty string.
        m.SetValue("balise", new Func<string, string, string>((n, f) => c.Balises?.Valeur(n, string.IsNullOrEmpty(f) ? null : f, c) ?? ""));
        m.SetValue("sansAccents", new Func<string, string>(RegleNettoyer.SansAccents));
        // JS numbers arrive as double; the value is truncated to long and left-padded, so zeros(7,
        // 3) gives '007'.
        m.SetValue("zeros", new Func<double, double, string>((n, l) => ((long)n).ToString().PadLeft((int)l, '0')));
        m.SetValue("majMots", new Func<string, string>(t => Dates.Fr.TextInfo.ToTitleCase((t ?? "").ToLower(Dates.Fr))));
        m.SetValue("existe", new Func<string, bool>(p => File.Exists(p) || Directory.Exists(p)));
        m.SetValue("lireTexte", new Func<string, double, string>((p, n) =>
        {
            // Reads at most n lines, or 1000 when n is zero or less; any read error gives an empty
            // string.
            try { return string.Join("\n", File.ReadLines(p).Take(n <= 0 ? 1000 : (int)n)); }
            catch { return ""; }
        }));
        try
        {
            m.Execute(prepare!.Value);
            JsValue val = m.GetValue("nom");
            // If the script leaves nom null or undefined, the original name is kept; any other
            // value is converted with ToString.
            return val.IsNull() || val.IsUndefined() ? nom : val.ToString();
        }
        catch (Exception ex) { throw new ErreurRegle("Erreur dans le script : " + ex.Message); }
    }

    public override string Resume()
    {
        // The summary shows the first non-blank line that is not a // comment, cut to 60
        // characters.
        string? premiereLigne = S("code").Replace("\r", "").Split('\n').FirstOrDefault(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("//"));
        return "Script : " + Court(premiereLigne?.Trim() ?? "", 60);
    }
}
