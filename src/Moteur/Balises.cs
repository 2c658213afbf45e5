/*
 * Replaces :Name: and :Name(format): placeholders in a rename template with values taken from the
 * current context, the file system, file hashes and metadata read from images, audio and video,
 * Office, OpenDocument, PDF and HTML documents, executables, fonts, torrents and .eml mails.
 * Remplacer finds each placeholder, accepts only names listed in Liste, and asks Valeur for the
 * text. Valeur answers context-only tags directly and otherwise gets the path's metadata
 * dictionary from Lire, which runs every reader once per path and caches the result. Hashes are
 * computed on demand and cached separately per path and algorithm. PreparerRangs should run over
 * the whole element list before rendering so that folder ranks exist, and Oublier or ToutOublier
 * drop cached metadata when files change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Gif;
using MetadataExtractor.Formats.Iptc;
using MetadataExtractor.Formats.Jpeg;
using MetadataExtractor.Formats.Bmp;
using MetadataExtractor.Formats.Png;
using MetadataExtractor.Formats.WebP;

namespace RenommageFacile.Moteur;

/// <summary>
/// Les balises :Balise: ou :Balise(format): recopiées depuis d'autres informations : date de
/// création du fichier, dimensions d'une photo, auteur d'un document, hachage, etc.
///
/// Les lectures de métadonnées (EXIF, ID3, etc.) sont relativement lentes, paresseuses
/// (seulement si le gabarit demande telle balise pour tel fichier) et mises en cache.
/// </summary>
public sealed class Balises
{
    /// <summary>
    /// Never null after construction, because a null argument is replaced by a fresh Reglages; it
    /// supplies the on/off switch and the default date and time formats.
    /// </summary>
    readonly Reglages reglages;
    /// <summary>
    /// Path to metadata dictionary, with case-insensitive path keys. Values are strings, numbers or
    /// DateTime objects depending on the reader. Every access goes through lock (cache).
    /// </summary>
    readonly Dictionary<string, Dictionary<string, object>> cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Path to 1-based position inside its folder, rebuilt from scratch by PreparerRangs; it is
    /// read and written without a lock.
    /// </summary>
    readonly Dictionary<string, int> rangDossier = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Hash results keyed by (path, algorithm name); a null result is stored too, so a file that
    /// failed to hash is not read again.
    /// </summary>
    readonly Dictionary<(string, string), string> empreintes = new();

    public Balises(Reglages r) => reglages = r ?? new Reglages();

    /// <summary>
    /// Only drops metadata for one path, so the next Lire re-reads the file; hashes in empreintes
    /// are kept.
    /// </summary>
    public void Oublier(string chemin) { lock (cache) cache.Remove(chemin); }
    public void ToutOublier() { lock (cache) cache.Clear(); }

    // ---------- remplacement dans un modèle ----------

    static readonly Regex Motif = new(@":([A-Za-z][A-Za-z0-9_]*)(?:\(([^():]*)\))?:", RegexOptions.Compiled);

    /// <summary>Texte du presse-papiers, fourni de l'extérieur.</summary>
    public static string PressePapiers = "";

    /// <summary>
    /// Returns the text untouched when it is empty, has no colon or tags are turned off. A name
    /// must start with a letter, and the optional format in parentheses may not contain parentheses
    /// or colons. For example, in "a:b:c" the match ":b:" is left as written because "b" is not in
    /// Liste, while a known tag whose value is null is replaced by an empty string.
    /// </summary>
    public string Remplacer(string texte, Contexte c)
    {
        if (string.IsNullOrEmpty(texte) || !texte.Contains(':') || !reglages.BalisesActives) return texte;
        return Motif.Replace(texte, m =>
        {
            string nom = m.Groups[1].Value;
            // Case-insensitive linear search of the catalog, so a name has to be listed there to
            // be replaced at all.
            if (!Liste.Any(x => x.Nom.Equals(nom, StringComparison.OrdinalIgnoreCase))) return m.Value;
            string? format = m.Groups[2].Success ? m.Groups[2].Value : null;
            string? v = Valeur(nom, format, c);
            return v ?? "";
        });
    }

    /// <summary>Le rang de chaque fichier dans son dossier.</summary>
    public void PreparerRangs(IList<Element> elements)
    {
        // Groups by folder case-insensitively, and GroupBy keeps the input order within each
        // group, so ranks follow list order. For [A\x, B\y, A\z] the ranks are x=1, y=1, z=2. A
        // path listed twice keeps the later rank.
        rangDossier.Clear();
        foreach (var g in elements.GroupBy(e => e.Dossier, StringComparer.OrdinalIgnoreCase))
        {
            int n = 1;
            foreach (Element e in g) rangDossier[e.Chemin] = n++;
        }
    }

    /// <summary>La valeur d'une balise ; null = impossible (on laisse alors le modèle tel quel).</summary>
    public string? Valeur(string nom, string? format, Contexte? c)
    {
        // e is null when no context or no element is given; only the first switch can answer then.
        Element? e = c?.Element;
        // les dates sont reçues comme objets : on n'a pas à les reparser depuis du texte formaté à la lecture
        static string? D(object? o, string h) => o is DateTime t ? Dates.Formater(t, h, null, null) : null;
        // An explicit format replaces both defaults, so the same format string is used whichever
        // date or time tag is asked for.
        string df = format ?? reglages.FormatDate, tf = format ?? reglages.FormatHeure;

        // These tags need no file. fichier_rang and fichier_total dereference c, so they require a
        // Contexte; the 0-based Index becomes a 1-based rank.
        switch (nom.ToLowerInvariant())
        {
            case "date_aujourdhui": return Dates.Formater(DateTime.Now, df, null, null);
            case "heure_maintenant": return Dates.Formater(DateTime.Now, tf, null, null);
            case "ordinateur": return Environment.MachineName;
            case "utilisateur": return Environment.UserName;
            case "fichier_rang": return (c!.Index + 1).ToString();
            case "fichier_total": return c!.Total.ToString();
            // Clipboard text is cleaned like metadata text, so line breaks and forbidden
            // characters cannot reach the file name.
            case "pressepapiers": return Nettoyer(PressePapiers);
        }
        // Every tag below depends on a file or folder.
        if (e == null) return null;

        // Lire runs even for tags such as fichier_nom that need no metadata, so the first tag
        // asked for a path triggers all readers for that file; later tags hit the cache.
        var v = Lire(e);
        // Missing keys give null. Stored numbers are turned into text with the current culture and
        // then cleaned, for example the int 1920 gives "1920".
        string? Txt(string k) => v.TryGetValue(k, out object? o) && o != null ? Nettoyer(Convert.ToString(o, CultureInfo.CurrentCulture)) : null;

        switch (nom.ToLowerInvariant())
        {
            // ---------- le fichier ----------
            case "fichier_nom": return e.EstDossier ? e.Nom : Path.GetFileNameWithoutExtension(e.Chemin);
            // For folders the whole name is kept, since a dot in a folder name is not treated as
            // an extension.
            case "fichier_nomcomplet": return e.Nom;
            case "fichier_extension": return e.Extension.TrimStart('.');
            case "fichier_dossier": return Path.GetFileName(e.Dossier);
            case "fichier_dossier2": return Path.GetFileName(Path.GetDirectoryName(e.Dossier) ?? "");
            case "fichier_chemin": return e.Dossier;
            // The root "C:\" has its backslash and colon trimmed, giving "C".
            case "fichier_lecteur": { string? r = Path.GetPathRoot(e.Chemin); return r?.TrimEnd('\\', ':'); }
            case "fichier_taille": return e.Taille.ToString();
            // Rounds up to whole kilobytes: 0 gives 0, 1 and 1024 give 1, 1025 gives 2.
            case "fichier_tailleko": return ((e.Taille + 1023) / 1024).ToString();
            // One decimal in the current culture, for example 1572864 bytes gives "1.5" or "1,5".
            case "fichier_taillemo": return (e.Taille / 1048576.0).ToString("0.0", CultureInfo.CurrentCulture);
            case "fichier_taillelisible": return Taille(e.Taille);
            case "fichier_datecreation": return Dates.Formater(e.Cree, df, null, null);
            case "fichier_datemodif": return Dates.Formater(e.Modifie, df, null, null);
            // The access time is read live from disk rather than from the Element; any failure
            // gives null.
            case "fichier_dateacces": try { return Dates.Formater(File.GetLastAccessTime(e.Chemin), df, null, null); } catch { return null; }
            case "fichier_heurecreation": return Dates.Formater(e.Cree, tf, null, null);
            case "fichier_heuremodif": return Dates.Formater(e.Modifie, tf, null, null);
            // Letters are built in the fixed order L, C, S, A; read-only plus archive gives "LA",
            // and no flag gives an empty string.
            case "fichier_attributs": try
                {
                    FileAttributes a = File.GetAttributes(e.Chemin);
                    return (a.HasFlag(FileAttributes.ReadOnly) ? "L" : "") + (a.HasFlag(FileAttributes.Hidden) ? "C" : "")
                        + (a.HasFlag(FileAttributes.System) ? "S" : "") + (a.HasFlag(FileAttributes.Archive) ? "A" : "");
                }
                catch { return null; }
            // Falls back to "1" when PreparerRangs was not called or did not see this path.
            case "fichier_rangdossier": return rangDossier.TryGetValue(e.Chemin, out int n) ? n.ToString() : "1";
            case "fichier_extensionreelle": return Signatures.Trouver(e.Chemin);

            // ---------- empreintes ----------
            case "hash_crc32": return e.EstDossier ? null : Empreinte(e.Chemin, "crc32");
            case "hash_md5": return e.EstDossier ? null : Empreinte(e.Chemin, "md5");
            case "hash_sha1": return e.EstDossier ? null : Empreinte(e.Chemin, "sha1");
            case "hash_sha256": return e.EstDossier ? null : Empreinte(e.Chemin, "sha256");
            case "hash_sha512": return e.EstDossier ? null : Empreinte(e.Chemin, "sha512");

            // ---------- photos ----------
            case "photo_date": return D(Obj(v, "photo_date"), df);
            case "photo_heure": return D(Obj(v, "photo_date"), tf);
            case "doc_datecreation": return D(Obj(v, "doc_datecreation"), df);
            case "courriel_date": return D(Obj(v, "courriel_date"), df);
            // All these names map to a dictionary key equal to the lower-cased tag name. The
            // fall-through after the switch does the same lookup, so a name not listed here still
            // resolves when a reader stored it.
            case "photo_marque": case "photo_modele": case "photo_objectif": case "photo_iso": case "photo_ouverture":
            case "photo_exposition": case "photo_focale": case "photo_flash": case "photo_orientation":
            case "photo_description": case "photo_auteur": case "photo_copyright": case "photo_logiciel":
            case "photo_latitude": case "photo_longitude": case "photo_motscles":
            case "image_largeur": case "image_hauteur": case "image_dimensions": case "image_ratio": case "image_megapixels": case "image_sens":
            // ---------- document ----------
            case "doc_titre": case "doc_sujet": case "doc_auteur": case "doc_pages":
            case "html_titre":
            case "courriel_sujet": case "courriel_de":
            // ---------- programme ----------
            case "version_fichier": case "version_produit": case "version_nomproduit": case "version_societe": case "version_description": case "version_copyright":
            case "police_nom": case "police_famille": case "police_style":
            case "torrent_nom": case "torrent_taille": case "torrent_fichiers": case "torrent_hash":

            // ---------- musique / vidéo ----------
            case "audio_titre": case "audio_artiste": case "audio_artistealbum": case "audio_album": case "audio_annee":
            case "audio_piste": case "audio_piste2": case "audio_pistes": case "audio_disque": case "audio_genre":
            case "audio_compositeur": case "audio_commentaire": case "audio_bpm": case "audio_duree": case "audio_dureesecondes":
            case "audio_debit": case "audio_frequence": case "audio_canaux":
            case "video_largeur": case "video_hauteur": case "video_resolution": case "video_duree": case "video_codec":
            case "video_titre": case "video_annee":
                return Txt(nom.ToLowerInvariant());
        }
        return Txt(nom.ToLowerInvariant());
    }

    /// <summary>
    /// Raw lookup without text conversion, so DateTime values reach D unchanged.
    /// </summary>
    static object? Obj(Dictionary<string, object> v, string k) => v.TryGetValue(k, out object? o) ? o : null;

    // ---------- texte : on nettoie ----------

    static string? Nettoyer(string? t)
    {
        // Null and empty input come back unchanged.
        if (string.IsNullOrEmpty(t)) return t;
        // Un retour à la ligne dans un nom de fichier serait pénible
        t = t.Replace("\r", " ").Replace("\n", " ").Replace("\0", "").Trim();
        // On ne met pas des caractères interdits dans le nom (les heures h:mm:ss deviennent h-mm-ss)
        foreach (char interdit in new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' })
            t = t.Replace(interdit, interdit == ':' ? '-' : '_');
        // Line breaks become spaces and NUL characters are dropped before trimming. The colon
        // becomes '-' and every other forbidden character becomes '_', so "12:30:05" gives
        // "12-30-05" and "a/b?" gives "a_b_".
        return t;
    }

    /// <summary>
    /// Divides by 1024 until the value drops under 1024, stopping at To. There is one decimal below
    /// 10 and none above. 512 gives "512 octets", 3565158 gives 3.4 Mo (shown as "3,4 Mo" in a
    /// French culture), and 20 MiB gives "20 Mo".
    /// </summary>
    public static string Taille(long o)
    {
        string[] u = { "octets", "Ko", "Mo", "Go", "To" };
        double x = o; int i = 0;
        // The index is capped at the last unit, so very large sizes stay in To instead of going
        // past the array.
        while (x >= 1024 && i < u.Length - 1) { x /= 1024; i++; }
        return i == 0 ? $"{o} octets" : x.ToString(x < 10 ? "0.0" : "0", CultureInfo.CurrentCulture) + " " + u[i];
    }

    // ---------- lecture des métadonnées (mise en cache) ----------

    Dictionary<string, object> Lire(Element e)
    {
        // Only the lookup and the store are locked; the reading itself happens outside the lock,
        // so two threads can read the same file at once, and the last store wins.
        lock (cache) if (cache.TryGetValue(e.Chemin, out var d)) return d;
        var v = new Dictionary<string, object>();

        // Folders and paths that no longer exist are cached as an empty dictionary, so every
        // metadata tag then gives null.
        if (!e.EstDossier && File.Exists(e.Chemin))
        {
            string ext = e.Extension.ToLowerInvariant();
            // Each reader has its own try and checks the extension itself, so a corrupt file only
            // loses that reader's keys while the others still fill the dictionary.
            try { LireImage(e.Chemin, ext, v); } catch { }
            try { LireMedia(e.Chemin, ext, v); } catch { }
            try { LireDocument(e.Chemin, ext, v); } catch { }
            try { LireVersion(e.Chemin, ext, v); } catch { }
            try { if (ext is ".ttf" or ".otf") Police.Lire(e.Chemin, v); } catch { }
            try { if (ext == ".torrent") Torrent.Lire(e.Chemin, v); } catch { }
            try { if (ext == ".eml") LireCourriel(e.Chemin, v); } catch { }
        }
        // Stored even when empty, so a file with no readable metadata is not parsed again until
        // Oublier.
        lock (cache) cache[e.Chemin] = v;
        return v;
    }

    // ----- image : EXIF, IPTC, GPS -----

    static readonly HashSet<string> ExtImages = new()
    {
        ".jpg", ".jpeg", ".jpe", ".tif", ".tiff", ".png", ".gif", ".bmp", ".webp",
        ".heic", ".heif", ".cr2", ".cr3", ".nef", ".arw", ".dng", ".orf", ".rw2", ".raf", ".ico", ".psd", ".avif",
    };

    /// <summary>
    /// Every MetadataExtractor directory is read at once. S turns a tag description into trimmed
    /// text or null when blank, and M stores only non-null values, so absent tags leave no key.
    /// </summary>
    static void LireImage(string chemin, string ext, Dictionary<string, object> v)
    {
        if (!ExtImages.Contains(ext)) return;
        var dirs = ImageMetadataReader.ReadMetadata(chemin);

        string? S(MetadataExtractor.Directory? k, int tag)
        {
            string? s = k?.GetDescription(tag);
            return s != null && s.Trim().Length > 0 ? s.Trim() : null;
        }
        void M(string k, string? val) { if (val != null) v[k] = val; }

        ExifSubIfdDirectory? exif = dirs.OfType<ExifSubIfdDirectory>().FirstOrDefault();
        ExifIfd0Directory? ifd0 = dirs.OfType<ExifIfd0Directory>().FirstOrDefault();

        // The capture date prefers DateTimeOriginal, then DateTimeDigitized, and only then the
        // IFD0 modification DateTime. It is stored as a DateTime for Valeur to format.
        if (exif != null && (exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out DateTime dt)
            || exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeDigitized, out dt)))
            v["photo_date"] = dt;
        else if (ifd0 != null && ifd0.TryGetDateTime(ExifDirectoryBase.TagDateTime, out dt))
            v["photo_date"] = dt;

        M("photo_marque", S(ifd0, ExifDirectoryBase.TagMake));
        M("photo_modele", S(ifd0, ExifDirectoryBase.TagModel));
        M("photo_objectif", S(exif, ExifDirectoryBase.TagLensModel));
        // ISO takes the raw tag string rather than the library description.
        M("photo_iso", exif?.GetString(ExifDirectoryBase.TagIsoEquivalent));
        M("photo_ouverture", S(exif, ExifDirectoryBase.TagFNumber));
        // The library description such as "1/250 sec" loses its unit, giving "1/250".
        M("photo_exposition", exif?.GetDescription(ExifDirectoryBase.TagExposureTime)?.Replace(" sec", ""));
        M("photo_focale", S(exif, ExifDirectoryBase.TagFocalLength)?.Replace(" mm", ""));
        // Bit 0 of the EXIF Flash value says whether the flash fired: 25 is odd and gives "flash",
        // 16 gives "sans flash".
        if (exif != null && exif.TryGetInt32(ExifDirectoryBase.TagFlash, out int flash))
            v["photo_flash"] = (flash & 1) == 1 ? "flash" : "sans flash";
        M("photo_orientation", S(ifd0, ExifDirectoryBase.TagOrientation));
        // Falls back to the Windows title and author tags when the standard EXIF ones are empty.
        M("photo_description", S(ifd0, ExifDirectoryBase.TagImageDescription) ?? S(ifd0, ExifDirectoryBase.TagWinTitle));
        M("photo_auteur", S(ifd0, ExifDirectoryBase.TagArtist) ?? S(ifd0, ExifDirectoryBase.TagWinAuthor));
        M("photo_copyright", S(ifd0, ExifDirectoryBase.TagCopyright));
        M("photo_logiciel", S(ifd0, ExifDirectoryBase.TagSoftware));

        // Latitude and longitude are written with the invariant culture and six decimals, so the
        // separator is always a dot whatever the user's culture.
        GpsDirectory? gps = dirs.OfType<GpsDirectory>().FirstOrDefault();
        GeoLocation? geo = gps?.GetGeoLocation();
        if (geo != null)
        {
            v["photo_latitude"] = geo.Latitude.ToString("0.000000", CultureInfo.InvariantCulture);
            v["photo_longitude"] = geo.Longitude.ToString("0.000000", CultureInfo.InvariantCulture);
        }

        // IPTC keywords are joined with ", "; an empty list stores nothing.
        IptcDirectory? iptc = dirs.OfType<IptcDirectory>().FirstOrDefault();
        string[]? mots = iptc?.GetStringArray(IptcDirectory.TagKeywords);
        if (mots != null && mots.Length > 0) v["photo_motscles"] = string.Join(", ", mots);

        // Dimensions : JPEG, PNG, GIF, BMP, WebP
        int w = 0, h = 0;
        // Takes the size from the first format directory that yields a positive width; the check
        // at the top of the loop stops once it is found. TryGetInt32 sets 0 on failure, so a later
        // directory can still be tried.
        foreach (MetadataExtractor.Directory d in dirs)
        {
            if (w > 0) break;
            switch (d)
            {
                case JpegDirectory jd:
                    jd.TryGetInt32(JpegDirectory.TagImageWidth, out w);
                    jd.TryGetInt32(JpegDirectory.TagImageHeight, out h);
                    break;
                case PngDirectory pd:
                    pd.TryGetInt32(PngDirectory.TagImageWidth, out w);
                    pd.TryGetInt32(PngDirectory.TagImageHeight, out h);
                    break;
                case GifHeaderDirectory gd:
                    gd.TryGetInt32(GifHeaderDirectory.TagImageWidth, out w);
                    gd.TryGetInt32(GifHeaderDirectory.TagImageHeight, out h);
                    break;
                case BmpHeaderDirectory bd:
                    bd.TryGetInt32(BmpHeaderDirectory.TagImageWidth, out w);
                    bd.TryGetInt32(BmpHeaderDirectory.TagImageHeight, out h);
                    break;
                case WebPDirectory wd:
                    wd.TryGetInt32(WebPDirectory.TagImageWidth, out w);
                    wd.TryGetInt32(WebPDirectory.TagImageHeight, out h);
                    break;
            }
        }
        // Falls back to EXIF pixel dimensions and then to IFD0 dimensions when no format header
        // gave a width.
        if (w <= 0 && exif != null) { exif.TryGetInt32(ExifDirectoryBase.TagExifImageWidth, out w); exif.TryGetInt32(ExifDirectoryBase.TagExifImageHeight, out h); }
        if (w <= 0 && ifd0 != null) { ifd0.TryGetInt32(ExifDirectoryBase.TagImageWidth, out w); ifd0.TryGetInt32(ExifDirectoryBase.TagImageHeight, out h); }
        // Both sides must be positive, so no derived keys are stored when the height is unknown.
        if (w > 0 && h > 0) Dimensions(v, "image", w, h);
    }

    /// <summary>
    /// p is "image" or "video"; both store width and height under that prefix. Only images get
    /// ratio, megapixels and orientation, and only video gets a resolution label.
    /// </summary>
    static void Dimensions(Dictionary<string, object> v, string p, int w, int h)
    {
        v[p + "_largeur"] = w;
        v[p + "_hauteur"] = h;
        if (p == "image")
        {
            v["image_dimensions"] = $"{w}x{h}";
            // Pgcd returns at least 1, so the divisions are safe. 6000x4000 has gcd 2000 and gives
            // "3:2". 1366x768 reduces to "683:384", but its ratio 1.7786 lies within 0.01 of 16/9
            // and is renamed "16:9".
            int g = Pgcd(w, h);
            string ratio = $"{w / g}:{h / g}";
            double rapport = (double)w / h;
            foreach (var (nom, val) in new[] { ("16:9", 16.0 / 9), ("4:3", 4.0 / 3), ("3:2", 3.0 / 2), ("1:1", 1.0), ("9:16", 9.0 / 16), ("3:4", 3.0 / 4), ("2:3", 2.0 / 3), ("21:9", 21.0 / 9) })
                if (Math.Abs(rapport - val) < 0.01) ratio = nom;
            v["image_ratio"] = ratio;
            // 6000x4000 is 24,000,000 pixels, which gives "24.0" in the current culture.
            v["image_megapixels"] = ((double)w * h / 1e6).ToString("0.0", CultureInfo.CurrentCulture);
            v["image_sens"] = w > h ? "paysage" : (w < h ? "portrait" : "carré");
        }
        else
        {
            // Height is tested first and width as well, so cropped widescreen frames still get
            // their class. 1920x800 gives "1080p" through the width, 3840x1600 gives "4K", and
            // 640x360 matches no threshold and gives "360p".
            v["video_resolution"] = h >= 2000 || w >= 3800 ? "4K" : h >= 1400 ? "1440p" : h >= 1000 || w >= 1900 ? "1080p"
                : h >= 700 || w >= 1270 ? "720p" : h >= 560 ? "576p" : h >= 470 ? "480p" : $"{h}p";
        }
    }

    /// <summary>
    /// Euclid's algorithm: for 1920 and 1080 the remainders are 840, 240, 120, 0, so the result is
    /// 120 and the ratio is 16:9. Math.Max keeps the result at 1 or more when both inputs are 0.
    /// </summary>
    static int Pgcd(int a, int b) { while (b != 0) { int t = b; b = a % b; a = t; } return Math.Max(a, 1); }

    // ----- musique & vidéo : étiquettes + en-têtes -----

    static readonly HashSet<string> ExtMedia = new()
    {
        ".mp3", ".flac", ".ogg", ".oga", ".opus", ".m4a", ".m4b", ".aac", ".wma", ".wav", ".aiff", ".aif",
        ".ape", ".wv", ".mpc", ".dsf", ".mp4", ".m4v", ".mov", ".mkv", ".webm", ".avi", ".wmv", ".asf",
        ".mpg", ".mpeg", ".ts", ".3gp",
    };

    /// <summary>
    /// TagLib reads both tags and stream properties from one opened file. A file counts as video
    /// only when it reports a positive video width.
    /// </summary>
    static void LireMedia(string chemin, string ext, Dictionary<string, object> v)
    {
        if (!ExtMedia.Contains(ext)) return;
        using TagLib.File f = TagLib.File.Create(chemin);
        TagLib.Tag t = f.Tag;
        TagLib.Properties p = f.Properties;
        bool video = p != null && p.VideoWidth > 0;
        // Blank strings, uint zeros such as an unset year or track, and nulls are not stored, so
        // missing tags stay absent instead of becoming "0" or "".
        void M(string k, object? val)
        {
            if (val is string s ? !string.IsNullOrWhiteSpace(s) : (val is uint u ? u != 0 : val != null))
                v[k] = val!;
        }

        M("audio_titre", t.Title);
        // Artist and album artist fall back on each other, so a file with only one of them still
        // fills both tags.
        M("audio_artiste", t.FirstPerformer ?? t.FirstAlbumArtist);
        M("audio_artistealbum", t.FirstAlbumArtist ?? t.FirstPerformer);
        M("audio_album", t.Album);
        M("audio_annee", t.Year);
        M("audio_piste", t.Track);
        // Two-digit track number: 7 gives "07", while 123 stays "123".
        if (t.Track > 0) v["audio_piste2"] = t.Track.ToString("00");
        M("audio_pistes", t.TrackCount);
        M("audio_disque", t.Disc);
        M("audio_genre", t.FirstGenre);
        M("audio_compositeur", t.FirstComposer);
        M("audio_commentaire", t.Comment);
        M("audio_bpm", t.BeatsPerMinute);

        if (p != null)
        {
            TimeSpan dur = p.Duration;
            if (dur.TotalSeconds > 0)
            {
                // Under an hour this is m:ss, so 245 s gives "4:05"; from one hour on it is
                // h:mm:ss, so 3725 s gives "1:02:05". video_duree always shows hours, so 245 s
                // gives "0:04:05".
                v["audio_duree"] = dur.TotalHours >= 1 ? $"{(int)dur.TotalHours}:{dur:mm\\:ss}" : $"{(int)dur.TotalMinutes}:{dur.Seconds:00}";
                // Whole seconds rounded to the nearest, for example 245.6 s gives 246.
                v["audio_dureesecondes"] = (int)Math.Round(dur.TotalSeconds);
                v["video_duree"] = $"{(int)dur.TotalHours}:{dur:mm\\:ss}";
            }
            // Zero values are turned into null so that M skips them.
            M("audio_debit", p.AudioBitrate > 0 ? p.AudioBitrate : null);
            M("audio_frequence", p.AudioSampleRate > 0 ? p.AudioSampleRate : null);
            M("audio_canaux", p.AudioChannels > 0 ? p.AudioChannels : null);
            // Video-only keys; the title and year repeat the audio tag values under the video
            // names.
            if (video)
            {
                Dimensions(v, "video", p.VideoWidth, p.VideoHeight);
                // Uses the description of the first codec that is a video codec.
                TagLib.ICodec? vc = p!.Codecs.FirstOrDefault(x => x is TagLib.IVideoCodec);
                M("video_codec", vc?.Description);
                M("video_titre", t.Title);
                M("video_annee", t.Year);
            }
        }
    }

    // ----- documents : Office (.docx, .xlsx, .pptx, .odt…), PDF, pages HTML, courriels -----

    static void LireDocument(string chemin, string ext, Dictionary<string, object> v)
    {
        // OOXML files keep their summary in docProps/core.xml and docProps/app.xml, and ODF files
        // keep it in meta.xml. All three are tried, elements are matched by local name so
        // namespaces are ignored, and meta.xml is read last, so it overwrites keys it also sets.
        if (ext is ".docx" or ".docm" or ".xlsx" or ".xlsm" or ".pptx" or ".odt" or ".ods" or ".odp")
        {
            // Les sommaires Office sont des archives ZIP contenant du XML
            using ZipArchive za = ZipFile.OpenRead(chemin);
            ZipArchiveEntry? core = za.GetEntry("docProps/core.xml");
            if (core != null)
            {
                using Stream s = core.Open();
                XDocument x = XDocument.Load(s);
                // Returns the value of the first element with that local name anywhere in the
                // document, or null.
                string? A(string n) => x.Descendants().FirstOrDefault(d => d.Name.LocalName == n)?.Value;
                Mettre(v, "doc_titre", A("title"));
                Mettre(v, "doc_sujet", A("subject"));
                Mettre(v, "doc_auteur", A("creator"));
                // The creation timestamp is parsed as UTC and converted to local time before being
                // stored as a DateTime.
                if (DateTime.TryParse(A("created"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime dc))
                    v["doc_datecreation"] = dc.ToLocalTime();
            }
            ZipArchiveEntry? app = za.GetEntry("docProps/app.xml");
            if (app != null)
            {
                using Stream s = app.Open();
                XDocument x = XDocument.Load(s);
                // Word stores Pages and PowerPoint stores Slides; whichever comes first becomes
                // doc_pages.
                Mettre(v, "doc_pages", x.Descendants().FirstOrDefault(d => d.Name.LocalName is "Pages" or "Slides")?.Value);
            }
            ZipArchiveEntry? odf = za.GetEntry("meta.xml");
            if (odf != null)
            {
                using Stream s = odf.Open();
                XDocument x = XDocument.Load(s);
                string? A(string n) => x.Descendants().FirstOrDefault(d => d.Name.LocalName == n)?.Value;
                Mettre(v, "doc_titre", A("title"));
                Mettre(v, "doc_sujet", A("subject"));
                // The ODF initial creator is preferred over the last editor.
                Mettre(v, "doc_auteur", A("initial-creator") ?? A("creator"));
                XElement? stat = x.Descendants().FirstOrDefault(d => d.Name.LocalName == "document-statistic");
                Mettre(v, "doc_pages", stat?.Attributes().FirstOrDefault(a => a.Name.LocalName == "page-count")?.Value);
            }
        }
        else if (ext == ".pdf")
        {
            // Un PDF commence et finit par l'utile : en-têtes d'objets lisibles, et le dictionnaire des infos en fin de fichier
            byte[] donnees = LireDebutEtFin(chemin, 4 * 1024 * 1024);
            // Latin-1 maps each byte to exactly one char, so binary data survives and the regexes
            // can scan the raw PDF syntax.
            string t = Encoding.Latin1.GetString(donnees);
            // Counts page objects: "/Type/Page" followed by something other than 's' or a word
            // character, so "/Type /Pages" nodes are not counted.
            int pages = Regex.Matches(t, @"/Type\s*/Page(?![s\w])").Count;
            // le compte des pages est aussi dans les dictionnaires /Pages (et on prend le plus grand)
            var ps = Regex.Matches(t, @"/Type\s*/Pages\b[^>]*?/Count\s+(\d+)|/Count\s+(\d+)[^>]*?/Type\s*/Pages\b");
            int grand = 0;
            // A failed parse leaves q at 0, which cannot raise the maximum.
            foreach (Match p in ps) { int.TryParse(p.Groups[1].Success ? p.Groups[1].Value : p.Groups[2].Value, out int q); grand = Math.Max(grand, q); }
            if (grand > 0) pages = grand;
            if (pages > 0) v["doc_pages"] = pages;
            Mettre(v, "doc_titre", PdfTexte(t, "Title"));
            Mettre(v, "doc_sujet", PdfTexte(t, "Subject"));
            Mettre(v, "doc_auteur", PdfTexte(t, "Author"));
            // Reads "D:" followed by a year and optional month, day, hour, minute and second
            // digits; missing parts default to the first month, the first day and midnight, and
            // any time-zone suffix is ignored.
            Match dc = Regex.Match(t, @"/CreationDate\s*\(D:(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?");
            int G(int ch, int def) => dc.Groups[ch].Success ? int.Parse(dc.Groups[ch].Value) : def;
            // Out-of-range parts such as month 13 make the constructor throw; the exception is
            // swallowed and no date is stored.
            if (dc.Success)
                try { v["doc_datecreation"] = new DateTime(G(1, 2000), G(2, 1), G(3, 1), G(4, 0), G(5, 0), G(6, 0)); } catch { }
        }
        else if (ext is ".htm" or ".html" or ".xhtml" or ".mht")
        {
            // Only the first and last 256 KB are decoded, always as UTF-8, whatever charset the
            // page declares.
            string t = Encoding.UTF8.GetString(LireDebutEtFin(chemin, 256 * 1024));
            // The non-greedy match with Singleline picks the first title, even one spread over
            // several lines.
            Match ti = Regex.Match(t, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Entities are decoded, so "&amp;" becomes "&".
            if (ti.Success) Mettre(v, "html_titre", WebUtility.HtmlDecode(ti.Groups[1].Value).Trim());
        }
    }

    /// <summary>
    /// Handles both PDF string forms, a literal (...) and a hex &lt;FEFF...&gt; string, and returns
    /// null when the key has neither.
    /// </summary>
    static string? PdfTexte(string t, string cle)
    {
        // Backslash escapes are consumed as pairs, so "\)" does not end the string; the match
        // stops at the first unescaped ')'.
        Match m = Regex.Match(t, "/" + cle + @"\s*\(((?:\\.|[^\\)])*)\)");
        if (m.Success)
        {
            // Only \(, \) and \\ are unescaped; other escape sequences stay as written.
            string s = Regex.Replace(m.Groups[1].Value, @"\\([()\\])", "$1");
            // un texte UTF-16 commence par le marqueur FE FF (þÿ en Latin-1)
            if (s.StartsWith("þÿ")) { byte[] b = Encoding.Latin1.GetBytes(s.Substring(2)); return Encoding.BigEndianUnicode.GetString(b); }
            return s;
        }
        m = Regex.Match(t, "/" + cle + @"\s*<FEFF([0-9A-Fa-f]+)>");
        // The FEFF marker is consumed by the pattern, so only the text after it is decoded:
        // "FEFF0041" gives "A". Odd-length hex is padded with a trailing 0 so that FromHexString
        // accepts it.
        if (m.Success) return Encoding.BigEndianUnicode.GetString(Convert.FromHexString(m.Groups[1].Value.Length % 2 == 0 ? m.Groups[1].Value : m.Groups[1].Value + "0"));
        return null;
    }

    /// <summary>
    /// Returns the whole file when it fits in max bytes. Otherwise it returns the first max/2 bytes
    /// followed by the last max - max/2 bytes, so a 10 MiB PDF with max 4 MiB yields its first 2
    /// MiB and last 2 MiB joined together.
    /// </summary>
    static byte[] LireDebutEtFin(string chemin, int max)
    {
        using FileStream f = File.OpenRead(chemin);
        if (f.Length <= max)
        {
            byte[] tout = new byte[f.Length];
            f.ReadExactly(tout);
            return tout;
        }
        byte[] b = new byte[max];
        f.ReadExactly(b, 0, max / 2);
        // Seeks back from the end by the size of the second half so that the tail reaches the last
        // byte.
        f.Seek(-(max - max / 2), SeekOrigin.End);
        f.ReadExactly(b, max / 2, max - max / 2);
        return b;
    }

    // ----- programmes (.exe, .dll) -----

    static void LireVersion(string chemin, string ext, Dictionary<string, object> v)
    {
        // Only runs for these executable-style extensions; Mettre skips blank fields, so files
        // without version information add nothing.
        if (ext is not (".exe" or ".dll" or ".sys" or ".ocx" or ".scr" or ".msi" or ".cpl" or ".drv")) return;
        var vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(chemin);
        Mettre(v, "version_fichier", vi.FileVersion);
        Mettre(v, "version_produit", vi.ProductVersion);
        Mettre(v, "version_nomproduit", vi.ProductName);
        Mettre(v, "version_societe", vi.CompanyName);
        Mettre(v, "version_description", vi.FileDescription);
        Mettre(v, "version_copyright", vi.LegalCopyright);
    }

    /// <summary>
    /// Reads header lines until the first empty line, which ends the header block, or until end of
    /// file. A header that appears twice keeps its last value, and lines without a colon, or
    /// starting with one, are skipped.
    /// </summary>
    static void LireCourriel(string chemin, Dictionary<string, object> v)
    {
        using var sr = new StreamReader(chemin);
        string? ligne, cle = null;
        var entetes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        while ((ligne = sr.ReadLine()) != null && ligne.Length > 0)
        {
            // repliement des lignes suivantes
            if ((ligne.StartsWith(' ') || ligne.StartsWith('\t')) && cle != null) { entetes[cle] += " " + ligne.Trim(); continue; }
            int i = ligne.IndexOf(':'); if (i <= 0) continue;
            cle = ligne[..i];
            entetes[cle] = ligne[(i + 1)..].Trim();
        }
        // Encoded words in Subject are decoded before storing.
        if (entetes.TryGetValue("Subject", out string? su)) v["courriel_sujet"] = DecoderMime(su);
        // Angle brackets are removed after decoding, so "Name <x>" gives "Name x".
        if (entetes.TryGetValue("From", out string? de)) v["courriel_de"] = DecoderMime(de).Replace("<", "").Replace(">", "").Trim();
        // A trailing comment in parentheses, such as "(UTC)", is removed before parsing, and the
        // offset time is stored as a local DateTime.
        if (entetes.TryGetValue("Date", out string? d) && DateTimeOffset.TryParse(Regex.Replace(d, @"\s*\(.*\)$", ""), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dt))
            v["courriel_date"] = dt.LocalDateTime;
    }

    /// <summary>
    /// Decodes MIME encoded words of the form =?charset?B?text?= or =?charset?Q?text?=. B is
    /// Base64; Q uses '_' for space and =XX for a byte. An unknown charset or bad Base64 leaves
    /// that encoded word exactly as it was.
    /// </summary>
    static string DecoderMime(string s) => Regex.Replace(s, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m =>
    {
        try
        {
            Encoding enc = Encoding.GetEncoding(m.Groups[1].Value);
            if (m.Groups[2].Value.Equals("B", StringComparison.OrdinalIgnoreCase))
                return enc.GetString(Convert.FromBase64String(m.Groups[3].Value));
            // Each =XX becomes a char with that code, and Latin-1 turns those chars back into the
            // exact bytes, which are then decoded with the declared charset. In UTF-8, "caf=C3=A9"
            // gives "café".
            string hex = Regex.Replace(m.Groups[3].Value.Replace('_', ' '), "=([0-9A-Fa-f]{2})", x => ((char)Convert.ToByte(x.Groups[1].Value, 16)).ToString());
            return enc.GetString(Encoding.Latin1.GetBytes(hex));
        }
        catch { return m.Value; }
    });

    /// <summary>
    /// Trims before storing and ignores null or whitespace-only values, so an empty field never
    /// overwrites a value another source already set.
    /// </summary>
    static void Mettre(Dictionary<string, object> v, string k, string? val) { if (!string.IsNullOrWhiteSpace(val)) v[k] = val.Trim(); }

    // ----- empreintes -----

    string? Empreinte(string chemin, string sorte)
    {
        // The cache check and the store are each locked, but hashing runs unlocked, so two threads
        // may hash the same file at once.
        lock (empreintes) if (empreintes.TryGetValue((chemin, sorte), out string? c)) return c;
        string? r;
        try
        {
            using FileStream s = File.OpenRead(chemin);
            if (sorte == "crc32")
            {
                // GetCurrentHash returns the CRC in little-endian byte order; reversing it makes
                // the hex read as the usual big-endian CRC-32 number.
                var crc = new System.IO.Hashing.Crc32();
                crc.Append(s);
                byte[] b = crc.GetCurrentHash();
                Array.Reverse(b);
                r = Convert.ToHexString(b);
            }
            else
            {
                using HashAlgorithm alg = sorte switch
                {
                    "md5" => MD5.Create(),
                    "sha1" => SHA1.Create(),
                    "sha512" => SHA512.Create(),
                    _ => SHA256.Create(),
                };
                r = Convert.ToHexString(alg.ComputeHash(s));
            }
            // Lower-case hex for every algorithm, for example "A1B2" becomes "a1b2".
            r = r.ToLowerInvariant();
        }
        catch { r = null; }
        // Failures are cached as null too, so an unreadable file is not retried until the program
        // restarts.
        lock (empreintes) empreintes[(chemin, sorte)] = r;
        return r;
    }

    // ---------- catalogue pour l'aide ----------

    public sealed record Info(string Nom, string Groupe, string Aide);

    /// <summary>
    /// Remplacer only replaces names found here, so a tag must be listed to work. Names are
    /// compared case-insensitively with the lower-case switch labels in Valeur.
    /// </summary>
    public static readonly Info[] Liste =
    {
        new("Fichier_Nom","Fichier","Nom sans l'extension"),
        new("Fichier_NomComplet","Fichier","Nom avec l'extension"),
        new("Fichier_Extension","Fichier","Extension sans le point"),
        new("Fichier_Dossier","Fichier","Nom du dossier qui contient le fichier"),
        new("Fichier_Dossier2","Fichier","Nom du dossier au-dessus"),
        new("Fichier_Chemin","Fichier","Chemin du dossier"),
        new("Fichier_Lecteur","Fichier","Lettre du lecteur"),
        new("Fichier_Taille","Fichier","Taille en octets"),
        new("Fichier_TailleKo","Fichier","Taille en Ko"),
        new("Fichier_TailleMo","Fichier","Taille en Mo (1 décimale)"),
        new("Fichier_TailleLisible","Fichier","Taille lisible (ex. 3,4 Mo)"),
        new("Fichier_DateCreation","Fichier","Date de création (format possible)"),
        new("Fichier_DateModif","Fichier","Date de modification (format possible)"),
        new("Fichier_DateAcces","Fichier","Date du dernier accès (format possible)"),
        new("Fichier_HeureCreation","Fichier","Heure de création"),
        new("Fichier_HeureModif","Fichier","Heure de modification"),
        new("Fichier_Attributs","Fichier","Attributs (L = lecture seule, C = caché, S = système, A = archive)"),
        new("Fichier_Rang","Fichier","Rang dans la liste (1, 2, 3…)"),
        new("Fichier_Total","Fichier","Nombre de fichiers cochés"),
        new("Fichier_RangDossier","Fichier","Rang du fichier dans son dossier"),
        new("Fichier_ExtensionReelle","Fichier","Extension trouvée d'après le contenu du fichier"),

        new("Photo_Date","Photo (EXIF)","Date de la prise de vue (format possible)"),
        new("Photo_Heure","Photo (EXIF)","Heure de la prise de vue"),
        new("Photo_Marque","Photo (EXIF)","Marque de l'appareil"),
        new("Photo_Modele","Photo (EXIF)","Modèle de l'appareil"),
        new("Photo_Objectif","Photo (EXIF)","Objectif"),
        new("Photo_ISO","Photo (EXIF)","Sensibilité ISO"),
        new("Photo_Ouverture","Photo (EXIF)","Ouverture (f/2.8)"),
        new("Photo_Exposition","Photo (EXIF)","Temps d'exposition (1/250)"),
        new("Photo_Focale","Photo (EXIF)","Longueur focale (mm)"),
        new("Photo_Flash","Photo (EXIF)","Flash (oui / non)"),
        new("Photo_Orientation","Photo (EXIF)","Orientation"),
        new("Photo_Description","Photo (EXIF)","Description ou titre"),
        new("Photo_Auteur","Photo (EXIF)","Auteur ou artiste"),
        new("Photo_Copyright","Photo (EXIF)","Droits d'auteur"),
        new("Photo_Logiciel","Photo (EXIF)","Logiciel"),
        new("Photo_Latitude","Photo (EXIF)","Latitude GPS"),
        new("Photo_Longitude","Photo (EXIF)","Longitude GPS"),
        new("Photo_MotsCles","Photo (EXIF)","Mots-clés IPTC"),

        new("Image_Largeur","Image","Largeur en pixels"),
        new("Image_Hauteur","Image","Hauteur en pixels"),
        new("Image_Dimensions","Image","Largeur x hauteur"),
        new("Image_Ratio","Image","Rapport (16:9, 4:3…)"),
        new("Image_Megapixels","Image","Mégapixels"),
        new("Image_Sens","Image","Paysage, portrait ou carré"),

        new("Audio_Titre","Musique","Titre de la chanson"),
        new("Audio_Artiste","Musique","Artiste"),
        new("Audio_ArtisteAlbum","Musique","Artiste de l'album"),
        new("Audio_Album","Musique","Album"),
        new("Audio_Annee","Musique","Année"),
        new("Audio_Piste","Musique","Numéro de piste"),
        new("Audio_Piste2","Musique","Numéro de piste sur 2 chiffres (01)"),
        new("Audio_Pistes","Musique","Nombre de pistes"),
        new("Audio_Disque","Musique","Numéro du disque"),
        new("Audio_Genre","Musique","Genre"),
        new("Audio_Compositeur","Musique","Compositeur"),
        new("Audio_Commentaire","Musique","Commentaire"),
        new("Audio_BPM","Musique","Battements par minute"),
        new("Audio_Duree","Musique","Durée (m:ss)"),
        new("Audio_DureeSecondes","Musique","Durée en secondes"),
        new("Audio_Debit","Musique","Débit en kb/s"),
        new("Audio_Frequence","Musique","Fréquence en Hz"),
        new("Audio_Canaux","Musique","Nombre de canaux"),

        new("Video_Largeur","Vidéo","Largeur en pixels"),
        new("Video_Hauteur","Vidéo","Hauteur en pixels"),
        new("Video_Resolution","Vidéo","720p, 1080p, 4K…"),
        new("Video_Duree","Vidéo","Durée (h:mm:ss)"),
        new("Video_Codec","Vidéo","Codec vidéo"),
        new("Video_Titre","Vidéo","Titre inscrit dans le fichier"),
        new("Video_Annee","Vidéo","Année inscrite dans le fichier"),

        new("Doc_Titre","Document","Titre (Word, Excel, PowerPoint, PDF)"),
        new("Doc_Sujet","Document","Sujet"),
        new("Doc_Auteur","Document","Auteur"),
        new("Doc_Pages","Document","Nombre de pages (PDF, Word)"),
        new("Doc_DateCreation","Document","Date de création inscrite (format possible)"),
        new("Html_Titre","Document","Titre d'une page HTML"),
        new("Courriel_Sujet","Courriel","Sujet d'un .eml"),
        new("Courriel_De","Courriel","Expéditeur"),
        new("Courriel_Date","Courriel","Date d'envoi (format possible)"),

        new("Hash_CRC32","Empreintes","CRC32"),
        new("Hash_MD5","Empreintes","MD5"),
        new("Hash_SHA1","Empreintes","SHA-1"),
        new("Hash_SHA256","Empreintes","SHA-256"),
        new("Hash_SHA512","Empreintes","SHA-512"),

        new("Version_Fichier","Programme","Version du fichier (.exe, .dll)"),
        new("Version_Produit","Programme","Version du produit"),
        new("Version_NomProduit","Programme","Nom du produit"),
        new("Version_Societe","Programme","Société"),
        new("Version_Description","Programme","Description"),
        new("Version_Copyright","Programme","Droits d'auteur"),

        new("Police_Nom","Police","Nom complet de la police (.ttf, .otf)"),
        new("Police_Famille","Police","Famille"),
        new("Police_Style","Police","Style (Gras, Italique…)"),

        new("Torrent_Nom","Torrent","Nom dans le .torrent"),
        new("Torrent_Taille","Torrent","Taille totale lisible"),
        new("Torrent_Fichiers","Torrent","Nombre de fichiers"),
        new("Torrent_Hash","Torrent","Empreinte (info-hash)"),

        new("Date_Aujourdhui","Divers","Date d'aujourd'hui (format possible)"),
        new("Heure_Maintenant","Divers","Heure actuelle"),
        new("PressePapiers","Divers","Texte du presse-papiers"),
        new("Ordinateur","Divers","Nom de l'ordinateur"),
        new("Utilisateur","Divers","Nom de l'utilisateur Windows"),
    };
}
