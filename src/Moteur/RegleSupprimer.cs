/*
 * Deletes one span from the name. The span starts at a position or at a start marker, and ends
 * after a count, at an end marker, or at the end of the name. With droite, the name and both
 * markers are reversed, cut the same way, then reversed back, so positions and markers count from
 * the end. "tout" empties the name.
 */
using System;

namespace RenommageFacile.Moteur
{
    /// <summary>"Supprimer des caractères" : supprimer du texte du nom, depuis une position ou un repère, jusqu'à un certain point.</summary>
    public sealed class RegleSupprimer : Regle
    {
        public override string Code => "supprimer";
        public override string Nom => "Supprimer";
        public override string Description => "Supprime un morceau du nom : à partir d'une position ou d'un repère, jusqu'à un nombre de caractères, un repère ou la fin.";
        public override Champ[] Champs { get; } = new[]
        {
            Champ.X("de", "À partir de", "position", ("position", "La position"), ("texte", "Le repère")),
            Champ.N("dePos", "Position", 1, 1, 9999).Si("de=position"),
            Champ.T("deTexte", "Repère de départ").Si("de=texte"),
            Champ.X("jusqua", "Jusqu'à", "nombre", ("nombre", "Un nombre de caractères"), ("texte", "Un repère"), ("fin", "La fin")),
            Champ.N("nombre", "Nombre de caractères", 1, 0, 9999).Si("jusqua=nombre"),
            Champ.T("jusquaTexte", "Repère de fin").Si("jusqua=texte"),
            Champ.C("garder", "Garder les repères"),
            Champ.C("droite", "Compter à partir de la fin"),
            Champ.C("tout", "Supprimer tout le nom (pour repartir de zéro)"),
            Champ.C("sauter", "Sauter l'extension", true),
        };

        public override string Appliquer(string nom, Contexte c) =>
            SansExt(nom, c, b => B("tout") ? "" : B("droite") ? Envers(Couper(Envers(b), Envers(S("deTexte")), Envers(S("jusquaTexte")))) : Couper(b, S("deTexte"), S("jusquaTexte")));

        private static string Envers(string s) { var tab = s.ToCharArray(); Array.Reverse(tab); return new string(tab); }

        /// <summary>
        /// ini is where deletion begins, and depart is where the search for the end marker begins.
        /// A missing or empty marker returns the text unchanged.
        /// </summary>
        private string Couper(string s, string deT, string jusT)
        {
            // indices de coupe depart/fin
            int ini, depart, fin;
            if (S("de") == "texte")
            {
                if (deT.Length == 0) return s;
                int i = s.IndexOf(deT, StringComparison.Ordinal);
                if (i < 0) return s;
                // On "IMG_1234_final" with "_" as both markers: without garder, 3..9 is removed,
                // giving "IMGfinal". With garder, 4..8 is removed, giving "IMG__final".
                ini = B("garder") ? i + deT.Length : i;
                depart = i + deT.Length;
            }
            else
            {
                // The position is 1-based and clamped into 0..Length.
                ini = Math.Clamp(I("dePos") - 1, 0, s.Length);
                depart = ini;
            }

            int iFin;
            switch (S("jusqua"))
            {
                case "nombre":
                    // The count runs from ini, and a negative count acts as 0. With position 2 and
                    // 3 characters, "abcdef" gives "aef".
                    fin = ini + Math.Max(0, I("nombre"));
                    break;
                case "texte":
                    if (jusT.Length == 0) return s;
                    // Searching from depart, past the start marker, lets one marker serve as both
                    // start and end.
                    iFin = s.IndexOf(jusT, Math.Min(depart, s.Length), StringComparison.Ordinal);
                    if (iFin < 0) return s;
                    fin = B("garder") ? iFin : iFin + jusT.Length;
                    break;
                default:
                    fin = s.Length;
                    break;
            }

            // fin is clamped to at least ini, so the length passed to Remove is never negative.
            ini = Noms.Bord(s, Math.Clamp(ini, 0, s.Length), false);
            fin = Noms.Bord(s, Math.Clamp(fin, ini, s.Length), true);
            return s.Remove(ini, fin - ini);
        }

        /// <summary>
        /// "tout" short-circuits the summary, as it does in Appliquer.
        /// </summary>
        public override string Resume()
        {
            if (B("tout")) return "Supprimer tout le nom";
            var sb = new System.Text.StringBuilder("Supprimer ");
            sb.Append(S("de") == "texte" ? "depuis « " + S("deTexte") + " »" : $"depuis la position {I("dePos")}");
            sb.Append(S("jusqua") switch { "nombre" => $", {I("nombre")} caractère(s)", "texte" => " jusqu'à « " + S("jusquaTexte") + " »", _ => " jusqu'à la fin" });
            if (B("droite")) sb.Append(", depuis la fin");
            return Fin(sb);
        }
    }
}
