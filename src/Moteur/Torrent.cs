using System.Security.Cryptography;

namespace RenommageFacile.Moteur;

/// <summary>Un fichier .torrent est du bencodage, et l'empreinte du torrent c'est le SHA-1 de sa partie « info ».</summary>
internal static class Torrent
{
    // le décalage de la partie « info » dans la toute dernière analyse — ThreadStatic : pas de souci si deux fichiers sont lancés en parallèle
    [ThreadStatic] static int infoDebut, infoFin;

    public static void Lire(string chemin, Dictionary<string, object> v)
    {
        byte[] b = File.ReadAllBytes(chemin); int p = 0;
        // A file whose root is not a dictionary, or that has no dictionary "info", adds nothing to
        // v.
        if (Valeur(b, ref p, out _, out _) is not Dictionary<string, object> m || !m.TryGetValue("info", out var i) || i is not Dictionary<string, object> info) return;
        // The second pass records where "info" lies in the raw bytes, because the hash has to
        // cover the exact encoded bytes.
        p = 0; Valeur(b, ref p, out _, out _, "info");
        // The span runs from the "d" opening "info" to its closing "e" inclusive; the result is 40
        // lowercase hex characters.
        if (infoDebut >= 0) v["torrent_hash"] = Convert.ToHexString(SHA1.HashData(b.AsSpan(infoDebut, infoFin - infoDebut))).ToLowerInvariant();
        if (info.TryGetValue("name", out var nom) && nom is byte[] bn) v["torrent_nom"] = System.Text.Encoding.UTF8.GetString(bn);
        // Single-file torrents keep nb = 1 and use "length"; multi-file ones count the "files"
        // list and sum its lengths.
        long taille = 0; int nb = 1;
        if (info.TryGetValue("length", out var l) && l is long ll) taille = ll;
        if (info.TryGetValue("files", out var f) && f is List<object> files)
        {
            nb = files.Count;
            foreach (var g in files.OfType<Dictionary<string, object>>()) if (g.TryGetValue("length", out var gl) && gl is long gll) taille += gll;
        }
        v["torrent_taille"] = Balises.Taille(taille);
        v["torrent_fichiers"] = nb;
    }

    // on lit et on cherche en même temps — chercher = « info » : on marque où elle commence et où elle finit
    static object Valeur(byte[] b, ref int p, out int debut, out int fin, string? chercher = null)
    {
        debut = p;
        // Malformed input throws out of here (index, parse or cast errors); nothing in this class
        // catches them.
        switch ((char)b[p])
        {
            case 'i':
            {
                int f = Array.IndexOf(b, (byte)'e', p);
                object n = long.Parse(System.Text.Encoding.ASCII.GetString(b, p + 1, f - p - 1));
                p = f + 1;
                fin = p;
                return n;
            }
            case 'l':
            {
                p++; var l = new List<object>();
                while (b[p] != 'e') l.Add(Valeur(b, ref p, out _, out _));
                p++; fin = p;
                return l;
            }
            case 'd':
            {
                p++; var d = new Dictionary<string, object>();
                // chercher is never passed to nested calls, so only keys of the outermost
                // dictionary are matched.
                if (chercher != null) infoDebut = -1;
                while (b[p] != 'e')
                {
                    // Keys must be byte strings; any other key type fails the cast.
                    string cle = System.Text.Encoding.UTF8.GetString((byte[])Valeur(b, ref p, out _, out _));
                    d[cle] = Valeur(b, ref p, out int dd, out int df);
                    if (chercher != null && cle == chercher) { infoDebut = dd; infoFin = df; }
                }
                p++; fin = p;
                return d;
            }
            default:
            {   // une chaîne d'octets : « <longueur>:<contenu> »
                // For example "4:spam": sep is one byte in, length 4, content "spam", and p ends
                // six bytes later.
                int sep = Array.IndexOf(b, (byte)':', p), longueur = int.Parse(System.Text.Encoding.ASCII.GetString(b, p, sep - p));
                object n = b.AsSpan(sep + 1, longueur).ToArray();
                p = sep + 1 + longueur;
                fin = p;
                return n;
            }
        }
    }
}
