/*
 * Carries an XP value; SerializeJSON deserializes a JSON reply container with Newtonsoft and
 * returns only its data member.
 */
using Newtonsoft.Json;

[ResponseGET]
public class PlayerMetricEventRewardsResponse 
{
    public int xp;
    
    public static PlayerMetricEventRewardsResponse SerializeJSON(string JSON)
    {
        u.ServerResponse<PlayerMetricEventRewardsResponse> container = JsonConvert.DeserializeObject<u.ServerResponse<PlayerMetricEventRewardsResponse>>(JSON);
        return container.data;
    }
}
