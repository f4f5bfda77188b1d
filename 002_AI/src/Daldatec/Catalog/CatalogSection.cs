/*
 * Numbers the catalog sections with explicit int values from 0 to 3.
 */
namespace Daldatec.Catalog
{
    public enum CatalogSection : int
    {
      avatar = 0,
      dye = 1,
      New = 2,
      roleplay = 3,
    };
}
