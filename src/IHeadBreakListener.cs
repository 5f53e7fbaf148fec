/// <summary>
/// Told once when the driver's head hits something.
/// </summary>
public interface IHeadBreakListener {
	void OnHeadBreak();
}
