/*
 * Declares definition lists for rewards, player metrics and player achievements. The metric and
 * achievement lists each resolve an id with Array.Find, which returns null when no definition
 * matches. Achievement definitions refer to a metric by id and list reward ids.
 */
using System;
using Daldatec;

[ResponseGET]
[ResponseProgression]
public class GetRewardDefinitionsResponse
{
    public RewardDefinition[] definitions;
}

[ResponseGET]
[ResponseProgression]
public class GetPlayerMetricsDefinitionsResponse
{
    public Definition[] definitions;

    public Definition GetDefinitionById(int id)
    {
        // definitions must be non-null, because Array.Find throws ArgumentNullException on a null
        // array.
        return Array.Find(definitions, p => p.id == id);
    }

    public class Definition
    {
        public int id;
        public string name;
        public ContentResponse content;
        public Meta meta;

        public class Meta
        {
            public bool viewable;
        }
    }
}

[ResponseGET]
[ResponseProgression]
public class GetPlayerAchievementDefinitionsResponse
{
    public Definition[] definitions;

    public Definition GetDefinitionById(int id)
    {
        return Array.Find(definitions, p => p.id == id);
    }

    public class Definition
    {
        public int id;
        public string kind;
        public int metric;
        public bool unique;
        public int tier;
        public int goal;
        public int[] rewards;
        public ContentResponse content;
        public Meta meta;
        public class Meta
        {
            public bool hidden;
        }
    }
}
