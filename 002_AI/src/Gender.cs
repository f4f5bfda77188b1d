/// <summary>The avatar sex byte stored first in the login appearance data (same values as LoginManager.PlayerSex).</summary>
public enum Gender : byte
{
    Female = 0,
    Male = 1,
}
