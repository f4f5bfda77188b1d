/*
 * Holds daily, weekly and lifetime counts per metric id; definition looks that id up through
 * ProgressionDataManager on every read.
 */
using Daldatec;
using u;

[ResponseProgressionV1]
[ResponseGET]
public class PlayerMetricsResponse
{
    public Metric[] metrics;

    public class Metric
    {
        public int metric;
        public int daily;
        public int weekly;
        public int lifetime;

        public GetPlayerMetricsDefinitionsResponse.Definition definition => 
            ProgressionDataManager.GetMetricDefinitionById(metric);
    }
}
