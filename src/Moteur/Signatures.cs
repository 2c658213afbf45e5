/*
 * Detects a file's real type from its leading bytes. It first checks container formats whose
 * subtype needs more than a fixed signature, then walks the table in order, and finally falls back
 * to a text heuristic. It returns null for unrecognised binary content or when the file cannot be
 * read.
 */
namespace RenommageFacile.Moteur;

/// <summary>Identifie le vrai type d'un fichier à partir de ses premiers octets (sa signature) — pas de son extension.</summary>
public static class Signatures
{
    // (extension, décalage, octets). Ordre : les plus spécifiques d'abord ; le tout premier qui colle gagne
    static readonly (string Ext, int Decalage, byte[] Octets)[] Table =
    {
        ("jpg", 0, [0xFF, 0xD8, 0xFF]),
        ("png", 0, [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]),
        ("gif", 0, "GIF8"u8.ToArray()),
        ("bmp", 0, "BM"u8.ToArray()),
        ("tif", 0, [0x49, 0x49, 0x2A, 0x00]),
        ("tif", 0, [0x4D, 0x4D, 0x00, 0x2A]),
        ("ico", 0, [0x00, 0x00, 0x01, 0x00]),
        ("psd", 0, "8BPS"u8.ToArray()),
        ("pdf", 0, "%PDF"u8.ToArray()),
        ("rar", 0, "Rar!"u8.ToArray()),
        ("7z", 0, [0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C]),
        ("gz", 0, [0x1F, 0x8B]),
        ("bz2", 0, "BZh"u8.ToArray()),
        ("xz", 0, [0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00]),
        ("exe", 0, "MZ"u8.ToArray()),
        ("mp3", 0, "ID3"u8.ToArray()),
        ("mp3", 0, [0xFF, 0xFB]),
        ("mp3", 0, [0xFF, 0xF3]),
        ("flac", 0, "fLaC"u8.ToArray()),
        ("ogg", 0, "OggS"u8.ToArray()),
        ("mid", 0, "MThd"u8.ToArray()),
        ("mkv", 0, [0x1A, 0x45, 0xDF, 0xA3]),
        ("wmv", 0, [0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11]),
        ("flv", 0, "FLV"u8.ToArray()),
        ("swf", 0, "FWS"u8.ToArray()),
        ("rtf", 0, "{\\rtf"u8.ToArray()),
        ("doc", 0, [0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1]),
        ("sqlite", 0, "SQLite format 3"u8.ToArray()),
        ("cab", 0, "MSCF"u8.ToArray()),
        ("iso", 0x8001, "CD001"u8.ToArray()),
        ("ttf", 0, [0x00, 0x01, 0x00, 0x00, 0x00]),
        ("otf", 0, "OTTO"u8.ToArray()),
        ("woff", 0, "wOFF"u8.ToArray()),
        ("woff2", 0, "wOF2"u8.ToArray()),
        ("eps", 0, [0xC5, 0xD0, 0xD3, 0xC6]),
        ("ps", 0, "%!PS"u8.ToArray()),
        ("lnk", 0, [0x4C, 0x00, 0x00, 0x00, 0x01, 0x14, 0x02, 0x00]),
        ("torrent", 0, "d8:announce"u8.ToArray()),
        ("wasm", 0, [0x00, 0x61, 0x73, 0x6D]),
        ("class", 0, [0xCA, 0xFE, 0xBA, 0xBE]),
    };

