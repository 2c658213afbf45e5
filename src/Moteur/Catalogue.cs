/*
 * Keeps a table of factory delegates, one per rule type, so callers get fresh rule instances
 * either all together or by code.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenommageFacile.Moteur;

public static class Catalogue
{
    /// <summary>
    /// Each entry builds a new instance on every call, so rules handed out never share state; this
    /// order is the order Modeles yields.
    /// </summary>
    public static readonly System.Func<Regle>[] Toutes =
    [
        () => new RegleInserer(),
        () => new RegleSupprimer(),
        () => new RegleEnlever(),
        () => new RegleRemplacer(),
        () => new RegleReorganiser(),
        () => new RegleExtension(),
        () => new RegleRetirer(),
        () => new RegleCasse(),
        () => new RegleNumeroter(),
        () => new RegleHasard(),
        () => new RegleRemplissage(),
        () => new RegleNettoyer(),
        () => new RegleTranslitterer(),
        () => new RegleDates(),
        () => new RegleRegex(),
        () => new RegleScript(),
        () => new RegleListe(),
        () => new RegleCorrespondances(),
        () => new RegleDossier(),
        () => new RegleRaccourcir(),
    ];

    /// <summary>
    /// Select is lazy, so rules are built in table order only until one's Code matches; no match
    /// throws ArgumentException.
    /// </summary>
    public static Regle Creer(string code) => Toutes.Select(f => f()).FirstOrDefault(r => r.Code == code) ?? throw new System.ArgumentException("Règle inconnue : " + code);
    public static IEnumerable<Regle> Modeles() => Toutes.Select(f => f());
}
