/// <summary>
/// A single-method contract for anything that can be told to Refresh.
/// </summary>
internal interface IRefreshable
{
	void Refresh();
}
