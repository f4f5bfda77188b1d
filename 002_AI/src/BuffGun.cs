/*
 * Weapon carrying a buff type, shown as a one-letter label on the TextMeshPro at child path
 * barrel/BuffType.
 */
using UnityEngine;
using TMPro;

public class BuffGun : HandHeldWeapon
{
    [System.NonSerialized]
    public Daldatec.DataOld.BuffType buff = Daldatec.DataOld.BuffType.invalid;

    /// <summary>
    /// Needs the barrel/BuffType child with a TextMeshPro component, and refreshes the label on
    /// every call.
    /// </summary>
    public void SetBuffType(Daldatec.DataOld.BuffType _buff)
    {
        buff = _buff;
        string letter = GetBuffLetter(_buff);
        var buffGo = transform.Find("barrel/BuffType");
        var buffText = buffGo.GetComponent<TextMeshPro>();
        buffText.text = letter;
    }

    static string GetBuffLetter(Daldatec.DataOld.BuffType buff)
    {
        switch (buff)
        {
            case Daldatec.DataOld.BuffType.armYourself:
                return "A";
            case Daldatec.DataOld.BuffType.bfg:
                return "B";
            case Daldatec.DataOld.BuffType.invisibility:
                return "I";
            case Daldatec.DataOld.BuffType.invulnerability:
                return "N";
            case Daldatec.DataOld.BuffType.shield:
                return "S";
            case Daldatec.DataOld.BuffType.speed:
                return "D";
        }
        // The invalid type and any type not listed show an empty label.
        return "";
    }

}
