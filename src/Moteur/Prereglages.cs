using System.Text.Json;
using System.Text.Json.Serialization;

namespace RenommageFacile.Moteur;

/// <summary>Une règle d'un jeu de règles enregistré en JSON.</summary>
public sealed class RegleEnregistree
{
    public string Code { get; set; }
    public bool Actif { get; set; } = true;
    public string Commentaire { get; set; } = "";
    public string Si { get; set; } = "";
    public bool SiRegex { get; set; }
    public bool SiInverse { get; set; }
    public Dictionary<string, string> Options { get; set; } = new();
}

public sealed class Prereglage
{
    public string Programme { get; set; } = "Renommage Facile";
    public int Format { get; set; } = 1;
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Filtres? Filtres { get; set; }
    public List<RegleEnregistree> Regles { get; set; } = new();
}

public static class Prereglages
{
    public const string Extension = ".rfp";
    static readonly JsonSerializerOptions Opt = new() { WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    /// <summary>Le dossier des préréglages : un dossier « Préréglages » à côté du programme s'il y en a un, sinon celui des données.</summary>
    public static string Dossier
    {
        get
        {
            string dans = Path.Combine(AppContext.BaseDirectory, "Préréglages");
            // A folder beside the program takes precedence over the data folder; reading this
            // property creates the folder when it is missing.
            string dest = Directory.Exists(dans) ? dans : Path.Combine(Reglages.DossierDonnees, "Préréglages");
            Directory.CreateDirectory(dest); return dest;
        }
    }

    public static string Texte(IEnumerable<Regle> regles, Filtres? filtres = null)
    {
        var p = new Prereglage { Filtres = filtres };
        foreach (var r in regles) p.Regles.Add(new RegleEnregistree
        {
            Code = r.Code, Actif = r.Actif, Commentaire = r.Commentaire, Si = r.Si, SiRegex = r.SiRegex, SiInverse = r.SiInverse,
            Options = new Dictionary<string, string>(r.Options),
        });
        return JsonSerializer.Serialize(p, Opt);
    }

    /// <summary>Charge un JSON — (la liste de règles, les filtres éventuels). Une règle au code inconnu est sautée : plutôt charger le reste que rien du tout.</summary>
    public static (List<Regle> Regles, Filtres? Filtres) Lire(string texte)
    {
        // The JSON literal "null" gives an empty preset; invalid JSON throws from the serializer.
        var p = JsonSerializer.Deserialize<Prereglage>(texte, Opt) ?? new Prereglage();
        var regles = new List<Regle>();
        foreach (var r in p.Regles)
        {
            Regle R;
            // An unknown code is skipped so that the rest of the preset still loads.
            try { R = Catalogue.Creer(r.Code); } catch { continue; }
            // Fields missing from the JSON come back null and are replaced with empty values.
            R.Actif = r.Actif; R.Commentaire = r.Commentaire ?? ""; R.Si = r.Si ?? ""; R.SiRegex = r.SiRegex; R.SiInverse = r.SiInverse;
            R.Options = r.Options ?? new(); regles.Add(R);
        }
        return (regles, p.Filtres);
    }

    /// <summary>Un nom relatif (« Vidéo\Présentation »), sous-dossiers réels, ou le chemin complet d'un fichier .rfp.</summary>
    public static string CheminDe(string nom)
    {
        // A full path is returned as is, without adding the extension.
        if (System.IO.Path.IsPathFullyQualified(nom)) return nom;
        // Leading separators are removed because Path.Combine would otherwise return a rooted
        // second part and drop Dossier; "Vidéo/Présentation" gives Dossier\Vidéo\Présentation.rfp.
        return Path.Combine(Dossier, nom.Replace('/', '\\').TrimStart('\\') + (nom.EndsWith(Extension, StringComparison.OrdinalIgnoreCase) ? "" : Extension));
    }

    public static void Enregistrer(string nom, IEnumerable<Regle> regles, Filtres? filtres = null)
    {
        string chemin = CheminDe(nom);
        // Creates the subfolders given in the name.
        Directory.CreateDirectory(Path.GetDirectoryName(chemin)!);
        // UTF-8 without a byte order mark.
        File.WriteAllText(chemin, Texte(regles, filtres), new System.Text.UTF8Encoding(false));
    }

    /// <summary>Le fichier, ou un nom dans le dossier (sous-dossiers inclus — sans l'extension).</summary>
    public static (List<Regle> Regles, Filtres? Filtres) Charger(string nomOuChemin)
    {
        // An existing file path takes precedence over a preset name.
        string chemin = File.Exists(nomOuChemin) ? nomOuChemin : CheminDe(nomOuChemin);
        // Falls back to a search of every subfolder by bare name, case-insensitively; with
        // duplicates, the first one enumerated wins.
        if (!File.Exists(chemin))
            chemin = Directory.EnumerateFiles(Dossier, "*" + Extension, SearchOption.AllDirectories).FirstOrDefault(x => string.Equals(Path.GetFileNameWithoutExtension(x), Path.GetFileNameWithoutExtension(nomOuChemin), StringComparison.OrdinalIgnoreCase)) ?? throw new FileNotFoundException("Préréglage introuvable : " + nomOuChemin);
        return Lire(File.ReadAllText(chemin));
    }

    /// <summary>
    /// The name is the path relative to Dossier without the extension, with subfolders, and the
    /// list is sorted with Noms.Naturel.
    /// </summary>
    public static List<(string Nom, string Chemin)> Tous() => Directory.EnumerateFiles(Dossier, "*" + Extension, SearchOption.AllDirectories)
        .Select(f => { string relatif = System.IO.Path.GetRelativePath(Dossier, f); return (relatif[..^Extension.Length], f); })
        .OrderBy(x => x.Item1, Comparer<string>.Create(Noms.Naturel)).ToList();

    /// <summary>Au premier lancement, quelques jeux de règles d'exemple, enregistrés comme des fichiers ordinaires. Installés une fois : ce qui a été supprimé le reste.</summary>
    public static void InstallerExemples()
    {
        string marque = System.IO.Path.Combine(Reglages.DossierDonnees, ".exemples");
        if (System.IO.File.Exists(marque)) return;   // déjà installés une fois
        // If any example fails, the marker is not written, so the next launch retries; examples
        // already saved are kept, since existing files are skipped.
        try
        {
            // pour les photos d'appareil : nommer d'après la date de la prise de vue
            ExempleSiAbsent("Photos\\Date de la prise de vue", P("inserer", ("texte", ":Photo_Date(yyyy-mm-dd hh.nn.ss):"), ("ou", "remplacer")), P("casse", ("mode", "aucun"), ("ext", "min")));
            // pour l'album photo : ranger dans (ou créer) les sous-dossiers année\mois d'après la date
            ExempleSiAbsent("Photos\\Ranger par année et mois", P("dossier", ("modele", ":Photo_Date(yyyy):\\:Photo_Date(mm mmmm):")));
            // pour une série de photos : un nom commun suivi d'un numéro sur trois chiffres
            ExempleSiAbsent("Photos\\Vacances numérotées", P("numeroter", ("modele", "Vacances #"), ("ou", "remplacer"), ("longueur", "3")), P("casse", ("mode", "aucun"), ("ext", "min")));
            // pour la musique : piste, artiste et titre lus dans les balises audio
            ExempleSiAbsent("Musique\\Piste - Artiste - Titre", P("inserer", ("texte", ":Audio_Piste2: - :Audio_Artiste: - :Audio_Titre:"), ("ou", "remplacer")));
            // pour ranger les .mp3 d'une bibliothèque : un dossier « Artiste\Année - Album »
            ExempleSiAbsent("Musique\\Ranger par artiste et album", P("dossier", ("modele", ":Audio_Artiste:\\:Audio_Annee: - :Audio_Album:")));
            // pour les noms téléchargés : retirer les crochets, couper à partir des marqueurs de qualité, nettoyer, puis majuscules aux mots
            ExempleSiAbsent("Films et séries\\Nettoyer un nom téléchargé",
                P("nettoyer", ("crochets", "1")), P("regex", ("motif", @"\b(1080p|720p|2160p|4k|x264|x265|h264|h265|hevc|web-?dl|webrip|bluray|brrip|hdtv|aac|ac3|dts|10bit|proper|repack)\b.*$"), ("remplacement", "")), P("nettoyer"), P("casse", ("mode", "mots")));
            // S01E02 en 1x02
            ExempleSiAbsent("Films et séries\\S01E02 en 1x02", P("regex", ("motif", @"[Ss](\d+)[Ee](\d+)"), ("remplacement", "${1}x$2")));
            // pour le web : sans accents, sans émojis, en minuscules, des tirets à la place des espaces et sans ponctuation
            ExempleSiAbsent("Général\\Propre pour le web", P("nettoyer", ("accents", "1"), ("emojis", "1")), P("casse", ("mode", "min")), P("remplacer", ("chercher", " "), ("remplacer", "-")), P("retirer", ("perso", "'’,;!()[]{}&@#$%^+=~`")));
            // une majuscule en tête de chaque mot, l'extension en minuscules
            ExempleSiAbsent("Général\\Majuscules Aux Mots", P("casse", ("mode", "mots"), ("ext", "min")));
            // les numéros en tête de nom avec le séparateur qui les suit (« 01 - », « 2.05_ », « 14) »)
            ExempleSiAbsent("Général\\Enlever les numéros au début", P("regex", ("motif", @"^\d+\s*[-._ )]*\s*"), ("remplacement", "")));
            // Written only after every example succeeded, so examples the user deleted are not
            // brought back.
            File.WriteAllText(marque, "");
        }
        catch { /* pas de droits sur le dossier : pas d'exemples */ }
    }
    static void ExempleSiAbsent(string nom, params Regle[] regles)
    {
        // An existing file is never overwritten, so a user's edits to an example survive a retry.
        if (!File.Exists(CheminDe(nom))) Enregistrer(nom, regles);
    }
    static Regle P(string code, params (string K, string V)[] o)
    {
        var r = Catalogue.Creer(code);
        // When a key repeats, the later pair overwrites the earlier one.
        foreach (var (k, v) in o) r.Options[k] = v;
        return r;
    }
}
