/*
 * Cuts the name into a list of pieces, then fills the "nouveau" template, where $n refers to those
 * pieces. Couper splits in one of three ways: at all separators, at numbered positions, or at an
 * exact sequence of separators. Appliquer first expands tags in the template, then replaces each
 * $n with its piece.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur
{
    /// <summary>"Réorganiser" : couper le nom à des séparateurs (ou à des positions) et recomposer les morceaux selon un modèle.</summary>
    public sealed class RegleReorganiser : Regle
    {
        public override string Code => "reorganiser";
        public override string Nom => "Réorganiser";
        public override string Description => "Coupe le nom en morceaux puis les remet dans un autre ordre. $1 = 1er morceau, $-1 = dernier, $0 = nom entier. "
            + "Exemple : « Artiste - Titre » coupé par « - » puis « $2 - $1 ».";

        public override Champ[] Champs { get; } = new[]
        {
            Champ.X("mode", "Couper", "separateurs", ("separateurs", "Aux séparateurs"), ("positions", "Aux positions"), ("motif", "Au motif exact de séparateurs")),
            Champ.T("coupe", "Séparateurs ou positions", " - ", "Plusieurs séparés par | (ex.  - | _ ) ; positions : 4|9"),
            Champ.T("nouveau", "Nouveau nom", "$2 - $1", "$1, $2… $-1 (dernier), $0 (tout). Balises permises.", true),
            Champ.C("droite", "Chercher à partir de la fin"),
            Champ.C("sauter", "Sauter l'extension", true),
        };

        public override string Appliquer(string nom, Contexte c) =>
            SansExt(nom, c, b =>
            {
                var morc = Couper(b);
                // With fewer than two pieces, a template using $2..$9, $-2..$-9 or any two-digit
                // index leaves the name unchanged, instead of producing a half-empty name. $0, $1
                // and $-1 still work.
                if (morc.Count < 2 && Regex.IsMatch(S("nouveau"), @"\$(-?[2-9]|-?\d{2,})")) return b;
                // Tags are expanded before the $n pass, so a tag whose output contains "$2" is
                // also substituted.
                var modele = c.Balises?.Remplacer(S("nouveau"), c) ?? S("nouveau");
                return Regex.Replace(modele, @"\$(-?\d+)", m =>
                {
                    int n = int.Parse(m.Groups[1].Value);
                    if (n == 0) return b;
                    // $1 is the first piece, $-1 the last, and an out-of-range index gives "".
                    // "Artiste - Titre" cut by " - " with "$2 - $1" gives "Titre - Artiste".
                    int i = n > 0 ? n - 1 : morc.Count + n;
                    return i < 0 || i >= morc.Count ? "" : morc[i];
                });
            });

        private List<string> Couper(string b)
        {
            // Empty entries are dropped but not trimmed, so the separator " - " keeps its spaces.
            var coupes = S("coupe").Split('|').Where(x => x.Length > 0).ToArray();
            if (coupes.Length == 0) return new List<string> { b };
            switch (S("mode"))
            {
                case "positions":
                {
                    // Positions are 1-based, and a cut falls before that character: "3" on
                    // "abcdef" gives "ab" and "cdef". With droite, p becomes Length - p + 1, so
                    // "2" gives "abcde" and "f". Cuts at the edges are discarded, adjusted by
                    // Noms.Bord, and duplicates are removed.
                    var pos = coupes.Select(x => int.TryParse(x.Trim(), out int p) ? p : 0).Where(p => p > 0)
                        .Select(p => B("droite") ? b.Length - p + 1 : p - 1).Where(p => p > 0 && p < b.Length)
                        .Select(p => Noms.Bord(b, p, true)).Where(p => p < b.Length).Distinct().OrderBy(p => p).ToList();
                    var res = new List<string>();
                    int d = 0;
                    foreach (int p in pos) { res.Add(b.Substring(d, p - d)); d = p; }
                    res.Add(b.Substring(d));
                    return res;
                }
                case "motif":
                {
                    // les séparateurs dans l'ordre, ou à partir de la fin
                    var resultat = new List<string>();
                    // Separators must occur in the given order. "a-b_c" with "-|_" gives "a", "b",
                    // "c". If one is missing, the whole name comes back as a single piece.
                    int debut = 0;
                    if (B("droite"))
                    {
                        debut = b.Length;
                        foreach (string s in coupes.Reverse())
                        {
                            // LastIndexOf can return a match that starts before debut but runs
                            // past it. The test below rejects that overlap, and pieces are
                            // inserted at the front so they stay in order.
                            int k = debut > 0 ? b.LastIndexOf(s, debut - 1, System.StringComparison.Ordinal) : -1;
                            if (k < 0 || k + s.Length > debut) return new List<string> { b };
                            resultat.Insert(0, b.Substring(k + s.Length, debut - k - s.Length));
                            debut = k;
                        }
                        resultat.Insert(0, b.Substring(0, debut));
                        return resultat;
                    }
                    foreach (string sep in coupes)
                    {
                        int i = b.IndexOf(sep, debut, System.StringComparison.Ordinal);
                        if (i < 0) return new List<string> { b };
                        resultat.Add(b.Substring(debut, i - debut));
                        debut = i + sep.Length;
                    }
                    resultat.Add(b.Substring(debut));
                    return resultat;
                }
                default:
                    // Splits at every separator at once and keeps empty pieces, so "a--b" cut by
                    // "-" gives "a", "", "b" and indices stay predictable.
                    return b.Split(coupes, System.StringSplitOptions.None).ToList();
            }
        }

        public override string Resume() => Fin(new StringBuilder($"Réorganiser : couper à « {Court(S("coupe"), 20)} », puis « {Court(S("nouveau"), 30)} »"));
    }
}
