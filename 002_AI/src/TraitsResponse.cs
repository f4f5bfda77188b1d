/*
 * Groups the dye, trait group, trait and variant record arrays of one inventory reply.
 */
using System;
using Daldatec;

[Serializable]
[ResponseGET]
[ResponseInventory]
public class TraitsResponse
{
    public DyeRecord[] dyes; 
    public TraitGroupRecord[] groups;
    public TraitRecord[] traits;
    public VariantRecord[] variants;
}
