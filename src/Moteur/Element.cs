using System.ComponentModel;
using System.IO;

namespace RenommageFacile.Moteur;

/// <summary>L'état d'un élément dans la liste.</summary>
public enum Etat { Attente, Pret, Avertissement, Renomme, Echec, Inchange }

/// <summary>Un élément de la liste des noms, avec sa case à cocher.</summary>
public sealed class Element : INotifyPropertyChanged
{
    /// <summary>Dit à la fenêtre qu'une propriété a changé.</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Tout a changé d'un coup : on rafraîchit toute la vue.</summary>
    public void Notifier() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

    /// <summary>Le chemin du fichier ou du dossier.</summary>
    public string Chemin { get; set; }

    /// <summary>Vrai si c'est un dossier.</summary>
    public bool EstDossier { get; set; }

    /// <summary>Vrai si c'est coché pour le renommage.</summary>
    public bool Coche
    {
        get => coche;
        // Raised only when the value actually changes.
        set { if (coche != value) { coche = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Coche))); } }
    }

    /// <summary>La taille formatée, ou "" pour les dossiers.</summary>
    public string TailleTexte => EstDossier ? "" : Balises.Taille(Taille);

    /// <summary>La date modifiée formatée (ex. "2026-07-01 12:00" ou "").</summary>
    public string ModifieTexte => Modifie == default ? "" : Modifie.ToString("yyyy-MM-dd HH:mm");

    /// <summary>La date créée formatée (ex. "2026-07-01 08:00" ou "").</summary>
    public string CreeTexte => Cree == default ? "" : Cree.ToString("yyyy-MM-dd HH:mm");

    /// <summary>L'extension des fichiers, ou "dossier" pour les dossiers.</summary>
    public string ExtensionTexte => EstDossier ? "dossier" : Extension.TrimStart('.').ToLowerInvariant();
    public bool NomManuel { get; set; }
    /// <summary>
    /// New items start checked.
    /// </summary>
    private bool coche = true;
    public Etat Etat { get; set; }
    public bool Bloque { get; set; }
    /// <summary>Vrai si le chemin change autrement que par la casse.</summary>
    public bool ChangeSansCasse => !string.Equals(Chemin, NouveauChemin, StringComparison.OrdinalIgnoreCase);
    public string? CheminAvant { get; set; }
    public long Taille { get; set; }
    public DateTime Modifie { get; set; }
    public DateTime Cree { get; set; }
    public int Ordre { get; set; }
    public string Nom => Path.GetFileName(Chemin);
    public string Dossier => Path.GetDirectoryName(Chemin) ?? "";
    public string Extension => EstDossier ? "" : Path.GetExtension(Chemin);
    /// <summary>Le nom d'arrivée.</summary>
    public string NouveauNom { get; set; } = "";
    public string NouveauChemin { get; set; } = "";
    /// <summary>
    /// The name is compared with case, so "a.txt" to "A.txt" counts as a change even though the
    /// path comparison ignores case.
    /// </summary>
    public bool Change => !string.Equals(Nom, NouveauNom, StringComparison.Ordinal)
                       || !string.Equals(Chemin, NouveauChemin, StringComparison.OrdinalIgnoreCase);
    public string Message { get; set; } = "";

    /// <summary>Monte un élément depuis un chemin de disque.</summary>
    public static Element Depuis(string chemin)
    {
        // A relative path is resolved against the current directory of the process.
        Element e = new() { Chemin = Path.GetFullPath(chemin) };
        e.Rafraichir();
        // Set after Rafraichir and after Chemin, so a new item starts with Change false.
        e.NouveauNom = e.Nom;
        e.NouveauChemin = e.Chemin;
        return e;
    }

    /// <summary>Relit sur le disque le type, la taille et les dates.</summary>
    public void Rafraichir()
    {
        try
        {
            // A path that is neither a folder nor a file leaves every value as it was. A new item
            // then keeps size 0 and default dates, which show as "".
            if (Directory.Exists(Chemin))
            {
                DirectoryInfo di = new(Chemin);
                EstDossier = true;
                // Folders always have size 0.
                Taille = 0;
                Modifie = di.LastWriteTime;
                Cree = di.CreationTime;
            }
            else if (File.Exists(Chemin))
            {
                FileInfo fi = new(Chemin);
                EstDossier = false;
                Taille = fi.Length;
                Modifie = fi.LastWriteTime;
                Cree = fi.CreationTime;
            }
        }
        catch
        {
            // On garde les valeurs d'avant.
        }
    }

    /// <summary>Le mot de l'état, pour la grille.</summary>
    public string TexteEtat => Etat switch
    {
        Etat.Pret => "Prêt",
        Etat.Avertissement => "Attention",
        Etat.Renomme => "Renommé",
        Etat.Echec => "Échec",
        Etat.Inchange => "Pareil",
        _ => ""
    };

    /// <summary>Le message d'erreur des règles.</summary>
    public string ErreurRegle { get; set; } = "";
}
