using System.Text;

namespace RenommageFacile.Moteur;

/// <summary>Insérer un texte : au début, à la fin, à une position, après un repère, ou à la place du nom.</summary>
public sealed class RegleInserer : Regle
{
    public override string Code => "inserer";
    public override string Nom => "Insérer";
    public override string Description => "Ajoute un texte au nom : au début, à la fin, à une position ou après un repère. Les balises (:Photo_Date:…) sont permises.";

    public override Champ[] Champs { get; } =
    [
        Champ.T("texte", "Texte à insérer", "", "Ex. : « Vacances - » ou :Photo_Date(yyyy-mm-dd):", true),
        .. Place.Champs(true),
        Champ.C("sauter", "Sauter l'extension", true),
    ];

    public override string Appliquer(string nom, Contexte c)
    {
        string texte = c.Balises?.Remplacer(S("texte"), c) ?? S("texte");
        return SansExt(nom, c, b => Place.Mettre(b, texte, this));
    }

    public override string Resume() => Fin(new StringBuilder($"Insérer « {Court(S("texte"), 40)} » {Place.Dire(this)}"));
}
