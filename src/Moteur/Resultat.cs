/*
 * Tallies a batch's renamed, failed and skipped items with their errors; Texte omits zero failure
 * and skip counts.
 */
using System.Collections.Generic;

namespace RenommageFacile.Moteur;

public sealed class Resultat
{
    public int Reussis;
    public int Echecs;
    public int Sautes;
    public List<string> Erreurs = [];
    public Operation? Operation;
    public string Texte => $"{Reussis} renommé(s)" + (Echecs > 0 ? $", {Echecs} échec(s)" : "") + (Sautes > 0 ? $", {Sautes} sauté(s)" : "");
}
