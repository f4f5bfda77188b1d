/*
 * Names the dye catalog section and the two dye tag strings, skin and hair, gathered into one
 * array.
 */
using UnityEngine;

namespace Daldatec.Catalog
{
    public static class Dye
    {
        public static CatalogSection section = CatalogSection.dye;

        public static string[] tags = {Dye.Tag.skin, Dye.Tag.hair};

        public static class Tag
        {
            public static string skin = "skin";
            
            public static string hair = "hair";
        }
    }
}
