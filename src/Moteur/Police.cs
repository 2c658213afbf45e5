/*
 * Reads a TrueType/OpenType file's table directory to find where the "name" table starts. It then
 * reads that table's name records and copies the full name, family and style strings into the
 * caller's dictionary. If no "name" table is listed, nothing is added.
 */
namespace RenommageFacile.Moteur;

/// <summary>Le nom, la famille et le style d'une fonte TrueType/OpenType, lus dans sa table « name ».</summary>
internal static class Police
{
    public static void Lire(string chemin, Dictionary<string, object> v)
    {
        using var f = File.OpenRead(chemin);
        using var r = new BinaryReader(f);
        // Font files store integers big-endian, so both helpers assemble the bytes most
        // significant first.
        ushort U16() { var b = r.ReadBytes(2); return (ushort)((b[0] << 8) | b[1]); }
        uint U32() { var b = r.ReadBytes(4); return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3]; }
        // Skips the 4-byte version, reads the table count, then skips the three 2-byte search
        // fields.
        r.ReadBytes(4); int nombre = U16(); r.ReadBytes(6);
        uint tNom = 0;
        for (int i = 0; i < nombre; i++)
        {
            // Each 16-byte directory record is a tag, checksum, offset and length; only the offset
            // is kept.
            string etiq = System.Text.Encoding.ASCII.GetString(r.ReadBytes(4)); U32(); uint deb = U32(); U32();
            if (etiq == "name") tNom = deb;
        }
        // An offset of 0 is read as no "name" table found.
        if (tNom == 0) return;
        // The name table header holds format, record count and the offset of the string storage
        // area.
        f.Position = tNom; U16(); int nb = U16(); int depStr = U16();
        var noms = new Dictionary<int, string>(); var liste = new List<(int plate, int eid, int lang, int nid, int longueur, int dep)>();
        for (int i = 0; i < nb; i++) liste.Add((U16(), U16(), U16(), U16(), U16(), U16()));
        // Windows (3) d'abord, l'anglais en tête — les autres plates-formes ont les mêmes numéros d'ID
        foreach (var x in liste.OrderBy(x => x.plate == 3 && x.lang == 0x0409 ? 0 : x.plate == 3 ? 1 : 2))
            if (!noms.ContainsKey(x.nid) && x.nid <= 6)
            {
                // A record's string offset is relative to the storage area, which is itself
                // relative to the table's start.
                f.Position = tNom + depStr + x.dep;
                byte[] data = r.ReadBytes(x.longueur);
                // Platforms 3 and 0 store UTF-16 big-endian; any other platform is decoded as
                // Latin-1.
                noms[x.nid] = x.plate == 3 || x.plate == 0 ? System.Text.Encoding.BigEndianUnicode.GetString(data) : System.Text.Encoding.Latin1.GetString(data);
            }
        // Name IDs 4, 1 and 2 are the full name, family and subfamily.
        if (noms.TryGetValue(4, out var nom)) v["police_nom"] = nom;
        if (noms.TryGetValue(1, out var famille)) v["police_famille"] = famille;
        if (noms.TryGetValue(2, out var style)) v["police_style"] = style;
    }
}
