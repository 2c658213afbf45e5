using System.IO;

namespace RenommageFacile.Moteur;

/// <summary>Applique les règles et renomme les fichiers pour de vrai sur le disque.</summary>
public static class Renommeur
{
    /// <summary>
    /// Calcule le nouveau nom pour chaque fichier à partir de la liste de règles.
    /// Rien n'est encore touché sur le disque.
    /// </summary>
    public static void Apercu(IList<Element> elements, IList<Regle> regles, Reglages reglages, Balises balises)
    {
        var actives = regles.Where(r => r.Actif).ToList();
        var coches = elements.Where(e => e.Coche).ToList();

        // Chaque règle active apprend combien de fichiers seront traités
        foreach (var r in actives) r.Debut(coches.Count);

        // On prépare d'abord le rang de chaque fichier pour que les balises
        // {rang} soient justes même si le nom est repris d'un manuel.
        balises.PreparerRangs(coches);

        // Only checked elements get a rank, from 0 to coches.Count - 1.
        int rang = 0;
        foreach (var e in elements)
        {
            e.Message = "";
            e.ErreurRegle = "";
            e.Bloque = false;

            if (!e.Coche)
            {
                // An unchecked element targets its own path, so it never counts as changed.
                e.NouveauNom = e.Nom;
                e.NouveauChemin = e.Chemin;
                e.Etat = Etat.Attente;
                continue;
            }

            var ctx = new Contexte { Element = e, Index = rang++, Total = coches.Count, Balises = balises, Reglages = reglages };

            // Un nom saisi à la main passe avant les règles
            if (!e.NomManuel)
            {
                string actuel = e.Nom;
                try
                {
                    foreach (var r in actives)
                        if (r.Concerne(e.Nom)) actuel = r.Appliquer(actuel, ctx) ?? actuel;
                }
                catch (ErreurRegle ex)
                {
                    // After an error, the new name keeps whatever the rules before the failing one
                    // produced.
                    e.Message = e.ErreurRegle = ex.Message;
                }
                catch (Exception ex)
                {
                    e.Message = e.ErreurRegle = "Erreur : " + ex.Message;
                }
                e.NouveauNom = actuel;
            }

            e.NouveauChemin = Chemin(e, e.NouveauNom);
            e.Etat = e.Change ? Etat.Pret : Etat.Inchange;
        }
    }

    /// <summary>
    /// Applique les règles à un texte pour l'essai d'une règle (barre « Essayer »).
    /// Les règles désactivées passent à côté.
    /// </summary>
    public static string Essayer(string texte, IList<Regle> regles, Reglages reglages, Balises balises, int rang = 0, int total = 1)
    {
        var actives = regles.Where(r => r.Actif).ToList();
        foreach (var r in actives) r.Debut(total);
        var ctx = new Contexte { Index = rang, Total = total, Balises = balises, Reglages = reglages };
        foreach (var r in actives)
            if (r.Concerne(texte)) texte = r.Appliquer(texte, ctx) ?? texte;
        return texte;
    }

