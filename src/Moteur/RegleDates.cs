/*
 * Finds a date written in the name and rewrites it in another layout, optionally shifted in time.
 * Appliquer tries each "|"-separated pattern from "formats", longest first. For each one it builds
 * a regex through Dates.Motif, accepting the configured month names and the invariant-culture
 * ones. Each match is read by Dates.Lire, shifted by the six offset settings, and formatted with
 * "vers" using only the configured month names. The loop stops after the first format that rewrote
 * at least one date, so shorter formats do not run afterward.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

public sealed class RegleDates : Regle
{
    public override string Code => "dates";
    public override string Nom => "Changer les dates";

    public override string Description =>
        "Trouve une date écrite dans le nom et la réécrit autrement (ex. 25-12-2024 → 2024-12-25). "
        + "On peut aussi avancer ou reculer l'heure.";

    /// <summary>
    /// A comma-separated month setting is used only when it has exactly 12 non-empty entries;
    /// otherwise the Dates.Fr names are used. For example, "jan,fév" has 2 entries and falls back.
    /// </summary>
    private string[] Mois(string cle, bool longs)
    {
        var donnees = S(cle).Split(',', StringSplitOptions.TrimEntries);
        return donnees.Length == 12 && donnees.All(x => x.Length > 0)
            ? donnees
            : (longs ? Dates.MoisLongs(Dates.Fr) : Dates.MoisCourts(Dates.Fr));
    }

    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, s =>
    {
        var moisC = Mois("moisCourts", false);
        var moisL = Mois("moisLongs", true);
        var anglais = CultureInfo.InvariantCulture;

        // Le premier format qui donne une date et la réécrit
        foreach (string format in S("formats").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                     .OrderByDescending(x => x.Length))
        {
            // The configured names come first, then the invariant-culture ones, so both spellings
            // are recognised in the name.
            var tousC = moisC.Concat(Dates.MoisCourts(anglais)).ToArray();
            var tousL = moisL.Concat(Dates.MoisLongs(anglais)).ToArray();
            Regex motif = Dates.Motif(format, tousC, tousL, B("mots"));

            bool trouve = false;
            s = motif.Replace(s, m =>
            {
                // A match that Dates.Lire cannot turn into a DateTime is put back unchanged and
                // does not count as found.
                if (!Dates.Lire(m, tousC, tousL, out DateTime dt)) return m.Value;
                try
                {
                    // The offsets are applied from years down to seconds. For example, 31-01-2024
                    // plus one month gives 29-02-2024, because AddMonths stops at the end of the
                    // month. A result outside the DateTime range throws, which keeps the original
                    // text.
                    dt = dt.AddYears(I("ajAns")).AddMonths(I("ajMois")).AddDays(I("ajJours"))
                          .AddHours(I("ajHeures")).AddMinutes(I("ajMinutes")).AddSeconds(I("ajSecondes"));
                }
                catch { return m.Value; }
                // Set only after a successful rewrite, so a format whose matches all failed lets
                // the next format try.
                trouve = true;
                return Dates.Formater(dt, S("vers"), moisC, moisL);
            });
            if (trouve) break;
        }
        return s;
    });

    public override string Resume() => Fin(new StringBuilder(
        "Dates : " + Court(S("formats"), 40) + " → " + S("vers")));

    public override Champ[] Champs { get; } =
    [
        Champ.T("formats", "Formats à trouver", "dd-mm-yyyy|dd.mm.yyyy|dd/mm/yyyy",
            "Plusieurs séparés par |  (d jour, m mois, yyyy année, hh heure, nn minute, ss seconde, mmmm nom du mois)"),
        Champ.T("vers", "Réécrire en", "yyyy-mm-dd"),
        Champ.C("mots", "Mots entiers seulement", true),
        Champ.T("moisCourts", "Noms courts des mois", "", "Vide = ceux du français. Séparés par des virgules"),
        Champ.T("moisLongs", "Noms longs des mois", "", "Vide = ceux du français. Ex. : January,February,…"),
        Champ.N("ajAns", "Ajouter des années"),
        Champ.N("ajMois", "Ajouter des mois"),
        Champ.N("ajJours", "Ajouter des jours"),
        Champ.N("ajHeures", "Ajouter des heures"),
        Champ.N("ajMinutes", "Ajouter des minutes"),
        Champ.N("ajSecondes", "Ajouter des secondes"),
        Champ.C("sauter", "Sauter l'extension", true),
    ];
}
