/*
 * Replaces each line of "chercher" with the matching line of "remplacer", using Chercher's shared
 * options. Replacement texts may contain tags, which are expanded through c.Balises before use.
 */
using System.Linq;

namespace RenommageFacile.Moteur
{
    /// <summary>"Remplacer des caractères" : remplacer un texte par un autre, en couples (1re ligne avec 1re ligne).</summary>
    public sealed class RegleRemplacer : Regle
    {
        public override string Code => "remplacer";
        public override string Nom => "Remplacer";
        public override string Description => "Remplace un texte par un autre. Plusieurs paires possibles : la 1re ligne de « Chercher » va avec la 1re ligne de « Remplacer par ».";

        public RegleRemplacer()
        {
            // The "remplacer" field is built by hand so it can set Balises = true; the field order
            // is chercher, remplacer, then the shared options.
            Champs = new[] { Champ.L("chercher", "Chercher (un par ligne)") }
                .Concat(new[] { new Champ { Cle = "remplacer", Libelle = "Remplacer par (un par ligne)", Sorte = Sorte.TexteLong, Balises = true } })
                .Concat(Chercher.Options).ToArray();
        }

        public override Champ[] Champs { get; }

        public override string Appliquer(string nom, Contexte c) =>
            SansExt(nom, c, b =>
            {
                var cherches = Noms.Liste(S("chercher"));
                var remps = Noms.Liste(S("remplacer"));
                for (int i = 0; i < cherches.Length; i++)
                {
                    // Line i pairs with replacement i. If there are fewer replacements, a single
                    // replacement line serves every search line; otherwise unmatched searches are
                    // removed. So "a", "b", "c" with "x", "y" replaces c with "".
                    string par = i < remps.Length ? remps[i] : (remps.Length == 1 ? remps[0] : "");
                    par = c.Balises?.Remplacer(par, c) ?? par;
                    // The replacement goes through a function, so a "$" in it is inserted
                    // literally and not read as a regex substitution.
                    b = Chercher.Faire(b, cherches[i], _ => par, this);
                }
                return b;
            });

        public override string Resume() => $"Remplacer « {Court(string.Join(" | ", Noms.Liste(S("chercher"))), 30)} » par « {Court(string.Join(" | ", Noms.Liste(S("remplacer"))), 30)} »" + Chercher.Dire(this);
    }
}
