using System;
using System.Collections.Generic;
using System.Text;

namespace RenommageFacile.Moteur
{
    /// <summary>"Extensions" : changer, ajouter, retrouver d'après le contenu du fichier, ou enlever les doublons.</summary>
    public sealed class RegleExtension : Regle
    {
        public override string Code => "extension";
        public override string Nom => "Extension";
        public override string Description => "Change l'extension, en ajoute une, la retrouve d'après le contenu du fichier ou enlève les extensions en double (photo.jpg.jpg).";

        public override Champ[] Champs { get; } = new[]
        {
            Champ.T("nouvelle", "Nouvelle extension (sans le point)", "", "Vide = enlever l'extension"),
            Champ.C("ajouter", "Ajouter après l'extension actuelle"),
            Champ.C("detecter", "Trouver la vraie extension d'après le contenu du fichier"),
            Champ.C("doublons", "Enlever les extensions en double"),
            Champ.C("casse", "Respecter les majuscules pour les doublons").Si("doublons=1"),
            Champ.C("garder", "Ne rien faire si l'extension n'a pas pu être trouvée", true).Si("detecter=1"),
        };

        public override string Appliquer(string nom, Contexte c)
        {
            // une extension de fichier ne se change pas sur un dossier (date, compteur… y restent libres)
            if (c.EstDossier && c.Reglages?.DossiersAvecExtension != true) return nom;
            if (B("doublons"))
            {
                var cmp = B("casse") ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                // Each pass removes one trailing extension while it equals the one just before it.
                // "photo.jpg.jpg.jpg" loses two and becomes "photo.jpg". Without casse,
                // "photo.jpg.JPG" also becomes "photo.jpg".
                while (true)
                {
                    var (b, e1) = Noms.Couper(nom, c);   // e1 inclut le point
                    if (e1.Length == 0) break;
                    var (_, e2) = Noms.Couper(b, c);
                    if (e2.Length == 0 || !string.Equals(e1, e2, cmp)) break;
                    nom = b;
                }
                // When removing duplicates is the only action requested, the rule stops here.
                // Otherwise the later steps work on the already shortened name.
                if (!B("detecter") && S("nouvelle").Length == 0 && !B("ajouter")) return nom;
            }

            // Leading dots and spaces are trimmed, so ".png" and "png" behave the same.
            string nouvelle = S("nouvelle").Trim().TrimStart('.');
            if (B("detecter"))
            {
                // Without an Element there is no path to inspect, so det stays null and the typed
                // extension (or "garder") decides the outcome.
                string? det = c.Element != null ? Signatures.Trouver(c.Element.Chemin) : null;
                // When nothing is detected, the name is returned unchanged with "garder"; otherwise
                // the typed extension is used.
                if (det == null && B("garder")) return nom;
                // If det is null, none of the tests below succeed, and the typed extension is
                // applied. For txt, zip and xml, any existing extension is kept, so "notes.md"
                // detected as txt stays as it is.
                var actuelle = Noms.Couper(nom, c).Item2;
                // une extension déjà juste (ou du bon groupe, jpg/jpeg, tif/tiff) n'est pas re-coupée
                if (string.Equals(actuelle.TrimStart('.'), det, StringComparison.OrdinalIgnoreCase)
                    || (det == "jpg" && actuelle.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
                    || (det == "tif" && actuelle.Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                    || (det is "txt" or "zip" or "xml" && actuelle.Length > 0))  // une extension déjà présente est gardée
                    return nom;
                // A detected extension takes the place of the typed one. The typed one is used
                // only when nothing was found and "garder" is off.
                nouvelle = det ?? nouvelle;
            }

            // Appending goes after the current extension, so "a.tar" with "gz" gives "a.tar.gz".
            // An empty value leaves the name as it is.
            if (B("ajouter")) return nouvelle.Length == 0 ? nom : nom + "." + nouvelle;
            // remplacer / enlever : l'extension (s'il y en a une) saute, séparateur compris
            var (baseN, extId) = Noms.Couper(nom, c);
            // For example, "photo.jpeg" becomes "photo.jpg" with "jpg", and "photo" with an empty
            // value.
            return nouvelle.Length == 0 ? baseN : baseN + "." + nouvelle;
        }

        /// <summary>
        /// The else-if order mirrors Appliquer: detection outranks adding and changing, and
        /// "enlever l'extension" is listed only when no other action applies.
        /// </summary>
        public override string Resume()
        {
            var l = new List<string>();
            if (B("doublons")) l.Add("enlever les extensions en double");
            if (B("detecter")) l.Add("trouver la vraie extension");
            else if (B("ajouter")) l.Add("ajouter « ." + S("nouvelle").TrimStart('.') + " »");
            else if (S("nouvelle").Length > 0) l.Add("changer pour « ." + S("nouvelle").TrimStart('.') + " »");
            else if (!B("doublons")) l.Add("enlever l'extension");
            return "Extension : " + string.Join(", ", l);
        }
    }

    /// <summary>"Retirer des caractères" : lettres, chiffres, symboles, parenthèses, un jeu libre, des plages Unicode — partout ou aux bouts.</summary>
    public sealed class RegleRetirer : Regle
    {
        public override string Code => "retirer";
        public override string Nom => "Retirer des caractères";
        public override string Description => "Retire des sortes de caractères (chiffres, symboles, parenthèses…), partout, au début ou à la fin.";

        public override Champ[] Champs { get; } = new[]
        {
            Champ.C("lettres", "Lettres a-z"),
            Champ.C("chiffres", "Chiffres 0-9"),
            Champ.C("symboles", "Symboles  ! \" # $ % & ' * + , - . / : ; = ? @ ^ _ ` | ~"),
            Champ.C("crochets", "Parenthèses et crochets  ( ) [ ] { } < >"),
            Champ.T("perso", "Autres caractères", "", "Chaque caractère écrit ici sera retiré"),
            Champ.T("unicode", "Plages Unicode (hexa)", "", "Ex. : 200B,200C,FEFF ou 0400-04FF"),
            Champ.X("ou", "Où", "partout", ("partout", "Partout"), ("debut", "Au début seulement"), ("fin", "À la fin seulement"), ("bouts", "Au début et à la fin")),
            Champ.C("inverse", "Retirer tout SAUF ces caractères"),
            Champ.C("casse", "Respecter les majuscules (lettres a-z = minuscules seulement)"),
            Champ.C("sauter", "Sauter l'extension", true),
        };

        /// <summary>
        /// Returns whether the code point at i is targeted, and gives its width in UTF-16 units (2
        /// for a surrogate pair) so callers step over whole code points. "inverse" flips the final
        /// answer.
        /// </summary>
        private bool Vise(string s, int i, out int largeur)
        {
            int cp = char.ConvertToUtf32(s, i);
            largeur = char.IsSurrogatePair(s, i) ? 2 : 1;
            char c = s[i];
            bool touche = false;
            // Lettres covers only ASCII (cp < 128). With casse only a-z matches; without it, A-Z
            // matches too.
            if (B("lettres") && cp < 128 && (B("casse") ? c >= 'a' && c <= 'z' : char.ToLowerInvariant(c) >= 'a' && char.ToLowerInvariant(c) <= 'z')) touche = true;
            if (B("chiffres") && c >= '0' && c <= '9') touche = true;
            if (B("symboles") && "!\"#$%&'*+,-./:;=?@^_`|~".IndexOf(c) >= 0) touche = true;
            if (B("crochets") && "()[]{}<>".IndexOf(c) >= 0) touche = true;
            // Without casse, each perso character is compared with OrdinalIgnoreCase, so "E" in
            // perso also removes "e".
            if (S("perso").Length > 0 && (B("casse") ? S("perso").Contains(c) : S("perso").Contains(c.ToString(), StringComparison.OrdinalIgnoreCase))) touche = true;
            if (S("unicode").Length > 0 && DansPlages(cp)) touche = true;
            return B("inverse") ? !touche : touche;
        }

        /// <summary>
        /// Reads comma-separated hexadecimal items, each either one code point ("200B") or a range
        /// ("0400-04FF"). An item that fails to parse is skipped, and a bad upper bound narrows the
        /// range to its start.
        /// </summary>
        private bool DansPlages(int cp)
        {
            foreach (var part in S("unicode").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var bornes = part.Split('-');
                if (int.TryParse(bornes[0], System.Globalization.NumberStyles.HexNumber, null, out int a))
                {
                    int b = bornes.Length > 1 && int.TryParse(bornes[1], System.Globalization.NumberStyles.HexNumber, null, out int b2) ? b2 : a;
                    if (cp >= a && cp <= b) return true;
                }
            }
            return false;
        }

        public override string Appliquer(string nom, Contexte c) =>
            SansExt(nom, c, s =>
            {
                string ou = S("ou");
                var res = new StringBuilder();
                if (ou == "partout")
                {
                    // Keeps each untargeted code point, copying two chars for a surrogate pair.
                    for (int i = 0; i < s.Length;)
                    {
                        if (!Vise(s, i, out int w)) res.Append(s, i, w);
                        i += w;
                    }
                    return res.ToString();
                }
                int debut = 0, fin = s.Length;
                // The start moves forward and the end moves back only while characters are
                // targeted. So "__abc__" with symboles and bouts gives "abc", and the first
                // untargeted character stops the scan.
                if (ou is "debut" or "bouts")
                    while (debut < fin && Vise(s, debut, out int w)) debut += w;
                if (ou is "fin" or "bouts")
                    while (fin > debut)
                    {
                        int i = fin - 1;
                        // Steps back to the high surrogate, so a pair at the end is tested and
                        // removed as one code point.
                        if (i > 0 && char.IsLowSurrogate(s[i])) i--;
                        if (!Vise(s, i, out int w)) break;
                        fin = i;
                    }
                return s[debut..fin];
            });

        public override string Resume()
        {
            var l = new List<string>();
            if (B("lettres")) l.Add("lettres");
            if (B("chiffres")) l.Add("chiffres");
            if (B("symboles")) l.Add("symboles");
            if (B("crochets")) l.Add("parenthèses");
            if (S("perso").Length > 0) l.Add("« " + S("perso") + " »");
            if (S("unicode").Length > 0) l.Add("U+" + S("unicode"));
            string ou = S("ou") switch { "debut" => " au début", "fin" => " à la fin", "bouts" => " aux deux bouts", _ => "" };
            return Fin(new StringBuilder((B("inverse") ? "Garder seulement : " : "Retirer : ") + string.Join(", ", l) + ou));
        }
    }
}
