using System.Text;
using System.Text.Json;

namespace RenommageFacile.Moteur;

/// <summary>Les filtres d'ajout : ce qu'on prend quand on ajoute un dossier.</summary>
public sealed class Filtres
{
    public bool FichiersDesDossiers { get; set; } = true;
    public bool DossiersCommeElements { get; set; }
    public bool SousDossiers { get; set; } = true;
    public bool SauterRacines { get; set; }
    public bool Caches { get; set; }
    public bool Systeme { get; set; }
    public bool MasqueSurNomSeulement { get; set; } = true;
    public string Inclure { get; set; } = "*";
    public string Exclure { get; set; } = "";
    public string Regex { get; set; } = "";
    public long TailleMin { get; set; }
    public long TailleMax { get; set; }

    public Filtres Copie() => (Filtres)MemberwiseClone();
}

/// <summary>Les réglages du programme, gardés en JSON dans le dossier des données.</summary>
public sealed class Reglages
{
    /// <summary>Le dossier des données de l'utilisateur (réglages, historique, préréglages). Créé s'il manque.</summary>
    public static string DossierDonnees
    {
        get
        {
            string d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Renommage Facile");
            Directory.CreateDirectory(d); return d;
        }
    }

    private static string Fichier => Path.Combine(DossierDonnees, "reglages.json");

    // fenêtre
    public double Largeur { get; set; } = 1200;
    public double Hauteur { get; set; } = 780;
    public bool Maximise { get; set; }
    public bool PremierPlan { get; set; }
    public string Theme { get; set; } = "bleu";
    public List<string> Colonnes { get; set; } = ["Etat", "Nom", "NouveauNom", "Dossier", "Taille", "Modifie"];
    public bool AnalyseParLigne { get; set; }

    // aperçu
    public bool ApercuAuto { get; set; } = true;
    public bool ValiderAuto { get; set; } = true;
    public bool CorrigerConflitsAuto { get; set; }
    public bool SurlignerChangements { get; set; } = true;
    public bool TriNaturel { get; set; } = true;

    // renommage
    public bool MessageApres { get; set; }
    public bool FermerApres { get; set; }
    public bool DecocherReglesApres { get; set; }
    public bool ViderReglesApres { get; set; }
    public bool ViderFichiersApres { get; set; }
    public bool EnleverRenommesApres { get; set; }
    public bool Ecraser { get; set; }
    public bool ConfirmerEcrasement { get; set; } = true;
    public bool CorbeillePourEcrases { get; set; } = true;
    public bool CheminsLongs { get; set; }
    /// <summary>Vide = renommer ; sinon le dossier où copier les fichiers avec leur nouveau nom.</summary>
    public string ModeCopie { get; set; } = "";

    // noms et balises
    public bool DossiersAvecExtension { get; set; }
    public bool PointAuDebutEstExtension { get; set; }
    public bool BalisesActives { get; set; } = true;
    public string FormatDate { get; set; } = "yyyy-mm-dd";
    public string FormatHeure { get; set; } = "hh.nn.ss";

    // général
    public bool GarderRegles { get; set; } = true;
    public Filtres Filtres { get; set; } = new();

    /// <summary>Un fichier manquant ou illisible donne les réglages par défaut.</summary>
    public static Reglages Charger()
    {
        Reglages? r = null;
        try { if (File.Exists(Fichier)) r = JsonSerializer.Deserialize<Reglages>(File.ReadAllText(Fichier)); }
        catch { /* on repart des réglages par défaut */ }
        r ??= new Reglages();
        r.Filtres ??= new Filtres();
        r.ModeCopie ??= "";
        return r;
    }

    public void Enregistrer()
    {
        try { File.WriteAllText(Fichier, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }), new UTF8Encoding(false)); }
        catch { /* tant pis */ }
    }
}
