/// <summary>
/// Holds an array of timer records and a remaining count.
/// </summary>
public class TokenTimersRecord
{
    public TimerRecord[] records;
    
    public int remaining;
}
