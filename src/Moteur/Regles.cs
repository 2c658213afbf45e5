/*
 * Defines four renaming rules derived from Regle: letter case, numbering, random characters, and
 * zero or character padding. Each rule declares its settings in Champs, reads them with S, B and
 * I, rewrites one name in Appliquer and describes its settings in Resume. The numbering and random
 * rules keep state between Appliquer calls; Debut resets that state before a run, and Appliquer is
 * then called once per file in order. Extension handling depends on the "sauter" field, through
 * Noms.Couper or SansExt.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace RenommageFacile.Moteur;

/// <summary>Majuscules / minuscules.</summary>
public sealed class RegleCasse : Regle
{
    public override string Code => "casse";
    public override string Nom => "Majuscules";
    public override string Description =>
        "Change les majuscules et minuscules. « Titre en français » laisse les petits mots (de, la, et…) en minuscules.";

    public override Champ[] Champs { get; } =
    {
        Champ.X("mode", "Style", "mots", ("mots", "Chaque Mot En Majuscule"), ("titre", "Titre en français (sans les petits mots)"),
            ("min", "tout en minuscules"), ("maj", "TOUT EN MAJUSCULES"),
            ("inverse", "iNVERSER lA cASSE"), ("premiere", "Première lettre seulement"),
            ("phrase", "Comme une phrase. Après chaque point."), ("aucun", "Ne pas toucher au nom")),
        Champ.C("garderCasse", "Garder les majuscules déjà là (ne baisse rien)", false),
        Champ.T("forcer", "Toujours écrire ces mots ainsi", "", "Séparés par des virgules : CD,DVD,iPhone,McDonald"),
        Champ.X("ext", "Extension", "pareil", ("pareil", "Ne pas y toucher"), ("min", "Toujours en minuscules"), ("maj", "Toujours en majuscules")),
        Champ.C("sauter", "Sauter l'extension", true),
    };

    private static readonly HashSet<string> PetitsMots = new(StringComparer.OrdinalIgnoreCase)
    {
        "de", "du", "des", "d", "la", "le", "les", "l", "et", "ou", "à", "au", "aux", "en",
        "un", "une", "pour", "par", "sur", "sous", "avec", "sans", "dans",
        "the", "of", "and", "a", "an", "in", "on", "at", "to", "for", "or", "by", "vs", "feat", "ft",
    };

    public override string Appliquer(string nom, Contexte c)
    {
        // With sauter on, Noms.Couper separates the base from the extension and only the base goes
        // through Changer. With it off, the whole name goes through Changer, extension included,
        // and e stays empty.
        var (b, e) = B("sauter") ? Noms.Couper(nom, c) : (nom, "");
        b = Changer(b);
        if (B("sauter"))
        {
            // The "ext" choice is applied to the separated part on its own; "pareil" leaves it
            // exactly as it came in.
            e = S("ext") switch { "min" => e.ToLowerInvariant(), "maj" => e.ToUpperInvariant(), _ => e };
            return b + e;
        }
        // With sauter off, Changer has already restyled the extension along with the name. The
        // result is split again here so that only min or maj can force the trailing part
        // afterwards.
        if (S("ext") != "pareil")
        {
            var (r, ex) = Noms.Couper(b, c);
            b = r + (S("ext") == "min" ? ex.ToLowerInvariant() : ex.ToUpperInvariant());
        }
        return b;
    }

    private string Changer(string s)
    {
        var ci = Dates.Fr;
        // min, maj and inverse do not use tout. The other modes call it first and then only raise
        // letters, so with garderCasse on, capitals already in the name survive.
        string tout(string x) => B("garderCasse") ? x : x.ToLower(ci);

        switch (S("mode"))
        {
            case "min": s = s.ToLower(ci); break;
            case "maj": s = s.ToUpper(ci); break;
            // char.IsUpper is false for non-letters, and ToUpper returns those unchanged, so
            // digits and punctuation pass through.
            case "inverse": s = new string(s.Select(ch => char.IsUpper(ch) ? char.ToLower(ch, ci) : char.ToUpper(ch, ci)).ToArray()); break;
            // Premiere skips punctuation but stops at a digit, so "2 chats" stays "2 chats".
            case "premiere": s = Premiere(tout(s), 0); break;

            case "phrase":
            {
                s = tout(s);
                var t = s.ToCharArray();
                bool debut = true;
                // debut starts true and becomes true again after '.', '!' or '?'; any letter or
                // digit clears it. "bonjour. ça va? 3 pommes" becomes "Bonjour. Ça va? 3 pommes",
                // because the digit 3 takes the capital's place.
                for (int i = 0; i < t.Length; i++)
                {
                    if (char.IsLetter(t[i]) && debut) { t[i] = char.ToUpper(t[i], ci); debut = false; }
                    else if (t[i] is '.' or '!' or '?') debut = true;
                    else if (char.IsLetterOrDigit(t[i])) debut = false;
                }
                s = new string(t);
                break;
            }

            case "mots":
            case "titre":
            {
                s = tout(s);
                var sortie = new StringBuilder(s.Length);
                int i = 0, rang = 0;
                // Both apostrophe forms count as part of a word, so "l'été" is read as a single
                // word.
                bool Lettre(char ch) => char.IsLetterOrDigit(ch) || ch == '\'' || ch == '’';
                while (i < s.Length)
                {
                    // Spaces, dashes and other separators are copied unchanged and do not advance
                    // rang.
                    if (!Lettre(s[i])) { sortie.Append(s[i++]); continue; }
                    int fin = i;
                    while (fin < s.Length && Lettre(s[fin])) fin++;
                    string mot = s[i..fin];

                    // Small words stay lowercase only after the first word. A word with an
                    // apostrophe never counts as small.
                    bool petit = S("mode") == "titre" && rang > 0
                        && PetitsMots.Contains(mot.Split('\'', '’')[0]) && mot.IndexOfAny(['\'', '’']) < 0;

                    // Apostrophes : l'été → l'Été
                    bool fait = false;
                    // This applies only to words after the first. A leading "l'été" instead goes
                    // through Premiere and becomes "L'été". A bare "l'" has length 2 and also
                    // falls through to Premiere.
                    if (S("mode") == "titre" && rang > 0 && mot.Length > 1 && mot[1] is '\'' or '’' && char.ToLower(mot[0], ci) is 'l' or 'd')
                        if (mot.Length > 2) { mot = char.ToLower(mot[0], ci) + mot[1].ToString() + char.ToUpper(mot[2], ci) + mot[3..]; fait = true; }

                    // Premiere stops at a leading digit, so a word like "3d" is left as is.
                    sortie.Append(fait || petit ? mot : Premiere(mot, 0));
                    // rang counts words, so the first word is always capitalised even when it is
                    // small: "la vie" becomes "La vie" in titre mode.
                    rang++;
                    i = fin;
                }
                s = sortie.ToString();
                break;
            }
        }

        // Écrire certains mots d'une façon
        foreach (var mot in S("forcer").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            s = Regex.Replace(s, $@"(?<![\p{{L}}\p{{N}}]){Regex.Escape(mot)}(?![\p{{L}}\p{{N}}])", _ => mot, RegexOptions.IgnoreCase);
        // The forcer pass just above runs after every mode, aucun included. Each listed word is
        // matched ignoring case, only where no letter or digit touches it, and is rewritten
        // exactly as typed. With "DVD", "mon dvd" becomes "mon DVD", but "dvds" does not change.
        return s;
    }

    /// <summary>
    /// The scan starts at index depuis. The first letter found is upper-cased and everything around
    /// it is kept; "(abc)" becomes "(Abc)". A digit found before any letter ends the scan with no
    /// change.
    /// </summary>
    private static string Premiere(string s, int depuis)
    {
        for (int i = depuis; i < s.Length; i++)
        {
            if (char.IsLetter(s[i])) return s[..i] + char.ToUpper(s[i], Dates.Fr) + s[(i + 1)..];
            if (char.IsDigit(s[i])) return s;
        }
        return s;
    }

    public override string Resume()
    {
        // An unknown mode matches no choice and yields the default tuple, so its label prints as
        // empty.
        string mode = Champs[0].Choix.FirstOrDefault(x => x.Item1 == S("mode")).Item2;
        var r = new StringBuilder($"Majuscules : {mode}");
        if (S("forcer").Length > 0) r.Append($", forcer {Court(S("forcer"), 25)}");
        if (S("ext") == "min") r.Append(", extension en minuscules");
        if (S("ext") == "maj") r.Append(", extension en majuscules");
        return Fin(r);
    }
}

/// <summary>Numéroter et compter.</summary>
public sealed class RegleNumeroter : Regle
{
    public override string Code => "numeroter";
    public override string Nom => "Numéroter";
    public override string Description =>
        "Ajoute un numéro qui avance d'un fichier à l'autre. Le modèle « Photo # » met le numéro à la place du #.";

    public override Champ[] Champs { get; }

    public RegleNumeroter()
    {
        var l = new List<Champ>
        {
            Champ.N("debut", "Commencer à", 1, int.MinValue, int.MaxValue),
            Champ.N("pas", "Avancer de", 1, int.MinValue, int.MaxValue, "Négatif pour compter à rebours"),
            Champ.N("repeter", "Répéter chaque numéro", 1, 1, 9999, "2 = 1, 1, 2, 2, 3, 3…"),
            Champ.N("remise", "Recommencer après (0 = jamais)", 0, 0, int.MaxValue),
            Champ.C("remiseDossier", "Recommencer dans chaque dossier", false),
            Champ.C("remiseNom", "Recommencer quand le nom change (numéroter les noms pareils)", false),
            Champ.X("systeme", "Sorte de numéros", "decimal",
                ("decimal", "Chiffres 1 2 3"), ("lettres", "Lettres a b c … z ba"), ("colonnes", "Lettres A B … Z AA AB"),
                ("romains", "Chiffres romains I II III"), ("notes", "Notes de musique C0 C#0 D0"),
                ("chinois", "Chiffres chinois 一 二 三"), ("perso", "Mes propres symboles")),
            Champ.T("symboles", "Mes symboles", "0123456789ABCDEF", "Le 1er symbole vaut zéro (ex. : 01 pour du binaire)").Si("systeme=perso"),
            Champ.C("zeros", "Remplir avec des zéros", true),
            Champ.N("longueur", "Longueur", 3, 1, 30).Si("zeros=1"),
            Champ.C("auto", "Longueur automatique selon le nombre de fichiers", false).Si("zeros=1"),
            Champ.T("modele", "Modèle", "#", "# = le numéro. Ex. : « (#) », « - # », « Épisode # »", true),
        };
        // The placement fields from Place.Champs feed Place.Mettre in Appliquer and Place.Dire in
        // Resume.
        l.AddRange(Place.Champs(false));
        l.Add(Champ.C("sauter", "Sauter l'extension", true));
        Champs = l.ToArray();
    }

    /// <summary>
    /// k is the position within the current count. Debut resets it, and so do the three reset
    /// conditions in Appliquer.
    /// </summary>
    private int k, numero;
    private string? dernierDossier;
    private string? dernierNom;
    /// <summary>
    /// This is the file count passed to Debut. Only the automatic zero-padding length reads it.
    /// </summary>
    private int total;

    /// <summary>
    /// Must run before each batch, or k and the remembered folder and name carry over from the
    /// previous batch.
    /// </summary>
    public override void Debut(int t) { k = 0; numero = 0; dernierDossier = null; dernierNom = null; total = t; }

    public override string Appliquer(string nom, Contexte c)
    {
        var dossier = c.Element?.Dossier ?? "";
        // Folder comparison ignores case. The first file never triggers a reset because nothing
        // has been remembered yet.
        if (B("remiseDossier") && dernierDossier is not null && !string.Equals(dossier, dernierDossier, StringComparison.OrdinalIgnoreCase)) k = 0;
        // Consecutive equal names share one count: "a, a, b" gives 1, 2, 1.
        if (B("remiseNom") && dernierNom is not null && !string.Equals(nom, dernierNom, StringComparison.OrdinalIgnoreCase)) k = 0;
        // With remise 3, k wraps after three files, so the numbers run 1, 2, 3, 1, 2, 3.
        if (I("remise") > 0 && k >= I("remise")) k = 0;
        dernierDossier = dossier;
        dernierNom = nom;

        // The product is computed in long so that extreme debut and pas values cannot overflow
        // int. With debut 1, pas 2 and repeter 2, k = 0, 1, 2, 3 gives 1, 1, 3, 3.
        long n = I("debut") + (long)I("pas") * (k / Math.Max(1, I("repeter")));
        k++;
        string numStr = Ecrire(n);

        // Tags in the pattern are expanded first when c.Balises is present; otherwise the raw
        // pattern is used.
        string modele = c.Balises?.Remplacer(S("modele"), c) ?? S("modele");
        // A pattern without # gets the number appended, so "Photo " gives "Photo 7". Every # in
        // the pattern receives the number.
        if (!modele.Contains('#')) modele += "#";
        string texte = modele.Replace("#", numStr);

        return SansExt(nom, c, b => Place.Mettre(b, texte, this), "sauter");
    }

    /// <summary>Écrire un nombre dans le système choisi.</summary>
    public string Ecrire(long n)
    {
        // decimal writes the absolute value, and the sign is added only after padding, so -5 at
        // length 3 becomes "-005". perso with fewer than two symbols falls back to plain
        // n.ToString().
        string s = S("systeme") switch
        {
            "lettres" => Base(n, "abcdefghijklmnopqrstuvwxyz"),
            "colonnes" => Bijectif(n, "ABCDEFGHIJKLMNOPQRSTUVWXYZ"),
            "romains" => Romain(n),
            "notes" => Note(n),
            "chinois" => Chinois(n),
            "perso" when S("symboles").Length >= 2 => Base(n, S("symboles")),
            "perso" => n.ToString(),
            _ => Math.Abs(n).ToString(),
        };

        // Only positional systems are padded. Colonnes, romains, notes and chinois never receive
        // fill characters.
        if (B("zeros") && S("systeme") is "decimal" or "lettres" or "perso")
        {
            int len = I("longueur");
            if (B("auto"))
            {
                // Auto length comes from the longer of the first and last numbers of the run. With
                // debut 1, pas 1 and 150 files, the last is 150, so the length is 3.
                int longDemandee = Math.Max(Math.Abs((long)I("debut")).ToString().Length, Math.Abs(I("debut") + (long)I("pas") * Math.Max(0, total - 1)).ToString().Length);
                len = Math.Max(1, longDemandee);
            }
            // The fill character is the system's zero symbol. With perso "01" and length 4, 5
            // gives "0101" and 2 gives "0010".
            char zero = S("systeme") == "lettres" ? 'a' : S("systeme") == "perso" && S("symboles").Length > 0 ? S("symboles")[0] : '0';
            s = s.PadLeft(len, zero);
        }

        // Only decimal shows a sign. lettres and perso lose it because Base takes the absolute
        // value.
        if (n < 0 && S("systeme") == "decimal") s = "-" + s;
        return s;
    }

    /// <summary>
    /// This is positional notation with base s.Length, where index 0 is the zero symbol. For
    /// lettres, 0 gives "a", 25 gives "z" and 26 gives "ba".
    /// </summary>
    private static string Base(long n, string s)
    {
        n = Math.Abs(n);
        int b = s.Length;
        if (n == 0) return s[0].ToString();
        var sb = new StringBuilder();
        while (n > 0) { sb.Insert(0, s[(int)(n % b)]); n /= b; }
        return sb.ToString();
    }

    /// <summary>Colonnes : A, B … Z, AA, AB… Pas de zéro.</summary>
    private static string Bijectif(long n, string s)
    {
        // This numbering has no zero digit: 1 gives A, 26 gives Z, 27 gives AA. Tracing 27:
        // decrement to 26, 26 % 26 = 0 gives 'A', then 26 / 26 = 1; decrement to 0 gives another
        // 'A', so the result is "AA". Zero and negatives fall back to decimal.
        if (n <= 0) return n.ToString();
        var sb = new StringBuilder();
        while (n > 0) { n--; sb.Insert(0, s[(int)(n % s.Length)]); n /= s.Length; }
        return sb.ToString();
    }

    private static string Romain(long n)
    {
        // Values outside 1 to 3999 stay decimal. Within that range, greedy subtraction over the
        // pairs gives 1994 as M CM XC IV.
        if (n <= 0 || n >= 4000) return n.ToString();
        var paires = new (int v, string c)[]
        {
            (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"), (50, "L"), (40, "XL"),
            (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
        };
        var sb = new StringBuilder();
        foreach (var (v, s) in paires) while (n >= v) { sb.Append(s); n -= v; }
        return sb.ToString();
    }

    private static string Note(long n)
    {
        string[] notes = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        // Negatives are clamped to 0. n % 12 picks the note and n / 12 the octave, so 0 gives C0
        // and 13 gives C#1.
        if (n < 0) n = 0;
        return notes[n % 12] + (n / 12);
    }

    private static string Chinois(long n)
    {
        string[] chiffres = { "〇", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
        if (n < 0) return n.ToString();
        // Single digits map directly. From 100,000,000 upward the number stays decimal.
        if (n < 10) return chiffres[n];
        if (n >= 100_000_000) return n.ToString();
        // Bloc writes up to four digits using 千, 百 and 十. A run of inner zeros becomes a single 〇,
        // and only when a nonzero digit follows it. In the first block a leading 一 before 十 is
        // dropped: 10 gives 十, and 105 gives 一百〇五.
        string Bloc(long x, bool premier)
        {
            string[] rangs = { "", "十", "百", "千" };
            var sb = new StringBuilder();
            bool zero = false;
            for (int p = 3; p >= 0; p--)
            {
                long chiffre = (x / (long)Math.Pow(10, p)) % 10;
                if (chiffre == 0) { if (sb.Length > 0) zero = true; continue; }
                if (zero) { sb.Append('〇'); zero = false; }
                if (!(premier && p == 1 && chiffre == 1 && sb.Length == 0)) sb.Append(chiffres[chiffre]);
                sb.Append(rangs[p]);
            }
            return sb.ToString();
        }
        // Above 9999 the number splits at 万. For 20005, haut 2 gives 二万, and bas 5 is below 1000,
        // so 〇 is inserted before 五. The lower block keeps its 一, so 10010 gives 一万〇一十.
        long haut = n / 10_000, bas = n % 10_000;
        if (haut == 0) return Bloc(bas, true);
        string res = Bloc(haut, true) + "万";
        if (bas > 0) res += (bas < 1000 ? "〇" : "") + Bloc(bas, false);
        return res;
    }

    public override string Resume()
    {
        // The starting value is shown in the chosen system with its padding, through the same
        // Ecrire path.
        var r = new StringBuilder($"Numéroter à partir de {Ecrire(I("debut"))}");
        if (I("pas") != 1) r.Append($", de {I("pas")} en {I("pas")}");
        if (S("modele") != "#") r.Append($", modèle « {S("modele")} »");
        r.Append(' ').Append(Place.Dire(this));
        if (B("remiseDossier")) r.Append(", dans chaque dossier");
        return Fin(r);
    }
}

/// <summary>Ajouter des nombres au hasard.</summary>
public sealed class RegleHasard : Regle
{
    public override string Code => "hasard";
    public override string Nom => "Au hasard";
    public override string Description => "Ajoute des caractères tirés au hasard (pour mélanger l'ordre ou faire des noms uniques).";

    public override Champ[] Champs { get; }
    /// <summary>
    /// Holds the strings drawn since the last Debut, so uniqueness holds only within one batch.
    /// </summary>
    private readonly HashSet<string> deja;
    private Random hasard;

    public RegleHasard()
    {
        var l = new List<Champ>
        {
            Champ.N("longueur", "Nombre de caractères", 8, 1, 200),
            Champ.X("sorte", "Caractères", "chiffres", ("chiffres", "Chiffres"), ("lettres", "Lettres minuscules"), ("mixte", "Lettres et chiffres"), ("hexa", "Hexadécimal"), ("perso", "Mes caractères")),
            Champ.T("perso", "Mes caractères", "ABC123").Si("sorte=perso"),
            Champ.C("unique", "Jamais deux fois le même", true),
        };
        l.AddRange(Place.Champs(false));
        l.Add(Champ.C("sauter", "Sauter l'extension", true));
        Champs = l.ToArray();
        deja = new(); hasard = new();
    }

    /// <summary>
    /// Clears the history and creates a new Random for each batch.
    /// </summary>
    public override void Debut(int total) { deja.Clear(); hasard = new(); }

    public override string Appliquer(string nom, Contexte c)
    {
        string jeu = S("sorte") switch
        {
            "lettres" => "abcdefghijklmnopqrstuvwxyz",
            "mixte" => "abcdefghijklmnopqrstuvwxyz0123456789",
            "hexa" => "0123456789abcdef",
            "perso" => S("perso"),
            _ => "0123456789",
        };
        // An empty perso set falls back to the ten digits.
        if (jeu.Length == 0) jeu = "0123456789";

        string t = "";
        // HashSet.Add returns false for a repeat, which triggers another draw. After 200 draws the
        // last one is kept anyway. With length 1 and digits there are only ten distinct values, so
        // an eleventh file must repeat.
        for (int essai = 0; essai < 200; essai++)
        {
            t = new string(Enumerable.Range(0, Math.Max(1, I("longueur"))).Select(_ => jeu[hasard.Next(jeu.Length)]).ToArray());
            if (!B("unique") || deja.Add(t)) break;
        }
        return SansExt(nom, c, b => Place.Mettre(b, t, this), "sauter");
    }

    public override string Resume() => Fin(new StringBuilder($"{I("longueur")} caractère(s) au hasard {Place.Dire(this)}"));
}

/// <summary>Remplir avec des zéros, enlever les zéros, ou allonger un nom.</summary>
public sealed class RegleRemplissage : Regle
{
    public override string Code => "remplissage";
    public override string Nom => "Remplissage";
    public override string Description =>
        "Met les nombres du nom sur la même longueur (1 → 001), enlève les zéros en trop, ou allonge le nom jusqu'à une longueur.";

    public override Champ[] Champs { get; } =
    {
        Champ.X("nombres", "Nombres dans le nom", "ajouter",
            ("rien", "Ne pas y toucher"), ("ajouter", "Ajouter des zéros"), ("enlever", "Enlever les zéros devant")),
        Champ.N("longueurNb", "Longueur des nombres", 3, 1, 30).Si("nombres=ajouter"),
        Champ.C("premierNb", "Seulement le premier nombre", false).Si("nombres=ajouter|enlever"),

        Champ.C("texte", "Allonger le nom jusqu'à une longueur", false),
        Champ.N("longueurTx", "Longueur du nom", 20, 1, 255).Si("texte=1"),
        Champ.T("car", "Caractère(s) de remplissage", " ").Si("texte=1"),
        Champ.X("cote", "Côté", "droite", ("gauche", "À gauche"), ("droite", "À droite")).Si("texte=1"),
        Champ.C("sauter", "Sauter l'extension", true),
    };

    /// <summary>
    /// With sauter on, SansExt passes only the base to this lambda, so digits in the extension are
    /// left alone.
    /// </summary>
    public override string Appliquer(string nom, Contexte c) => SansExt(nom, c, b =>
    {
        // A count of -1 makes Regex.Replace change every match; 1 limits it to the first number.
        int max = B("premierNb") ? 1 : -1;
        // PadLeft only lengthens: with length 3, "ep1 part12" becomes "ep001 part012", and "1234"
        // is unchanged. Enlever turns "007" into "7" but keeps "000" as "0".
        if (S("nombres") == "ajouter")
            b = new Regex(@"\d+").Replace(b, m => m.Value.PadLeft(I("longueurNb"), '0'), max);
        else if (S("nombres") == "enlever")
            b = new Regex(@"\d+").Replace(b, m => m.Value.TrimStart('0') is { Length: > 0 } z ? z : "0", max);

        // Names already at or above the target length are not changed; the name is never cut.
        if (B("texte") && b.Length < I("longueurTx"))
        {
            var car = S("car").Length == 0 ? " " : S("car");
            var manque = new StringBuilder();
            // Fill characters repeat cyclically from the first. Taking "abcde" to 8 with "-=" adds
            // "-=-", and an empty setting falls back to a space.
            for (int i = I("longueurTx") - b.Length; i > 0; i--) manque.Append(car[(I("longueurTx") - b.Length - i) % car.Length]);
            b = S("cote") == "gauche" ? manque + b : b + manque;
        }
        return b;
    }, "sauter");

    public override string Resume()
    {
        var d = new List<string>();
        if (S("nombres") == "ajouter") d.Add($"nombres sur {I("longueurNb")} chiffres");
        if (S("nombres") == "enlever") d.Add("enlever les zéros devant les nombres");
        if (B("texte")) d.Add($"nom allongé à {I("longueurTx")} caractères");
        // With no option chosen, the list is empty and nothing follows the colon.
        return Fin(new StringBuilder("Remplissage : " + string.Join(", ", d)));
    }
}
