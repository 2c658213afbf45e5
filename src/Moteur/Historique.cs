/*
 * Keeps a history of operations in historique.json under the data folder. The list is loaded once,
 * when the static class is first used, and rewritten after each addition. Each entry holds the
 * renamed pairs and the created folders, and the list keeps the newest entry first, capped at 200.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace RenommageFacile.Moteur;

public sealed class Operation
{
    public DateTime Date { get; set; } = DateTime.Now;
    public string Sorte { get; set; } = "renommage";
    public bool Annulee { get; set; }
    public List<string[]> Paires { get; set; } = [];
    public List<string> DossiersCrees { get; set; } = [];
    public string Titre => $"{Date:yyyy-MM-dd HH:mm} · {Sorte} de {Paires.Count} élément(s)" + (Annulee ? " (déjà annulé)" : "");
}

public static class Historique
{
    public static List<Operation> Liste { get; private set; } = Charger();

    private static string Fichier => Path.Combine(Reglages.DossierDonnees, "historique.json");

    private static List<Operation> Charger()
    {
        // A missing, unreadable or malformed file gives an empty list rather than an error, and so
        // does a null deserialization result.
        try { if (File.Exists(Fichier)) return JsonSerializer.Deserialize<List<Operation>>(File.ReadAllText(Fichier)) ?? []; }
        catch { /* on recommence */ }
        return [];
    }

    public static void Ajouter(Operation o)
    {
        if (o.Paires.Count == 0) return;
        Liste.Insert(0, o);
        // Example: after the insert makes 201 entries, one entry is removed from index 200, which
        // drops the oldest.
        if (Liste.Count > 200) Liste.RemoveRange(200, Liste.Count - 200);
        Enregistrer();
    }

    public static void Enregistrer()
    {
        // Write errors are swallowed, so history can fail to persist without notice;
        // UTF8Encoding(false) writes no byte-order mark.
        try { File.WriteAllText(Fichier, JsonSerializer.Serialize(Liste, new JsonSerializerOptions { WriteIndented = true }), new UTF8Encoding(false)); }
        catch { /* tant pis */ }
    }

    /// <summary>
    /// Because the newest entry comes first, this returns the most recent renaming not yet
    /// cancelled, or null.
    /// </summary>
    public static Operation? DerniereAnnulable() => Liste.FirstOrDefault(o => !o.Annulee && o.Sorte == "renommage");
}
