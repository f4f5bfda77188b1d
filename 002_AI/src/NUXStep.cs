/// <summary>Named points of the tutorial sequence, as NUX targets to compare the current target with.</summary>
internal static class NUXStep
{
    /// <summary>The tutorial reaches play (after building and saving a gizmo) at this target.</summary>
    internal const NUXTarget play = NUXTarget.PlayAssociation;
}