    /// <summary>Le chemin complet visé par un nom donné.</summary>
    public static string Chemin(Element e, string nouveau)
    {
        if (string.IsNullOrEmpty(nouveau)) return e.Dossier; // nom vide : on verra à la validation
        try
        {
            // Forward slashes are accepted as separators.
            nouveau = nouveau.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);
            // Un nom renvoyé par une balise ({chemin}, {CHEMIN}) peut être un
            // chemin complet : c'est lui que l'on prend alors, pas le dossier du fichier.
            if (Path.IsPathFullyQualified(nouveau)) return Path.GetFullPath(nouveau);
            // A relative name with a separator is resolved, e.g. folder C:\a with "..\b\x.txt"
            // gives C:\b\x.txt. A plain name is only combined.
            return nouveau.Contains(Path.DirectorySeparatorChar) ? Path.GetFullPath(Path.Combine(e.Dossier, nouveau)) : Path.Combine(e.Dossier, nouveau);
        }
        catch { return Path.Combine(e.Dossier, nouveau); }
    }

    /// <summary>
    /// Vérifie chaque nouveau nom sans rien renommer. Retourne le nombre de
    /// fichiers qui portent un avertissement.
    /// </summary>
    public static int Valider(IList<Element> elements, Reglages reglages)
    {
        var aFaire = elements.Where(e => e.Coche && e.Change).ToList();
        // Combien visent chaque cible (pour repérer les doublons)
        var parCible = aFaire.GroupBy(e => e.NouveauChemin, StringComparer.OrdinalIgnoreCase)
                             .ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);
        // Les noms qui vont se libérer
        var partants = new HashSet<string>(aFaire.Select(e => e.Chemin), StringComparer.OrdinalIgnoreCase);

        int bloques = 0;
        // Every element is cleared, including unchecked ones, so no stale block remains.
        foreach (var e in elements) e.Bloque = false;
        foreach (var e in elements.Where(x => x.Coche))
        {
            if (!e.Change)
            {
                // Une règle a déjà un message d'erreur pour ce fichier : on le garde
                if (e.ErreurRegle.Length == 0) { e.Etat = Etat.Inchange; e.Message = ""; }
                continue;
            }
            string probleme = Probleme(e, parCible, partants, reglages);
            bool remplace = probleme == Remplace;
            // Une erreur d'une règle passe avant le message standard ; un remplacement
            // confirmé peut garder son message, sauf si une règle a relevé une erreur.
            if (e.ErreurRegle.Length > 0 && (probleme == null || remplace)) { probleme = e.ErreurRegle; remplace = false; }
            // A confirmed replacement still counts as a warning but stays unblocked, so Renommer
            // processes it.
            if (probleme != null) { e.Etat = Etat.Avertissement; e.Message = probleme; e.Bloque = !remplace; bloques++; }
            else { e.Etat = Etat.Pret; e.Message = ""; }
        }
        return bloques;
    }

    private const string Remplace = "Un fichier porte déjà ce nom (il sera remplacé)";

    private static string? Probleme(Element e, Dictionary<string, int> parCible, HashSet<string> partants, Reglages reglages)
    {
        string nom = Path.GetFileName(e.NouveauChemin);
        if (string.IsNullOrWhiteSpace(nom) || string.IsNullOrWhiteSpace(e.NouveauNom)) return "Le nouveau nom est vide";
        string nouveau = e.NouveauNom.Replace('/', '\\');

        // Caractères interdits (par bloc, pour les noms déplacés avec {chemin})
        var blocs = nouveau.Split('\\');
        for (int i = 0; i < blocs.Length; i++)
        {
            string bloc = blocs[i];
            // La lettre d'un chemin complet (C:\) se voit du premier bloc
            if (i == 0 && Path.IsPathFullyQualified(nouveau) && bloc.Length == 2 && bloc[1] == ':') continue;
            if (bloc.IndexOfAny(Noms.Interdits) >= 0) return "Caractère interdit dans le nom  < > : \" / | ? *";
            if (bloc.Any(c => c < 32)) return "Caractère invisible interdit dans le nom";
            // "." and ".." are allowed as path segments. Empty blocks are skipped.
            if (bloc.Length > 0 && bloc != "." && bloc != ".." && (bloc.EndsWith(' ') || bloc.EndsWith('.')))
                return "Un nom ne peut pas finir par un espace ou un point (Windows l'enlèverait)";
        }
        if (nom.EndsWith(' ') || nom.EndsWith('.')) return "Un nom ne peut pas finir par un espace ou un point (Windows l'enlèverait)";
        // A name such as ".txt" means the stem went empty, unless the original name already
        // started with a dot.
        if (!e.EstDossier && nom.StartsWith('.') && !e.Nom.StartsWith('.')) return "Il ne reste que l'extension (balise vide ?)";

        // Nom réservé par Windows (CON, NUL, COM1...)
        string racine = nom.Split('.')[0].TrimEnd();
        if (Noms.Reserves.Contains(racine, StringComparer.OrdinalIgnoreCase)) return $"« {racine} » est un nom réservé par Windows";

        if (nom.Length > 255) return $"Nom trop long ({nom.Length} caractères, 255 au plus)";
        if (!reglages.CheminsLongs && e.NouveauChemin.Length > 259) return $"Chemin trop long ({e.NouveauChemin.Length} caractères)";

        // En mode copie, les originaux ne bougent pas : les doublons entre eux,
        // les noms occupés et le dossier dans lui-même ne sont pas des obstacles.
        if (!string.IsNullOrWhiteSpace(reglages.ModeCopie)) return null;

        // Doublon entre deux fichiers de la liste
        if (parCible.TryGetValue(e.NouveauChemin, out int n) && n > 1)
            return "Deux fichiers auraient le même nouveau nom";

        // Nom déjà pris
        bool ceNom = string.Equals(e.Chemin, e.NouveauChemin, StringComparison.OrdinalIgnoreCase);
        if (!ceNom && Directory.Exists(e.NouveauChemin) && !partants.Contains(e.NouveauChemin))
            return "Un dossier porte déjà ce nom (un dossier n'est jamais remplacé)";
        if (!ceNom && File.Exists(e.NouveauChemin) && !partants.Contains(e.NouveauChemin))
            return reglages.Ecraser ? Remplace : "Un fichier porte déjà ce nom";

        // Ne pas mettre un dossier dans lui-même
        if (e.EstDossier && e.NouveauChemin.StartsWith(e.Chemin + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            return "Un dossier ne peut pas aller dans lui-même";

        return null;
    }

    /// <summary>
    /// Donne un nom libre aux fichiers dont le nouveau nom est déjà pris, en
    /// ajoutant (2) (3)… au nom. Un fichier n'est jamais écrasé sans avis.
    /// Retourne le nombre de noms corrigés.
    /// </summary>
    public static int CorrigerConflits(IList<Element> elements, Reglages reglages)
    {
        var aFaire = elements.Where(e => e.Coche && e.Change).ToList();
        var partants = new HashSet<string>(aFaire.Select(e => e.Chemin), StringComparer.OrdinalIgnoreCase);
        var pris = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int corriges = 0;
        foreach (var e in elements.Where(x => x.Coche))
        {
            // An unchanged checked file keeps its current path, so nothing else may be renumbered
            // onto it. An empty name is left for Valider, since its target is only the folder.
            if (!e.Change || string.IsNullOrWhiteSpace(e.NouveauNom)) { pris.Add(e.Chemin); continue; }
            string cible = e.NouveauChemin;
            // && binds tighter than ||. A target already claimed by an earlier element in this
            // pass is always renumbered, even when overwriting is allowed.
            if (Occupe(cible, e) && !reglages.Ecraser || pris.Contains(cible))
            {
                string dossier = Path.GetDirectoryName(cible)!;
                string nom = Path.GetFileName(cible);
                var ctx = new Contexte { Element = e, Reglages = reglages };
                var (racine, ext) = Noms.Couper(nom, ctx);
                // Numbering starts at 2, e.g. "photo.jpg" becomes "photo (2).jpg", then "photo
                // (3).jpg" if that one is also taken.
                int n = 2;
                do cible = Path.Combine(dossier, $"{racine} ({n++}){ext}");
                while (Occupe(cible, e));
                // Any subfolder part of the typed name is kept. Only the last segment gets the
                // number.
                e.NouveauNom = e.NouveauNom.Contains('\\')
                    ? Path.Combine(Path.GetDirectoryName(e.NouveauNom) ?? "", Path.GetFileName(cible))
                    : Path.GetFileName(cible);
                e.NouveauChemin = cible;
                corriges++;
            }
            // The final target is reserved so later elements in the list cannot take it.
            pris.Add(cible);
        }
        return corriges;

        // An element's own current path never counts as occupied, and neither does a path some
        // other element of the list is leaving.
        bool Occupe(string p, Element e) => pris.Contains(p) ||
            !string.Equals(p, e.Chemin, StringComparison.OrdinalIgnoreCase) &&
            (File.Exists(p) || Directory.Exists(p)) && !partants.Contains(p);
    }

    /// <summary>Renomme les fichiers cochés. L'avancement est rapporté via « progres ».</summary>
    public static Resultat Renommer(IList<Element> elements, Reglages reglages, Func<string, bool>? confirmerEcrasement = null, IProgress<int>? progres = null)
    {
        var res = new Resultat();
        string sorte = string.IsNullOrWhiteSpace(reglages.ModeCopie) ? "renommage" : "copie";
        var op = new Operation { Sorte = sorte };

        // Dernier contrôle avant de toucher au disque
        Valider(elements, reglages);

        foreach (var e in elements.Where(e => e.Coche && e.Change && e.Bloque))
        {
            res.Sautes++;
            res.Erreurs.Add(e.Nom + " : sauté (" + e.Message + ")");
        }
        var aFaire = elements.Where(e => e.Coche && e.Change && !e.Bloque).ToList();
        // Checked but unchanged elements count as skipped, except in copy mode, where they are copied.
        if (sorte != "copie") res.Sautes += elements.Count(e => e.Coche && !e.Change);
        foreach (var e in elements.Where(e => e.Coche && !e.Change && e.ErreurRegle.Length == 0)) e.Etat = Etat.Inchange;

        if (sorte == "copie") return Copier(elements, aFaire, reglages, op, res, progres, confirmerEcrasement);

        // L'ordre : d'abord les fichiers les plus enfoncés dans un dossier,
        // puis les plus hauts dans l'arborescence. Ainsi un dossier part bien
        // avec tout ce qu'il contient sur le disque.
        var enAttente = aFaire.OrderByDescending(e => e.Chemin.Count(c => c == Path.DirectorySeparatorChar)).ThenBy(e => e.EstDossier ? 1 : 0).ToList();
        // Pour accompagner en route les fichiers d'un dossier, on garde l'ancien
        // et le nouveau chemin de chaque élément.
        var sources = new Dictionary<string, Element>(StringComparer.OrdinalIgnoreCase);
        // A blocked element is counted too: it stays where it is, so its path stays taken.
        foreach (var e in elements.Where(e => e.Coche && e.Change)) sources[e.Chemin] = e;
        // « provisoires » indique où se trouve un élément physiquement en attendant
        var provisoires = new Dictionary<Element, string>();
        string Source(Element e) => provisoires.TryGetValue(e, out var p) ? p : e.Chemin;

        // Met à jour les chemins suivis des fichiers rangés DANS un dossier qu'on vient de renommer
        void Suivre(string avant, string apres)
        {
            // The trailing backslash keeps "C:\a" from matching "C:\ab\x". Only true children of
            // the folder are re-keyed.
            string a = avant.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string b = apres.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var k in sources.Keys.Where(k => k.StartsWith(a, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                var e = sources[k];
                sources.Remove(k);
                sources[b + k.Substring(a.Length)] = e;
            }
            foreach (var e in provisoires.Keys.ToList())
                if (provisoires[e].StartsWith(a, StringComparison.OrdinalIgnoreCase)) provisoires[e] = b + provisoires[e].Substring(a.Length);
            Renommeur.Suivre(elements, avant, apres);
        }

        void Echec(Element e, Exception ex, string detail = "")
        {
            e.Etat = Etat.Echec;
            e.Message = Expliquer(ex) + detail;
            res.Echecs++;
            res.Erreurs.Add(e.Nom + " : " + e.Message);
        }

        void Faire(Element e, string source, bool parProvisoire)
        {
            string cible = e.NouveauChemin;
            string? corbeille = null;
            try
            {
                if (!File.Exists(source) && !Directory.Exists(source)) throw new FileNotFoundException();
                // Missing folders on the way to the target are created and recorded for undo.
                CreerDossiers(Path.GetDirectoryName(cible)!, op);

                // Un dossier ne peut pas se rebaptiser « casse » en « CASSE » :
                // Windows, comme Explorer, y voit déjà un nom pris. On passe par
                // un nom provisoire, comme pour les échanges de noms.
                if (e.EstDossier && string.Equals(source, cible, StringComparison.OrdinalIgnoreCase) && source != cible)
                {
                    string tmp = Provisoire(source);
                    Deplacer(source, tmp, true);
                    source = tmp;
                    parProvisoire = true;
                    provisoires[e] = tmp;
                }

                // Un fichier déjà là : on le remplace, mais sans le perdre
                if (!string.Equals(source, cible, StringComparison.OrdinalIgnoreCase) && (File.Exists(cible) || Directory.Exists(cible)))
                {
                    if (Directory.Exists(cible))
                        throw new IOException("Un dossier porte déjà ce nom (un dossier n'est jamais remplacé)");
                    if (!reglages.Ecraser)
                        throw new IOException("Un fichier porte déjà ce nom");
                    corbeille = Ecarter(cible, reglages, confirmerEcrasement);
                }

                Deplacer(source, cible, e.EstDossier);
                EffacerEcarte(corbeille, cible, res);

                string avant = e.Chemin;
                op.Paires.Add(new[] { avant, cible });
                e.CheminAvant = avant;
                e.Chemin = cible;
                e.Etat = Etat.Renomme;
                e.Message = "";
                e.NomManuel = false;
                // The element now sits at its final path, so its temporary location is dropped.
                provisoires.Remove(e);
                res.Reussis++;
                if (e.EstDossier) Suivre(avant, cible);
            }
            catch (Exception ex)
            {
                if (corbeille != null) { try { File.Move(corbeille, cible); } catch { } }
                string detail = "";
                if (parProvisoire)
                {
                    // On remet le fichier sous son nom d'origine
                    try { Deplacer(source, e.Chemin, e.EstDossier); provisoires.Remove(e); }
                    catch { detail = " (il est resté sous le nom provisoire " + Path.GetFileName(source) + ")"; }
                }
                Echec(e, ex, detail);
            }
        }

        int faits = 0;
        while (enAttente.Count > 0)
        {
            bool avance = false;
            foreach (var e in enAttente.ToList())
            {
                // An element waits while its target path is still the current location of another
                // pending element, so no file in the list is ever overwritten partway through a
                // chain or a swap.
                if (sources.TryGetValue(e.NouveauChemin, out var occupant) && occupant != e) continue;
                enAttente.Remove(e);
                // The path is removed from the map before the move, so any element whose target is
                // this path is no longer held back on the next pass. A failed element is still
                // there, so it takes its path back.
                sources.Remove(Source(e));
                Faire(e, Source(e), provisoires.ContainsKey(e));
                if (e.Etat == Etat.Echec) sources[Source(e)] = e;
                avance = true;
                progres?.Report(++faits);
            }
            if (!avance)
            {
                // Un échange de noms circulaire (A→B, B→A) : on sort le premier par un nom provisoire
                var bloque = enAttente.FirstOrDefault(x => enAttente.Any(o => o != x && string.Equals(o.NouveauChemin, Source(x), StringComparison.OrdinalIgnoreCase)));
                // No such element exists, so the rest are held back by something other than a
                // cycle. They all fail here, which stops the loop from spinning forever.
                if (bloque == null) { foreach (var e in enAttente) { Echec(e, new IOException("Ordre de renommage impossible à trouver")); progres?.Report(++faits); } break; }
                string tmp = Provisoire(Source(bloque));
                // The element is re-keyed under its temporary path, and Source(bloque) now returns
                // that path for the later move.
                try { Deplacer(Source(bloque), tmp, bloque.EstDossier); sources.Remove(Source(bloque)); provisoires[bloque] = tmp; sources[tmp] = bloque; }
                catch (Exception ex) { enAttente.Remove(bloque); Echec(bloque, ex); progres?.Report(++faits); }
            }
        }

        Historique.Ajouter(op);
        res.Operation = op;
        foreach (var e in elements)
        {
            e.Rafraichir();
            // A renamed element's pending name is reset from its new path for the next preview.
            if (e.Etat == Etat.Renomme) { e.NouveauNom = e.Nom; e.NouveauChemin = e.Chemin; }
        }
        return res;
    }

    /// <summary>
    /// Écarte le fichier qui va être remplacé : à la corbeille, ou sous un nom provisoire, rendu
    /// pour être effacé après ou remis en cas d'échec.
    /// </summary>
    private static string? Ecarter(string cible, Reglages reglages, Func<string, bool>? confirmerEcrasement)
    {
        if (reglages.ConfirmerEcrasement && confirmerEcrasement != null && !confirmerEcrasement(cible))
            throw new IOException("Remplacement refusé");
        if (reglages.CorbeillePourEcrases) { Jeter(cible, true); return null; }
        string corbeille = Provisoire(cible);
        File.Move(cible, corbeille);
        return corbeille;
    }

    /// <summary>Efface l'ancien fichier écarté, une fois le nouveau en place.</summary>
    private static void EffacerEcarte(string? corbeille, string cible, Resultat res)
    {
        if (corbeille == null) return;
        // If the backup cannot be deleted, the new file stays and only a note is added.
        try { File.Delete(corbeille); }
        catch { res.Erreurs.Add(Path.GetFileName(cible) + " : l'ancien fichier est resté sous le nom " + Path.GetFileName(corbeille)); }
    }

    /// <summary>Enlève les dossiers créés par l'opération, une fois vides.</summary>
    private static void EnleverDossiersCrees(Operation op)
    {
        // Longest path first, so a child folder is removed before its parent. Only empty folders
        // go.
        foreach (var d in op.DossiersCrees.OrderByDescending(d => d.Length))
            try { if (Directory.Exists(d) && !Directory.EnumerateFileSystemEntries(d).Any()) Directory.Delete(d); } catch { }
    }

    /// <summary>
    /// The result is "~rf" plus 11 hex digits from a new GUID, with ".tmp" added, in the parent
    /// folder. The trailing backslash is trimmed so a folder path still yields its parent.
    /// </summary>
    private static string Provisoire(string chemin) => Path.Combine(Path.GetDirectoryName(chemin.TrimEnd(Path.DirectorySeparatorChar))!, ("~rf" + Guid.NewGuid().ToString("N"))[..14] + ".tmp");

    /// <summary>
    /// Crée les dossiers manquants jusqu'à la cible et les mémorise :
    /// à l'annulation, seuls ceux qui auront fini vides seront supprimés.
    /// </summary>
    private static void CreerDossiers(string dossier, Operation op)
    {
        if (string.IsNullOrEmpty(dossier) || Directory.Exists(dossier)) return;
        var manquants = new List<string>();
        // Missing folders are collected from the deepest upward, then reversed so a parent is
        // recorded before its child.
        for (string d = dossier; !string.IsNullOrEmpty(d) && !Directory.Exists(d); d = Path.GetDirectoryName(d)!)
            manquants.Add(d);
        Directory.CreateDirectory(dossier);
        manquants.Reverse();
        foreach (var d in manquants)
            if (!op.DossiersCrees.Contains(d, StringComparer.OrdinalIgnoreCase)) op.DossiersCrees.Add(d);
    }

    /// <summary>
    /// Mode copie : les fichiers cochés partent dans un dossier de destination,
    /// sous leur nouveau nom ; l'original ne bouge pas.
    /// </summary>
    private static Resultat Copier(IList<Element> elements, List<Element> aFaire, Reglages reglages, Operation op, Resultat res, IProgress<int>? progres, Func<string, bool>? confirmerEcrasement)
    {
        string racine = Path.GetFullPath(reglages.ModeCopie);
        var occupes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int faits = 0;
        foreach (var e in aFaire.Concat(elements.Where(e => e.Coche && !e.Change)).Distinct())
        {
            // A leading backslash is trimmed because Path.Combine would treat "\x" as rooted and
            // drop the copy folder.
            string cible = Path.GetFullPath(Path.Combine(racine, e.NouveauNom.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
            bool copieDossier = false;
            string? corbeille = null;
            try
            {
                if (!occupes.Add(cible)) throw new IOException("Un autre fichier de la liste est déjà copié sous ce nom");
                if (string.Equals(cible, e.Chemin, StringComparison.OrdinalIgnoreCase)) throw new IOException("La copie irait sur l'original");
                // The copy folder sits inside the folder being copied, so CopierDossier would keep
                // meeting its own output.
                if (e.EstDossier && (racine + Path.DirectorySeparatorChar).StartsWith(e.Chemin.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Le dossier des copies est dans ce dossier (la copie ne finirait jamais)");
                if (Directory.Exists(cible))
                    throw new IOException("Un dossier porte déjà ce nom (un dossier n'est jamais remplacé)");
                if (File.Exists(cible))
                {
                    if (!reglages.Ecraser || e.EstDossier) throw new IOException("Un fichier porte déjà ce nom");
                    // As in a rename, the old file is kept aside until the copy is done.
                    corbeille = Ecarter(cible, reglages, confirmerEcrasement);
                }
                CreerDossiers(Path.GetDirectoryName(cible)!, op);
                if (e.EstDossier) { copieDossier = true; CopierDossier(e.Chemin, cible); }
                else File.Copy(e.Chemin, cible);
                EffacerEcarte(corbeille, cible, res);
                op.Paires.Add(new[] { e.Chemin, cible });
                e.Etat = Etat.Renomme;
                e.Message = "Copié vers " + cible;
                res.Reussis++;
            }
            catch (Exception ex)
            {
                // Only a folder copy that actually started is removed. A file that already existed
                // at the target is put back.
                if (copieDossier) { try { Directory.Delete(cible, true); } catch { } }
                if (corbeille != null) { try { File.Move(corbeille, cible); } catch { } }
                e.Etat = Etat.Echec;
                e.Message = Expliquer(ex);
                res.Echecs++;
                res.Erreurs.Add(e.Nom + " : " + e.Message);
            }
            progres?.Report(++faits);
        }
        Historique.Ajouter(op);
        res.Operation = op;
        return res;
    }

    public static Resultat Annuler(Operation op, IList<Element>? elements = null)
    {
        var res = new Resultat();

        // Une copie ne se défait pas en rebaptisant : elle se retire.
        // L'original n'a jamais bougé, il n'y a donc rien à remettre en place.
        if (op.Sorte == "copie")
        {
            foreach (var p in op.Paires)
            {
                // Copies go to the recycle bin on Windows. The originals are left alone.
                try { Jeter(p[1], true); res.Reussis++; }
                catch (Exception ex) { res.Echecs++; res.Erreurs.Add(Path.GetFileName(p[1]) + " : " + ex.Message); }
            }
            // The folders the copy created go too, once empty.
            EnleverDossiersCrees(op);
            op.Annulee = true;
            Historique.Enregistrer();
            return res;
        }

        var annulation = new Operation { Sorte = "annulation" };

        // On remonte l'opération dans l'autre sens
        var inverse = op.Paires.AsEnumerable().Reverse().ToList();
        // Les chemins occupés en ce moment par les fichiers de l'opération
        var depart = new HashSet<string>(inverse.Select(p => p[1]), StringComparer.OrdinalIgnoreCase);
        var provisoires = new Dictionary<string[], string>();
        var restant = new List<string[]>();
        // Un élément déjà remis en place ne doit pas être repris par une paire suivante (échanges).
        var remis = new HashSet<Element>();

        // Un chemin qu'un autre fichier de l'opération doit reprendre se libère d'abord
        foreach (var p in inverse)
        {
            // This pair's old path is currently held by a file of the operation. Its current path
            // is parked under a temporary name. For the swap A→B and B→A, both pairs are parked,
            // then the next loop places each under its old name.
            if (!depart.Contains(p[0]) || string.Equals(p[0], p[1], StringComparison.OrdinalIgnoreCase)) continue;
            string tmp = Provisoire(p[1]);
            // A failure is ignored here. The next loop then starts from p[1] and reports any clash
            // there.
            try { Deplacer(p[1], tmp, Directory.Exists(p[1])); provisoires[p] = tmp; }
            catch { /* on retentera à l'étape suivante */ }
        }

        foreach (var p in inverse)
        {
            string source = provisoires.TryGetValue(p, out var tmp) ? tmp : p[1];
            try
            {
                bool dossier = Directory.Exists(source);
                if (!File.Exists(source) && !dossier) throw new FileNotFoundException("Le fichier n'est plus là");
                // Undo never overwrites anything that now holds the old name.
                if (!string.Equals(source, p[0], StringComparison.OrdinalIgnoreCase) && (File.Exists(p[0]) || Directory.Exists(p[0])))
                    throw new IOException("Un autre fichier porte déjà l'ancien nom");
                // The old parent folder is recreated if it was removed since.
                Directory.CreateDirectory(Path.GetDirectoryName(p[0])!);
                Deplacer(source, p[0], dossier);
                annulation.Paires.Add(new[] { p[1], p[0] });
                res.Reussis++;
                if (elements != null)
                {
                    foreach (var e in elements.Where(e => !remis.Contains(e) && string.Equals(e.Chemin, p[1], StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        remis.Add(e);
                        e.Chemin = p[0];
                        e.NouveauNom = e.Nom;
                        e.NouveauChemin = e.Chemin;
                        e.Etat = Etat.Attente;
                        e.Message = "Annulé";
                    }
                    if (dossier) Suivre(elements, p[1], p[0]);
                }
            }
            catch (Exception ex)
            {
                // On remet le fichier sous le nom qu'il avait avant l'annulation
                string detail = "";
                if (provisoires.ContainsKey(p))
                {
                    // A parked file is returned to the name it had before the undo.
                    try { Deplacer(source, p[1], Directory.Exists(source)); }
                    catch { detail = " (il est resté sous le nom provisoire " + Path.GetFileName(source) + ")"; }
                }
                restant.Add(p);
                res.Echecs++;
                res.Erreurs.Add(Path.GetFileName(p[1]) + " : " + Expliquer(ex) + detail);
            }
        }

        EnleverDossiersCrees(op);

        // Only the failed pairs are kept. They are put back in forward order, so a later undo of
        // the same operation retries just those.
        if (restant.Count == 0) op.Annulee = true;
        else { restant.Reverse(); op.Paires = restant; }
        Historique.Ajouter(annulation);
        Historique.Enregistrer();
        res.Operation = annulation;
        return res;
    }

    /// <summary>Met la liste à jour quand un dossier contenant des fichiers listés bouge.</summary>
    private static void Suivre(IList<Element> elements, string avant, string apres)
    {
        string a = avant.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        foreach (var e in elements)
            if (e.Chemin.StartsWith(a, StringComparison.OrdinalIgnoreCase))
            {
                // Paths inside the moved folder are rebuilt, and each target is recomputed from
                // the element's pending name.
                e.Chemin = apres.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + e.Chemin.Substring(a.Length);
                e.NouveauChemin = Chemin(e, e.NouveauNom);
            }
    }

    private static void Deplacer(string source, string cible, bool dossier)
    {
        if (dossier)
        {
            // Directory.Move cannot cross volumes, so across drives the folder is copied and then
            // deleted.
            if (string.Equals(Path.GetPathRoot(source), Path.GetPathRoot(cible), StringComparison.OrdinalIgnoreCase))
                Directory.Move(source, cible);
            else
            {
                CopierDossier(source, cible);
                Directory.Delete(source, true);
            }
        }
        else File.Move(source, cible);
    }

    private static void CopierDossier(string source, string cible)
    {
        Directory.CreateDirectory(cible);
        // File.Copy without overwrite throws if a file already exists at the target.
        foreach (var f in Directory.GetFiles(source)) File.Copy(f, Path.Combine(cible, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(source)) CopierDossier(d, Path.Combine(cible, Path.GetFileName(d)));
    }

    internal static void Jeter(string chemin, bool corbeille)
    {
        bool dossier = Directory.Exists(chemin);
        // The recycle bin is used only on Windows. Elsewhere, deletion is permanent even when the
        // bin was asked for.
        if (corbeille && OperatingSystem.IsWindows())
        {
            if (dossier) Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(chemin, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            else Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(chemin, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
        else if (dossier) Directory.Delete(chemin, true);
        else File.Delete(chemin);
    }

    public static string Expliquer(Exception ex) => ex switch
    {
        UnauthorizedAccessException => "Accès refusé (fichier en lecture seule, protégé ou ouvert ailleurs)",
        FileNotFoundException => "Le fichier n'est plus là",
        DirectoryNotFoundException => "Le dossier n'existe plus",
        PathTooLongException => "Chemin trop long",
        IOException io when io.HResult == unchecked((int)0x80070020) => "Le fichier est ouvert dans un autre programme",
        _ => ex.Message
    };
}
