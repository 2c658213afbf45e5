/*
 * Runs the renaming engine against known inputs without the user interface, checks each result
 * against an expected value, and writes an OK or FAUTE line for each check into a report while
 * counting failures. Name-only checks apply rules to a single string through a local helper. List
 * checks call Apercu on Element lists and then Valider, Renommer and Annuler against real files
 * created under the given folder. Those disk checks share folders and rely on what earlier steps
 * left there, so their order matters. The report ends up in rapport.txt and on the console, and
 * the exit code tells whether anything failed.
 */
using System.Text;
using RenommageFacile.Moteur;
using static RenommageFacile.Moteur.Renommeur;

namespace RenommageFacile;

// Vérifie tout le moteur, dans une fenêtre texte, sans ouvrir l'application.
// Chaque essai écrit une ligne dans rapport.txt : « OK » ou « FAUTE ».
internal static class Essais
{

	    /// <summary>
	    /// Takes the folder that receives the sample files and the report, and returns 0 when no
	    /// check failed or 1 otherwise. An unexpected exception stops the remaining checks, counts
	    /// as one more failure, and is still written to the report.
	    /// </summary>
	    public static int Lancer(string dossier)
    {
        // Collects the report, one line per check, plus a header and a final summary.
        var r = new StringBuilder();
        // Counts failed checks, plus one if an exception escapes the checks.
        var fautes = 0;
        // Default settings used by most checks; checks that need overwriting or copy mode build
        // their own Reglages instead.
        var reg = new Reglages();
        // Built once from the default settings and reused by every preview, including those run
        // with other Reglages objects.
        var bal = new Balises(reg);
        // Both prefixes are six characters wide, so the labels line up in the report.
        void Verifier(bool ok, string t) { if (!ok) fautes++; r.AppendLine((ok ? "OK    " : "FAUTE ") + t); }
        // Applies the given rules to one name with the default settings; every name-only check
        // goes through here.
        string Essayer(string texte, params Regle[] regles) => Moteur.Renommeur.Essayer(texte, regles, reg, bal);
        // Builds a rule from its catalogue code and then sets each option by key, always as
        // strings; for example N("inserer", ("texte", "x")) gives an insert rule whose "texte"
        // option is "x", and options that are not named keep what Creer set.
        Regle N(string code, params (string, string)[] o)
        { var g = Moteur.Catalogue.Creer(code); foreach (var (c, v) in o) g.Options[c] = v; return g; }
        // Compares with exact string equality; on a mismatch the expected value is added so the
        // report shows both.
        void Verif(string obtenu, string attendu, string quoi) =>
            Verifier(obtenu == attendu, $"{quoi} : « {obtenu} »" + (obtenu == attendu ? "" : $" (attendu « {attendu} »)"));
        // A thrown exception skips every later check, because they all share this one try block.
        try
        {
            // --- Le moteur, tout seul : texte → nouveau nom.
	            Directory.CreateDirectory(dossier);
            r.AppendLine($"Renommage Facile {Program.Version} · essais du moteur");
            Verif(Essayer("photo.jpg", N("inserer", ("texte", "Vacances - "))), "Vacances - photo.jpg", "Insérer au début");
            // The expected name shows that "suffix" inserts before the extension, not after
            // ".jpg".
            Verif(Essayer("photo.jpg", N("inserer", ("texte", "_2024"), ("ou", "suffixe"))), "photo_2024.jpg", "Insérer à la fin (sans l'extension)");
            // Positions count from 1: position 3 in "abcdef" is before the "c", which gives
            // "ab-cdef".
            Verif(Essayer("abcdef.txt", N("inserer", ("texte", "-"), ("ou", "position"), ("pos", "3"))), "ab-cdef.txt", "Insérer à la position 3");
            // Counted from the right, position 1 is the very end, so position 2 falls before the
            // last character: "abcde" + "-" + "f".
            Verif(Essayer("abcdef.txt", N("inserer", ("texte", "-"), ("ou", "position"), ("pos", "2"), ("droite", "1"))), "abcde-f.txt", "Insérer à la position 2 depuis la fin (1 = à la fin)");
            Verif(Essayer("Artiste - Titre.mp3", N("inserer", ("texte", " (live)"), ("ou", "apres"), ("repere", "Titre"))), "Artiste - Titre (live).mp3", "Insérer après un repère");
            // Removes 4 characters starting at the 3rd: in "0123456789" that is "2345", leaving
            // "016789".
            Verif(Essayer("0123456789.txt", N("supprimer", ("dePos", "3"), ("nombre", "4"))), "016789.txt", "Supprimer 4 caractères depuis la position 3");
            // The markers are removed along with the text between them, and the spaces around them
            // are not merged, so two spaces remain.
            Verif(Essayer("Nom [abc] fin.txt", N("supprimer", ("de", "texte"), ("deTexte", "["), ("jusqua", "texte"), ("jusquaTexte", "]"))), "Nom  fin.txt", "Supprimer entre [ et ]");
            Verif(Essayer("Nom [abc] fin.txt", N("supprimer", ("de", "texte"), ("deTexte", "["), ("jusqua", "texte"), ("jusquaTexte", "]"), ("garder", "1"))), "Nom [] fin.txt", "Supprimer en gardant les repères");
            // Counting from the right, positions 1 and 2 are "f" and "e", so "abcdef" becomes
            // "abcd".
            Verif(Essayer("abcdef.txt", N("supprimer", ("dePos", "1"), ("nombre", "2"), ("droite", "1"))), "abcd.txt", "Supprimer 2 caractères à la fin");
            Verif(Essayer("Titre - extra.txt", N("supprimer", ("de", "texte"), ("deTexte", " - "), ("jusqua", "fin"))), "Titre.txt", "Supprimer depuis un repère jusqu'à la fin");
            // Every occurrence of "le " goes, including the one inside the phrase, so "le chien"
            // becomes "chien".
            Verif(Essayer("le chat et le chien.txt", N("enlever", ("texte", "le "))), "chat et chien.txt", "Enlever tous");
            Verif(Essayer("a-b-c.txt", N("enlever", ("texte", "-"), ("occ", "dernier"))), "a-bc.txt", "Enlever le dernier");
            // Whole words only and case-insensitive: "Le" and the final "le" go, while "leçon"
            // stays because "le" is only a piece of it; the spaces around them are kept.
            Verif(Essayer("Le leçon le.txt", N("enlever", ("texte", "le"), ("mots", "1"))), " leçon .txt", "Enlever mots entiers, sans casse");
            // With wildcards on, "_*_" matches "_001_" as a single span, which joins "img" and
            // "final".
            Verif(Essayer("img_001_final.txt", N("enlever", ("texte", "_*_"), ("jokers", "1"))), "imgfinal.txt", "Enlever avec joker");
            // Search and replace lists are split on newlines and paired in order: "un" goes to "1"
            // and "deux" goes to "2".
            Verif(Essayer("un deux trois.txt", N("remplacer", ("chercher", "un\ndeux"), ("remplacer", "1\n2"))), "1 2 trois.txt", "Remplacer deux paires");
            Verif(Essayer("a_b_c.txt", N("remplacer", ("chercher", "_"), ("remplacer", " "))), "a b c.txt", "Remplacer _ par espace");
            // With case respected, only the lowercase "abc" matches.
            Verif(Essayer("ABC abc.txt", N("remplacer", ("chercher", "abc"), ("remplacer", "x"), ("casse", "1"))), "ABC x.txt", "Remplacer en respectant la casse");
            // Turning "sauter" off lets the search reach the extension, and matching is
            // case-insensitive by default, so "TXT" is found by "txt".
            Verif(Essayer("x.TXT", N("remplacer", ("chercher", "txt"), ("remplacer", "md"), ("sauter", "0"))), "x.md", "Remplacer dans l'extension");
            // With no options, the expected result swaps the two parts around " - ".
            Verif(Essayer("Artiste - Titre.mp3", N("reorganiser")), "Titre - Artiste.mp3", "Réorganiser $2 - $1");
            // Splitting "a_b_c_d" on "_" gives a, b, c and d; $-1 is the last part (d) and $1 the
            // first (a), which gives "d a".
            Verif(Essayer("a_b_c_d.txt", N("reorganiser", ("coupe", "_"), ("nouveau", "$-1 $1"))), "d a.txt", "Réorganiser $-1 et $1");
            // Cutting before the 5th and 7th characters gives three parts of 4, 2 and 2
            // characters, which are then written in reverse order with dashes.
            Verif(Essayer("20241225.txt", N("reorganiser", ("mode", "positions"), ("coupe", "5|7"), ("nouveau", "$3-$2-$1"))), "25-12-2024.txt", "Réorganiser aux positions");
            // In pattern mode the separators are used in order, first "_" and then "-": "a-b_c-d"
            // gives $1 "a-b", $2 "c" and $3 "d".
            Verif(Essayer("a-b_c-d.txt", N("reorganiser", ("mode", "motif"), ("coupe", "_|-"), ("nouveau", "[$3][$2][$1]"))), "[d][c][a-b].txt", "Réorganiser au motif exact");
            Verif(Essayer("photo.jpeg", N("extension", ("nouvelle", "jpg"))), "photo.jpg", "Changer l'extension");
            // Repeated extensions are dropped whatever their case, and a single ".jpg" is kept.
            Verif(Essayer("photo.jpg.jpg.JPG", N("extension", ("doublons", "1"))), "photo.jpg", "Enlever les extensions en double");
            Verif(Essayer("doc", N("extension", ("nouvelle", "txt"), ("ajouter", "1"))), "doc.txt", "Ajouter une extension");
            // "ajouter" adds after an existing extension instead of replacing it.
            Verif(Essayer("archive.tar", N("extension", ("nouvelle", "gz"), ("ajouter", "1"))), "archive.tar.gz", "Ajouter après l'extension");
            Verif(Essayer("ab12cd34!.txt", N("retirer", ("chiffres", "1"))), "abcd!.txt", "Retirer les chiffres");
            // Only the bracket characters go; what was inside them is kept.
            Verif(Essayer("(1) titre [x].txt", N("retirer", ("crochets", "1"))), "1 titre x.txt", "Retirer les parenthèses");
            // "bouts" removes matching characters only at the two ends of the name.
            Verif(Essayer("___titre___.txt", N("retirer", ("symboles", "1"), ("ou", "bouts"))), "titre.txt", "Retirer aux deux bouts");
            // "inverse" keeps only the selected class, so every letter goes and the digits stay.
            Verif(Essayer("a1b2c3.txt", N("retirer", ("chiffres", "1"), ("inverse", "1"))), "123.txt", "Garder seulement les chiffres");
            // The range is given as a hexadecimal code point; U+200B is the zero-width space.
            Verif(Essayer("a\u200Bb.txt", N("retirer", ("unicode", "200B"))), "ab.txt", "Retirer une plage Unicode");
            // The default mode capitalises each word and lowers the rest, and leaves the extension
            // as it was.
            Verif(Essayer("le PETIT chat.TXT", N("casse")), "Le Petit Chat.TXT", "Chaque Mot En Majuscule");
            // Title mode leaves short French words such as "des" in lowercase.
            Verif(Essayer("le seigneur des anneaux.txt", N("casse", ("mode", "titre"))), "Le Seigneur des Anneaux.txt", "Titre en français");
            Verif(Essayer("Bonjour.txt", N("casse", ("mode", "inverse"))), "bONJOUR.txt", "Inverser la casse");
            // Sentence mode lowers everything, then capitalises the first letter and the letter
            // after a full stop, including "Ç".
            Verif(Essayer("BONJOUR. ÇA va.txt", N("casse", ("mode", "phrase"))), "Bonjour. Ça va.txt", "Comme une phrase");
            // Listed words keep the spelling given and are found without regard to case, while the
            // other words still get the default capitalisation.
            Verif(Essayer("mon cd et dvd.txt", N("casse", ("forcer", "CD,DVD"))), "Mon CD Et DVD.txt", "Forcer des mots");
            Verif(Essayer("photo.JPG", N("casse", ("mode", "aucun"), ("ext", "min"))), "photo.jpg", "Extension en minuscules");
            // A letter right after an apostrophe is not capitalised, so "d'été" becomes "D'été".
            Verif(Essayer("l'école d'été.txt", N("casse")), "L'école D'été.txt", "Apostrophes gardées dans les mots");
            // --- Numéroter.
	            var deuxDossiers = new List<Element> { new() { Chemin = @"C:\x\a.txt" }, new() { Chemin = @"C:\x\b.txt" }, new() { Chemin = @"C:\y\c.txt" } };
            // Each element starts with a new name and new path equal to its current ones.
            foreach (var e in deuxDossiers) (e.NouveauNom, e.NouveauChemin) = (e.Nom, e.Chemin);
            // The ranks run across the whole list in order, with three-digit padding by default,
            // whatever the folder.
            Moteur.Renommeur.Apercu(deuxDossiers, new[] { N("numeroter", ("modele", " (#)"), ("ou", "suffixe")) }, reg, bal);
            Verif(string.Join(",", deuxDossiers.Select(e => e.NouveauNom)), "a (001).txt,b (002).txt,c (003).txt", "Numéroter avec un modèle");
            // Each preview starts again from the original names; the expected "1 a.txt" carries
            // nothing from the earlier suffix. The count restarts in each folder, so c, alone in
            // its folder, gets 1.
            Moteur.Renommeur.Apercu(deuxDossiers, new[] { N("numeroter", ("remiseDossier", "1"), ("zeros", "0"), ("modele", "# "), ("ou", "prefixe")) }, reg, bal);
            Verif(string.Join(",", deuxDossiers.Select(e => e.NouveauNom)), "1 a.txt,2 b.txt,1 c.txt", "Numéroter par dossier");
            // Starting at 4 gives IV, V and VI.
            Moteur.Renommeur.Apercu(deuxDossiers, new[] { N("numeroter", ("systeme", "romains"), ("modele", "#-"), ("debut", "4"), ("ou", "prefixe")) }, reg, bal);
            Verif(string.Join(",", deuxDossiers.Select(e => e.NouveauNom)), "IV-a.txt,V-b.txt,VI-c.txt", "Numéroter en chiffres romains");
            // Column letters as in a spreadsheet: 26 is Z, 27 is AA and 28 is AB.
            Moteur.Renommeur.Apercu(deuxDossiers, new[] { N("numeroter", ("systeme", "colonnes"), ("debut", "26"), ("modele", "#"), ("ou", "remplacer")) }, reg, bal);
            Verif(string.Join(",", deuxDossiers.Select(e => e.NouveauNom)), "Z.txt,AA.txt,AB.txt", "Numéroter en lettres de colonnes");
            // Each number is used twice before the step of -5 applies, which gives 100, 100 and
            // 95; the preview keeps the duplicate names as they are.
            Moteur.Renommeur.Apercu(deuxDossiers, new[] { N("numeroter", ("pas", "-5"), ("debut", "100"), ("repeter", "2"), ("zeros", "0"), ("ou", "remplacer")) }, reg, bal);
            Verif(string.Join(",", deuxDossiers.Select(e => e.NouveauNom)), "100.txt,100.txt,95.txt", "Numéroter à rebours en répétant");
            // The cast gives direct access to Ecrire; Debut(1) is called first and the number is
            // then formatted outside any list.
            var ch = (RegleNumeroter)N("numeroter", ("systeme", "chinois"));
            ch.Debut(1);
            Verif(ch.Ecrire(2024), "二千〇二十四", "Chiffres chinois de 2024");
            Verif(((RegleNumeroter)N("numeroter", ("systeme", "notes"))).Ecrire(13), "C#1", "Notes de musique");

            // --- Les autres moteurs.
	            var ha = Essayer("x.txt", N("hasard", ("longueur", "6"), ("ou", "remplacer")));
            Verifier(ha.Length == 10 && ha.EndsWith(".txt") && ha[..6].All(char.IsDigit), $"Au hasard : « {ha} »");
            // By default, numbers inside the name are padded to three digits: 7 becomes 007 and 12
            // becomes 012.
            Verif(Essayer("Episode 7 partie 12.txt", N("remplissage")), "Episode 007 partie 012.txt", "Remplissage des nombres");
            Verif(Essayer("img007.txt", N("remplissage", ("nombres", "enlever"))), "img7.txt", "Enlever les zéros");
            // "ab" is padded on the left with "_" up to 5 characters, which takes three
            // underscores.
            Verif(Essayer("ab.txt", N("remplissage", ("nombres", "rien"), ("texte", "1"), ("longueurTx", "5"), ("car", "_"), ("cote", "gauche"))), "___ab.txt", "Allonger le nom");
            // Dots and underscores become spaces, and the bracketed groups go because those
            // options are on; the extension dot stays.
            Verif(Essayer("Le.Film.2024.1080p_(VF) [x].mkv", N("nettoyer", ("parentheses", "1"), ("crochets", "1"))), "Le Film 2024 1080p.mkv", "Nettoyer un nom téléchargé");
            // Digits separated by dots are kept together as a version number, while the other dots
            // become spaces.
            Verif(Essayer("Version.1.2.3.final.txt", N("nettoyer")), "Version 1.2.3 final.txt", "Nettoyer en gardant les numéros de version");
            // Accents and the emoji are removed, the space left before the extension is trimmed,
            // and the apostrophe is kept.
            Verif(Essayer("Éléphant à l'été 😀.txt", N("nettoyer", ("accents", "1"), ("emojis", "1"))), "Elephant a l'ete.txt", "Enlever accents et émojis");
            Verif(Essayer("MonFichierCamel.txt", N("nettoyer", ("chameau", "1"))), "Mon Fichier Camel.txt", "Séparer les MotsCollés");
            // Expected: the leading space is trimmed, braces become parentheses, "#" and "%" are
            // dropped and the double dot becomes one.
            Verif(Essayer(" a{b}..c#%.txt", N("nettoyer", ("sharepoint", "1"), ("points", "0"))), "a(b).c.txt", "Compatible SharePoint");
            // Russian is the default alphabet.
            Verif(Essayer("Москва.txt", N("translit")), "Moskva.txt", "Translittérer du russe");
            // A letter written with several Latin letters stays fully uppercase when the source is
            // uppercase, as Щ becomes SHCH.
            Verif(Essayer("ЩУКА.txt", N("translit")), "SHCHUKA.txt", "Translittérer en majuscules");
            Verif(Essayer("Αθήνα.txt", N("translit", ("alphabet", "grec"))), "Athina.txt", "Translittérer du grec");
            Verif(Essayer("Grüße.txt", N("translit", ("alphabet", "allemand"))), "Gruesse.txt", "Translittérer de l'allemand");
            // With no options, a day-month-year date is rewritten as year-month-day.
            Verif(Essayer("Rapport 25-12-2024.pdf", N("dates")), "Rapport 2024-12-25.pdf", "Changer une date");
            Verif(Essayer("Fête 3 janvier 2024.txt", N("dates", ("formats", "d mmmm yyyy"), ("vers", "yyyy-mm-dd"))), "Fête 2024-01-03.txt", "Date avec le mois en lettres");
            // Adding two hours to a time of 23:59:00 moves on to 01:59:00 and the day changes with
            // it.
            Verif(Essayer("IMG 20240101_235900.jpg", N("dates", ("formats", "yyyymmdd_hhnnss"), ("vers", "yyyy-mm-dd hh.nn.ss"), ("ajHeures", "2"))), "IMG 2024-01-02 01.59.00.jpg", "Date avancée de 2 heures");
            // English month names are read as well, and "yy" writes a two-digit year.
            Verif(Essayer("March 5, 2023.txt", N("dates", ("formats", "mmmm d, yyyy"), ("vers", "dd-mm-yy"))), "05-03-23.txt", "Date avec un mois en anglais");
            // The default pattern moves a leading number into parentheses after the title.
            Verif(Essayer("01 - Chanson.mp3", N("regex")), "Chanson (01).mp3", "Expression régulière");
            Verif(Essayer("Serie S01E02.mkv", N("regex", ("motif", @"[Ss](\d+)[Ee](\d+)"), ("remplacement", "${1}x$2"))), "Serie 01x02.mkv", "Expression régulière S01E02");
            // The script sees the name parts, a rank that is 1 for the only name, and a zeros
            // helper, so zeros(1, 2) gives "01".
            Verif(Essayer("Fichier.TXT", N("script", ("code", @"nom = base.toUpperCase() + '_' + zeros(rang, 2) + ext.toLowerCase();"))), "FICHIER_01.txt", "Script JavaScript");
            // Verifier reports the syntax error with a non-null result, without the script being
            // applied to any name.
            Verifier(((RegleScript)N("script", ("code", "nom = ("))).Verifier() != null, "Script avec une erreur : erreur trouvée");
            var troisNoms = new List<Element> { new() { Chemin = @"C:\x\a.txt" }, new() { Chemin = @"C:\x\b.txt" }, new() { Chemin = @"C:\x\c.txt" } };
            // Names are given out in list order, and the third element, with no name left, keeps
            // its own.
            Moteur.Renommeur.Apercu(troisNoms, new[] { N("liste", ("noms", "Un\nDeux")) }, reg, bal);
            Verif(string.Join(",", troisNoms.Select(e => e.NouveauNom)), "Un.txt,Deux.txt,c.txt", "Liste de noms");
            // Tab, ";" and " => " are all accepted as separators, and the lines are matched by
            // name, not by their order.
            Moteur.Renommeur.Apercu(troisNoms, new[] { N("correspondances", ("table", "a\tAlpha\nc;Charlie\nb => Bravo")) }, reg, bal);
            Verif(string.Join(",", troisNoms.Select(e => e.NouveauNom)), "Alpha.txt,Bravo.txt,Charlie.txt", "Correspondances");
            // The base name is cut at a word boundary and given an ellipsis: "Un titre beaucoup"
            // is 17 characters, 18 with "…", which stays under the limit of 20.
            Verif(Essayer("Un titre beaucoup trop long pour rien.txt", N("raccourcir", ("max", "20"))), "Un titre beaucoup….txt", "Raccourcir sans couper un mot");
            var reglePhotos = N("inserer", ("texte", "IMG_"));
            // The mask limits the rule to matching names; other names pass through unchanged.
            reglePhotos.Si = "*.jpg";
            Verif(Essayer("a.jpg", reglePhotos) + " " + Essayer("a.png", reglePhotos), "IMG_a.jpg a.png", "Règle seulement pour les *.jpg");
            // Each rule works on the result of the one before it: the regex drops "01_", cleaning
            // turns the separators into spaces, and the case rule capitalises the words and lowers
            // the extension.
            Verif(Essayer("01_mon.FICHIER_final.TXT",
                N("regex", ("motif", @"^\d+_"), ("remplacement", "")),
                N("nettoyer"),
                N("casse", ("ext", "min"))), "Mon Fichier Final.txt", "Trois règles à la suite");
            // In the format, "nn" is minutes and "hh" is hours on the 24-hour clock.
            Verif(Dates.Formater(new DateTime(2007, 10, 25, 16, 59, 0), "dd-mm-yyyy hh.nn.ss", null, null), "25-10-2007 16.59.00", "Format de date dd-mm-yyyy hh.nn.ss");
            // "mm" means minutes when it follows hours, and month elsewhere.
            Verif(Dates.Formater(new DateTime(2007, 10, 25, 16, 59, 0), "hh:mm", null, null), "16:59", "« mm » après les heures = minutes");
            // With no culture given, day and month names come out in French.
            Verif(Dates.Formater(new DateTime(2024, 3, 5), "dddd d mmmm yyyy", null, null), "mardi 5 mars 2024", "Date en lettres");
            // Several masks are separated by ";", matched without regard to case, and character
            // classes such as [0-9] are allowed.
            Verifier(Masques.Correspond("photo.JPG", "*.png;*.jpg") && !Masques.Correspond("photo.gif", "*.png;*.jpg") && Masques.Correspond("img5.txt", "img[0-9].*"), "Masques avec jokers");
            // Natural order compares the numbers by value, so Nom2 comes before Nom10, and letters
            // are compared without regard to case.
            Verifier(Noms.Naturel("Nom2", "Nom10") < 0 && Noms.Naturel("a", "B") < 0, "Tri naturel");

            // --- L'ajout de fichiers.
	            var src = Path.Combine(dossier, "fichiers");
            // The sample folder is removed and rebuilt, so each run starts from the same files.
            if (Directory.Exists(src)) Directory.Delete(src, true);
            Directory.CreateDirectory(Path.Combine(src, "sous"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "A");
            File.WriteAllText(Path.Combine(src, "b.txt"), "B");
            File.WriteAllText(Path.Combine(src, "c.TXT"), "C");
            File.WriteAllText(Path.Combine(src, "sous", "d.txt"), "D");
            // Twelve bytes of content for the extension-detection check further down; that check
            // expects these bytes to be recognised as png.
            File.WriteAllBytes(Path.Combine(src, "image.dat"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0 });
            // The "*.txt" filter is expected to also take c.TXT and sous\d.txt, but not image.dat.
            var avecFiltre = new Filtres { Inclure = "*.txt" };
            var tout = Moteur.Ajout.Chemins(new[] { src }, avecFiltre).ToList();
            Verifier(tout.Count == 4, $"Ajout d'un dossier avec sous-dossiers et filtre *.txt : {tout.Count} fichier(s)");
            // With subfolders off and no filter, the count is the four files at the top level,
            // image.dat included.
            var sansSousDossiers = Moteur.Ajout.Chemins(new[] { src },
                new Filtres { SousDossiers = false }).ToList();
            Verifier(sansSousDossiers.Count == 4, $"Ajout sans les sous-dossiers : {sansSousDossiers.Count} fichier(s)");
            // Asking for the folders themselves and not their files is expected to give two
            // entries.
            var dossiers = Moteur.Ajout.Chemins(new[] { src },
                new Filtres { DossiersCommeElements = true, FichiersDesDossiers = false }).ToList();
            Verifier(dossiers.Count == 2, $"Ajout des dossiers eux-mêmes : {dossiers.Count}");

            // --- Renommer sur le disque : échange de deux noms, puis annulation.
	            var deuxFichiers = new List<Element>
	            {
	                Element.Depuis(Path.Combine(src, "a.txt")),
	                Element.Depuis(Path.Combine(src, "b.txt")),
	            };
            // The table maps a to b and b to a, so each target name is held by the other file.
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { N("correspondances", ("table", "a\tb\nb\ta"), ("reutiliser", "0")) }, reg, bal);
            // Valider returns the number of warnings, and a swap must give none because each
            // target is freed by the other rename.
            var avertissements = Moteur.Renommeur.Valider(deuxFichiers, reg);
            Verifier(avertissements == 0, $"Échange a ↔ b : aucun avertissement ({avertissements})");
            // Renommer returns the counts, a summary text, the errors, and an Operation that
            // Annuler needs later. The contents are read back to prove that the files really
            // changed places.
            var fait = Renommer(deuxFichiers, reg);
            Verifier(fait.Reussis == 2 && File.ReadAllText(Path.Combine(src, "a.txt")) == "B"
                && File.ReadAllText(Path.Combine(src, "b.txt")) == "A", $"Échange a ↔ b fait : {fait.Texte}");
            // Undo works from the recorded Operation; reading a.txt back as "A" shows that the
            // original contents returned.
            var annul = Annuler(fait.Operation, deuxFichiers);
            Verifier(annul.Reussis == 2 && File.ReadAllText(Path.Combine(src, "a.txt")) == "A",
                $"Annuler l'échange : {annul.Reussis} remis, {string.Join("; ", annul.Erreurs)}");
            // Casse seulement
            deuxFichiers = new() { Element.Depuis(Path.Combine(src, "c.TXT")) };
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { N("casse", ("mode", "maj"), ("ext", "min")) }, reg, bal);
            fait = Renommer(deuxFichiers, reg);
            Verifier(fait.Reussis == 1 && Directory.GetFiles(src).Any(x => Path.GetFileName(x) == "C.txt"),
                "Changer seulement les majuscules (c.TXT → C.txt)");
            // Conflit avec un fichier déjà là
            deuxFichiers = new() { Element.Depuis(Path.Combine(src, "a.txt")) };
            // Renaming a.txt to "b" clashes with the b.txt that already exists.
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { N("inserer", ("texte", "b"), ("ou", "remplacer")) }, reg, bal);
            avertissements = Moteur.Renommeur.Valider(deuxFichiers, reg);
            Verifier(avertissements == 1 && deuxFichiers[0].Message.Contains("déjà"), "Conflit trouvé : " + deuxFichiers[0].Message);
            // Expected to resolve the clash by appending " (2)" to the base name.
            Moteur.Renommeur.CorrigerConflits(deuxFichiers, reg);
            Verif(deuxFichiers[0].NouveauNom, "b (2).txt", "Conflit corrigé");
            // Nom impossible : on le dit avant
            deuxFichiers = new() { Element.Depuis(Path.Combine(src, "a.txt")) };
            // "?" is not allowed in Windows file names, and the check expects it to be reported
            // before any rename.
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { N("inserer", ("texte", "a?b"), ("ou", "remplacer")) }, reg, bal);
            Verifier(Moteur.Renommeur.Valider(deuxFichiers, reg) == 1, "Caractère interdit : " + deuxFichiers[0].Message);
            // CON is a reserved Windows device name, so it is reported even though its characters
            // are allowed.
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { N("inserer", ("texte", "CON"), ("ou", "remplacer")) }, reg, bal);
            Verifier(Moteur.Renommeur.Valider(deuxFichiers, reg) == 1, "Nom réservé : " + deuxFichiers[0].Message);
            // Ranger dans des dossiers, et annuler ensuite (les dossiers vides partent)
            deuxFichiers = new()
            {
                Element.Depuis(Path.Combine(src, "a.txt")),
                Element.Depuis(Path.Combine(src, "b.txt")),
	            };
            // The template builds a subfolder path from a fixed "Rangé" folder and the extension
            // tag, so a.txt goes to Rangé\txt\a.txt.
            var g = N("dossier", ("modele", @"Rangé\:Fichier_Extension:"));
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { g }, reg, bal);
            Moteur.Renommeur.Valider(deuxFichiers, reg);
            fait = Renommer(deuxFichiers, reg);
            Verifier(fait.Reussis == 2 && File.Exists(Path.Combine(src, "Rangé", "txt", "a.txt")), "Ranger dans des dossiers : " + fait.Texte);
            // Undo puts the files back and removes the folders that the rename had created and
            // that are now empty.
            annul = Annuler(fait.Operation, deuxFichiers);
            Verifier(annul.Reussis == 2 && File.Exists(Path.Combine(src, "a.txt")) && !Directory.Exists(Path.Combine(src, "Rangé")),
                "Annuler le rangement (dossiers vides enlevés)");
            // Un dossier et son contenu dans le même groupe : le contenu suit le dossier,
            // et l'annulation refait le chemin à l'envers.
            deuxFichiers = new()
            {
                Element.Depuis(Path.Combine(src, "sous")),
                Element.Depuis(Path.Combine(src, "sous", "d.txt")),
	            };
            var inserer = N("inserer", ("texte", "X_"));
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { inserer }, reg, bal);
            fait = Renommer(deuxFichiers, reg);
            Verifier(fait.Reussis == 2 && File.Exists(Path.Combine(src, "X_sous", "X_d.txt")),
                "Dossier et son contenu : " + fait.Texte + " " + string.Join("; ", fait.Erreurs));
            // Undo has to go back in the reverse order so that the file's original path exists
            // again.
            annul = Annuler(fait.Operation, deuxFichiers);
            Verifier(annul.Reussis == 2 && File.Exists(Path.Combine(src, "sous", "d.txt")),
                "Annuler dossier et contenu : " + string.Join("; ", annul.Erreurs));

            // --- Le nom lit l'intérieur du fichier.
	            var fichierPhoto = new List<Element> { Element.Depuis(Path.Combine(src, "image.dat")) };
            // The extension comes from the file's content and not from ".dat".
            Moteur.Renommeur.Apercu(fichierPhoto, new[] { N("extension", ("detecter", "1")) }, reg, bal);
            Verif(fichierPhoto[0].NouveauNom, "image.png", "Vraie extension d'après le contenu");
	            // Tags are read from the file: the size is 12, since 12 bytes were written, the
	            // CRC32 is eight hex digits and the folder is "fichiers".
	            Moteur.Renommeur.Apercu(fichierPhoto, new[] { N("inserer", ("texte", ":Fichier_Taille: :Hash_CRC32: :Fichier_Dossier:"), ("ou", "remplacer")) }, reg, bal);
	            // A regex is used because the CRC value is not written out in the check.
	            Verifier(System.Text.RegularExpressions.Regex.IsMatch(fichierPhoto[0].NouveauNom, @"^12 [0-9a-f]{8} fichiers.dat$"),
                "Balises taille, CRC32 et dossier : « " + fichierPhoto[0].NouveauNom + " »");
            // --- Mode copie.
	            var rc = new Reglages { ModeCopie = Path.Combine(dossier, "copies") };
            if (Directory.Exists(rc.ModeCopie)) Directory.Delete(rc.ModeCopie, true);
            var deuxCopies = new List<Element> { Element.Depuis(Path.Combine(src, "a.txt")) };
            Moteur.Renommeur.Apercu(deuxCopies, new[] { N("inserer", ("texte", "copie de ")) }, rc, bal);
            fait = Renommer(deuxCopies, rc);
            // The original a.txt must still exist next to the copy.
            Verifier(fait.Reussis == 1 && File.Exists(Path.Combine(rc.ModeCopie, "copie de a.txt")) && File.Exists(Path.Combine(src, "a.txt")),
                "Copier avec les nouveaux noms (original gardé)");

            // --- Préréglages.
	            var pre = Moteur.Prereglages.Texte(new List<Regle> { N("inserer", ("texte", "x")), N("casse", ("mode", "maj")) });
            var repris = Moteur.Prereglages.Lire(pre).Item1;
            Verifier(repris.Count == 2 && repris[0].S("texte") == "x" && repris[1].S("mode") == "maj", "Préréglage enregistré puis relu");

            // --- Exports.
	            deuxFichiers = new() { Element.Depuis(Path.Combine(src, "a.txt")) };
            // The "%" in the new name has to be doubled in a .bat script, so "100% a.txt" appears
            // as "100%% a.txt".
            Moteur.Renommeur.Apercu(deuxFichiers, new[] { N("inserer", ("texte", "100% ")) }, reg, bal);
            var texteBat = Moteur.Exports.Bat(deuxFichiers, false);
            Verifier(texteBat.Contains("ren \"") && texteBat.Contains("100%% a.txt"), "Script .bat (avec %% pour les %)");
            // The CSV is written and read back, and the new name comes back with a single "%".
            File.WriteAllText(Path.Combine(dossier, "liste.csv"), Moteur.Exports.CheminsEtNouveauxNoms(deuxFichiers));
            var lus = Moteur.Exports.LireCheminsEtNoms(Path.Combine(dossier, "liste.csv"));
            Verifier(lus.Count == 1 && lus[0].Item2 == "100% a.txt", "CSV écrit puis relu");
            // --- Les chaînes de renommage : n1 → n2, n2 → n3, n3 → n4, sans rien perdre.
	            var chaine = Path.Combine(dossier, "chaine");
	            // A separate folder for the chain checks, rebuilt on each run.
	            if (Directory.Exists(chaine)) Directory.Delete(chaine, true);
	            Directory.CreateDirectory(chaine);
	            foreach (var x in new[] { "n1", "n2", "n3" }) File.WriteAllText(Path.Combine(chaine, x + ".txt"), x);
	            // Overwriting is allowed and overwritten files do not go to the recycle bin, so
	            // any mistake in order would destroy a file outright.
	            var recycle = new Reglages { Ecraser = true, CorbeillePourEcrases = false };
	            var trois = new[] { "n1", "n2", "n3" }.Select(x => Element.Depuis(Path.Combine(chaine, x + ".txt"))).ToList();
	            // Each target except n4 is held by the next file in the chain; n1 can only take
	            // n2's name after n2 has become n3.
	            Moteur.Renommeur.Apercu(trois, new[] { N("correspondances", ("table", "n1\tn2\nn2\tn3\nn3\tn4"), ("reutiliser", "0")) }, recycle, bal);
	            fait = Renommer(trois, recycle);
	            // Reading the contents proves that each file moved exactly one step.
	            Verifier(fait.Reussis == 3
	                && File.ReadAllText(Path.Combine(chaine, "n2.txt")) == "n1"
	                && File.ReadAllText(Path.Combine(chaine, "n3.txt")) == "n2"
	                && File.ReadAllText(Path.Combine(chaine, "n4.txt")) == "n3",
	                $"Chaîne n1 → n2 → n3 → n4 avec « remplacer » coché : rien de perdu ({fait.Texte} {string.Join("; ", fait.Erreurs)})");
            // Undoing the chain brings n1 back and leaves no n4.
            annul = Annuler(fait.Operation, trois);
            Verifier(annul.Reussis == 3 && File.ReadAllText(Path.Combine(chaine, "n1.txt")) == "n1" && !File.Exists(Path.Combine(chaine, "n4.txt")),
                "Annuler la chaîne : " + string.Join("; ", annul.Erreurs));
            // Deux fichiers vers le même nom : sautés, sans casser l'autre fichier.
	            var deuxDoublons = new List<Element> { Element.Depuis(Path.Combine(chaine, "n1.txt")), Element.Depuis(Path.Combine(chaine, "n2.txt")) };
	            Moteur.Renommeur.Apercu(deuxDoublons, new[] { N("inserer", ("texte", "pareil"), ("ou", "remplacer")) }, recycle, bal);
	            fait = Renommer(deuxDoublons, recycle);
	            Verifier(fait.Reussis == 0 && File.Exists(Path.Combine(chaine, "n1.txt")) && File.Exists(Path.Combine(chaine, "n2.txt")),
	                "Doublons sautés au lieu d'écraser : " + fait.Texte);
            // Un fichier ne remplace jamais un dossier.
	            Directory.CreateDirectory(Path.Combine(chaine, "garde"));
	            File.WriteAllText(Path.Combine(chaine, "garde", "dedans.txt"), "x");
	            var unFichier = new List<Element> { Element.Depuis(Path.Combine(chaine, "n1.txt")) };
	            // NomManuel marks a new name set by hand; the new path is built from it with
	            // Chemin.
	            unFichier[0].NomManuel = true; unFichier[0].NouveauNom = "garde"; unFichier[0].NouveauChemin = Moteur.Renommeur.Chemin(unFichier[0], "garde");
	            fait = Renommer(unFichier, recycle);
	            Verifier(File.Exists(Path.Combine(chaine, "garde", "dedans.txt")) && File.Exists(Path.Combine(chaine, "n1.txt")),
	                $"Dossier jamais remplacé par un fichier ({unFichier[0].NouveauNom} : {unFichier[0].Message})");
            // Changer la casse d'un dossier et renommer en même temps un fichier qu'il contient.
	            Directory.CreateDirectory(Path.Combine(chaine, "Photos"));
	            File.WriteAllText(Path.Combine(chaine, "Photos", "img.jpg"), "x");
	            var enTout = new List<Element> { Element.Depuis(Path.Combine(chaine, "Photos")), Element.Depuis(Path.Combine(chaine, "Photos", "img.jpg")) };
	            Moteur.Renommeur.Apercu(enTout, new[] { N("casse", ("mode", "min")) }, recycle, bal);
	            enTout[1].NomManuel = true; enTout[1].NouveauNom = "image.jpg"; enTout[1].NouveauChemin = Moteur.Renommeur.Chemin(enTout[1], "image.jpg");
	            fait = Renommer(enTout, recycle);
	            Verifier(fait.Reussis == 2 && Directory.GetDirectories(chaine).Any(x => Path.GetFileName(x) == "photos")
	                && File.Exists(Path.Combine(chaine, "photos", "image.jpg")),
	                "Casse d'un dossier et son contenu : " + fait.Texte + " " + string.Join("; ", fait.Erreurs));
            // Un nom dont il ne reste que l'extension.
	            var nomVide = new List<Element> { Element.Depuis(Path.Combine(chaine, "n1.txt")) };
	            // The photo-date tag is expected to give nothing for this text file, which leaves
	            // only ".txt"; Valider has to flag it and block the element.
	            Moteur.Renommeur.Apercu(nomVide, new[] { N("inserer", ("texte", ":Photo_Date(yyyy):"), ("ou", "remplacer")) }, reg, bal);
	            Verifier(Moteur.Renommeur.Valider(nomVide, reg) == 1 && nomVide[0].Bloque, "Nom réduit à l'extension signalé : « " + nomVide[0].NouveauNom + " » " + nomVide[0].Message);
            // Un nom complet qui ajoute des dossiers, et un dossier qui finit par un point
	            var complet = new List<Element> { Element.Depuis(Path.Combine(chaine, "n1.txt")) };
	            complet[0].NomManuel = true;
	            // A full path as the new name moves the file into a folder that does not exist
	            // yet, and this is accepted.
	            complet[0].NouveauNom = Path.Combine(chaine, "Rangement", "n1.txt");
	            complet[0].NouveauChemin = Moteur.Renommeur.Chemin(complet[0], complet[0].NouveauNom);
	            Verifier(Moteur.Renommeur.Valider(complet, reg) == 0, "Chemin complet accepté : " + complet[0].Message);
	            // A folder name that ends with a dot and a space is flagged.
	            complet[0].NouveauNom = Path.Combine(chaine, "Rangement. ", "n1.txt");
	            complet[0].NouveauChemin = Moteur.Renommeur.Chemin(complet[0], complet[0].NouveauNom);
	            Verifier(Moteur.Renommeur.Valider(complet, reg) == 1, "Dossier qui finit par un point signalé : " + complet[0].Message);
            // Copie sans écraser une autre copie, copie d'un dossier dans lui-même, annulation par morceaux.
	            Directory.CreateDirectory(Path.Combine(chaine, "a"));
	            Directory.CreateDirectory(Path.Combine(chaine, "b"));
	            File.WriteAllText(Path.Combine(chaine, "a", "x.txt"), "A");
	            File.WriteAllText(Path.Combine(chaine, "b", "x.txt"), "B");
	            // Both files are called x.txt and both copies would become c_x.txt in the same
	            // copy folder.
	            var avecCopie = new Reglages { ModeCopie = Path.Combine(chaine, "copies"), Ecraser = true };
	            var homonymes = new List<Element> { Element.Depuis(Path.Combine(chaine, "a", "x.txt")), Element.Depuis(Path.Combine(chaine, "b", "x.txt")) };
	            Moteur.Renommeur.Apercu(homonymes, new[] { N("inserer", ("texte", "c_")) }, avecCopie, bal);
	            fait = Renommer(homonymes, avecCopie);
	            // Even with overwriting on, the second copy fails and the first copy keeps the
	            // content "A".
	            Verifier(fait.Reussis == 1 && fait.Echecs == 1 && File.ReadAllText(Path.Combine(chaine, "copies", "c_x.txt")) == "A",
	                "Copie : la 2e copie n'écrase pas la 1re (" + fait.Texte + ")");
	            // The copy folder lies inside the folder being copied, so the copy is refused with
	            // a message.
	            var dossierDedans = new List<Element> { Element.Depuis(chaine) };
	            Moteur.Renommeur.Apercu(dossierDedans, new[] { N("inserer", ("texte", "c_")) }, avecCopie, bal);
	            fait = Renommer(dossierDedans, avecCopie);
	            Verifier(fait.Echecs == 1 && dossierDedans[0].Message.Contains("dans ce dossier"),
	                "Copie d'un dossier dans lui-même refusée : " + dossierDedans[0].Message);

	            var enDeuxFois = new List<Element> { Element.Depuis(Path.Combine(chaine, "n1.txt")), Element.Depuis(Path.Combine(chaine, "n2.txt")) };
	            Moteur.Renommeur.Apercu(enDeuxFois, new[] { N("inserer", ("texte", "z_")) }, reg, bal);
	            // Both files are renamed with a "z_" prefix, which frees the names n1.txt and
	            // n2.txt.
	            fait = Renommer(enDeuxFois, reg);
	            // A new n1.txt takes the name that undo has to restore, so only n2 can go back.
	            File.WriteAllText(Path.Combine(chaine, "n1.txt"), "bouchon");
	            annul = Annuler(fait.Operation, enDeuxFois);
	            // After a partial undo, the Operation keeps the one pair still to undo and is not
	            // marked as done.
	            Verifier(annul.Reussis == 1 && !fait.Operation.Annulee && fait.Operation.Paires.Count == 1,
	                $"Annulation partielle gardée pour plus tard ({annul.Reussis} remis, {fait.Operation.Paires.Count} en attente)");
	            File.Delete(Path.Combine(chaine, "n1.txt"));
	            // Once the name is free again, a second undo finishes the work and marks the
	            // Operation as done.
	            annul = Annuler(fait.Operation, enDeuxFois);
	            Verifier(annul.Reussis == 1 && fait.Operation.Annulee && File.ReadAllText(Path.Combine(chaine, "n1.txt")) == "n1", "Le reste défait plus tard");
            // Un dossier qui existait avant le renommage reste après l'annulation
	            Directory.CreateDirectory(Path.Combine(chaine, "vide"));
	            File.WriteAllText(Path.Combine(chaine, "vide", "seul.txt"), "s");
	            var unSeul = new List<Element> { Element.Depuis(Path.Combine(chaine, "vide", "seul.txt")) };
	            // "..\" moves the file up one folder, which leaves the folder "vide" empty after
	            // the rename.
	            unSeul[0].NomManuel = true; unSeul[0].NouveauNom = @"..\seul.txt"; unSeul[0].NouveauChemin = Moteur.Renommeur.Chemin(unSeul[0], unSeul[0].NouveauNom);
	            fait = Renommer(unSeul, reg);
	            annul = Annuler(fait.Operation, unSeul);
	            // The folder existed before the rename, so undo must not remove it.
	            Verifier(fait.Reussis == 1 && annul.Reussis == 1 && Directory.Exists(Path.Combine(chaine, "vide")),
	                "Annuler ne supprime pas un dossier qui existait avant");
            // --- Cas particuliers.
	            Verif(Essayer("a😀b.txt", N("inserer", ("texte", "-"), ("ou", "position"), ("pos", "3"))), "a😀-b.txt", "Insérer sans couper un émoji en deux");
	            // Removing one character at position 3 removes the whole emoji, both of its UTF-16
	            // units.
	            Verif(Essayer("a😀b.txt", N("supprimer", ("dePos", "3"), ("nombre", "1"))), "ab.txt", "Supprimer un émoji entier");
	            // Kana such as が decompose under Unicode normalisation like accented letters do,
	            // yet they must come out unchanged.
	            Verif(Essayer("がっこう Été.txt", N("nettoyer", ("accents", "1"))), "がっこう Ete.txt", "Enlever les accents sans abîmer le japonais");
	            // й also decomposes into и plus a breve, and it must be kept.
	            Verif(RegleNettoyer.SansAccents("Йошкар"), "Йошкар", "Le russe garde son й");
	            var rs = N("script", ("code", "let x = nom.toUpperCase();\nnom = x;"));
            // The script runs for each file; the second file must get its upper-cased name and no
            // error, so the "let" from one run does not clash with the next.
            var parScript = new List<Element> { Element.Depuis(Path.Combine(chaine, "n1.txt")), Element.Depuis(Path.Combine(chaine, "n2.txt")) };
            Moteur.Renommeur.Apercu(parScript, new[] { rs }, reg, bal);
            Verifier(parScript[1].NouveauNom == "N2.TXT" && parScript[1].ErreurRegle.Length == 0,
                "Script avec « let » sur plusieurs fichiers : « " + parScript[1].NouveauNom + " » " + parScript[1].ErreurRegle);
            // With no " - " in the name, the name is kept as it is.
            Verif(Essayer("sans separateur.mp3", N("reorganiser")), "sans separateur.mp3", "Réorganiser sans le séparateur : nom gardé");
            // The "$" in a forced word is taken literally.
            Verif(Essayer("prix en us$.txt", N("casse", ("mode", "aucun"), ("forcer", "US$"))), "prix en US$.txt", "Mot forcé qui contient un $");
	        }
        catch (Exception ex) { fautes++; r.AppendLine("ERREUR " + ex); }
        // The summary line gives the number of failures, including a caught exception.
        r.AppendLine(fautes == 0 ? "TOUT EST BON" : $"{fautes} FAUTE(S)");
        // UTF8Encoding(false) writes the report without a byte order mark.
        File.WriteAllText(Path.Combine(dossier, "rapport.txt"), r.ToString(), new UTF8Encoding(false));
        Console.Out.Write(r.ToString());
        // The exit code is 0 only when the failure count is zero.
        return fautes == 0 ? 0 : 1;
    }
}
