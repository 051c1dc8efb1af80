/// <summary>
/// The outcome of the last spin, kept by the SlotMachine; it holds nothing yet.
/// </summary>
public class OutcomeData
{
}