    /// <summary>La vraie extension d'après ses octets, ou null si on ne sait pas la lire.</summary>
    public static string? Trouver(string chemin)
    {
        try
        {
            using var flux = File.OpenRead(chemin);
            // The buffer covers the ISO entry: 0x8001 is 32769, and its 5 bytes end at 32774,
            // within 32784.
            var b = new byte[32784];
            // A single Read may return fewer bytes than asked; n is the count every later check
            // trusts.
            int n = flux.Read(b, 0, b.Length);

            // Returns false when the window would run past n, so a short file never matches a
            // longer signature.
            bool A(int pos, ReadOnlySpan<byte> s) => n >= pos + s.Length && b.AsSpan(pos, s.Length).SequenceEqual(s);

            // les conteneurs : ce qu'on lit en plus de la signature commune
            if (A(0, "RIFF"u8))
                return A(8, "WEBP"u8) ? "webp" : A(8, "WAVE"u8) ? "wav" : A(8, "AVI "u8) ? "avi" : "riff";
            // ISO media files carry "ftyp" at offset 4 and a brand at offset 8; an unlisted brand
            // falls back to "mp4".
            if (A(4, "ftyp"u8))
            {
                string marque = System.Text.Encoding.ASCII.GetString(b, 8, 4);
                return marque switch { "heic" or "heix" or "mif1" or "msf1" => "heic", "avif" => "avif", "qt  " => "mov", "M4A " => "m4a", "M4B " => "m4b", "M4V " => "m4v", "3gp4" or "3gp5" or "3g2a" => "3gp", "crx " => "cr3", _ => "mp4" };
            }
            if (A(0, "PK\x03\x04"u8))
            {
                // Order matters: the specific folder names are tested before "META-INF/", which
                // any of them could also contain.
                string debut = System.Text.Encoding.ASCII.GetString(b, 0, Math.Min(n, 2000)); // les ZIP ont les noms de fichiers en clair
                return debut.Contains("word/") ? "docx" : debut.Contains("xl/") ? "xlsx" : debut.Contains("ppt/") ? "pptx"
                    : debut.Contains("mimetypeapplication/vnd.oasis.opendocument.text") ? "odt" : debut.Contains("mimetypeapplication/vnd.oasis.opendocument.spreadsheet") ? "ods"
                    : debut.Contains("mimetypeapplication/epub+zip") ? "epub" : debut.Contains("AndroidManifest.xml") || debut.Contains("classes.dex") ? "apk"
                    : debut.Contains("META-INF/") ? "jar" : "zip";
            }
            // EBML header: "webm" within the first 64 bytes gives webm, otherwise mkv, before the
            // table's own mkv entry is reached.
            if (A(0, [0x1A, 0x45, 0xDF, 0xA3])) return System.Text.Encoding.ASCII.GetString(b, 0, Math.Min(n, 64)).Contains("webm") ? "webm" : "mkv";
            // Transport stream packets are 188 bytes long and each starts with sync byte 0x47, so
            // byte 0 and byte 188 are checked.
            if (n > 188 && b[0] == 0x47 && b[188] == 0x47) return "ts";
            if (A(0, [0x00, 0x00, 0x01, 0xBA])) return "mpg";

            // The first matching entry wins; for example, FF FB at offset 0 yields "mp3".
            foreach (var (ext, pos, octets) in Table)
                if (A(pos, octets)) return ext;

            // du texte — du moment qu'il n'y a pas d'octets binaires parmi les premiers
            int binaire = 0; for (int i = 0; i < Math.Min(n, 4096); i++) if (b[i] < 9 || (b[i] > 13 && b[i] < 32)) binaire++;
            if (n > 0 && binaire == 0)
            {
                // A UTF-8 BOM and leading whitespace are stripped before the prefix tests.
                string debut = System.Text.Encoding.UTF8.GetString(b, 0, Math.Min(n, 512)).TrimStart('\uFEFF').TrimStart();
                if (debut.StartsWith("<?xml")) return debut.Contains("<svg") ? "svg" : "xml";
                if (debut.StartsWith("<!DOCTYPE html", StringComparison.OrdinalIgnoreCase) || debut.StartsWith("<html", StringComparison.OrdinalIgnoreCase)) return "html";
                if (debut.StartsWith("<svg")) return "svg";
                // JSON is guessed from the first character alone.
                if (debut.StartsWith("{") || debut.StartsWith("[")) return "json";
                return "txt";
            }
            // An empty file or one with control bytes ends here.
            return null;
        }
        catch { return null; }
    }
}
