/*
 * Removes each line of the "texte" field from the name, one after another, with Chercher's shared
 * options appended to its own field.
 */
using System.Linq;

namespace RenommageFacile.Moteur
{
    /// <summary>"Enlever des caractères" : enlever un ou plusieurs textes, un par ligne.</summary>
    public sealed class RegleEnlever : Regle
    {
        public override string Code => "enlever";
        public override string Nom => "Enlever";
        public override string Description => "Enlève un ou plusieurs textes du nom. Un texte par ligne.";

        public RegleEnlever()
        {
            Champs = new[] { Champ.L("texte", "Textes à enlever (un par ligne)") }.Concat(Chercher.Options).ToArray();
        }

        public override Champ[] Champs { get; }

        public override string Appliquer(string nom, Contexte c) =>
            SansExt(nom, c, b =>
            {
                // Lines apply in order, each to the result of the previous one. On "acbd", the
                // lines "ab" then "c" give "abd", while "c" then "ab" give "d".
                foreach (var t in Noms.Liste(S("texte")))
                    b = Chercher.Faire(b, t, _ => "", this);
                return b;
            });

        public override string Resume() => "Enlever « " + Court(string.Join(" | ", Noms.Liste(S("texte"))), 40) + " »" + Chercher.Dire(this);
    }
}
