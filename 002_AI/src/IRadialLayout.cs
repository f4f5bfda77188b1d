/// <summary>
/// Single-method contract; implementers arrange themselves when CalculateRadial is called.
/// </summary>
public interface IRadialLayout
{
	void CalculateRadial();
}
