/// <summary>
/// Holds a decimal in a class so it travels by reference.
/// </summary>
internal class __boxed_System_Decimal
{
	public decimal Value;
}
