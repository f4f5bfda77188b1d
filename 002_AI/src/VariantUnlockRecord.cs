/// <summary>
/// Empty class that serves as the type of VariantRecord's unlock field.
/// </summary>
public class VariantUnlockRecord {}
